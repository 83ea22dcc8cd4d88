/*
 * Order scenarios against the stub. Each test signs in, drives Form1's buttons, check boxes and
 * grids or calls its order methods directly, then checks the message-box texts gathered by
 * Answering and the position grid (dataGridView1) and order grid (dataGridView2). In these asserts
 * one USD/JPY unit shows as 10000 and two ZAR/JPY units as 200000. The last test replaces the stub
 * with a local listener.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FlexOrder.Tests
{
    public class OrderTests
    {
        static Harness SignedIn()
        {
            Harness h = new Harness();
            h.Login();
            // Runs one rate update by calling the handler directly, without starting rateTimer, so
            // sBid holds a rate the tests can parse.
            h.Invoke("rateTimer_Tick", null, EventArgs.Empty);
            return h;
        }

        static string Cell(Harness h, string grid, int row, int column)
        {
            // Convert.ToString returns an empty string for a null cell, so blank cells compare
            // equal to "".
            return Convert.ToString(h.Get<DataGridView>(grid).Rows[row].Cells[column].Value);
        }

        [Fact]
        public void OneClickBuyWithOcoOpensPositionAndExitPair()
        {
            using (Harness h = SignedIn())
            {
                double bid = double.Parse(h.Get<string>("sBid"));
                // With OCO checked, textBox14 takes the limit at bid + 1 and textBox15 the stop at
                // bid - 1. checkBox6 adds an expiry of tomorrow at hour 12, which the order list
                // shows as yyyy/MM/dd 12:00:00.
                h.Get<CheckBox>("checkBox3").Checked = true;
                h.Get<CheckBox>("checkBox5").Checked = true;
                h.Get<TextBox>("textBox14").Text = (bid + 1).ToString("0.000");
                h.Get<TextBox>("textBox15").Text = (bid - 1).ToString("0.000");
                h.Get<CheckBox>("checkBox6").Checked = true;
                h.Get<DateTimePicker>("dateTimePicker2").Value = DateTime.Today.AddDays(1);
                h.Get<ComboBox>("comboBox5").SelectedItem = "12";
                // The first box is the confirmation and the second is the result, which reports
                // both the fill and the exit pair placed on the new position ocoBango.
                List<string> shown = Harness.Answering(() => h.Get<Button>("button2").PerformClick());
                Assert.Equal("ワンクリック注文を実行する場合はOKをクリックしてください", shown[0]);
                Assert.StartsWith("USD/JPY 買 1単位 約定レート", shown[1]);
                Assert.Contains("建玉番号" + h.Get<string>("ocoBango") + " 単位数 1 の注文につき 指値" + (bid + 1).ToString("0.000"), shown[1]);
                Assert.Contains("OCO注文を受け付けました。", shown[1]);

                h.Get<Button>("OrderedListButton").PerformClick();
                // Column 5 of the position list is the amount already under exit orders, here the
                // whole 1 unit, shown as 10000; the exit pair appears as two order rows, limit
                // then stop.
                Assert.Equal("10000", Cell(h, "dataGridView1", 0, 5));
                h.Get<Button>("ChumonListButton").PerformClick();
                Assert.Equal(new[] { "OCO 指値", "OCO 逆指値" }, new[] { 0, 1 }.Select(r => Cell(h, "dataGridView2", r, 2) + " " + Cell(h, "dataGridView2", r, 7)));
                Assert.Equal(DateTime.Today.AddDays(1).ToString("yyyy/MM/dd") + " 12:00:00", Cell(h, "dataGridView2", 0, 9));
            }
        }

        [Fact]
        public void OneClickSellThenCloseInSettleModeAndByZKey()
        {
            using (Harness h = SignedIn())
            {
                h.Get<NumericUpDown>("numericUpDown1").Value = 2;
                // Selling 2 units opens a position, and its number is read from ocoBango for the
                // closes below.
                Assert.StartsWith("USD/JPY 売 2単位 約定レート", Harness.Answering(() => h.Get<Button>("button1").PerformClick())[0]);
                string position = h.Get<string>("ocoBango");

                // radioButton6 switches to settle mode, where button2 closes textBox9 units of
                // position textBox7 instead of opening one; closing 1 of 2 units leaves 10000 in
                // column 4.
                h.Get<RadioButton>("radioButton6").Checked = true;
                h.Get<TextBox>("textBox7").Text = position;
                h.Get<TextBox>("textBox9").Text = "1";
                Assert.StartsWith("建玉番号 " + position + " 1単位 OK", Harness.Answering(() => h.Get<Button>("button2").PerformClick())[0]);
                h.Get<Button>("OrderedListButton").PerformClick();
                Assert.Equal("10000", Cell(h, "dataGridView1", 0, 4));

                h.Get<CheckBox>("checkBox7").Checked = true;
                // With checkBox7 on, the Z key passed to ProcessCmdKey closes the remaining unit
                // with a single box and no confirmation before it.
                Message message = new Message();
                List<string> shown = Harness.Answering(() => h.Invoke("ProcessCmdKey", message, Keys.Z));
                Assert.StartsWith("建玉番号 " + position + " 1単位 OK", shown.Single());
                h.Get<Button>("OrderedListButton").PerformClick();
                Assert.Equal("建玉はありません", h.Get<TextBox>("textBox6").Text);
            }
        }

        [Fact]
        public void CloseAllClosesWhatEachPositionHoldsFreeOfOrders()
        {
            using (Harness h = SignedIn())
            {
                // Two USD/JPY units with an exit pair on one of them, plus three ZAR/JPY units
                // with none. ikkatsuMessage is emptied so the result text holds only what button4
                // reports.
                h.Invoke("nariyukiSinkiOrder", "USD/JPY", "買", "2", "", "");
                string usd = h.Get<string>("ocoBango");
                double bid = double.Parse(h.Get<string>("sBid"));
                h.Invoke("ocoKessaiChumonOrder", usd, "1", (bid + 1).ToString(), (bid - 1).ToString());
                h.Invoke("nariyukiSinkiOrder", "ZAR/JPY", "売", "3", "", "");
                string zar = h.Get<string>("ocoBango");
                h.Set("ikkatsuMessage", "");

                List<string> shown = Harness.Answering(() => h.Get<Button>("button4").PerformClick());
                // Only units free of orders are closed: 1 USD/JPY unit and all 3 ZAR/JPY units.
                // That leaves the USD/JPY position at 10000 held and 10000 under orders.
                Assert.Contains("建玉番号 " + usd + " 1単位 OK", shown[1]);
                Assert.Contains("建玉番号 " + zar + " 3単位 OK", shown[1]);
                h.Get<Button>("OrderedListButton").PerformClick();
                Assert.Equal(2, h.Get<DataGridView>("dataGridView1").RowCount);
                Assert.Equal(usd + " 10000 10000", Cell(h, "dataGridView1", 0, 0) + " " + Cell(h, "dataGridView1", 0, 4) + " " + Cell(h, "dataGridView1", 0, 5));
            }
        }

        [Fact]
        public void BulkSendSendsCheckedRowsByTypeAndExpiry()
        {
            using (Harness h = SignedIn())
            {
                DataGridView grid = h.Get<DataGridView>("dataGridView3");
                string tomorrow = DateTime.Today.AddDays(1).ToString("yyyyMMdd") + "09";
                // The cells are: send check, pair, side, price, order type, units, and expiry as
                // date digits plus hour. The unchecked row and the row without a type are skipped,
                // so three lines come back.
                grid.Rows.Add(true, "USD/JPY", "買", "", "成行", "1", "");
                grid.Rows.Add(true, "EUR/JPY", "売", "170", "指値", "2", "");
                grid.Rows.Add(false, "GBP/JPY", "買", "", "成行", "1", "");
                grid.Rows.Add(true, "GBP/JPY", "買", "200", "逆指値", "1", tomorrow);
                grid.Rows.Add(true, "AUD/JPY", "買", "90", null, "1", "");
                string[] lines = Harness.Answering(() => h.Get<Button>("button3").PerformClick())[1].Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("USD/JPY 買 1単位 約定レート", lines[0]);
                // Lines after the first begin with a space. Market rows report a fill, and limit
                // and stop rows report an accepted order.
                Assert.Equal(" EUR/JPY 売 2単位 OK 注文を受け付けました。", lines[1]);
                Assert.Equal(" GBP/JPY 買 1単位 OK 注文を受け付けました。", lines[2]);
                h.Get<Button>("ChumonListButton").PerformClick();
                // The limit row has no expiry and shows blank; the stop row's hour 09 becomes
                // 09:00:00.
                Assert.Equal("", Cell(h, "dataGridView2", 0, 9));
                Assert.Equal(DateTime.Today.AddDays(1).ToString("yyyy/MM/dd") + " 09:00:00", Cell(h, "dataGridView2", 1, 9));

                // With no row checked, the second box reports that nothing is checked.
                foreach (DataGridViewRow row in grid.Rows)
                    row.Cells[0].Value = false;
                Assert.Equal("チェックが入っていません。", Harness.Answering(() => h.Get<Button>("button3").PerformClick())[1]);
            }
        }

        static void PlaceOrders(Harness h)
        {
            // Leaves four order rows: a plain stop buy at 140, a plain limit sell at 160, and the
            // exit pair on a new 1-unit position.
            h.Invoke("tsujoSinkiOrder", "USD/JPY", "買", "140", "逆指値", "1", "2", "");
            h.Invoke("tsujoSinkiOrder", "USD/JPY", "売", "160", "指値", "1", "2", "");
            h.Invoke("nariyukiSinkiOrder", "USD/JPY", "買", "1", "", "");
            double bid = double.Parse(h.Get<string>("sBid"));
            h.Invoke("ocoKessaiChumonOrder", h.Get<string>("ocoBango"), "1", (bid + 1).ToString(), (bid - 1).ToString());
            h.Set("ikkatsuMessage", "");
        }

        [Fact]
        public void OrderListTintsPlainStopsOnly()
        {
            using (Harness h = SignedIn())
            {
                PlaceOrders(h);
                h.Get<Button>("ChumonListButton").PerformClick();
                // The list counts the exit pair as one order, so four rows give the count 3.
                Assert.Equal("3件の注文があります" + Environment.NewLine, h.Get<TextBox>("textBox6").Text);
                DataGridView grid = h.Get<DataGridView>("dataGridView2");
                // Only the plain stop row is tinted orange; the OCO stop is not.
                Assert.Equal(new[] { "通常 逆指値 True", "通常 指値 False", "OCO 指値 False", "OCO 逆指値 False" },
                    grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value + " " + r.Cells[7].Value + " " + (r.DefaultCellStyle.BackColor == Color.Orange)));
            }
        }

        [Fact]
        public void CancelAllEmptiesOrderList()
        {
            using (Harness h = SignedIn())
            {
                PlaceOrders(h);
                string result = Harness.Answering(() => h.Get<Button>("allDeleteButton").PerformClick())[1];
                // Each of the four rows is cancelled on its own and gets its own order-number line
                // containing OK. After that no orders remain, and column 5 of the position drops
                // to 0.
                Assert.Equal(4, result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Count(l => l.StartsWith("注文番号：") && l.Contains(" OK ")));
                h.Get<Button>("ChumonListButton").PerformClick();
                Assert.Equal("注文履歴はありません" + Environment.NewLine, h.Get<TextBox>("textBox6").Text);
                h.Get<Button>("OrderedListButton").PerformClick();
                Assert.Equal("0", Cell(h, "dataGridView1", 0, 5));
            }
        }

        [Fact]
        public void SlippageReachesServiceAndRefusedOcoIsReported()
        {
            using (Harness h = SignedIn())
            {
                // checkBox2 with numericUpDown2 set to 1 sends a 1-pip slippage limit. sBid is
                // overwritten with 140.000 before sending, and the service's refusal appears in
                // the box as NG.
                h.Get<CheckBox>("checkBox2").Checked = true;
                h.Get<NumericUpDown>("numericUpDown2").Value = 1;
                h.Set("sBid", "140.000");
                string shown = Harness.Answering(() => h.Get<Button>("button1").PerformClick())[0];
                Assert.Contains(" NG スリッページ1pipsを超えたため約定しませんでした。", shown);

                h.Get<CheckBox>("checkBox2").Checked = false;
                // textBox17 and textBox16 take 200 and 100 as the OCO prices for this order. The
                // service rejects them, and the box ends with the notice that the OCO close was
                // not carried out.
                h.Get<CheckBox>("checkBox5").Checked = true;
                h.Get<TextBox>("textBox17").Text = "200";
                h.Get<TextBox>("textBox16").Text = "100";
                shown = Harness.Answering(() => h.Get<Button>("button1").PerformClick())[0];
                Assert.EndsWith("で指定してください。 OCO注文（決済）は正しく実行されませんでした", shown);
            }
        }

        [Fact]
        public void BulkSendGoesOnAfterAnswersThatAreNotTheServiceXml()
        {
            // A local HttpListener answers every request with a large HTML page instead of the
            // service XML. Its thread ends when page.Close makes GetContext throw.
            string url = "http://localhost:" + Harness.FreePort() + "/";
            HttpListener page = new HttpListener();
            page.Prefixes.Add(url);
            page.Start();
            new Thread(() =>
            {
                byte[] html = Encoding.UTF8.GetBytes("<html><body>" + new string('x', 100000) + "</body></html>");
                try
                {
                    while (true)
                    {
                        HttpListenerContext answer = page.GetContext();
                        answer.Response.OutputStream.Write(html, 0, html.Length);
                        answer.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            using (Harness h = new Harness(false))
            {
                Harness.Settings["baseUrl"] = url.TrimEnd('/');
                DataGridView grid = h.Get<DataGridView>("dataGridView3");
                // Three requests go out in a row, so an answer left unread that held its
                // connection would stall the later ones and break the 20-second bound.
                for (int i = 0; i < 3; i++)
                    grid.Rows.Add(true, "USD/JPY", "買", "", "成行", "1", "");
                DateTime start = DateTime.Now;
                Harness.Answering(() => h.Get<Button>("button3").PerformClick());
                Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(20), "an unread answer held its connection");
                Assert.EndsWith("(i)", h.Get<TextBox>("textBox6").Text);
            }
            page.Close();
        }
    }
}
