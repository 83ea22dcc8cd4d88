/*
 * A fixed-size settings dialog that builds four labelled text boxes and fills them from the
 * settings opString, opTab, time_ts and time_oc. Clicking OK writes all four back and saves them;
 * Cancel closes the dialog without touching the settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FlexOrder.Properties;

namespace FlexOrder
{
	/// <summary>
	/// 設定：opString（通貨ペア）、opTab（起動時のタブ）、time_ts（レート更新秒）、time_oc（注文一覧更新秒）
	/// </summary>
	public class opForm : Form
	{
		private TextBox textBox1 = new TextBox();
		private TextBox textBox2 = new TextBox();
		private TextBox textBox3 = new TextBox();
		private TextBox textBox4 = new TextBox();
		private Button okButton = new Button();
		private Button cancelButton = new Button();

		public opForm()
		{
			string[] labels = { "通貨ペア（例 USD/JPY）", "起動時のタブ（0:注文一覧 1:建玉一覧 2:一括注文）", "レート更新間隔（秒）", "注文一覧の自動更新間隔（秒）" };
			TextBox[] boxes = { textBox1, textBox2, textBox3, textBox4 };
			// Each row sits 30 pixels below the previous one, with the box 3 pixels above its
			// label so the text lines up; for example, row 2 puts the label at y 78 and the box at
			// y 75.
			for (int i = 0; i < boxes.Length; i++)
			{
				Label label = new Label();
				label.AutoSize = true;
				label.Location = new Point(15, 18 + i * 30);
				label.Text = labels[i];
				boxes[i].Location = new Point(300, 15 + i * 30);
				// The names textBox1 to textBox4 let callers find the boxes in Controls by name.
				boxes[i].Name = "textBox" + (i + 1);
				boxes[i].Size = new Size(100, 19);
				Controls.Add(label);
				Controls.Add(boxes[i]);
			}
			// Values are kept as text in both directions, and this dialog does no conversion or
			// range check.
			textBox1.Text = Settings.Default.opString;
			textBox2.Text = Settings.Default.opTab;
			textBox3.Text = Settings.Default.time_ts;
			textBox4.Text = Settings.Default.time_oc;
			// The OK button runs okButton_Click before the dialog closes, so the values are saved
			// by the time ShowDialog returns; the Cancel button closes the dialog with nothing
			// written.
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(220, 140);
			okButton.Text = "OK";
			okButton.Click += new EventHandler(okButton_Click);
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(310, 140);
			cancelButton.Text = "キャンセル";
			AcceptButton = okButton;
			CancelButton = cancelButton;
			ClientSize = new Size(420, 180);
			Controls.AddRange(new Control[] { okButton, cancelButton });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "設定";
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			Settings.Default.opString = textBox1.Text;
			Settings.Default.opTab = textBox2.Text;
			Settings.Default.time_ts = textBox3.Text;
			Settings.Default.time_oc = textBox4.Text;
			Settings.Default.Save();
		}
	}
}
