/*
 * Shows a modeless list of measured lengths, one row per shape, with a running total. Each row
 * keeps its exact length as a double in the Tag of its second subitem. The displayed texts are
 * always formatted from those stored doubles, so changing the precision reformats every row
 * without compounding rounding. The precision combo's selected index is used directly as the
 * number of decimal places. Selected rows are copied as tab-separated text, either with the copy
 * button or with Ctrl+C in the list.
 */
using System;
using System.Windows.Forms;
using RCAddInMeasureCS.Properties;

namespace RCAddInMeasureCS {
	public class FormResult : Form {
		/// <summary>
		/// 必要なデザイナー変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private ListView listViewResult;
		private ComboBox comboBoxPrecision;
		private Button buttonCopy;
		private Button buttonClose;
		private Label label1;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FormResult() {
			InitializeComponent();

			// list view 用のカラムを作る
			listViewResult.Columns.Add(Resources.ListColumn1);
			listViewResult.Columns.Add(Resources.ListColumn2);
			listViewResult.Columns.Add(Resources.ListColumn3);
			listViewResult.Columns[0].Width = 120;
			listViewResult.Columns[1].Width = 120;
			listViewResult.Columns[2].Width = 120;

			// Index 2 sets the default to two decimal places. This also raises
			// SelectedIndexChanged, which changes nothing yet because the list is still empty.
			comboBoxPrecision.SelectedIndex = 2;
		}

		/// <summary>
		/// 結果を追加する
		/// </summary>
		/// <param name="key"></param>
		/// <param name="result"></param>
		public int AddResult(String key, double result) {
			// The total is rebuilt from the stored doubles of all existing rows, not from the
			// rounded text. For example, stored 1.234 and 2.5 plus a new 0.75 give 4.484, shown at
			// precision 2 as "4.48".
			double total = 0;
			foreach (ListViewItem item in listViewResult.Items) {
				total += (double)item.SubItems[1].Tag;
			}
			total += result;

			// 浮動小数点数から文字列への変換の精度を設定する
			int precision = comboBoxPrecision.SelectedIndex;
			// Index 2 gives the format "F2". The combo has nine items, so the precision ranges
			// from 0 to 8.
			string resultText = string.Format("{0:F" + precision.ToString() + "}", result);
			string totalText = string.Format("{0:F" + precision.ToString() + "}", total);

			// リストビューに結果を追加する
			ListViewItem item1 = listViewResult.Items.Add(key);
			item1.SubItems.Add(resultText);
			item1.SubItems.Add(totalText);
			// Only this method sets the Tag, so the double casts at 285 and 333 require every row
			// to be added through AddResult.
			item1.SubItems[1].Tag = result;
			return item1.Index;
		}

		/// <summary>
		/// 「コピー」ボタンを押した時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonCopy_Click(object sender, EventArgs e) {
			CopyResultData();
		}

		/// <summary>
		/// 「閉じる」ボタンを押した時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonClose_Click(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// コンボボックスの選択が変更された時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void comboBoxPrecision_SelectedIndexChanged(object sender, EventArgs e) {
			// The running total is summed again in list order, so each row's third column shows
			// the total up to and including that row.
			double total = 0;

			// 浮動小数点数から文字列への変換の精度を設定する
			int precision = comboBoxPrecision.SelectedIndex;

			// リストビューのすべての行
			foreach (ListViewItem item in listViewResult.Items) {
				double result = (double)item.SubItems[1].Tag;
				total += result;

				// 文字列に変換
				string resultText = string.Format("{0:F" + precision.ToString() + "}", result);
				string totalText = string.Format("{0:F" + precision.ToString() + "}", total);

				// ダイアログに反映
				item.SubItems[1].Text = resultText;
				item.SubItems[2].Text = totalText;
			}
		}

		///// <summary>
		///// 結果をコピーする
		///// </summary>
		private void CopyResultData() {
			// リストが選択されていなければ何もしない
			if (listViewResult.SelectedItems.Count == 0) {
				// When no row is selected, the clipboard is left unchanged.
				return;
			}

			// コピー内容を文字列に格納する
			string copyText = "";
			foreach (ListViewItem item in listViewResult.SelectedItems) {
				string itemText = "";
				// Each selected row becomes its displayed key, length and total joined by tabs and
				// ending in "\n", for example "K\t12.50\t30.00\n". The copied text therefore uses
				// the current rounding.
				for (int i = 0; i < item.SubItems.Count; i++) {
					if (itemText.Length > 0) {
						itemText += "\t";
					}
					itemText += item.SubItems[i].Text;
				}
				itemText += "\n";
				copyText += itemText;
			}

			// クリップボードに格納する
			Clipboard.SetText(copyText);
		}

		/// <summary>
		/// キーが押されたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listViewResult_KeyDown(object sender, KeyEventArgs e) {
			// Ctrl+C in the list does the same copy as the copy button.
			if (e.Control && (e.KeyCode == Keys.C)) {
				CopyResultData();
			}
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormResult));
			listViewResult = new ListView();
			comboBoxPrecision = new ComboBox();
			buttonCopy = new Button();
			buttonClose = new Button();
			label1 = new Label();
			SuspendLayout();
			// 
			// listViewResult
			// 
			resources.ApplyResources(listViewResult, "listViewResult");
			listViewResult.FullRowSelect = true;
			listViewResult.Name = "listViewResult";
			listViewResult.UseCompatibleStateImageBehavior = false;
			listViewResult.View = View.Details;
			listViewResult.KeyDown += listViewResult_KeyDown;
			// 
			// comboBoxPrecision
			// 
			resources.ApplyResources(comboBoxPrecision, "comboBoxPrecision");
			comboBoxPrecision.DropDownHeight = 140;
			comboBoxPrecision.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxPrecision.FormattingEnabled = true;
			comboBoxPrecision.Items.AddRange(new object[] { resources.GetString("comboBoxPrecision.Items"), resources.GetString("comboBoxPrecision.Items1"), resources.GetString("comboBoxPrecision.Items2"), resources.GetString("comboBoxPrecision.Items3"), resources.GetString("comboBoxPrecision.Items4"), resources.GetString("comboBoxPrecision.Items5"), resources.GetString("comboBoxPrecision.Items6"), resources.GetString("comboBoxPrecision.Items7"), resources.GetString("comboBoxPrecision.Items8") });
			comboBoxPrecision.Name = "comboBoxPrecision";
			comboBoxPrecision.SelectedIndexChanged += comboBoxPrecision_SelectedIndexChanged;
			// 
			// buttonCopy
			// 
			resources.ApplyResources(buttonCopy, "buttonCopy");
			buttonCopy.Name = "buttonCopy";
			buttonCopy.UseVisualStyleBackColor = true;
			buttonCopy.Click += buttonCopy_Click;
			// 
			// buttonClose
			// 
			resources.ApplyResources(buttonClose, "buttonClose");
			buttonClose.Name = "buttonClose";
			buttonClose.UseVisualStyleBackColor = true;
			buttonClose.Click += buttonClose_Click;
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// FormResult
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.None;
			Controls.Add(label1);
			Controls.Add(buttonClose);
			Controls.Add(buttonCopy);
			Controls.Add(comboBoxPrecision);
			Controls.Add(listViewResult);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormResult";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
