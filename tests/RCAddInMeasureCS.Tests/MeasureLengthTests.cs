/*
 * Loads the add-in DLL into the stub Host, starts its macro command, feeds shapes through
 * CommandManager.PickShape as the running command's parameter, and inspects the result dialog,
 * which is expected to be the main window's only owned form. xUnit builds a new instance for each
 * test, so each test gets its own Host and add-in from the constructor and is cleaned up by
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using RootPro.RootProCAD;
using RootPro.RootProCAD.Command;
using Xunit;

namespace RCAddInMeasureCS.Tests {
	/// <summary>
	/// スタブの CAD 本体にアドインを読み込み、起動と同じ手順で動かすテスト
	/// </summary>
	public sealed class MeasureLengthTests : IDisposable {
		private Host host = new Host();
		private ApplicationEntryPoint addIn;

		public MeasureLengthTests() {
			// LoadAddIn creates the first [AddIn] type in the DLL, gives it the window handle and
			// CommandManager, and calls FinishInitialization; the registration test expects
			// commands to exist right after this.
			addIn = host.LoadAddIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RCAddInMeasureCS.dll"));
		}

		public void Dispose() {
			// Ending the running command first lets its End handlers run before the main window,
			// which owns the dialog, is disposed.
			host.CommandManager.EndCommand();
			host.MainWindow.Dispose();
		}

		/// <summary>
		/// マクロコマンドを実行して図形を順に入力し、結果ダイアログを返す
		/// </summary>
		private Form Measure(params Shape[] shapes) {
			// PickShape writes into the first parameter group of RunningCommand, so this macro
			// must start a command before any shape is picked.
			host.CommandManager.MacroCommands["RCAddInMeasureCS"]();
			foreach (Shape shape in shapes) {
				host.CommandManager.PickShape(shape);
			}
			// Single fails the test when the dialog is missing or more than one owned form is
			// open.
			return host.MainWindow.OwnedForms.Single();
		}

		private static Shape Line(int number, params double[] points) {
			return new LineShape { Number = number, Points = points };
		}

		private static Shape Polyline(int number, params double[] points) {
			return new PolylineShape { Number = number, Points = points };
		}

		/// <summary>
		/// 一覧の各行を「図形|長さ|合計」にする
		/// </summary>
		private static string[] Rows(Form form) {
			// Joins each row's sub-item texts with '|', for example "label|5.00|5.00".
			return ((ListView)form.Controls["listViewResult"]).Items.Cast<ListViewItem>()
				.Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
		}

		private string Label(int number) {
			// Expected labels come from the add-in's own "ShapeLength" resource, formatted with
			// the shape number.
			return string.Format(new ResourceManager("RCAddInMeasureCS.Properties.Resources", addIn.GetType().Assembly).GetString("ShapeLength"), number);
		}

		[Fact]
		public void LoadRegistersCommandsAndUnloadRemovesThem() {
			Command command = host.CommandManager.Commands["RootPro.AddIn.LengthMesureCommand"];
			Assert.Equal(ShapeTypeFilters.Line | ShapeTypeFilters.Polyline, ((ShapeParameterItem)command.GetParameterItemByID(0)).ShapeTypeFilter);
			Assert.True(host.CommandManager.MacroCommands.ContainsKey("RCAddInMeasureCS"));

			// Unloading must remove every command and macro command the load added.
			host.UnloadAddIn(addIn);
			Assert.Empty(host.CommandManager.Commands);
			Assert.Empty(host.CommandManager.MacroCommands);
		}

		[Fact]
		public void PickedShapesAddRowsWithRunningTotalUntilCommandEnds() {
			// The line (0,0)-(3,4) is 5 long, and the polyline (0,0)-(3,0)-(3,4) is 3+4=7, so the
			// running total is 12; by default both are shown with two decimals.
			Form form = Measure(Line(1, 0, 0, 3, 4), Polyline(2, 0, 0, 3, 0, 3, 4));
			Assert.Equal(new[] { Label(1) + "|5.00|5.00", Label(2) + "|7.00|12.00" }, Rows(form));
			// After each pick the parameter is expected to be empty again, so the next shape can
			// be picked.
			Assert.True(((ShapeParameterItem)host.CommandManager.RunningCommand.GetParameterItemByID(0)).IsEmpty);

			host.CommandManager.EndCommand();
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void ChosenDecimalsReformatEveryRow() {
			// The line (0,0)-(1,1) is √2≈1.41421, so the total is 8.41421.
			Form form = Measure(Line(1, 0, 0, 1, 1), Polyline(2, 0, 0, 3, 0, 3, 4));
			ComboBox precision = (ComboBox)form.Controls["comboBoxPrecision"];

			// Index 0 is expected to give no decimals ("1", "8") and index 4 four decimals; every
			// row, totals included, must be rewritten.
			precision.SelectedIndex = 0;
			Assert.Equal(new[] { Label(1) + "|1|1", Label(2) + "|7|8" }, Rows(form));
			precision.SelectedIndex = 4;
			Assert.Equal(new[] { Label(1) + "|1.4142|1.4142", Label(2) + "|7.0000|8.4142" }, Rows(form));
		}

		[Fact]
		public void CopyPutsSelectedRowsOnClipboardByButtonAndCtrlC() {
			Form form = Measure(Line(1, 0, 0, 3, 4), Polyline(2, 0, 0, 3, 0, 3, 4), Line(3, 0, 0, 0, 1));
			ListView list = (ListView)form.Controls["listViewResult"];
			Button copy = (Button)form.Controls["buttonCopy"];

			// The "before" sentinel shows that Copy with no rows selected leaves the clipboard
			// unchanged.
			Clipboard.SetText("before");
			copy.PerformClick();
			Assert.Equal("before", Clipboard.GetText());

			list.Items[1].Selected = true;
			list.Items[2].Selected = true;
			copy.PerformClick();
			// Only the selected rows are copied, tab-separated and each ending in "\n"; row 3's
			// total is 12+1=13.
			Assert.Equal(Label(2) + "\t7.00\t12.00\n" + Label(3) + "\t1.00\t13.00\n", Clipboard.GetText());

			Clipboard.SetText("before");
			// OnKeyDown is protected, so reflection is used to send Ctrl+C; resetting the
			// clipboard first proves that the key path wrote it.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new KeyEventArgs(Keys.Control | Keys.C) });
			Assert.Equal(Label(2) + "\t7.00\t12.00\n" + Label(3) + "\t1.00\t13.00\n", Clipboard.GetText());
		}

		[Fact]
		public void CloseButtonClosesDialog() {
			Form form = Measure(Line(1, 0, 0, 3, 4));
			((Button)form.Controls["buttonClose"]).PerformClick();
			Assert.True(form.IsDisposed);
		}
	}
}
