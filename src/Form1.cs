/*
 * A Windows Forms trading client that calls a web service with HTTP POST requests and reads each
 * XML reply into the response classes at the end of the class. Most actions begin with Login1_2
 * and then Login3_5. The first creates a new cookie container and reads baseUrl, and the second
 * authenticates, so postRequest then sends the data call in that fresh session. Login fills
 * arrayTsukaPair with pair names indexed by pair code minus one. Several later steps depend on
 * that: the currency combo box, the rate lookup and the position grid. The rate timer polls bid
 * and ask into the two order buttons and triggers the order-list refresh every time_oc seconds.
 * Order buttons and keyboard shortcuts end by showing ikkatsuMessage and then clearing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;
using FlexOrder.Properties;
using System.Web;

namespace FlexOrder
{
	/// <summary>
	/// Form1 の概要の説明です。
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Checks whether any fill has chumonNo as its order number, and returns the answer as the
		/// string "true" or "false" rather than a bool. Before the request it logs in again, so the
		/// call runs in a new session. Every caught failure writes a tagged message to textBox6 and
		/// returns "false". Unlike the other handlers, these catch blocks leave rateTimer running.
		/// </summary>
		private string yakujoList(string chumonNo)
		{
			try
			{
					// Login1_2 replaces cc and sets baseUrl, so it must run before the URL below
					// is built and before the request reuses cc.
					Login1_2(textBox1.Text);
					Login3_5(textBox1.Text, textBox2.Text);
					// Cleared first, so a message left in textBox6 afterwards comes only from this
					// call.
					textBox6.Text = "";

					string url;
					url = baseUrl + "/ws/fx/yakujoList.do" + "?yfd=" + "20080724";
					HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
					webReq.UserAgent = "FlexOrder";
					webReq.Method = "POST";
					webReq.CookieContainer= cc;
					webReq.ContentType = "application/x-www-form-urlencoded";
					webReq.ContentLength = 0;   // POST送信するデータの長さ
					HttpWebResponse res;
					res = (HttpWebResponse)webReq.GetResponse();      
					Stream resStream = res.GetResponseStream();
					XmlSerializer serializer =
                    new XmlSerializer(typeof(yakujoListResponse));

					yakujoListResponse result;
					using (res) result = (yakujoListResponse) serializer.Deserialize(resStream); // 読み取りが失敗しても応答を閉じて接続を解放（Mono は閉じるまで接続を保持する）

					// i is declared outside the loop so that, after the loop, it still tells how
					// many items were scanned.
					int i = 0;

					// If the response has no yakujoList element, yakujoListItem stays null and is
					// read as an empty list.
					for (; result.yakujoListItem != null && i < result.yakujoListItem.Length; i++)
					{
						if (chumonNo == result.yakujoListItem[i].chumonBango)
						{
							return "true";
						}
					}


					// The loop only ends without a return when nothing matched, and i then equals
					// the item count. For example, 3 fills with no match leave i = 3, so the
					// method returns "false" without a message. An absent or empty list leaves i =
					// 0, which shows the no-positions message.
					if (i > 0)
						return "false";
					else
					{
						textBox6.Text = "建玉はありません";
						return "false";
					}
				}
				
				catch ( UriFormatException)
			{
				// The letter at the end of each message tells which exception produced it: l for
				// UriFormatException, w for WebException, s for SocketException and i for
				// InvalidOperationException. The same letters appear in every handler in this
				// form.
				textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
				return "false";
				
			}
				catch ( WebException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
				return "false";
			}
				catch ( SocketException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
				return "false";
			}
				catch (InvalidOperationException)
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
				return "false";
			}
		}
		// 接続先、Cookie、通貨ペア名（添字は通貨ペアコード - 1）
		private string baseUrl;
		/// <summary>
		/// Shared by every request, and replaced on each Login1_2, so earlier session cookies are
		/// dropped.
		/// </summary>
		private CookieContainer cc;
		/// <summary>
		/// Stays empty until LoginButton_Click fills it. With pair codes 1, 2 and 3, the names land
		/// in slots 0, 1 and 2.
		/// </summary>
		private string[] arrayTsukaPair = new string[0];
		// 直前の新規注文で建った建玉番号（OCO決済注文に使う）
		private string ocoBango;
		/// <summary>
		/// Shown in a message box and reset to "" after each one-click order and after the bulk
		/// settlement in button4_Click.
		/// </summary>
		private string ikkatsuMessage = "";
		private string allDeleteMessage = "";
		// 注文一覧ボタンのクリックか（自動更新の間だけ false）
		private bool chumonListButtonClicked = true;
		/// <summary>
		/// Set just before each one-click order: the value of numericUpDown2 when checkBox2 is
		/// checked, otherwise an empty string.
		/// </summary>
		private string slippage;
		/// <summary>
		/// The latest bid and ask of the selected pair, as text, written by rateTimer_Tick. They
		/// stay null until the first successful tick.
		/// </summary>
		private string sBid;
		private string sAsk;
		/// <summary>
		/// Used by the Z shortcut: suryoOne is the position quantity not yet under an order, and
		/// tanniOne is that quantity in trading units.
		/// </summary>
		private int suryoOne;
		private int tanniOne;
		// 注文一覧を最後に自動更新した時刻
		private DateTime chumonListTime = DateTime.Now;

		public Form1()
		{
			InitializeComponent();
		}

		/// <summary>
		/// baseUrl + path に空の POST を送り、応答の XML を type のオブジェクトにして返す。
		/// </summary>
		private object postRequest(string path, Type type)
		{
			// baseUrl and cc must already be set by Login1_2. The body is empty, so every
			// parameter travels in the query string of path.
			HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(baseUrl + path);
			webReq.UserAgent = "FlexOrder";
			webReq.Method = "POST";
			webReq.CookieContainer = cc;
			webReq.ContentType = "application/x-www-form-urlencoded";
			webReq.ContentLength = 0;
			// The using block disposes the response even when deserialization throws.
			// XmlSerializer reports malformed XML as an InvalidOperationException, which every
			// caller catches.
			using (HttpWebResponse res = (HttpWebResponse)webReq.GetResponse())
			{
				return new XmlSerializer(type).Deserialize(res.GetResponseStream());
			}
		}

		//ログイン手順1～2：新しい Cookie でセッションを開始
		private void Login1_2(string id)
		{
			try
			{
				// A new container discards all cookies from the previous session, so each action
				// starts its login from scratch.
				cc = new CookieContainer();
				// Read from settings on every login, so a changed setting takes effect on the next
				// action.
				baseUrl = Settings.Default.baseUrl;
				// The id is URL-encoded so that characters such as & or spaces cannot break the
				// query. The deserialized reply is ignored here; only an exception changes what
				// happens next.
				postRequest("/ws/login.do?id=" + HttpUtility.UrlEncode(id), typeof(loginResponse));
			}
			catch ( UriFormatException)
			{
				textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
				rateTimer.Enabled = false;
			}
			catch ( WebException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
				rateTimer.Enabled = false;
			}
			catch ( SocketException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
				rateTimer.Enabled = false;
			}
			catch (InvalidOperationException)
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
				rateTimer.Enabled = false;
			}
		}

		//ログイン手順3～5：ID/PW で認証し、OK 以外はメッセージを表示
		private bool Login3_5(string id, string pw)
		{
			try
			{
				loginResponse result = (loginResponse)postRequest("/ws/auth.do?id=" + HttpUtility.UrlEncode(id) + "&pw=" + HttpUtility.UrlEncode(pw), typeof(loginResponse));
				// Returns true only for the status "OK". Any other status puts the server's
				// message in textBox6 and falls through to return false. A caught exception also
				// ends at return false, after it stops the timer.
				if (result.responseStatus == "OK")
					return true;
				textBox6.Text = result.message;
			}
			catch ( UriFormatException)
			{
				textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
				rateTimer.Enabled = false;
			}
			catch ( WebException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
				rateTimer.Enabled = false;
			}
			catch ( SocketException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
				rateTimer.Enabled = false;
			}
			catch (InvalidOperationException)
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
				rateTimer.Enabled = false;
			}
			return false;
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			//起動時に表示するタブ
			int tab;
			// opTab must parse as an integer between 0 and TabCount - 1, otherwise the designer's
			// default tab stays. For example, "2" on a form with 4 tabs selects the third tab,
			// while "7" or "x" is ignored.
			if (int.TryParse(Settings.Default.opTab, out tab) && tab >= 0 && tab < tabControl1.TabCount)
				tabControl1.SelectedIndex = tab;
		}

		//レート表示：選択中の通貨ペアの Bid/Ask をボタンに表示し、time_oc 秒ごとに注文一覧を更新
		private void rateTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// No login happens here; the request reuses cc from whichever login ran last,
				// which StartButton_Click performs before it enables the timer.
				rateListResponse result = (rateListResponse)postRequest("/ws/fx/rateList.do", typeof(rateListResponse));
				// A status other than OK only shows the server message, and the loop below still
				// runs.
				if (result.responseStatus != "OK")
					textBox6.Text = result.message;
				foreach (rateListItem item in result.rateListItem)
				{
					// Combo box indexes start at 0 and pair codes start at 1, so SelectedIndex 0
					// matches code "1". The order in LoginButton_Click fills the combo box by
					// code, which keeps these two in step.
					if (Convert.ToInt32(item.tsukaPair.tsukaPairCode) == comboBox4.SelectedIndex + 1)
					{
						sBid = item.bid;
						sAsk = item.ask;
						button1.Text = sBid;
						button2.Text = sAsk;
					}
				}
				int seconds;
				// time_oc must parse as a positive number, otherwise the list never refreshes
				// automatically. For example, with time_oc "30" and a last refresh at 10:00:00,
				// the first tick at or after 10:00:30 triggers the refresh.
				if (int.TryParse(Settings.Default.time_oc, out seconds) && seconds > 0 && DateTime.Now >= chumonListTime.AddSeconds(seconds))
				{
					chumonListTime = DateTime.Now;
					// The flag is lowered only around this call, so ChumonListButton_Click can
					// tell this automatic refresh from a user click.
					chumonListButtonClicked = false;
					ChumonListButton_Click(sender, e);
					chumonListButtonClicked = true;
				}
			}
			catch ( UriFormatException)
			{
				textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
				// Every failure in a tick disables the timer, so polling stops until StartButton
				// is pressed again.
				rateTimer.Enabled = false;
			}
			catch ( WebException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
				rateTimer.Enabled = false;
			}
			catch ( SocketException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
				rateTimer.Enabled = false;
			}
			catch (InvalidOperationException)
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
				rateTimer.Enabled = false;
			}
		}

		#region clicks

		//ログイン：通貨ペア一覧を取得し、通貨ペアの選択肢に入れる
		private void LoginButton_Click(object sender, System.EventArgs e)
		{
			Login1_2(textBox1.Text);
			// Login3_5 has already shown the reason when it returns false, so the handler just
			// returns.
			if (!Login3_5(textBox1.Text, textBox2.Text))
				return;
			try
			{
				tsukaPairListResponse result = (tsukaPairListResponse)postRequest("/ws/fx/tsukaPairList.do", typeof(tsukaPairListResponse));
				if (result.responseStatus != "OK")
				{
					textBox6.Text = result.message;
					return;
				}
				// The array is sized by item count and filled by code minus 1, so the codes are
				// expected to run from 1 to the count. Three pairs with codes 1, 2 and 3 fill
				// slots 0, 1 and 2.
				arrayTsukaPair = new string[result.tsukaPairListItem.Length];
				foreach (tsukaPairListItem item in result.tsukaPairListItem)
					arrayTsukaPair[Convert.ToInt32(item.tsukaPairCode) - 1] = item.tsukaPairName;
				// comboBox4 and column 1 of dataGridView3 get the same names in code order, so an
				// index plus 1 gives back the pair code.
				comboBox4.Items.Clear();
				comboBox4.Items.AddRange(arrayTsukaPair);
				DataGridViewComboBoxColumn pairColumn = (DataGridViewComboBoxColumn)dataGridView3.Columns[1];
				pairColumn.Items.Clear();
				pairColumn.Items.AddRange(arrayTsukaPair);
				// IndexOf returns -1 when the saved opString is not among the pairs, and Math.Max
				// turns that into 0, which selects the first pair.
				comboBox4.SelectedIndex = Math.Max(0, comboBox4.Items.IndexOf(Settings.Default.opString));
				textBox6.Text = "ログインしました。通貨ペア " + comboBox4.SelectedItem + " を選択しました。";
			}
			catch ( UriFormatException)
			{
				textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
				rateTimer.Enabled = false;
			}
			catch ( WebException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
				rateTimer.Enabled = false;
			}
			catch ( SocketException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
				rateTimer.Enabled = false;
			}
			catch (InvalidOperationException)
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
				rateTimer.Enabled = false;
			}
		}

		//データ更新：ログインしてレート表示を開始（間隔は time_ts 秒）
		private void StartButton_Click(object sender, System.EventArgs e)
		{
			Login1_2(textBox1.Text);
			if (Login3_5(textBox1.Text, textBox2.Text))
			{
				int seconds;
				// Converts seconds to milliseconds, so "5" gives 5000. A value that does not
				// parse, or is not positive, keeps the current Interval.
				if (int.TryParse(Settings.Default.time_ts, out seconds) && seconds > 0)
					rateTimer.Interval = seconds * 1000;
				rateTimer.Enabled = true;
				textBox6.Text = "レートの更新を開始しました。";
			}
		}

		//建玉一覧
		private void OrderedListButton_Click(object sender, System.EventArgs e)
		{
			// The grid is switched to and cleared before logging in, so a failed login or request
			// leaves it empty.
			tabControl1.SelectedIndex = 1;
			dataGridView1.Rows.Clear();
			Login1_2(textBox1.Text);
			if (!Login3_5(textBox1.Text, textBox2.Text))
				return;
			try
			{
				tategyokuListResponse result = (tategyokuListResponse)postRequest("/ws/fx/tategyokuList.do", typeof(tategyokuListResponse));
				if (result.responseStatus != "OK")
				{
					textBox6.Text = result.message;
					return;
				}
				foreach (tategyokuListItem item in result.tategyokuListItem)
				{
					// Column order is number, pair, fill time, side, quantity, ordered quantity,
					// then the rate and profit fields. button4_Click and the Z shortcut read
					// columns 0, 1, 3, 4 and 5 back by these positions. baibai "0" shows as 買 and
					// any other value as 売. The pair name comes from arrayTsukaPair, so a login
					// must have filled it first.
					dataGridView1.Rows.Add(item.tategyokuBango, arrayTsukaPair[Convert.ToInt32(item.tsukaPair.tsukaPairCode) - 1], item.yakujoNichiji,
						item.baibai == "0" ? "買" : "売", item.suryo, item.chumonSuryo, item.tategyokuRate, item.hyokaRate, item.ruikeiSwap, item.hyokaSoneki);
				}
				if (result.tategyokuListItem.Length > 0)
					textBox6.Text = result.tategyokuListItem.Length + "件の建玉があります";
				else
					textBox6.Text = "建玉はありません";
			}
			catch ( UriFormatException)
			{
				textBox6.Text = "IDとPWを入力しログインを行ってください。(l)";
				rateTimer.Enabled = false;
			}
			catch ( WebException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(w)";
				rateTimer.Enabled = false;
			}
			catch ( SocketException )
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(s)";
				rateTimer.Enabled = false;
			}
			catch (InvalidOperationException)
			{
				textBox6.Text = "情報を取得できません。ID/PW入力、Webサービス利用設定と通信状態を確認してください。(i)";
				rateTimer.Enabled = false;
			}
		}

		private void LogoutButton_Click(object sender, System.EventArgs e)
		{
			// Exits the whole application; no request is sent to the server.
			Application.Exit();
		}


		//***** ワンクリック新規売り注文ボタン用処理　ここから *****
		private void button1_Click(object sender, System.EventArgs e)
		{
			//発注の際にスリップページの設定を取得
			if (checkBox2.Checked == true)
				slippage = Convert.ToString(numericUpDown2.Value);
			else
				slippage = "";

			// checkBox3 adds an OK/Cancel confirmation; Cancel sends nothing and leaves
			// ikkatsuMessage as it was.
			if (checkBox3.Checked == true)
			{
				DialogResult resultA = MessageBox.Show("ワンクリック注文を実行する場合はOKをクリックしてください",
                                                   "確認",
                                                   MessageBoxButtons.OKCancel);
				
					if (resultA == DialogResult.OK)
					{
						// A new order is sent only in radioButton5 mode and only after a rate has
						// appeared on button1. Otherwise the position number in textBox7 is
						// settled with the quantity in textBox9.
						if (radioButton5.Checked == true && button1.Text != "")
						{
							// Side "1" with the bid rate marks this as the sell button. The grid
							// shows baibai "0" as 買.
							nariyukiSinkiOrder(Convert.ToString(comboBox4.SelectedItem), "1", Convert.ToString(numericUpDown1.Value),sBid,slippage);

							// The OCO settlement goes out right after the new order and uses the
							// same quantity, with textBox17 and textBox16 as its price inputs. It
							// relies on ocoBango, so it must follow nariyukiSinkiOrder.
							if (checkBox5.Checked == true)
							{
								//OCO系決済処理
								ocoKessaiChumonOrder(ocoBango, Convert.ToString(numericUpDown1.Value), textBox17.Text, textBox16.Text);
							}

							// Clearing the settle fields after each order keeps an old position
							// number from being reused by a later settle.
							textBox7.Text = "";
							textBox9.Text = "";
						}
						else
						{
							nariyukiHensaiOrder(textBox7.Text, textBox9.Text, sBid,slippage);

							textBox7.Text = "";
							textBox9.Text = "";
						}

						//エラーメッセージ等がある場合には表示
						MessageBox.Show(ikkatsuMessage);
						// The message box appears even when the text is empty. The reset lets the
						// next action start with no leftover text.
						ikkatsuMessage = "";
					}
			}
			else
			{
				if (radioButton5.Checked == true && button1.Text != "")
				{
					nariyukiSinkiOrder(Convert.ToString(comboBox4.SelectedItem), "1", Convert.ToString(numericUpDown1.Value), sBid,slippage);

					if (checkBox5.Checked == true)
					{
						//OCO系決済処理
						ocoKessaiChumonOrder(ocoBango, Convert.ToString(numericUpDown1.Value), textBox17.Text, textBox16.Text);
					}

					textBox7.Text = "";
					textBox9.Text = "";
				}
				else
				{
					nariyukiHensaiOrder(textBox7.Text, textBox9.Text, sBid,slippage);

					textBox7.Text = "";
					textBox9.Text = "";
				}

				//エラーメッセージ等がある場合には表示
				MessageBox.Show(ikkatsuMessage);
				ikkatsuMessage = "";
			}
		}
		/* ここまで */


		//***** ワンクリック新規買い注文ボタン用処理　ここから *****
		private void button2_Click(object sender, System.EventArgs e)
		{
			//発注の際にスリップページの設定を取得
			if (checkBox2.Checked == true)
				slippage = Convert.ToString(numericUpDown2.Value);
			else
				slippage = "";

			//ワンクリック注文を実行する際の確認チェック
			if (checkBox3.Checked == true)
			{
				// Same flow as button1_Click but for buying: side "0", the ask rate, and textBox14
				// and textBox15 as the OCO price inputs.
				DialogResult resultA = MessageBox.Show("ワンクリック注文を実行する場合はOKをクリックしてください", 
                                                   "確認", 
                                                   MessageBoxButtons.OKCancel);
				
					if (resultA == DialogResult.OK)
					{
						if (radioButton5.Checked == true && button2.Text != "")
						{
							nariyukiSinkiOrder(Convert.ToString(comboBox4.SelectedItem), "0", Convert.ToString(numericUpDown1.Value), sAsk,slippage);

							if (checkBox5.Checked == true)
							{
								//OCO系決済処理
								ocoKessaiChumonOrder(ocoBango, Convert.ToString(numericUpDown1.Value), textBox14.Text, textBox15.Text);
							}
						}
						else
						{
							nariyukiHensaiOrder(textBox7.Text, textBox9.Text, sAsk,slippage);
						}

						//エラーメッセージ等がある場合には表示
						MessageBox.Show(ikkatsuMessage);
						ikkatsuMessage = "";
				}
			}
			else
			{
				if (radioButton5.Checked == true && button2.Text != "")
				{
					nariyukiSinkiOrder(Convert.ToString(comboBox4.SelectedItem), "0", Convert.ToString(numericUpDown1.Value), sAsk,slippage);

					if (checkBox5.Checked == true)
					{
						//OCO系決済処理
						ocoKessaiChumonOrder(ocoBango, Convert.ToString(numericUpDown1.Value), textBox14.Text, textBox15.Text);
					}
				}
				else
				{
					nariyukiHensaiOrder(textBox7.Text, textBox9.Text, sAsk,slippage);
				}

				//エラーメッセージ等がある場合には表示
				MessageBox.Show(ikkatsuMessage);
				ikkatsuMessage = "";
			}
		}
		/* ここまで */


		//***** ワンクリック新規取引操作切替用 ラジオボタン用処理　ここから *****
		private void radioButton5_CheckedChanged(object sender, System.EventArgs e)
		{
			// New-order mode enables both order buttons and the quantity input, and empties the
			// settle fields. Settle mode only disables the quantity input.
			if (radioButton5.Checked == true)
			{
				button1.Enabled = true;
				button2.Enabled = true;
				label19.Enabled = false;
				label22.Enabled = true;
				label23.Enabled = true;
				label25.Enabled = false;
				textBox7.Text = "";
				textBox9.Text = "";
				label24.Enabled = true;
				numericUpDown1.Enabled = true;
			}
			else
			{
				label24.Enabled = false;
				numericUpDown1.Enabled = false;
			}

		}

		private void checkBox2_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBox2.Checked == true)
			{
				numericUpDown2.Enabled = true;
				label26.Enabled = true;
				label27.Enabled = true;
			}
			else
			{
				numericUpDown2.Enabled = false;
				// Unchecking also resets the slippage value to 0. The next order then sends an
				// empty slippage because checkBox2 is off.
				numericUpDown2.Value = 0;
				label26.Enabled = false;
				label27.Enabled = false;
			}
		}
		/* ここまで */



		private void checkBox4_CheckedChanged(object sender, EventArgs e)
		{
			// Switches input between textBox3 and the pair textBox11 and textBox13, writing "0"
			// into whichever side is being disabled.
			if (checkBox4.Checked == true)
			{
				label33.Enabled = true;
				label34.Enabled = true;
				label4.Enabled = false;
				textBox3.Enabled = false;
				textBox3.Text = "0";
				textBox11.Enabled = true;
				textBox13.Enabled = true;
			}
			else
			{
				label33.Enabled = false;
				label34.Enabled = false;
				label4.Enabled = true;
				textBox3.Enabled = true;
				textBox11.Enabled = false;
				textBox13.Enabled = false;
				textBox11.Text = "0";
				textBox13.Text = "0";
			}
		}


		//***** 総合決済ボタンクリック用処理　ここから *****
		private void button4_Click(object sender, EventArgs e)
		{

			DialogResult resultA = MessageBox.Show("全建玉決済を実行する場合はOKをクリックしてください",
			                                       "確認",
			                                       MessageBoxButtons.OKCancel);
			
			if (resultA == DialogResult.OK)
			{
				// PerformClick runs the position-list handler synchronously, so the grid holds
				// fresh positions, from a new login, before the loop reads it.
				OrderedListButton.PerformClick();
				
				// The loop stops before the last row, and a RowCount of 1 is treated as no
				// positions. The last grid row is therefore never read as a position.
				if (dataGridView1.RowCount != 1)
				{

					int i = 0;
					int kessaiSuryo = 0;

					for (; i < dataGridView1.RowCount-1; i++)
					{
						//決済可能建玉数算出
						int suryo = Convert.ToInt32(dataGridView1.Rows[i].Cells[4].Value) - Convert.ToInt32(dataGridView1.Rows[i].Cells[5].Value);
						
						//通貨ペアで単位が100,000は100倍				
						if ((Convert.ToString(dataGridView1.Rows[i].Cells[1].Value) == "ZAR/JPY") || (Convert.ToString(dataGridView1.Rows[i].Cells[1].Value) == "HKD/JPY"))
							kessaiSuryo = suryo / 100000;
						else
							kessaiSuryo = suryo / 10000;

						//成行決済処理
						nariyukiHensaiOrder(Convert.ToString(dataGridView1.Rows[i].Cells[0].Value), Convert.ToString(kessaiSuryo), "","");

						//サーバーの連続アクセス制限回避用に1秒待つ
						if (i%2 == 0)
						{
							// Runs after rows 0, 2, 4 and so on, so every second order is followed
							// by a one-second pause. The window does not respond while it sleeps.
							System.Threading.Thread.Sleep(1000);
						}
					}

					//エラーメッセージ等がある場合には表示
					if (ikkatsuMessage != "")
					{
						MessageBox.Show(ikkatsuMessage);
						ikkatsuMessage = "";
					}
					else
					{
						MessageBox.Show("決済可能な建玉はありません。");
					}
				}

			}

		}


		//***** ワンタッチOCO取引操作切替用 チェックボックス用処理　ここから *****
		private void checkBox5_CheckedChanged(object sender, EventArgs e)
		{
			// OCO mode enables groupBox2 and disables the limit-date controls and checkBox7. This
			// keeps OCO and the keyboard shortcuts from being on together.
			if (checkBox5.Checked == true)
			{
				groupBox2.Enabled = true;
				dateTimePicker2.Enabled = false;
				comboBox5.Enabled = false;
				label38.Enabled = false;
				checkBox7.Enabled = false;
			}
			else
			{
				groupBox2.Enabled = false;
				checkBox6.Checked = false;
				// Setting Checked to the value it already has raises no new CheckedChanged, so
				// this line does not re-enter the handler.
				checkBox5.Checked = false;
				checkBox7.Enabled = true;
				textBox14.Text = "";
				textBox15.Text = "";
				textBox16.Text = "";
				textBox17.Text = "";
			}
		}


		//***** ワンタッチ指値取引操作切替用 チェックボックス用処理　ここから *****
		private void checkBox6_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBox6.Checked == true)
			{
				dateTimePicker2.Enabled = true;
				comboBox5.Enabled = true;
				// Each time the limit controls are enabled, the first entry of comboBox5 is
				// selected as the default.
				comboBox5.SelectedIndex = 0;
				label38.Enabled = true;
			}
			else
			{
				dateTimePicker2.Enabled = false;
				comboBox5.Enabled = false;
				label38.Enabled = false;
			}
		}


		//***** 現在レート反映ボタンクリック用処理　ここから *****
		private void button5_Click(object sender, EventArgs e)
		{
			// Copies the current bid into both OCO price boxes. sBid is null until the first rate
			// tick.
			textBox14.Text = sBid;
			textBox15.Text = sBid;
		}
		/* ここまで */


		#endregion
		#region design stuff

		private void button1_MouseDown(object sender, MouseEventArgs e)
		{
			// Colours stay set while the button is held and go back to Transparent in the MouseUp
			// handler.
			button1.BackColor = Color.LightBlue;
			label22.BackColor = Color.LightBlue;
		}

		private void button1_MouseUp(object sender, MouseEventArgs e)
		{
			button1.BackColor = Color.Transparent;
			label22.BackColor = Color.Transparent;
		}

		private void button2_MouseDown(object sender, MouseEventArgs e)
		{
			button2.BackColor = Color.Pink;
			label23.BackColor = Color.Pink;
		}

		private void button2_MouseUp(object sender, MouseEventArgs e)
		{
			button2.BackColor = Color.Transparent;
			label23.BackColor = Color.Transparent;
		}

		private void numericUpDown5_ValueChanged(object sender, EventArgs e)
		{

		}

		#endregion



		/// <summary>
		/// Runs before the focused control handles the key, and returning true consumes it. The
		/// comparisons are exact, so Shift+A or Ctrl+A do not match Keys.A.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			//ログインショートカット
			if (keyData == (Keys.Q | Keys.Control))
			{
				LoginButton.PerformClick();
				return true;
			}

			//データ更新ショートカット
			if (keyData == (Keys.W | Keys.Control))
			{
				StartButton.PerformClick();
				return true;
			}

			//ワンクリック取引のショートカット
			if (checkBox7.Checked == true)
			{

				//a キーで ワンクリック新規売りショートカット
				if (keyData == System.Windows.Forms.Keys.A)
				{
					// Forcing new-order mode first makes button1_Click open a new sell order
					// instead of settling.
					radioButton5.Checked = true;
					button1.PerformClick();
					return true;
				}

				//s キーで ワンクリック新規買いショートカット
				if (keyData == System.Windows.Forms.Keys.S)
				{
					radioButton5.Checked = true;
					button2.PerformClick();
					return true;
				}

				//z キーでワンクリック決済
				if (keyData == System.Windows.Forms.Keys.Z)
				{

					// Refreshes the grid, then settles its top row: a buy position goes out
					// through button1, the sell side, and a sell position through button2. If the
					// side cell is neither 買 nor 売, no order is sent and the key goes on to
					// base.ProcessCmdKey.
					OrderedListButton.PerformClick();

					//建玉一覧の一番上の建玉が買方向建玉であればワンクリック決済する場合は売決済を行う
					if (Convert.ToString(dataGridView1.Rows[0].Cells[3].Value) == "買")
					{
						//決済可能建玉数算出
						suryoOne = Convert.ToInt32(dataGridView1.Rows[0].Cells[4].Value) - Convert.ToInt32(dataGridView1.Rows[0].Cells[5].Value);
						
						//通貨ペアで単位が100,000は100倍				
						if ((Convert.ToString(dataGridView1.Rows[0].Cells[1].Value) == "ZAR/JPY") || (Convert.ToString(dataGridView1.Rows[0].Cells[1].Value) == "HKD/JPY"))
							tanniOne = suryoOne / 100000;
						else
							tanniOne = suryoOne / 10000;

						label19.Enabled = true;
						label25.Enabled = true;
						radioButton6.Checked = true;
						textBox7.Enabled = true;


						// The position number and its free units go into textBox7 and textBox9.
						// The click handler passes them to nariyukiHensaiOrder when radioButton5
						// is not checked.
						textBox7.Text = Convert.ToString(dataGridView1.Rows[0].Cells[0].Value);
						textBox9.Text = Convert.ToString(tanniOne);
						button1.PerformClick();
						return true;
					}
					else if (Convert.ToString(dataGridView1.Rows[0].Cells[3].Value) == "売")
					{
						//決済可能建玉数算出
						suryoOne = Convert.ToInt32(dataGridView1.Rows[0].Cells[4].Value) - Convert.ToInt32(dataGridView1.Rows[0].Cells[5].Value);
						
						//通貨ペアで単位が100,000は100倍				
						if ((Convert.ToString(dataGridView1.Rows[0].Cells[1].Value) == "ZAR/JPY") || (Convert.ToString(dataGridView1.Rows[0].Cells[1].Value) == "HKD/JPY"))
							tanniOne = suryoOne / 100000;
						else
							tanniOne = suryoOne / 10000;

						label19.Enabled = true;
						label25.Enabled = true;
						radioButton6.Checked = true;
						textBox7.Enabled = true;


						textBox7.Text = Convert.ToString(dataGridView1.Rows[0].Cells[0].Value);
						textBox9.Text = Convert.ToString(tanniOne);
						button2.PerformClick();
						return true;
					}
				}
				
			}
			
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void checkBox7_CheckedChanged(object sender, EventArgs e)
		{
			// Turning the shortcuts off returns to new-order mode and re-enables the OCO checkbox.
			// Turning them on disables the OCO checkbox, which mirrors checkBox5_CheckedChanged
			// disabling checkBox7.
			if (checkBox7.Checked == false)
			{
				radioButton5.Checked = true;
				checkBox5.Enabled = true;
			}
			else
			{
				checkBox5.Enabled = false;
				checkBox7.Enabled = true;
			}
		}

		/// <summary>
		/// サイズ変更イベント Form1_SizeChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Form1_SizeChanged(object sender, EventArgs e)
		{
		}

		private void splitContainer1_Panel2_Paint(object sender, PaintEventArgs e)
		{
		}

		private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
		}

		private void tabControl1_Click(object sender, EventArgs e)
		{

		}

		private void tabPage2_Click(object sender, EventArgs e)
		{

		}

		private void tabPage5_Click(object sender, EventArgs e)
		{

		}

		private void label23_Click(object sender, EventArgs e)
		{

		}

		private void radioButton6_CheckedChanged(object sender, EventArgs e)
		{

		}

		private void comboBox4_SelectedIndexChanged(object sender, EventArgs e)
		{

		}

		private void dateTimePicker2_ValueChanged(object sender, EventArgs e)
		{

		}

			/// <summary>
			/// XmlSerializer maps each public field to a child element of the same name. A field
			/// marked XmlAttribute reads an attribute instead.
			/// </summary>
			public class loginResponse
			{
				public string responseStatus;
				public string message;
			}

			public class tsujoChumonHenkoResponse
			{
				public string responseStatus;
				public string message;
			}
			 

			/// <summary>
			/// XmlArray names the wrapper element chumonList, and XmlArrayItem reads each child of
			/// it as one chumonListItem.
			/// </summary>
			public class chumonListResponse
			{	public string responseStatus;
				public string message;
				[XmlArrayItem(typeof (chumonListItem)), XmlArray("chumonList")]
				public chumonListItem[] chumonListItem;
			}
				 
			/// <summary>
			/// XmlElement on an array reads repeated chumon elements placed directly inside the
			/// item, without a wrapper element.
			/// </summary>
			public class chumonListItem
			{	[XmlElement("tsukaPair")]
				public tsukaPair tsukaPair;
	
				public string chumonType;

				[XmlElement("chumon")]
				public chumon[] chumon;
			}
				 
			/// <summary>
			/// chumonBango comes from an attribute. chumonRate is a double, so text that does not
			/// parse as a number makes deserialization throw.
			/// </summary>
			public class chumon
			{	[XmlAttribute]
				public string chumonBango;
	
				public string henkoTorikeshiKano;

				public string torihiki;

				public string baibai;

				public string hatchuSuryo;

				public double  chumonRate;

				public string shikko;

				public string hatchuNichiji;

				public string yukoKigen;

				public string yukoNichiji;

				public string fuseiritsuRiyu;

				public string yakujoRate;

				public string yakujoNichiji;
			}


			
			public class tategyokuListResponse
			{	public string responseStatus;
				public string message;
				[XmlArrayItem(typeof (tategyokuListItem)), XmlArray("tategyokuList")]
				public tategyokuListItem[] tategyokuListItem;
			}

			/// <summary>
			/// Every field is text. button4_Click and the Z shortcut convert suryo and chumonSuryo
			/// to integers from the grid cells.
			/// </summary>
			public class tategyokuListItem
			{	[XmlElement("tsukaPair")]
				public tsukaPair tsukaPair;
	
				public string chumonKano;

				public string baibai;
	
				public string tategyokuBango;

				public string yakujoNichiji;

				public string suryo;

				public string chumonSuryo;

				public string tategyokuRate;

				public string hyokaRate;

				public string ruikeiSwap;

				public string hyokaSoneki;
			}
			
			
			/// <summary>
			/// yakujoList reads chumonBango from each item and leaves the array null when the
			/// wrapper element is absent.
			/// </summary>
			public class yakujoListResponse
			{	public string responseStatus;
				public string message;
				[XmlArrayItem(typeof (yakujoListItem)), XmlArray("yakujoList")]
				public yakujoListItem[] yakujoListItem;
			}
			
			public class yakujoListItem
			{	[XmlElement("tsukaPair")]
				public tsukaPair tsukaPair;
	
				public string chumonKano;

				public string baibai;
				
				public string chumonBango;

				public string yakujoNichiji;

				public string suryo;

				public string chumonSuryo;

				public string yakujoRate;

				public string hyokaRate;

				public string ruikeiSwap;

				public string hyokaSoneki;
			}

			/// <summary>
			/// Carries only the code attribute; the pair names come from the tsukaPairList reply at
			/// login.
			/// </summary>
			public class tsukaPair
			{	[XmlAttribute]
				public string tsukaPairCode;
			}

			
			public class rateListResponse
			{	public string responseStatus;
				public string message;
				[XmlArrayItem(typeof(rateListItem)), XmlArray("rateList")]
				public rateListItem[] rateListItem;
			}

			/// <summary>
			/// Of these fields, the code reads only the pair code, bid and ask, in rateTimer_Tick.
			/// </summary>
			public class rateListItem
			{	[XmlElement("tsukaPair")]
				public tsukaPair tsukaPair;
	
				public string bid;

				public string ask;

				public string zenjitsuhi;

				public string bidHigh;

				public string bidLow;

				public string uriSwap;

				public string kaiSwap;

				public string hasseibi;

				public string fuyoNissu;
			}
			
			
			public class nariyukiChumonResponse
			{
				public string responseStatus;
				public string chumonBango;
				public string tategyokuBango;
				public string yakujoRate;
				public string message;
			}

			public class nariyukiKessaiChumonResponse
			{
				public string responseStatus;
				public string message;
				/// <summary>
				/// The two attributes together read a kessaiChumonList wrapper whose
				/// kessaiChumonListItem children become the array.
				/// </summary>
				[XmlArrayItem(typeof (kessaiChumonListItem))]
				[XmlArray("kessaiChumonList")]
				public kessaiChumonListItem[] kessaiChumonListItem;

			}
			
			public class kessaiChumonListItem
			{
				public string chumonBango;
				public string kessaiTategyokuBango;
			}
			
			
			public class tsujoChumonResponse
			{
				public string responseStatus;
				public string chumonBango;
				public string message;
			}

			public class chumonTorikeshiResponse
			{
				public string responseStatus;
				public string message;
			}

			public class ocoKessaiChumonResponse
			{
				public string responseStatus;
				[XmlArrayItem(typeof (ocoKessaiChumonListItem))]
				[XmlArray("ocoKessaiChumonList")]
				public ocoKessaiChumonListItem[] ocoKessaiChumonListItem;
				public string message;
			}
			
			public class ocoKessaiChumonListItem
			{
				public string sashineChumonBango;
				public string gyakusashiChumonBango;
				public string kessaiTategyokuBango;
			}
			
			
			public class tsukaPairListResponse
			{	public string responseStatus;
				public string message;
				[XmlArrayItem(typeof (tsukaPairListItem))]
				[XmlArray("tsukaPairList")]
				public tsukaPairListItem[] tsukaPairListItem;
			}
			
			/// <summary>
			/// The code and name come from attributes on each item, and the remaining fields from
			/// child elements. The code, minus 1, is the slot in arrayTsukaPair.
			/// </summary>
			public class tsukaPairListItem
			{
				[XmlAttribute]
				public string tsukaPairCode;

				[XmlAttribute]
				public string tsukaPairName;

				public string maxTorihikiSuryo;

				public string minTorihikiSuryo;

				public string torihikiTani;
			}
	}
}
