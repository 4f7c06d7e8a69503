// System.AddIn の代わり（スタブ）：Mono には System.AddIn が無いため
using System;

namespace System.AddIn {
	/// <summary>
	/// アドインのクラスに付ける属性
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddInAttribute : Attribute {
		/// <summary>
		/// The name argument is ignored here, unlike System.AddIn, which keeps it in Name.
		/// </summary>
		public AddInAttribute(string name) {
		}
		public string Version { get; set; }
		public string Publisher { get; set; }
		public string Description { get; set; }
	}
}
