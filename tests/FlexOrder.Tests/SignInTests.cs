/*
 * Sign-in and data scenarios, each with its own stub: a rejected login, loading the pair lists,
 * the rate display, the silent order-list refresh, the position list and the loss of the service.
 * Any setting a test changes is set back in finally, because all tests share one settings object.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace FlexOrder.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInLoadsPairsAndWrongPasswordShowsServiceMessage()
        {
            using (Harness h = new Harness())
            {
                // A wrong password leaves the pair list empty and shows the service's message in
                // textBox6; the order-list button still answers with its empty message.
                h.Login("wrong");
                Assert.Equal("IDまたはパスワードが正しくありません。", h.Get<TextBox>("textBox6").Text);
                Assert.Empty(h.Get<ComboBox>("comboBox4").Items);
                h.Get<Button>("ChumonListButton").PerformClick();
                Assert.Equal("注文履歴はありません" + Environment.NewLine, h.Get<TextBox>("textBox6").Text);

                h.Login();
                ComboBox pair = h.Get<ComboBox>("comboBox4");
                // Ten pairs fill both comboBox4 and the pair column of the bulk grid. With
                // opString empty, USD/JPY is picked, and index 9 of arrayTsukaPair is EUR/USD.
                Assert.Equal(10, pair.Items.Count);
                Assert.Equal("USD/JPY", pair.SelectedItem);
                Assert.Equal("EUR/USD", h.Get<string[]>("arrayTsukaPair")[9]);
                Assert.Equal(10, ((DataGridViewComboBoxColumn)h.Get<DataGridView>("dataGridView3").Columns[1]).Items.Count);
                try
                {
                    // A non-empty opString chooses the pair at the next login.
                    Harness.Settings["opString"] = "ZAR/JPY";
                    h.Login();
                    Assert.Equal("ZAR/JPY", pair.SelectedItem);
                }
                finally
                {
                    Harness.Settings["opString"] = "";
                }
            }
        }

        [Fact]
        public void DataUpdateShowsBidAndAskOfChosenPair()
        {
            using (Harness h = new Harness())
            {
                h.Login();
                h.Get<ComboBox>("comboBox4").SelectedItem = "ZAR/JPY";
                h.Get<Button>("StartButton").PerformClick();
                // StartButton starts the rate updates, and WaitFor pumps messages until button2,
                // the ask, shows a value. For ZAR/JPY the bid lies between 8 and 9, and the ask is
                // 0.03 above it.
                Harness.WaitFor(() => h.Get<Button>("button2").Text != "");
                double bid = double.Parse(h.Get<Button>("button1").Text), ask = double.Parse(h.Get<Button>("button2").Text);
                Assert.InRange(bid, 8.0, 9.0);
                Assert.Equal(0.03, ask - bid, 6);
                Assert.Equal(h.Get<string>("sAsk"), h.Get<Button>("button2").Text);
            }
        }

        [Fact]
        public void RatesRefreshOrderListSilentlyEveryTimeOcSeconds()
        {
            using (Harness h = new Harness())
            {
                try
                {
                    // Setting time_oc to 1 makes the order list refresh every second while rates
                    // run.
                    Harness.Settings["time_oc"] = "1";
                    h.Login();
                    h.Invoke("tsujoSinkiOrder", "USD/JPY", "買", "140", "指値", "1", "2", "");
                    h.Get<TabControl>("tabControl1").SelectedIndex = 2;
                    h.Get<Button>("StartButton").PerformClick();
                    // The refresh fills dataGridView2 without leaving tab 2 and without writing to
                    // textBox6, unlike pressing the button, yet it still sets
                    // chumonListButtonClicked.
                    Harness.WaitFor(() => h.Get<DataGridView>("dataGridView2").RowCount == 1);
                    Assert.Equal(1, h.Get<DataGridView>("dataGridView2").RowCount);
                    Assert.Equal(2, h.Get<TabControl>("tabControl1").SelectedIndex);
                    Assert.Equal("", h.Get<TextBox>("textBox6").Text);
                    Assert.True(h.Get<bool>("chumonListButtonClicked"));
                }
                finally
                {
                    Harness.Settings["time_oc"] = "";
                }
            }
        }

        [Fact]
        public void PositionListShowsPositionsHeldByService()
        {
            using (Harness h = new Harness())
            {
                h.Login();
                h.Get<Button>("OrderedListButton").PerformClick();
                Assert.Equal("建玉はありません", h.Get<TextBox>("textBox6").Text);

                // A 2-unit ZAR/JPY sale shows as 200000 in column 4 with 0 under orders, and
                // listing positions switches to tab 1.
                h.Invoke("nariyukiSinkiOrder", "ZAR/JPY", "売", "2", "", "");
                h.Get<Button>("OrderedListButton").PerformClick();
                Assert.Equal("1件の建玉があります", h.Get<TextBox>("textBox6").Text);
                DataGridViewRow row = h.Get<DataGridView>("dataGridView1").Rows[0];
                Assert.Equal(new object[] { h.Get<string>("ocoBango"), "ZAR/JPY", "売", "200000", "0" },
                    new[] { row.Cells[0].Value, row.Cells[1].Value, row.Cells[3].Value, row.Cells[4].Value, row.Cells[5].Value });
                Assert.Equal(1, h.Get<TabControl>("tabControl1").SelectedIndex);
            }
        }

        [Fact]
        public void StoppedServerShowsWebErrorAndStopsRates()
        {
            using (Harness h = new Harness())
            {
                h.Login();
                h.Get<Button>("StartButton").PerformClick();
                Assert.True(h.Get<Timer>("rateTimer").Enabled);
                // Killing the stub makes the next rate request fail; the form then stops
                // rateTimer, and textBox6 ends with (w).
                h.StopServer();
                Harness.WaitFor(() => !h.Get<Timer>("rateTimer").Enabled);
                Assert.False(h.Get<Timer>("rateTimer").Enabled);
                Assert.EndsWith("(w)", h.Get<TextBox>("textBox6").Text);
            }
        }
    }
}
