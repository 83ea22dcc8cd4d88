/*
 * Places, lists and cancels FX orders through a web service at baseUrl, building each request's
 * query string from grid rows and form controls and reading each XML reply with XmlSerializer.
 * Every request is an empty-bodied POST that carries the shared cookie container cc. Before it,
 * Login1_2 and Login3_5 run with the textBox1 and textBox2 values, either in the method itself or
 * in the handler that calls it. button3_Click passes checked dataGridView3 rows to
 * nariyukiSinkiOrder or tsujoSinkiOrder, which append their results to the shared ikkatsuMessage
 * field; the handler then shows that field and empties it. allDeleteButton_Click fetches the order
 * list and passes each order number to chumonDelete, which fills allDeleteMessage the same way. A
 * UriFormatException, WebException, SocketException or InvalidOperationException writes a status
 * line to textBox6 and turns rateTimer off instead of propagating.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

namespace FlexOrder
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Sends one market order for pair tPair and appends a one-line result to ikkatsuMessage.
        /// nowRate and slp go into the gnp and slp parameters as given. button3_Click passes empty
        /// strings for both, so both parameters reach the service with no value.
        /// </summary>
        private void nariyukiSinkiOrder(string tPair, string baibai, string tanni, string nowRate,string slp)
        {
            try
            {
                // Both login steps run again for every order sent this way, even when
                // button3_Click has already run them before its loop.
                Login1_2(textBox1.Text);
                Login3_5(textBox1.Text, textBox2.Text);
                // tukaPt ends as the 1-based position in arrayTsukaPair of the last entry equal to
                // tPair. For example, a pair stored third gives 3. A pair that is not in the array
                // leaves tukaPt at 0, and the request is still sent with tkt=0.
                int tukaPt = 0;
                int arrayPt = 1;
                foreach (string pairName in arrayTsukaPair)
                {
                    if (tPair == pairName)
                    {
                        tukaPt = arrayPt;
                    }
                    arrayPt++;
                }
                // The service takes the side as "0" or "1". Any value other than the two
                // characters checked here is sent unchanged.
                if (baibai == "買")
                {
                    baibai = "0";
                }
                else if (baibai == "売")
                {
                    baibai = "1";
                }
                // All order data goes into the query string exactly as passed, with no escaping.
                // That is why the POST below has a zero-length body.
                string sinkiUrl = baseUrl + "/ws/fx/nariyukiChumon.do" + "?tkt=" + tukaPt + "&bbt=" + baibai + "&thn=" + tanni + "&gnp=" + nowRate + "&slp=" + slp;
                HttpWebRequest sinki = (HttpWebRequest)WebRequest.Create(sinkiUrl);
                sinki.UserAgent = "FlexOrder";
                sinki.Method = "POST";
                sinki.CookieContainer = cc;
                sinki.ContentType = "application/x-www-form-urlencoded";
                sinki.ContentLength = 0;
                HttpWebResponse sinkiResponse = (HttpWebResponse)sinki.GetResponse();
                Stream IsinkiChumonResponse = sinkiResponse.GetResponseStream();
                XmlSerializer sinkiSerializer = new XmlSerializer(typeof(nariyukiChumonResponse));
                nariyukiChumonResponse sinkiObject;
                using (sinkiResponse) sinkiObject = (nariyukiChumonResponse)sinkiSerializer.Deserialize(IsinkiChumonResponse); // 読み取りが失敗しても応答を閉じて接続を解放（Mono は閉じるまで接続を保持する）
                string responseStatus = sinkiObject.responseStatus;
                string message = sinkiObject.message;
                string yakujoRate = sinkiObject.yakujoRate;
                // The position number from the reply is kept in the form field ocoBango. Each
                // successful market order overwrites it, so after a batch it holds the number from
                // the last one.
                ocoBango = sinkiObject.tategyokuBango;
                // The side is turned back into its character so that the result line shows what
                // the grid showed. Input that was never mapped stays as it was.
                if (baibai == "0")
                {
                    baibai = "買";
                }
                else if (baibai == "1")
                {
                    baibai = "売";
                }
                // The line is only collected here. button3_Click shows all collected lines in one
                // message box after its loop and then clears the field.
                ikkatsuMessage = ikkatsuMessage + tPair + " " + baibai + " " + tanni + "単位 約定レート" + yakujoRate + " " + responseStatus + " " + message + System.Environment.NewLine;
            }
            catch (UriFormatException)
            {
                // WebRequest.Create throws UriFormatException when the built string is not a valid
                // absolute URI, so this case is reported as a login problem rather than a network
                // one.
                textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
                rateTimer.Enabled = false;
            }
            catch (WebException wex)
            {
                // GetResponse throws WebException both for failed connections and for HTTP error
                // statuses. The single trailing letter in each message shows which handler ran.
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
                rateTimer.Enabled = false;
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
                rateTimer.Enabled = false;
            }
            catch (InvalidOperationException ipex)
            {
                // XmlSerializer.Deserialize reports malformed or unexpected XML as
                // InvalidOperationException, so a reply that does not fit the response class ends
                // here.
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
                rateTimer.Enabled = false;
            }
        }
        /// <summary>
        /// Sends one limit or stop order and appends a result line to ikkatsuMessage. Unlike the
        /// market order, it does not log in itself and relies on the login done by button3_Click
        /// before its loop. kigen and nichiji are passed through as the dat and ykd parameters.
        /// </summary>
        private void tsujoSinkiOrder(string tPair, string baibai, string rate, string joken, string tanni, string kigen, string nichiji)
        {
            try
            {
                // Same pair-to-position lookup as in nariyukiSinkiOrder: 1-based, the last match
                // wins, and 0 when there is no match.
                int tukaPt = 0;
                int arrayPt = 1;
                foreach (string pairName in arrayTsukaPair)
                {
                    if (tPair == pairName)
                    {
                        tukaPt = arrayPt;
                    }
                    arrayPt++;
                }
                if (baibai == "買")
                {
                    baibai = "0";
                }
                else if (baibai == "売")
                {
                    baibai = "1";
                }
                // Maps the condition to the service code: "指値" becomes "1" and "逆指値" becomes "2".
                // button3_Click only calls this method for rows holding one of these two, so the
                // pass-through case does not arise from there.
                if (joken == "指値")
                {
                    joken = "1";
                }
                else if (joken == "逆指値")
                {
                    joken = "2";
                }
                // When kigen is "2", nichiji is the empty date cell, so ykd is sent with no value.
                // "3" is always paired with a non-empty ykd, the same pairing that
                // ocoKessaiChumonOrder uses.
                string sinkiUrl = baseUrl + "/ws/fx/tsujoChumon.do" + "?tkt=" + tukaPt + "&bbt=" + baibai + "&crp=" + rate + "&sjt=" + joken + "&thn=" + tanni + "&dat=" + kigen + "&ykd=" + nichiji;
                HttpWebRequest sinki = (HttpWebRequest)WebRequest.Create(sinkiUrl);
                sinki.UserAgent = "FlexOrder";
                sinki.Method = "POST";
                sinki.CookieContainer = cc;
                sinki.ContentType = "application/x-www-form-urlencoded";
                sinki.ContentLength = 0;
                HttpWebResponse sinkiResponse = (HttpWebResponse)sinki.GetResponse();
                Stream IsinkiResponse = sinkiResponse.GetResponseStream();
                XmlSerializer sinkiSerializer = new XmlSerializer(typeof(tsujoChumonResponse));
                tsujoChumonResponse sinkiObject;
                using (sinkiResponse) sinkiObject = (tsujoChumonResponse)sinkiSerializer.Deserialize(IsinkiResponse); // 読み取りが失敗しても応答を閉じて接続を解放（Mono は閉じるまで接続を保持する）
                string responseStatus = sinkiObject.responseStatus;
                string message = sinkiObject.message;
                if (baibai == "0")
                {
                    baibai = "買";
                }
                else if (baibai == "1")
                {
                    baibai = "売";
                }
                // This reply is not read for a fill rate, so the line carries only pair, side,
                // units, status and message.
                ikkatsuMessage = ikkatsuMessage + " " + tPair + " " + baibai + " " + tanni + "単位 " + responseStatus + " " + message + System.Environment.NewLine;
            }
            catch (UriFormatException)
            {
                textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
                rateTimer.Enabled = false;
            }
            catch (WebException wex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
                rateTimer.Enabled = false;
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
                rateTimer.Enabled = false;
            }
            catch (InvalidOperationException ipex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
                rateTimer.Enabled = false;
            }
        }
        /// <summary>
        /// Sends one market order for the single position whose number is chumonBango and whose
        /// quantity is tanni, using index 0 of the tga array. The rate and slp arguments do not go
        /// into the request. The result line is keyed by the position number rather than the pair.
        /// </summary>
        private void nariyukiHensaiOrder(string chumonBango, string tanni, string rate, string slp)
        {
            try
            {
                Login1_2(textBox1.Text);
                Login3_5(textBox1.Text, textBox2.Text);
                // Only one tga entry is built, so each call handles exactly one position number.
                string hensaiUrl = baseUrl + "/ws/fx/nariyukiKessaiChumon.do" + "?&tga[0].tgk=" + chumonBango + "&tga[0].thn=" + tanni;
                HttpWebRequest hensai = (HttpWebRequest)WebRequest.Create(hensaiUrl);
                hensai.UserAgent = "FlexOrder";
                hensai.Method = "POST";
                hensai.CookieContainer = cc;
                hensai.ContentType = "application/x-www-form-urlencoded";
                hensai.ContentLength = 0;
                HttpWebResponse hensaiResponse = (HttpWebResponse)hensai.GetResponse();
                Stream IhensaiResponse = hensaiResponse.GetResponseStream();
                XmlSerializer hensaiSerializer = new XmlSerializer(typeof(nariyukiKessaiChumonResponse));
                nariyukiKessaiChumonResponse hensaiObject;
                using (hensaiResponse) hensaiObject = (nariyukiKessaiChumonResponse)hensaiSerializer.Deserialize(IhensaiResponse); // 読み取りが失敗しても応答を閉じて接続を解放（Mono は閉じるまで接続を保持する）
                string responseStatus = hensaiObject.responseStatus;
                string message = hensaiObject.message;
                ikkatsuMessage = ikkatsuMessage + "建玉番号 " + chumonBango + " " + tanni + "単位 " + responseStatus + " " + message + System.Environment.NewLine;
            }
            catch (UriFormatException)
            {
                textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
                rateTimer.Enabled = false;
            }
            catch (WebException wex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
                rateTimer.Enabled = false;
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
                rateTimer.Enabled = false;
            }
            catch (InvalidOperationException ipex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
                rateTimer.Enabled = false;
            }
        }
        /// <summary>
        /// Sends an OCO order for position tBango with quantity tanni, a limit rate sRate and a
        /// stop rate gRate. The expiry comes from dateTimePicker2 and comboBox5 when checkBox6 is
        /// checked. The result goes to ikkatsuMessage in one of two wordings, chosen by whether the
        /// service answered "OK".
        /// </summary>
        private void ocoKessaiChumonOrder(string tBango, string tanni, string sRate,string gRate)
        {
            try
            {
                Login1_2(textBox1.Text);
                Login3_5(textBox1.Text, textBox2.Text);
                // The expiry is built from the picker value's string form: the first ten
                // characters are taken, the slashes are removed and the comboBox5 text is
                // appended. For example, a value that starts "yyyy/MM/dd" becomes "yyyyMMdd"
                // followed by that text. A string shorter than ten characters makes Substring
                // throw ArgumentOutOfRangeException, which none of the handlers below catch.
                string timeLimit = Convert.ToString(dateTimePicker2.Value);
                timeLimit = timeLimit.Substring(0, 10);
                timeLimit = timeLimit.Replace("/", "");
                string selectedTime = Convert.ToString(comboBox5.SelectedItem);
                timeLimit = timeLimit + selectedTime;
                string ocoUrl="";
                // With checkBox6 unchecked the order is sent with dat=2 and no ykd, so the expiry
                // built above is not used. Checked, it is sent with dat=3 and the built value as
                // ykd.
                if (!checkBox6.Checked)
                {
                    ocoUrl = baseUrl + "/ws/fx/ocoKessaiChumon.do" + "?tga[0].tgk=" + tBango + "&tga[0].thn=" + tanni + "&srp=" + sRate + "&grp=" + gRate + "&dat=2";
                }
                else
                {
                    ocoUrl = baseUrl + "/ws/fx/ocoKessaiChumon.do" + "?tga[0].tgk=" + tBango + "&tga[0].thn=" + tanni + "&srp=" + sRate + "&grp=" + gRate + "&dat=3&ykd=" + timeLimit;
                }
                HttpWebRequest ocoRequest = (HttpWebRequest)WebRequest.Create(ocoUrl);
                ocoRequest.UserAgent = "FlexOrder";
                ocoRequest.Method = "POST";
                ocoRequest.CookieContainer = cc;
                ocoRequest.ContentType = "application/x-www-form-urlencoded";
                ocoRequest.ContentLength = 0;
                HttpWebResponse ocoResponse = (HttpWebResponse)ocoRequest.GetResponse();
                Stream IocoResponse = ocoResponse.GetResponseStream();
                XmlSerializer ocoSerializer = new XmlSerializer(typeof(ocoKessaiChumonResponse));
                ocoKessaiChumonResponse ocoObject;
                using (ocoResponse) ocoObject = (ocoKessaiChumonResponse)ocoSerializer.Deserialize(IocoResponse); // 読み取りが失敗しても応答を閉じて接続を解放（Mono は閉じるまで接続を保持する）
                string responseStatus = ocoObject.responseStatus;
                string message = ocoObject.message;
                // Only the exact status "OK" produces the detailed line with both rates. Any other
                // status appends the service message followed by a fixed failure notice.
                if (responseStatus == "OK")
                {
                    ikkatsuMessage = ikkatsuMessage + "建玉番号" + tBango + " 単位数 " + tanni + " の注文につき 指値" + sRate + " 逆指値 " + gRate + " で" + message + System.Environment.NewLine;
                }
                else
                {
                    ikkatsuMessage = ikkatsuMessage + message +" OCO注文（決済）は正しく実行されませんでした";
                }
            }
            catch (UriFormatException)
            {
                textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
                rateTimer.Enabled = false;
            }
            catch (WebException wex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
                rateTimer.Enabled = false;
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
                rateTimer.Enabled = false;
            }
            catch (InvalidOperationException ipex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
                rateTimer.Enabled = false;
            }
        }
        //注文履歴ボタン処理
        private void ChumonListButton_Click(object sender, EventArgs e)
        {
            // Fetches the current order list, fills dataGridView2 with one row per order and
            // highlights some rows. It logs in first on every call. The chumonListButtonClicked
            // flag controls only the tab switch and the summary text in textBox6; the grid is
            // rebuilt either way.
            try
            {
                //Loginメソッド実行
                Login1_2(textBox1.Text);
                Login3_5(textBox1.Text, textBox2.Text);
                // When the flag is false, the tab stays where it is and the status box stays
                // empty, because it is cleared on the next line.
                if (chumonListButtonClicked)
                {
                    tabControl1.SelectedIndex = 0;
                }
                textBox6.Text = "";
                // The grid is emptied before the request, so a failed fetch leaves it empty and
                // shows only the textBox6 status.
                dataGridView2.Rows.Clear();
                string chumonUrl = baseUrl + "/ws/fx/chumonList.do?cms=1";
                HttpWebRequest chumon = (HttpWebRequest)WebRequest.Create(chumonUrl);
                chumon.UserAgent = "FlexOrder";
                chumon.Method = "POST";
                chumon.CookieContainer = cc;
                chumon.ContentType = "application/x-www-form-urlencoded";
                chumon.ContentLength = 0;
                HttpWebResponse chumonResponse = (HttpWebResponse)chumon.GetResponse();
                Stream IchumonResponse = chumonResponse.GetResponseStream();
                XmlSerializer serializerChumon = new XmlSerializer(typeof(chumonListResponse));
                chumonListResponse responseDataChumon;
                using (chumonResponse) responseDataChumon = (chumonListResponse)serializerChumon.Deserialize(IchumonResponse); // 読み取りが失敗しても応答を閉じて接続を解放（Mono は閉じるまで接続を保持する）
                // i walks the list items and j walks the orders inside the current item.
                int i = 0;
                int j = 0;
                if (responseDataChumon.chumonListItem.Length == 0 && chumonListButtonClicked)
                {
                    textBox6.Text = "注文履歴はありません。" + System.Environment.NewLine;
                }
                else if (0 < responseDataChumon.chumonListItem.Length)
                {
                    while (i < responseDataChumon.chumonListItem.Length)
                    {
                        // Each list item can hold several orders, as in IFD or OCO groups. j is
                        // reset after each item, so the inner loop restarts for the next item.
                        while (j < responseDataChumon.chumonListItem[i].chumon.Length)
                        {
                            string chumonSyurui = "";
                            string baibaiSyurui = "";
                            string chumonHouhou = "";
                            string shikkoJoken = "";
                            string jotai = "";
                            // tsukaPairCode is a 1-based position in arrayTsukaPair, the reverse
                            // of the lookup used when ordering. Code 1 gives the first entry. A
                            // code of 0, or one past the end, throws IndexOutOfRangeException,
                            // which the handlers below do not catch.
                            string TukaPair = arrayTsukaPair[Convert.ToInt32(responseDataChumon.chumonListItem[i].tsukaPair.tsukaPairCode) - 1];
                            if (responseDataChumon.chumonListItem[i].chumon[j].torihiki == "0")
                            {
                                chumonSyurui = "新規";
                            }
                            else
                            {
                                chumonSyurui = "決済";
                            }
                            if (responseDataChumon.chumonListItem[i].chumon[j].baibai == "0")
                            {
                                baibaiSyurui = "買";
                            }
                            else
                            {
                                baibaiSyurui = "売";
                            }
                            // The order type is stored once per list item, so every order in an
                            // IFD or OCO group gets the same label. A code other than 0 to 3
                            // leaves the label empty.
                            if (responseDataChumon.chumonListItem[i].chumonType == "0")
                            {
                                chumonHouhou = "通常";
                            }
                            else if (responseDataChumon.chumonListItem[i].chumonType == "1")
                            {
                                chumonHouhou = "IFD";
                            }
                            else if (responseDataChumon.chumonListItem[i].chumonType == "2")
                            {
                                chumonHouhou = "OCO";
                            }
                            else if (responseDataChumon.chumonListItem[i].chumonType == "3")
                            {
                                chumonHouhou = "IFD-OCO";
                            }
                            // Any execution code other than 0, 1 or 2 leaves the condition cell
                            // empty.
                            if (responseDataChumon.chumonListItem[i].chumon[j].shikko == "0")
                            {
                                shikkoJoken = "成行";
                            }
                            else if (responseDataChumon.chumonListItem[i].chumon[j].shikko == "1")
                            {
                                shikkoJoken = "指値";
                            }
                            else if (responseDataChumon.chumonListItem[i].chumon[j].shikko == "2")
                            {
                                shikkoJoken = "逆指値";
                            }
                            // Codes 1, 2 and 4 each get their own status text. Every other value,
                            // including a missing one, shows as "受付済".
                            if (responseDataChumon.chumonListItem[i].chumon[j].fuseiritsuRiyu == "1")
                            {
                                jotai = "当社";
                            }
                            else if (responseDataChumon.chumonListItem[i].chumon[j].fuseiritsuRiyu == "2")
                            {
                                jotai = "期限切れ";
                            }
                            else if (responseDataChumon.chumonListItem[i].chumon[j].fuseiritsuRiyu == "4")
                            {
                                jotai = "自動（システム）";
                            }
                            else
                            {
                                jotai = "受付済";
                            }
                            // The cell order fixes the column indices read later: index 2 holds
                            // the order type and index 7 holds the execution condition.
                            dataGridView2.Rows.Add(
                                responseDataChumon.chumonListItem[i].chumon[j].chumonBango,
                                TukaPair,
                                chumonHouhou,
                                chumonSyurui,
                                baibaiSyurui,
                                responseDataChumon.chumonListItem[i].chumon[j].hatchuSuryo,
                                responseDataChumon.chumonListItem[i].chumon[j].chumonRate,
                                shikkoJoken,
                                responseDataChumon.chumonListItem[i].chumon[j].hatchuNichiji,
                                responseDataChumon.chumonListItem[i].chumon[j].yukoNichiji,
                                jotai
                            );
                            j++;
                        }
                        i++;
                        j = 0;
                    }
                }
                // This text replaces whatever the earlier empty-list branch wrote. The count is
                // the number of list items, not orders. For example, one OCO group holding two
                // orders plus one single order gives 2.
                if (responseDataChumon.chumonListItem.Length > 0 && chumonListButtonClicked)
                {
                    textBox6.Text = responseDataChumon.chumonListItem.Length + "件の注文があります" + System.Environment.NewLine;
                }
                else if (chumonListButtonClicked)
                {
                    textBox6.Text = "注文履歴はありません" + System.Environment.NewLine;
                }
                // Rows whose condition is "逆指値" and whose type is "通常" get an orange background.
                // Stop orders that belong to IFD or OCO groups keep the default colour.
                for (int k = 0; k < dataGridView2.RowCount; k++)
                {
                    if (Convert.ToString(dataGridView2.Rows[k].Cells[7].Value) == "逆指値")
                    {
                        if (Convert.ToString(dataGridView2.Rows[k].Cells[2].Value) == "通常")
                        {
                            dataGridView2.Rows[k].DefaultCellStyle.BackColor = System.Drawing.Color.Orange;
                        }
                        
                    }
                }
            }
            catch (UriFormatException)
            {
                textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
                rateTimer.Enabled = false;
            }
            catch (WebException wex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
                rateTimer.Enabled = false;
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
                rateTimer.Enabled = false;
            }
            catch (InvalidOperationException ipex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
                rateTimer.Enabled = false;
            }
        }
        /// <summary>
        /// After OK is confirmed, logs in once and sends an order for each checked row of
        /// dataGridView3. The columns are read as: 0 check, 1 pair, 2 side, 3 rate, 4 condition, 5
        /// units, 6 expiry. Cancel does nothing.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("チェックがついている注文の一括発注を実行する場合はOKをクリックしてください", "確認", MessageBoxButtons.OKCancel);
            if (result == DialogResult.OK)
            {
                Login1_2(textBox1.Text);
                Login3_5(textBox1.Text, textBox2.Text);
                textBox6.Text = "";
                // The loop stops one short of RowCount, so the grid's last row is never read.
                for (int i = 0; i < dataGridView3.RowCount - 1; i++)
                {
                    // "成行" rows go to the market order without a rate. Checked rows with "指値" or
                    // "逆指値" go to tsujoSinkiOrder. Checked rows with any other condition are
                    // skipped and add no result line.
                    if (Convert.ToBoolean(dataGridView3.Rows[i].Cells[0].Value) && Convert.ToString(dataGridView3.Rows[i].Cells[4].Value) == "成行")
                    {
                        nariyukiSinkiOrder(Convert.ToString(dataGridView3.Rows[i].Cells[1].Value), Convert.ToString(dataGridView3.Rows[i].Cells[2].Value), Convert.ToString(dataGridView3.Rows[i].Cells[5].Value), "", "");
                    }
                    else if (Convert.ToBoolean(dataGridView3.Rows[i].Cells[0].Value))
                    {
                        if (Convert.ToString(dataGridView3.Rows[i].Cells[4].Value) == "指値" || Convert.ToString(dataGridView3.Rows[i].Cells[4].Value) == "逆指値")
                        {
                            string kigen = "";
                            // An empty expiry cell selects code "2". Any text in it selects "3"
                            // and is sent as the expiry value.
                            if (Convert.ToString(dataGridView3.Rows[i].Cells[6].Value) == "")
                            {
                                kigen = "2";
                            }
                            else
                            {
                                kigen = "3";
                            }
                            tsujoSinkiOrder(Convert.ToString(dataGridView3.Rows[i].Cells[1].Value), Convert.ToString(dataGridView3.Rows[i].Cells[2].Value), Convert.ToString(dataGridView3.Rows[i].Cells[3].Value), Convert.ToString(dataGridView3.Rows[i].Cells[4].Value), Convert.ToString(dataGridView3.Rows[i].Cells[5].Value), kigen, Convert.ToString(dataGridView3.Rows[i].Cells[6].Value));
                        }
                    }
                }
                // The message stays empty when nothing was checked, and also when every checked
                // row ended in a caught exception. Only the first shows the "not checked" notice;
                // the failure stays in textBox6, which was cleared before the loop.
                if (ikkatsuMessage == "" && textBox6.Text == "")
                {
                    MessageBox.Show("チェックが入っていません。");
                }
                else if (ikkatsuMessage != "")
                {
                    MessageBox.Show(ikkatsuMessage);
                }
                // The field is emptied whether or not a box was shown, so the next batch starts
                // with no lines.
                ikkatsuMessage = "";
            }
        }
        /// <summary>
        /// The expiry controls can only be enabled while comboBox1 is off index 0. At index 0 the
        /// box is forced back to unchecked. Checking it also resets comboBox2 to "00" each time.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (comboBox1.SelectedIndex != 0)
            {
                if (checkBox1.Checked)
                {
                    dateTimePicker1.Enabled = true;
                    comboBox2.Enabled = true;
                    comboBox2.Text = "00";
                    label8.Enabled = true;
                }
                else
                {
                    dateTimePicker1.Enabled = false;
                    comboBox2.Enabled = false;
                    label8.Enabled = false;
                }
            }
            else
            {
                // Setting Checked to false while it is already false raises no further change
                // event, so this does not loop.
                checkBox1.Checked = false;
            }
        }
        /// <summary>
        /// Application.Exit closes all of the application's forms and ends its message loop.
        /// </summary>
        private void 終了XToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        private void バージョン情報ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // ShowDialog keeps this form blocked until the version dialog closes.
            verForm newForm = new verForm();
            newForm.ShowDialog();
        }

        private void 設定OToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the settings dialog as modal, so the main form waits until it closes.
            opForm newForm = new opForm();
            newForm.ShowDialog();
        }

        /// <summary>
        /// Index 0 disables and clears the rate entry in textBox12 together with all expiry
        /// controls. Any other index enables them and checks checkBox1.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBox1.SelectedIndex == 0)
            {
                textBox12.Enabled = false;
                // Changing checkBox1.Checked raises its CheckedChanged event before the lines
                // below run. When that event runs checkBox1_CheckedChanged, the handler sees the
                // new comboBox1 index.
                checkBox1.Checked = false;
                checkBox1.Enabled = false;
                dateTimePicker1.Enabled = false;
                comboBox2.Enabled = false;
                label8.Enabled = false;
                textBox12.Text = "";
            }
            else
            {
                textBox12.Enabled = true;
                // Checking the box here is what brings comboBox2 back to "00" when
                // checkBox1_CheckedChanged handles the change.
                checkBox1.Checked = true;
                checkBox1.Enabled = true;
                dateTimePicker1.Enabled = true;
                comboBox2.Enabled = true;
                label8.Enabled = true;
            }
        }

        /// <summary>
        /// After OK is confirmed, logs in, fetches the same order list as ChumonListButton_Click
        /// and cancels every order in it, one request per order number.
        /// </summary>
        private void allDeleteButton_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("全注文取消を実行する場合はOKをクリックしてください", "確認", MessageBoxButtons.OKCancel);
            if (result == DialogResult.OK)
            {
                try
                {
                    Login1_2(textBox1.Text);
                    Login3_5(textBox1.Text, textBox2.Text);
                    // The list request matches the one in ChumonListButton_Click, so every order
                    // shown there is a candidate for cancellation here.
                    string chumonUrl = baseUrl + "/ws/fx/chumonList.do?cms=1";
                    HttpWebRequest chumon = (HttpWebRequest)WebRequest.Create(chumonUrl);
                    chumon.UserAgent = "FlexOrder";
                    chumon.Method = "POST";
                    chumon.CookieContainer = cc;
                    chumon.ContentType = "application/x-www-form-urlencoded";
                    chumon.ContentLength = 0;
                    HttpWebResponse chumonResponse = (HttpWebResponse)chumon.GetResponse();
                    Stream IchumonResponse = chumonResponse.GetResponseStream();
                    XmlSerializer serializerChumon = new XmlSerializer(typeof(chumonListResponse));
                    chumonListResponse responseDataChumon;
                    using (chumonResponse) responseDataChumon = (chumonListResponse)serializerChumon.Deserialize(IchumonResponse); // 読み取りが失敗しても応答を閉じて接続を解放（Mono は閉じるまで接続を保持する）
                    int i = 0;
                    int j = 0;
                    while (i < responseDataChumon.chumonListItem.Length)
                    {
                        while (j < responseDataChumon.chumonListItem[i].chumon.Length)
                        {
                            // chumonDelete catches its own failures, so one failed cancellation
                            // does not stop the loop over the rest.
                            chumonDelete(responseDataChumon.chumonListItem[i].chumon[j].chumonBango);
                            // The one-second pause follows each order of items at even positions
                            // only. For example, with three single-order items it runs after items
                            // 0 and 2, two seconds in total. The sleep runs on the thread that
                            // handles the click, so the form does not respond while it waits.
                            if (i % 2 == 0)
                            {
                                Thread.Sleep(1000);
                            }
                            j++;
                        }
                        i++;
                        j = 0;
                    }
                    // allDeleteMessage is filled only by chumonDelete calls that succeed. It is
                    // empty when the list had no orders, and also when every cancel failed; then
                    // the failure stays in textBox6.
                    if (allDeleteMessage != "")
                    {
                        MessageBox.Show(allDeleteMessage);
                        allDeleteMessage = "";
                    }
                    else if (responseDataChumon.chumonListItem.Length == 0)
                    {
                        MessageBox.Show("取消可能な注文履歴はありません。");
                    }
                }
                catch (UriFormatException)
                {
                    textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
                    rateTimer.Enabled = false;
                }
                catch (WebException wex)
                {
                    textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
                    rateTimer.Enabled = false;
                }
                catch (System.Net.Sockets.SocketException sex)
                {
                    textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
                    rateTimer.Enabled = false;
                }
                catch (InvalidOperationException ipex)
                {
                    textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
                    rateTimer.Enabled = false;
                }
            }
        }
        //注文取消
        private void chumonDelete(string cn)
        {
            // Cancels one order by number and appends the result to allDeleteMessage. It does not
            // log in itself and relies on the login done by allDeleteButton_Click.
            try
            {
                // Each call switches to the first tab and clears textBox6, textBox3 and the order
                // grid. After a full cancellation the grid stays empty until the list is fetched
                // again.
                textBox6.Text = "";
                tabControl1.SelectedIndex = 0;
                dataGridView2.Rows.Clear();
                textBox3.Text = "";
                string torikeshiUrl = baseUrl + "/ws/fx/chumonTorikeshi.do" + "?cmk=" + cn;
                HttpWebRequest torikeshiRequest = (HttpWebRequest)WebRequest.Create(torikeshiUrl);
                torikeshiRequest.UserAgent = "FlexOrder";
                torikeshiRequest.Method = "POST";
                torikeshiRequest.CookieContainer = cc;
                torikeshiRequest.ContentType = "application/x-www-form-urlencoded";
                torikeshiRequest.ContentLength = 0;
                HttpWebResponse torikeshiResponse = (HttpWebResponse)torikeshiRequest.GetResponse();
                Stream Itorikeshi = torikeshiResponse.GetResponseStream();
                XmlSerializer torikeshiSerializer = new XmlSerializer(typeof(chumonTorikeshiResponse));
                chumonTorikeshiResponse torikeshiObject;
                using (torikeshiResponse) torikeshiObject = (chumonTorikeshiResponse)torikeshiSerializer.Deserialize(Itorikeshi); // 読み取りが失敗しても応答を閉じて接続を解放（Mono は閉じるまで接続を保持する）
                string resStatus = torikeshiObject.responseStatus;
                string meReport = torikeshiObject.message;
                // allDeleteButton_Click shows this field and then clears it once every order has
                // been handled.
                allDeleteMessage = allDeleteMessage + "注文番号：" + cn + " " + resStatus + " " + meReport + System.Environment.NewLine;
            }
            catch (UriFormatException)
            {
                // Since each call starts by clearing textBox6, a failure message stays visible
                // only until the next cancellation in the same run starts.
                textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
                rateTimer.Enabled = false;
            }
            catch (WebException wex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
                rateTimer.Enabled = false;
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
                rateTimer.Enabled = false;
            }
            catch (InvalidOperationException ipex)
            {
                textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
                rateTimer.Enabled = false;
            }
        }
    }

}
