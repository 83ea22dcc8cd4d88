/*
 * Window-state tests that run Form1 without the stub. They check the controls and defaults at
 * start, how check boxes, radio buttons and comboBox1 enable, clear or uncheck one another, and
 * the settings dialog reached from the menu. The last test writes opTab through the dialog, so its
 * finally block saves the empty value back for later runs.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FlexOrder.Tests
{
    public class WindowTests
    {
        [Fact]
        public void WindowOpensWithControlsInStartState()
        {
            using (Harness h = new Harness(false))
            {
                Assert.True(h.Form.Visible);
                foreach (string name in new[] { "LoginButton", "StartButton", "LogoutButton", "button1", "button2", "comboBox4", "OrderedListButton", "ChumonListButton", "button3", "button4", "allDeleteButton", "tabControl1" })
                    Assert.True(h.Get<Control>(name).Visible, name);
                // At start: new-order mode (radioButton5), 1 lot within 1 to 100, slippage and OCO
                // controls off, the first order type, and no rate timer. The three grids have 11,
                // 10 and 7 columns.
                Assert.True(h.Get<RadioButton>("radioButton5").Checked);
                NumericUpDown lots = h.Get<NumericUpDown>("numericUpDown1");
                Assert.Equal(new[] { 1m, 1m, 100m }, new[] { lots.Value, lots.Minimum, lots.Maximum });
                Assert.False(h.Get<NumericUpDown>("numericUpDown2").Enabled);
                Assert.False(h.Get<GroupBox>("groupBox2").Enabled);
                Assert.Equal(0, h.Get<ComboBox>("comboBox1").SelectedIndex);
                Assert.False(h.Get<Timer>("rateTimer").Enabled);
                Assert.Equal("dataGridView2:11 dataGridView1:10 dataGridView3:7",
                    string.Join(" ", new[] { "dataGridView2", "dataGridView1", "dataGridView3" }.Select(g => g + ":" + h.Get<DataGridView>(g).ColumnCount)));
            }
        }
    

        [Fact]
        public void StateTogglesHold()
        {
            using (Harness h = new Harness(false))
            {
                // Settle mode disables the lot count; going back to new-order mode re-enables it
                // and clears the position number in textBox7.
                h.Get<TextBox>("textBox7").Text = "1001";
                h.Get<RadioButton>("radioButton6").Checked = true;
                Assert.False(h.Get<NumericUpDown>("numericUpDown1").Enabled);
                h.Get<RadioButton>("radioButton5").Checked = true;
                Assert.True(h.Get<NumericUpDown>("numericUpDown1").Enabled);
                Assert.Equal("", h.Get<TextBox>("textBox7").Text);

                NumericUpDown pips = h.Get<NumericUpDown>("numericUpDown2");
                h.Get<CheckBox>("checkBox2").Checked = true;
                pips.Value = 5;
                // Unchecking checkBox2 disables numericUpDown2 and resets its 5 to 0.
                h.Get<CheckBox>("checkBox2").Checked = false;
                Assert.False(pips.Enabled);
                Assert.Equal(0, pips.Value);

                // checkBox4 sets textBox3 to 0 and disables it, while enabling textBox11.
                h.Get<CheckBox>("checkBox4").Checked = true;
                Assert.Equal("0", h.Get<TextBox>("textBox3").Text);
                Assert.True(h.Get<TextBox>("textBox11").Enabled);
                Assert.False(h.Get<TextBox>("textBox3").Enabled);

                // Turning OCO on enables groupBox2 and locks checkBox7, and checkBox6 then enables
                // the hour box at 00. Turning OCO off clears textBox14, unchecks checkBox6 and
                // frees checkBox7 again.
                CheckBox oco = h.Get<CheckBox>("checkBox5");
                oco.Checked = true;
                Assert.True(h.Get<GroupBox>("groupBox2").Enabled);
                Assert.False(h.Get<CheckBox>("checkBox7").Enabled);
                h.Get<CheckBox>("checkBox6").Checked = true;
                Assert.True(h.Get<ComboBox>("comboBox5").Enabled);
                Assert.Equal("00", h.Get<ComboBox>("comboBox5").Text);
                h.Get<TextBox>("textBox14").Text = "150";
                oco.Checked = false;
                Assert.Equal("", h.Get<TextBox>("textBox14").Text);
                Assert.False(h.Get<CheckBox>("checkBox6").Checked);
                Assert.True(h.Get<CheckBox>("checkBox7").Enabled);

                // checkBox7 and OCO exclude each other, and unchecking checkBox7 in settle mode
                // also returns to new-order mode.
                h.Get<CheckBox>("checkBox7").Checked = true;
                Assert.False(oco.Enabled);
                h.Get<RadioButton>("radioButton6").Checked = true;
                h.Get<CheckBox>("checkBox7").Checked = false;
                Assert.True(h.Get<RadioButton>("radioButton5").Checked);
                Assert.True(oco.Enabled);

                // Order type 1 checks checkBox1 and enables textBox12. Order type 0 disables
                // checkBox1, and setting it to checked does not stick.
                ComboBox type = h.Get<ComboBox>("comboBox1");
                type.SelectedIndex = 1;
                Assert.True(h.Get<CheckBox>("checkBox1").Checked);
                Assert.True(h.Get<TextBox>("textBox12").Enabled);
                type.SelectedIndex = 0;
                Assert.False(h.Get<CheckBox>("checkBox1").Enabled);
                h.Get<CheckBox>("checkBox1").Checked = true;
                Assert.False(h.Get<CheckBox>("checkBox1").Checked);
            }
        }

        [Fact]
        public void SettingsAreSavedAndStartTabApplied()
        {
            try
            {
                using (Harness h = new Harness(false))
                {
                    // The menu opens opForm modally. Answering passes it to the callback, which
                    // finds textBox2 by the name opForm gives it and presses OK, so okButton_Click
                    // saves opTab as 2.
                    Harness.Answering(() => h.Get<ToolStripMenuItem>("設定OToolStripMenuItem").PerformClick(), dialog =>
                    {
                        dialog.Controls["textBox2"].Text = "2";
                        ((Form)dialog).AcceptButton.PerformClick();
                    });
                }
                // A new Form1 picks up opTab 2 and starts on tab 2.
                using (Harness h = new Harness(false))
                {
                    Assert.Equal(2, h.Get<TabControl>("tabControl1").SelectedIndex);
                    string shown = null;
                    // The dialog shows the stored 2; typing 1 and pressing Cancel must leave the
                    // stored value alone.
                    Harness.Answering(() => h.Get<ToolStripMenuItem>("設定OToolStripMenuItem").PerformClick(), dialog =>
                    {
                        shown = dialog.Controls["textBox2"].Text;
                        dialog.Controls["textBox2"].Text = "1";
                        ((Form)dialog).CancelButton.PerformClick();
                    });
                    Assert.Equal("2", shown);
                }
                // Reload rereads the stored settings, so reading 2 proves that OK saved and Cancel
                // wrote nothing.
                Harness.Settings.Reload();
                Assert.Equal("2", Harness.Settings["opTab"]);
            }
            finally
            {
                Harness.Settings["opTab"] = "";
                Harness.Settings.Save();
            }
        }
    }
}
