// RootPro CAD の代わり（スタブ）：アドインの基底クラス、図形、CAD 本体の起動
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RootPro.RootProCAD.Command;

namespace RootPro.RootProCAD {
	/// <summary>
	/// アドインの基底クラス
	/// </summary>
	public abstract class ApplicationEntryPoint {
		public IntPtr WindowHandle { get; internal set; }
		public string AddInFullPath { get; internal set; }
		public CommandManager CommandManager { get; internal set; }

		protected internal virtual void FinishInitialization() {
		}

		protected internal virtual void OnShutdown() {
		}

		protected abstract string PrimaryCookie { get; }
	}

	/// <summary>
	/// 図形：番号と頂点の座標 (x1, y1, x2, y2, ...)
	/// </summary>
	public abstract class Shape {
		public int Number { get; set; }
		public double[] Points { get; set; }

		/// <summary>
		/// 頂点を順に結んだ長さ
		/// </summary>
		public double Length {
			get {
				double length = 0;
				for (int i = 2; i + 1 < Points.Length; i += 2) {
					double dx = Points[i] - Points[i - 2];
					double dy = Points[i + 1] - Points[i - 1];
					length += Math.Sqrt(dx * dx + dy * dy);
				}
				return length;
			}
		}
	}

	public class LineShape : Shape {
	}

	public class PolylineShape : Shape {
	}

	/// <summary>
	/// CAD 本体：メインウインドウ、コマンド、アドインの読み込みと解放
	/// </summary>
	public class Host {
		public Form MainWindow { get; } = new Form { Text = "RootPro CAD" };
		public CommandManager CommandManager { get; } = new CommandManager();

		/// <summary>
		/// アドインの DLL から [AddIn] のクラスを作って初期化する
		/// </summary>
		public ApplicationEntryPoint LoadAddIn(string path) {
			Type type = Assembly.LoadFrom(path).GetTypes().First(t => t.IsDefined(typeof(System.AddIn.AddInAttribute), false));
			ApplicationEntryPoint addIn = (ApplicationEntryPoint)Activator.CreateInstance(type);
			addIn.AddInFullPath = Path.GetFullPath(path);
			addIn.WindowHandle = MainWindow.Handle;
			addIn.CommandManager = CommandManager;
			addIn.FinishInitialization();
			return addIn;
		}

		/// <summary>
		/// 実行中のコマンドを終了し、アドインを解放する
		/// </summary>
		public void UnloadAddIn(ApplicationEntryPoint addIn) {
			CommandManager.EndCommand();
			addIn.OnShutdown();
		}

		/// <summary>
		/// 起動：RootPro.RootProCAD.exe アドインのDLL 図形...（図形は line:x1,y1,x2,y2 か polyline:x1,y1,x2,y2,...）
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			Host host = new Host();
			host.MainWindow.Show();
			ApplicationEntryPoint addIn = host.LoadAddIn(args[0]);
			host.CommandManager.MacroCommands.Values.First()();
			for (int i = 1; i < args.Length; i++) {
				string[] kindAndPoints = args[i].Split(':');
				Shape shape = (kindAndPoints[0] == "line") ? (Shape)new LineShape() : new PolylineShape();
				shape.Number = i;
				shape.Points = kindAndPoints[1].Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				host.CommandManager.PickShape(shape);
			}
			host.MainWindow.FormClosing += (sender, e) => host.UnloadAddIn(addIn);
			Application.Run(host.MainWindow);
		}
	}
}
