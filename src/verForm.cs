/*
 * A fixed-size About dialog that shows the product name and version read through Application. Its
 * single OK button closes it by setting DialogResult.OK, and Enter does the same through
 * AcceptButton.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FlexOrder
{
	/// <summary>
	/// バージョン情報：製品名とバージョン、OK ボタン
	/// </summary>
	public class verForm : Form
	{
		private Label label1 = new Label();
		private Button okButton = new Button();

		public verForm()
		{
			label1.AutoSize = true;
			label1.Location = new Point(20, 20);
			label1.Text = Application.ProductName + "  バージョン " + Application.ProductVersion;
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(120, 60);
			okButton.Text = "OK";
			AcceptButton = okButton;
			ClientSize = new Size(320, 100);
			Controls.AddRange(new Control[] { label1, okButton });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "バージョン情報";
		}
	}
}
