/*
 * Adds a length-measuring command to the host CAD application and removes it when the application
 * shuts down. FinishInitialization subscribes the Startup and Shutdown handlers and then raises
 * Startup, and OnShutdown raises Shutdown. While the command runs, a modeless result dialog stays
 * open. Each time a line or polyline is picked, its length is added to the dialog and the shape
 * parameter is cleared so the next shape can be picked. The formResult field is shared by the
 * Begin, ParameterChanged and End handlers. ResolveAssembly answers assembly lookups from the
 * assemblies already loaded, then from the add-in's culture subfolder.
 */
using System;
using System.AddIn;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RCAddInMeasureCS.Properties;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Command;

namespace RCAddInMeasureCS {
	[AddIn("AppAddIn", Version = "1.0", Publisher = "", Description = "")]
	public sealed class AppAddIn : ApplicationEntryPoint {
		/// <summary>
		/// コマンド名
		/// </summary>
		private string LengthCommandName = "RootPro.AddIn.LengthMesureCommand";

		/// <summary>
		/// 結果ダイアログ
		/// </summary>
		private FormResult formResult;

		/// <summary>
		/// ２つのイベントハンドラ
		/// </summary>
		public event EventHandler Startup;
		/// <summary>
		/// Startup is raised in FinishInitialization and Shutdown in OnShutdown, and
		/// InternalStartup subscribes a handler to each.
		/// </summary>
		public event EventHandler Shutdown;

		/// <summary>
		/// アドインの起動時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AppAddIn_Startup(object sender, EventArgs e) {
			// アセンブリ解決用のイベント
			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

			// マクロコマンドを RootPro に登録する
			CommandManager.AddMacroCommand("RCAddInMeasureCS", Resources.CommandName, MacroCommand);

			// コマンドを作る
			Command command = CommandManager.AddCommand(LengthCommandName, Resources.CommandName);

			// パラメータを作る
			ShapeParameterItem parameter = (ShapeParameterItem)command.ParameterGroups.Add(ParameterItemType.Shape, 0, Resources.ShapeParameterName).CurrentItem;
			// The filter limits picks to lines and polylines, the two kinds
			// command_ParameterChanged measures; any other shape kind would be recorded with
			// length 0.
			parameter.ShapeTypeFilter = ShapeTypeFilters.Line | ShapeTypeFilters.Polyline;
			parameter.Description = Resources.ShapeParameterDescription;

			// コマンドのイベントをバインドする
			command.Begin += command_Begin;
			// Begin and End are a pair: Begin creates formResult and subscribes ParameterChanged,
			// and End undoes both, so the dialog exists only while the command runs.
			command.End += command_End;
		}

		/// <summary>
		/// アドインの終了時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AppAddIn_Shutdown(object sender, EventArgs e) {
			// コマンドを削除する
			CommandManager.RemoveCommand(LengthCommandName);

			// マクロコマンドの削除
			CommandManager.RemoveMacroCommand(MacroCommand);
		}

		/// <summary>
		/// イベント処理のプライベートな初期化
		/// </summary>
		private void InternalStartup() {
			Startup += AppAddIn_Startup;
			Shutdown += AppAddIn_Shutdown;
		}

		/// <summary>
		/// マクロコマンドから呼ばれるコマンド
		/// </summary>
		private void MacroCommand() {
			// MesureLengthCommand コマンドを実行する
			CommandManager.ExecuteCommand(LengthCommandName);
		}

		/// <summary>
		/// コマンドが実行された時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void command_Begin(Object sender, CommandBeginEventArgs e) {
			// The sender is the Command created in AppAddIn_Startup.
			Command command = (Command)sender;

			// 結果ダイアログの表示
			formResult = new FormResult();
			// The wrapper hands the host's main window handle to WinForms as the owner, so the
			// dialog stays above the host. Show is modeless, so shapes can still be picked while
			// it is open.
			formResult.Show(new RootProWindow(this));

			// このコマンドが入力するパラメータが変更されたときのイベントをバインドする
			command.ParameterChanged += command_ParameterChanged;
		}

		/// <summary>
		/// コマンドが終了した時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void command_End(object sender, EventArgs e) {
			Command command = (Command)sender;

			// パラメータが変更されたときのイベントをアンバインドする
			command.ParameterChanged -= command_ParameterChanged;

			// 結果ダイアログを閉じる
			formResult.Close();
			// Setting the field to null makes the null check in command_ParameterChanged skip
			// adding rows after the command has ended.
			formResult.Dispose();
			formResult = null;
		}

		/// <summary>
		/// コマンドが入力するパラメータが変更されたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void command_ParameterChanged(Object sender, CommandParameterChangedEventArgs e) {
			Command command = (Command)sender;
			// ID 0 matches the shape parameter group added with ID 0 in AppAddIn_Startup.
			ShapeParameterItem shapeParamItem = (ShapeParameterItem)command.GetParameterItemByID(0);
			// Nothing is recorded while the item holds no shape, which includes the state that
			// SetEmpty leaves at the end of this method.
			if (shapeParamItem.IsEmpty) {
				return;
			}

			// 長さを計算する
			RootPro.RootProCAD.Shape shape = shapeParamItem.Shape.Shape;
			// The length stays 0 for any shape that is neither a LineShape nor a PolylineShape.
			double length = 0;
			if (shape is RootPro.RootProCAD.LineShape) {
				length = ((RootPro.RootProCAD.LineShape)shape).Length;
			}
			else if (shape is RootPro.RootProCAD.PolylineShape) {
				length = ((RootPro.RootProCAD.PolylineShape)shape).Length;
			}

			// 結果を結果ダイアログに追加
			if (formResult != null) {
				// The row key is the ShapeLength resource format filled in with the shape's
				// number.
				formResult.AddResult(string.Format(Resources.ShapeLength, shape.Number), length);
			}

			// このパラメータ項目を未入力状態に戻す
			shapeParamItem.SetEmpty();
		}

		/// <summary>
		/// RootPro のウインドウクラス
		/// </summary>
		private class RootProWindow : IWin32Window {
			/// <summary>
			/// Adapts the add-in to IWin32Window so it can own WinForms forms. Handle reads
			/// app.WindowHandle on every access rather than storing it.
			/// </summary>
			private AppAddIn app;
			public RootProWindow(AppAddIn app) {
				this.app = app;
			}
			public virtual IntPtr Handle {
				get { return app.WindowHandle; }
			}
		}

		/// <summary>
		/// 起動時の処理
		/// </summary>
		[DebuggerNonUserCode()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		private void OnStartup() {
		}

		/// <summary>
		/// アプリケーションのすべてのインスタンス化が完了したときに呼ばれる
		/// </summary>
		[DebuggerNonUserCode()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override void FinishInitialization() {
			// The base initialization runs first and the handlers are subscribed before Startup is
			// raised; in the other order, Startup would have no handler and the command would
			// never be registered.
			base.FinishInitialization();

			OnStartup();

			InternalStartup();

			if (Startup != null) {
				Startup(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// アプリケーション終了時に呼ばれる
		/// </summary>
		[DebuggerNonUserCode()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override void OnShutdown() {
			// Shutdown is raised before base.OnShutdown, so the command and the macro command are
			// removed before the base shutdown runs.
			if (Shutdown != null) {
				Shutdown(this, EventArgs.Empty);
			}

			base.OnShutdown();
		}

		/// <summary>
		/// アドイン用のPrimaryCookieを返す
		/// </summary>
		[DebuggerNonUserCode()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override string PrimaryCookie {
			get { return "AppAddIn"; }
		}

		/// <summary>
		/// アセンブリを解決する（アドインのディレクトリから解決する処理に加えて、言語リソースアセンブリの解決を行っている。現バージョンでは、リソースファイルは witRC に移動しているものの、アドインビルダを更新していないため）
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		private Assembly ResolveAssembly(object sender, ResolveEventArgs args) {
			// アドイン用の DLL を解決する
			AssemblyName assemblyName = new AssemblyName(args.Name);
			// A loaded assembly whose name matches the request is returned before any disk lookup.
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (AssemblyName.ReferenceMatchesDefinition(assemblyName, assembly.GetName())) {
					return assembly;
				}
			}

			// 言語リソースアセンブリを解決する
			if ((assemblyName.Name.EndsWith(".resources")) && (assemblyName.CultureName.Equals(Thread.CurrentThread.CurrentUICulture.Name, StringComparison.OrdinalIgnoreCase))) {
				// Only satellite resource requests for the current UI culture get this far. The
				// path is the add-in folder, then the culture, then the name plus ".dll"; for
				// example, culture "en-US" and name "X.resources" give <add-in
				// folder>\en-US\X.resources.dll.
				string sPath = Path.GetDirectoryName(AddInFullPath);
				sPath = Path.Combine(sPath, assemblyName.CultureName);
				sPath = Path.Combine(sPath, assemblyName.Name + ".dll");
				if (File.Exists(sPath)) {
					try {
						// A load failure is swallowed and falls through to return null.
						return Assembly.LoadFrom(sPath);
					}
					catch { }
				}
			}

			// Returning null lets the runtime treat the request as unresolved by this handler.
			return null;
		}
	}
}
