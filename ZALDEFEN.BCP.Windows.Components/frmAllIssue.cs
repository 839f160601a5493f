/*
 * Runs a batch issue of records through a BCPControl in a small progress dialog, and keeps the UI
 * responsive by calling Application.DoEvents instead of using a worker thread. The caller sets
 * m_Bcp, the record list, the index list and the options before showing the form. Load localizes
 * the texts and starts a one-shot timer, whose tick runs AllIssueMain and maps its result to
 * DialogResult. AllIssueMain can poll printer status first, then feeds one record per pass through
 * SetObjectFileData and Issue while a state machine over enumStatusState tracks errors and
 * completion. Status notifications arrive through the write-only onStatus* properties and
 * IssueEndCnt, which the loops poll; the button only sets flags that those loops check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// フォーム
	/// </summary>
	public class frmAllIssue : System.Windows.Forms.Form
	{
		/// <summary>
		/// Line separator used to build the multi-line status label text.
		/// </summary>
		private const string CrLf = "\r\n";

		#region メンバ変数

		#region 外部/引数変数

		/// <summary>BCPControlクラスのインスタンス</summary>
		public BCPControl m_Bcp;


		/// <summary>結果</summary>
		public long          m_lResult;

		#endregion

		#region 内部変数

		/// <summary>
		/// Both its range and its low bit matter. Values below 2 select issue wording and normal
		/// completion. Values of 2 or more select send wording and end-of-send polling, and let
		/// sending continue during an error. An odd value makes AllIssueMain wait for a Close click
		/// before it returns. The abort path can flip the low bit, so 2 becomes 3.
		/// </summary>
		private int		m_iEndOption;
		/// <summary>
		/// Copy of m_iIssueEndCnt, refreshed on each main-loop pass and at exit, and exposed as
		/// Printed.
		/// </summary>
		private int		m_iPrinted;
		/// <summary>
		/// Number of records that Issue accepted, which is also the index of the next record to
		/// send; it grows by one per successful Issue.
		/// </summary>
		private int		m_iSent;
		/// <summary>
		/// Ends the main loop and the final wait-for-Close loop when true.
		/// </summary>
		private bool		m_DialogQuit;
		/// <summary>
		/// While false, the button asks for confirmation before cancelling. AllIssueMain sets it
		/// true once a run has finished or aborted, so the next click closes without asking.
		/// </summary>
		private bool		m_DialogAbort;
		/// <summary>
		/// Set by a confirmed button click; the status wait loops and the do-while loops check it
		/// and stop early.
		/// </summary>
		private bool		m_DialogCanceled;

		#endregion

		#region Allissue共通

		/// <summary>
		/// Defaults that apply only until Load replaces them with localized text.
		/// </summary>
		private string		m_WindowTitle = "AllIssue";
		private string		m_AbortMessage = "Cancel?";
		private string		m_ContinueMessage = "Issueing...";

		/// <summary>ステータス</summary>
		public string		m_sPrinterStatus = "";

		#endregion

		#region 印刷用

		/// <summary>発行枚数</summary>
		public int       m_iObjIssueCnt = 1;
		/// <summary>カット間隔</summary>
		public int       m_iObjCutInterval = 0;

		/// <summary>拡張データ形式判別</summary>
		public bool      m_dataFileExFlg;

		/// <summary>印刷用インデックス格納変数</summary>
		public ArrayList m_arldatFileIndex = new ArrayList();
		/// <summary>印刷用データ格納変数</summary>
		public ArrayList m_arldatFileData = new ArrayList();

		#endregion

		#region onStatus

		/// <summary>
		/// Raw status string from the latest onStatus notification. GetStatusExAllIss reads its
		/// third character, and the error path keeps a copy of it to detect changes.
		/// </summary>
		private string m_onStatusString = "";

		/// <summary>
		/// Display text for the latest status error, shown in lblStatus while the run waits for
		/// recovery.
		/// </summary>
		private string m_onStatusMessage = "";

		/// <summary>onStatusエラー有無</summary>
		private int		m_onStatusErrFlg = 0;

		/// <summary>onStatus結果</summary>
		private long		m_onStatusResult = 0;

		/// <summary>メッセージ更新有無</summary>
		private bool		m_bMessageUpdateFlg;

		#endregion

		#region スプーラ用

		/// <summary>
		/// Count of records known to be finished. In ns_ScanIssMode with EndOption below 2,
		/// AllIssueMain does not advance it; it then depends on the IssueEndCnt setter, and the run
		/// completes when it reaches the record count.
		/// </summary>
		private int		m_iIssueEndCnt;
		/// <summary>
		/// Holds a value compared with enumIssMode. ns_ScanIssMode and ns_ScanIssSendMode take
		/// separate status paths, and any other value skips the initial status poll.
		/// </summary>
		private int		m_iIssMode;
		/// <summary>
		/// Read only at completion: device numbers 1 and 2 skip the end-of-send status polling.
		/// </summary>
		private int		m_iDeviceNumber;

		#endregion

		#endregion

		#region プロパティ

		/// <summary>
		/// DeviceNumber
		/// </summary>
		public int DeviceNumber
		{
			get
			{
				return m_iDeviceNumber;
			}
			set {
				m_iDeviceNumber = value;
			}
		}

		/// <summary>
		/// 発行モードセットプロパティ
		/// </summary>
		public int IssMode
		{
			get
			{
				return m_iIssMode;
			}

			set
			{
				m_iIssMode = value;
			}
		}
		/// <summary>
		/// 終了オプションセットプロパティ
		/// </summary>
		public int EndOption
		{
			get
			{
				return m_iEndOption;
			}

			set
			{
				m_iEndOption = value;
			}
		}

		/// <summary>
		/// onStatusMessage
		/// </summary>
		public string onStatusMessage
		{
			// Write-only values that AllIssueMain polls on each pass. RecvFlgClear resets the
			// message, string and result, but not the error flag.
			set { m_onStatusMessage = value; }
		}

		/// <summary>
		/// onStatusErrFlg
		/// </summary>
		public int onStatusErrFlg
		{
			set { m_onStatusErrFlg = value; }
		}

		/// <summary>
		/// onStatusResult
		/// </summary>
		public long onStatusResult
		{
			set { m_onStatusResult = value; }
		}

		/// <summary>
		/// onStatusString
		/// </summary>
		public string onStatusString
		{
			set { m_onStatusString = value; }
		}

		/// <summary>
		/// MessageUpdateFlg
		/// </summary>
		public bool MessageUpdate
		{
			set { m_bMessageUpdateFlg = value; }
		}

		/// <summary>
		/// IssueEndCnt
		/// </summary>
		public int IssueEndCnt
		{
			get
			{
				return m_iIssueEndCnt;
			}

			// In scan-issue mode, writing this from outside is how completion is reported; the
			// main loop compares it with the record count.
			set
			{
				m_iIssueEndCnt = value;
			}
		}

		/// <summary>
		/// プリントイベント発生回数
		/// </summary>
		public int Printed
		{
			get
			{
				return m_iPrinted;
			}
		}

		/// <summary>
		/// 発行先に送ったデータ数
		/// </summary>
		public int Sent
		{
			get
			{
				return m_iSent;
			}
		}

		#endregion

		#region ユーザイベント

		/// <summary>
		/// ロード時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void frmAllIssue_Load(object sender, System.EventArgs e)
		{
			// Without a BCPControl the form aborts at once and the timer is never started, so
			// AllIssueMain does not run.
			if (m_Bcp != null)
			{
				string sMessage = "";
				string sResource = "";

				// Each text is looked up through m_Bcp.GetMessage first and, if that fails, from
				// the private resources for m_Bcp.Language; the same pattern recurs throughout the
				// form.
				if (!m_Bcp.GetMessage("IDS_ABORT", ref sResource)) {
					sResource = Generate.GetPrivateResourceString("IDS_ABORT", m_Bcp.Language);
				}
				m_AbortMessage = sResource;

				// EndOption below 2 uses the issue wording and 2 or more the send wording. The
				// continue text is kept because later status refreshes reuse it.
				if (m_iEndOption < 2)
				{
					if (!m_Bcp.GetMessage("IDS_TITLE_ALLISSUE", ref sMessage)) {
						sMessage = Generate.GetPrivateResourceString("IDS_TITLE_ALLISSUE", m_Bcp.Language);
					}
					m_WindowTitle = sMessage;
					if (!m_Bcp.GetMessage("IDS_CAPTION_CONTINUE", ref sMessage)) {
						sMessage = Generate.GetPrivateResourceString("IDS_CAPTION_CONTINUE", m_Bcp.Language);
					}
					lblStatus.Text = sMessage;
					m_ContinueMessage = sMessage;
				}
				else
				{
					if (!m_Bcp.GetMessage("IDS_TITLE_ALLISSUE_SEND", ref sMessage)) {
						sMessage = Generate.GetPrivateResourceString("IDS_TITLE_ALLISSUE_SEND", m_Bcp.Language);
					}
					m_WindowTitle = sMessage;
					if (!m_Bcp.GetMessage("IDS_CAPTION_CONTINUE_SEND", ref sMessage)) {
						sMessage = Generate.GetPrivateResourceString("IDS_CAPTION_CONTINUE_SEND", m_Bcp.Language);
					}
					lblStatus.Text = sMessage;
					m_ContinueMessage = sMessage;
				}
				if (!m_Bcp.GetMessage("IDS_CAPTION_CANCEL", ref sMessage)) {
					sMessage = Generate.GetPrivateResourceString("IDS_CAPTION_CANCEL", m_Bcp.Language);
				}
				btnControl.Text = sMessage;

				// lblProgress has no text yet, so the title is the localized window title plus a
				// space until the main loop writes the progress.
				this.Text = m_WindowTitle + " " + lblProgress.Text;
			}
			else
			{
				DialogResult = DialogResult.Abort;
				return;
			}

			// Enabled last, so the work starts only after loading has finished and the form can
			// paint.
			timer1.Enabled = true;
		}

		/// <summary>
		/// タイマー
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Disabled first so that the tick fires only once. AllIssueMain runs the whole batch
			// on the UI thread and pumps messages itself, and further ticks would otherwise start
			// it again.
			timer1.Enabled = false;
			m_DialogQuit = false;

			Application.DoEvents();

			// True maps to OK and false to Abort; setting DialogResult closes the form when it was
			// shown with ShowDialog.
			if (AllIssueMain())
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				DialogResult = DialogResult.Abort;
			}
		}

		/// <summary>
		/// ボタンクリック：印刷終了/中止
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnControl_Click(object sender, System.EventArgs e)
		{
			// While m_DialogAbort is false, a click asks for confirmation; No restores the flag
			// and leaves the run going, and Yes marks the result Cancel. Once m_DialogAbort is
			// already true, after completion, an abort or an earlier confirmed click, the click
			// skips the prompt and only requests the stop.
			DialogResult = DialogResult.OK;
			if (!m_DialogAbort)
			{
				m_DialogAbort = true;
				if (MessageBox.Show(m_AbortMessage, m_WindowTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				{
					m_DialogAbort = false;
					return;
				}
				DialogResult = DialogResult.Cancel;
			}

			// The polling loops in AllIssueMain and GetStatusExAllIss read both flags and stop on
			// their next pass.
			m_DialogCanceled = true;
			m_DialogQuit = true;
			Application.DoEvents();
			return;
		}
		#endregion // ユーザイベント

		#region 印刷ルーチン関連

		/// <summary>
		/// 印刷メインルーチン
		/// </summary>
		/// <returns>判定結果</returns>
		private bool AllIssueMain()
		{
			#region 変数宣言

			// The steps run in order: an optional initial status poll for the scan modes, two
			// reset requests, the per-record main loop, completion handling, and an optional wait
			// for Close. The result is true only when the completed count reaches the record count
			// and no later check clears it.
			bool bReturn = true;
			long lResult = 0;

			string sRetStatus = "";
			string sMessage = "";
			string sResource = "";
			string sErrorMessage = "";
			string sErrorOptionMessage = "";

			// The numeric order of the states matters because the code compares them with < and >.
			// For example, any state above ns_WaitIssueCompletion counts as an error at the end.
			int iLoopState = (int)enumStatusState.ns_Issue;       // ループ状態

			// -1 means no error is pending; otherwise it holds the state to resume after recovery.
			int iErrFlg = -1;                           // エラー発生前のループ状態の退避用
			int iAbortFlg = -1;                         // 中止状態の退避用
			string sErrorKeepMsg = "";                  // onStatusStringの退避用

			// Throttling flag for the send buffer: set when more than 50 entries are queued and
			// cleared below 40.
			int iSendBuffCount = 0;     // バッファ
			bool bIssueWaiting = false;

			int iWaitTime = 0;       // 待ち時間
			int iTime1;              // 待機時間計測用開始値
			// Baseline for the elapsed-time dots and the 10-second stall check; progress resets
			// it.
			int iTime2 = System.Environment.TickCount;              // Looping...更新間隔取得時間計測用開始値

			int iOldSent = 0;        // 前回送信値
			#endregion

			#region ステータス取得
			//-----------------------------------------------------------------------------
			// Show()画面初期表示時のステータス取得処理
			//-----------------------------------------------------------------------------
			if (m_iIssMode == (int)enumIssMode.ns_ScanIssMode || m_iIssMode == (int)enumIssMode.ns_ScanIssSendMode)
			{
				do
				{
					// The timeout is RecvTimeout seconds converted to milliseconds.
					if (!GetStatusExAllIss(m_Bcp.RecvTimeout * 1000, ref sRetStatus, ref lResult))
					{
						// Retry delay is 1 second for not-ready and 15 seconds for any other
						// failure; an unset zero result becomes ERR_RESPONSE_EX.
						if (lResult == (long)enumErrorCode.ERR_NOTREADY)
						{
							iWaitTime = 1000;
						}
						else
						{
							iWaitTime = 15000;
							if (lResult == 0)
							{
								lResult = (long)enumErrorCode.ERR_RESPONSE_EX;
							}
						}

						// Send mode does not retry here. It records the failure and sets both quit
						// flags, so the main loop is skipped, and the final check returns false
						// because ns_GetStsAbort is above ns_WaitIssueCompletion.
						if (m_iIssMode == (int)enumIssMode.ns_ScanIssSendMode)
						{
							iLoopState = (int)enumStatusState.ns_GetStsAbort;

							m_sPrinterStatus = sRetStatus;
							m_lResult = lResult;
							m_DialogCanceled = true;
							m_DialogQuit = true;
							break;
						}
						//-----------------------------------------------------------------------------
						// エラー内容表示
						//-----------------------------------------------------------------------------
						m_Bcp.CheckIssueRetMsg(sRetStatus, lResult, ref sErrorMessage);
						if (!string.IsNullOrEmpty(sErrorMessage))
						{
							lblStatus.Text = sErrorMessage;

							// A not-ready result adds the recovery request to the text; other
							// errors add the check request.
							if (lResult == (long)enumErrorCode.ERR_NOTREADY)
							{
								if (!m_Bcp.GetMessage("IDS_REQUEST_RECOVERY", ref sResource)) {
									sResource = Generate.GetPrivateResourceString("IDS_REQUEST_RECOVERY", m_Bcp.Language);
								}
							}
							else
							{
								if (!m_Bcp.GetMessage("IDS_REQUEST_CHECK", ref sResource)) {
									sResource = Generate.GetPrivateResourceString("IDS_REQUEST_CHECK", m_Bcp.Language);
								}
							}
							lblStatus.Text = sErrorMessage + CrLf + sResource;
						}

						// 次の要求送信開始で基点時間取得
						iTime1 = System.Environment.TickCount;
						// 待機時間loop
						while ((System.Environment.TickCount - iTime1) < iWaitTime)
						{
							// Pumps messages every 100 ms during the wait so the button stays
							// usable; a cancel ends both the wait and the retry loop.
							Application.DoEvents();
							// Close押下時の処理
							if (m_DialogCanceled)
							{
								m_sPrinterStatus = sRetStatus;
								m_lResult = lResult;
								m_DialogQuit = true;
								break;
							}
							System.Threading.Thread.Sleep(100);
						}
					}
					else
					{
						// Success clears any status error and moves on to issuing.
						iLoopState = (int)enumStatusState.ns_Issue;

						m_sPrinterStatus = "";
						m_lResult = 0;
						m_DialogQuit = false;
						break;
					}
					// 要求送信ループ
				} while (!m_DialogCanceled);
				// A cancel during the poll also stops the main loop from running.
				if (m_DialogCanceled)
				{
					m_DialogQuit = true;
				}
			}
			#endregion

			// 発行停止要求
			m_Bcp.Reset((int)enumSendMode.ns_CancelJob, 0, out lResult);
			// 発行待機要求解除
			m_Bcp.Reset((int)enumSendMode.ns_CancelJob, 2, out lResult);
			// フォーム　メッセージ初期化
			m_bMessageUpdateFlg = true;

			#region メインループ
			//-----------------------------------------------------------------------------
			// メインループ（印刷）
			//-----------------------------------------------------------------------------
			while (!m_DialogQuit)
			{
				// 印刷カウント表示
				m_iPrinted = m_iIssueEndCnt;

				// 進捗表示
				lblProgress.Text = string.Format("{0:D}/{1:D}", m_iIssueEndCnt, m_arldatFileData.Count);
				// Progress reads completed/total, for example 3/10, in both the label and the
				// title.
				this.Text = m_WindowTitle + " " + lblProgress.Text;

				// Each pass sleeps 100 ms and then pumps messages, so clicks and property updates
				// land between passes.
				System.Threading.Thread.Sleep(100);
				Application.DoEvents();

				// Close押下時は処理しない
				if (!m_DialogQuit)
				{
					// 発行中にonStatus受取り
					if (IssMode == (int)enumIssMode.ns_ScanIssMode && iLoopState < (int)enumStatusState.ns_Abort)
					{
						// onStatus handling runs only in ns_ScanIssMode and in states below
						// ns_Abort. With EndOption 2 or more, the completion-wait state is left
						// alone so that it can finish.
						if (m_iEndOption >= 2 && iLoopState == (int)enumStatusState.ns_WaitIssueCompletion)
						{
							// 終了オプション>=2の発行完了待ちは何もしない
						}
						else if (m_onStatusErrFlg != 0)
						{
							// 印刷終了なら抜ける
							if (m_iIssueEndCnt == m_arldatFileData.Count)
							{
								// 印刷カウント表示
								m_iPrinted = m_iIssueEndCnt;
								// 進捗表示
								lblProgress.Text = string.Format("{0:D}/{1:D}", m_iIssueEndCnt, m_arldatFileData.Count);
								this.Text = m_WindowTitle + " " + lblProgress.Text;
								m_DialogQuit = true;
								continue;
							}

							// Saved only on the first error pass, so a run of error notifications
							// keeps the state from before the error rather than ns_WaitIssueDone.
							if (iErrFlg < 0)	iErrFlg = iLoopState;
							if (iAbortFlg < 0)	iAbortFlg = m_DialogAbort ? (int)enumAbortedState.ns_Aborted : (int)enumAbortedState.ns_NotAborted;

							iLoopState = (int)enumStatusState.ns_WaitIssueDone;
							// The display refreshes only when no error text is kept yet, or when a
							// new non-empty string differs from the kept one, which avoids a
							// redraw every 100 ms.
							if (string.IsNullOrEmpty(sErrorKeepMsg) || (!string.IsNullOrEmpty(m_onStatusString) && string.Compare(m_onStatusString, sErrorKeepMsg) != 0))
							{
								// 前回エラー内容が無い or 今回エラー内容が空でない時 かつ 今回のエラー内容と前回のエラー内容が不一致の場合
								sErrorKeepMsg = m_onStatusString;
								// FORM側のメッセージ更新
								m_bMessageUpdateFlg = true;
							}
						}
						else if (iErrFlg >= 0 )
						{
							// エラー回復
							iLoopState = iErrFlg;
							// The error flag being clear while an error is pending means recovery:
							// the saved state and abort flag are restored and the kept text is
							// dropped.
							iErrFlg = -1;
							m_DialogAbort = (iAbortFlg == (int)enumAbortedState.ns_Aborted) ? true : false;
							iAbortFlg = -1;
							sErrorKeepMsg = "";

							// FORM側のメッセージ更新
							m_bMessageUpdateFlg = true;
						}
						else
						{
							// 印刷数が10秒以上変わらなければ画面表示だけ更新
							if (iOldSent != m_iPrinted)
							{
								// iTime2 restarts whenever the printed count changes. After 10000
								// ms without a change the refresh flag is set on each pass, so 25
								// s idle gives two dots in the ns_Issue case.
								iTime2 = System.Environment.TickCount;
							}
							if (((System.Environment.TickCount - iTime2) / 10000) >= 1)
							{
								m_bMessageUpdateFlg = true;
							}
							iOldSent = m_iPrinted;
						}
					}
					// ループ状態による処理
					switch (iLoopState)
					{
						#region CaseAbort
						// Abort shows the error once, switches the button to Close and ends the
						// loop with a false result. It then adjusts the low bit of EndOption.
						// Scan-issue mode, or send mode with error flag -1, makes it odd so the
						// form waits for Close (2 becomes 3); otherwise it is made even (3 becomes
						// 2) and the method returns without waiting.
						case (int)enumStatusState.ns_Abort:    // 中止
						// lock()文：一つのスレッド以外からアクセスされないようにする
						lock (this)
						{
							if (m_bMessageUpdateFlg)
							{
								if (!m_Bcp.GetMessage("IDS_CAPTION_CLOSE", ref sResource)) {
									sResource = Generate.GetPrivateResourceString("IDS_CAPTION_CLOSE", m_Bcp.Language);
								}
								btnControl.Text = sResource;

								if (!m_Bcp.GetMessage("IDS_ISSUE_ABORT", ref sResource)) {
									sResource = Generate.GetPrivateResourceString("IDS_ISSUE_ABORT", m_Bcp.Language);
								}
								lblStatus.Text = sErrorMessage + CrLf + sResource;
								Application.DoEvents();

								m_DialogAbort = true;
								m_DialogQuit = true;
								bReturn = false;

								if (m_iIssMode == (int)enumIssMode.ns_ScanIssMode ||
										(m_iIssMode == (int)enumIssMode.ns_ScanIssSendMode && m_onStatusErrFlg == -1))
								{
									m_sPrinterStatus = "";

									if (m_iEndOption % 2 == 0)
									{

										m_iEndOption += 1;
									}
								}
								else if (m_iEndOption % 2 != 0)
								{
									m_iEndOption -= 1;
								}

								m_bMessageUpdateFlg = false;
							}
						}
						// continue skips the completion and send section, and m_DialogQuit ends
						// the loop.
						continue;
						#endregion CaseAbort

						#region CaseWaitIssueDone
						case (int)enumStatusState.ns_WaitIssueDone:    // エラー回復待ち
						// lock()文：一つのスレッド以外からアクセスされないようにする
						lock (this)
						{
							// 復帰報告の場合はエラーで抜ける
							if (m_bMessageUpdateFlg) {
								// Error flag -1 turns the wait into an abort and carries the
								// message and result over.
								if (m_onStatusErrFlg == -1) {
									iLoopState = (int)enumStatusState.ns_Abort;
									sErrorMessage = m_onStatusMessage;
									m_sPrinterStatus = "";
									m_lResult = m_onStatusResult;
									goto case (int)enumStatusState.ns_Abort;
								}

								// Below 2 the text asks for recovery. At 2 or more it shows the
								// continue text plus a check request, because sending goes on.
								if (m_iEndOption < 2) {
									lblStatus.Text = "";
									if (!m_Bcp.GetMessage("IDS_REQUEST_RECOVERY", ref sResource)) {
										sResource = Generate.GetPrivateResourceString("IDS_REQUEST_RECOVERY", m_Bcp.Language);
									}
								} else {
									lblStatus.Text = m_ContinueMessage + CrLf;
									if (!m_Bcp.GetMessage("IDS_REQUEST_CHECK", ref sResource)) {
										sResource = Generate.GetPrivateResourceString("IDS_REQUEST_CHECK", m_Bcp.Language);
									}
								}
								lblStatus.Text = lblStatus.Text + m_onStatusMessage + CrLf + sResource;
								m_sPrinterStatus = m_onStatusString;
								m_lResult = m_onStatusResult;

								Application.DoEvents();

								m_bMessageUpdateFlg = false;
							}
						}
						// 終了オプション<2はループ抜けないが、終了オプション>=2はループを抜ける
						if (m_iEndOption < 2)
							continue;
						// With EndOption below 2 the pass has already ended above and nothing is
						// sent until recovery; from here the send section still runs.
						break;
						#endregion CaseWaitIssueDone

						#region CaseWaitIssueCompletion
						// Entered once the completed count reaches the total; it ends the run, and
						// setting m_DialogAbort lets a later click close the form without asking.
						case (int)enumStatusState.ns_WaitIssueCompletion:     // 発行完了待ち
						{
							if (m_iIssMode == (int)enumIssMode.ns_ScanIssMode) {
								m_sPrinterStatus = "";
								m_lResult = 0;
							}

							// 復帰報告受信時
							if (!string.IsNullOrEmpty(sErrorOptionMessage))
							{
								// sErrorOptionMessage is non-empty only when completion was
								// reached from ns_WaitIssueDone; the kept error string is then
								// reported as not-ready.
								m_sPrinterStatus = sErrorKeepMsg;
								m_lResult = (long)enumErrorCode.ERR_NOTREADY;
							}

							m_DialogAbort = true;
							m_DialogQuit = true;
							continue;
						}
						#endregion CaseWaitIssueCompletion

						#region CaseIssue
						// Normal states only refresh the continue text, adding one dot per full 10
						// s since iTime2, so 23 s gives two dots.
						case (int)enumStatusState.ns_Issue:               // 発行
						case (int)enumStatusState.ns_GetStsStart:         // ステータス取得開始

						if (m_bMessageUpdateFlg)
						{
							sResource = m_ContinueMessage;
							for (int i = 0; i < ((System.Environment.TickCount - iTime2) / 10000); i++)
							{
								sResource += ".";
							}
							lblStatus.Text = sResource;
							m_bMessageUpdateFlg = false;

							// 描画実行
							Application.DoEvents();
						}
						break;
						#endregion CaseIssue
					}

					#region 印刷完了判定と送信
					//-----------------------------------------------------------------------------
					// 印刷完了判定
					//-----------------------------------------------------------------------------
					if (m_iIssueEndCnt >= m_arldatFileData.Count)
					{
						// Completion is entered from ns_Issue or ns_GetStsStart, or from any state
						// reaching here when EndOption is 2 or more. Coming from ns_WaitIssueDone,
						// the kept error text is first turned into sErrorOptionMessage.
						if (iLoopState < (int)enumStatusState.ns_WaitIssueCompletion ||
							m_iEndOption >= 2)
						{
							// エラー回復待ちの場合は復帰報告のメッセージを確認する
							if (iLoopState == (int)enumStatusState.ns_WaitIssueDone) {
								m_Bcp.CheckIssueRetMsg(sErrorKeepMsg, (long)enumErrorCode.ERR_NOTREADY, ref sErrorOptionMessage);
							}
							iLoopState = (int)enumStatusState.ns_WaitIssueCompletion;
						}
					}
					else
					{
						// 送信バッファ数による送信待ち
						if (m_iIssMode == (int)enumIssMode.ns_ScanIssMode)
						{
							// 50を超えたら、40未満になるまで送信しない
							if (m_Bcp.GetSendBuffCount(out iSendBuffCount, out lResult))
							{
								// Between 40 and 50 the previous decision holds, so 45 keeps
								// waiting if the count was above 50 before. A failed buffer query
								// leaves the flag unchanged.
								if (iSendBuffCount > 50)	bIssueWaiting = true;
								if (iSendBuffCount < 40)	bIssueWaiting = false;
							}
							if (bIssueWaiting) {
								continue;
							}
						}
						// 印刷
						if (m_iSent == m_arldatFileData.Count)
						{
							// 全データ送信済みならステータス取得状態へ
							if (iLoopState < (int)enumStatusState.ns_GetStsStart)
							{
								// Switched once all records are sent; later passes only wait for
								// completion.
								iLoopState = (int)enumStatusState.ns_GetStsStart;
								m_bMessageUpdateFlg = true;
							}
						}
						else
						{
							// onStatus受信情報クリア
							RecvFlgClear();

							// 印刷
							m_iObjIssueCnt = 1;
							// Per-record defaults; SetObjectFileData may override them from the
							// IssueCnt and CutInterval columns before Issue reads them.
							m_iObjCutInterval = 0;

							// Only lResult is inspected. ERR_DATANULL skips Issue and takes the
							// error path below.
							SetObjectFileData(m_arldatFileIndex, (string)m_arldatFileData[m_iSent], m_dataFileExFlg, out lResult);

							if (lResult != (long)enumErrorCode.ERR_DATANULL)
							{
								if (!m_Bcp.Issue(m_iObjIssueCnt, m_iObjCutInterval, ref sRetStatus, out lResult))
								{
									// Spool-id errors are reported as ERR_NOTREADY_ISS with error
									// flag -1, which makes the abort case force an odd EndOption;
									// other failures use flag 1.
									if (lResult == (long)enumErrorCode.ERR_SPOOLID_MATCH || lResult == (long)enumErrorCode.ERR_SPOOLID_RANGE_OUT)
									{
										lResult = (long)enumErrorCode.ERR_NOTREADY_ISS;
										m_onStatusErrFlg = -1;
									}
									else
									{
										m_onStatusErrFlg = 1;
									}

									iLoopState = (int)enumStatusState.ns_Abort;
									m_Bcp.CheckIssueRetMsg(sRetStatus, lResult, ref sErrorMessage);
									m_onStatusMessage = sErrorMessage;
									m_bMessageUpdateFlg = true;
									m_lResult = lResult;
									m_sPrinterStatus = "";

									// The returned printer status is kept only for not-ready.
									if (lResult == (long)enumErrorCode.ERR_NOTREADY)
									{
										m_sPrinterStatus = sRetStatus;
									}
									bReturn = false;
								}
								else
								{
									// 印刷数カウント
									m_iSent += 1;

									// In scan mode a successful send restarts the stall timer.
									if (m_iIssMode == (int)enumIssMode.ns_ScanIssMode)
									{
										// 送信成功で基点時間を更新する
										iTime2 = System.Environment.TickCount;
									}
									// スキャンISS以外、または終了オプション>=2はここで発行終了とする
									if (m_iIssMode != (int)enumIssMode.ns_ScanIssMode ||
											m_iEndOption >= 2)
									{
										// Outside scan-issue mode, or with EndOption 2 or more, a
										// successful send counts as completed at once; otherwise
										// completion waits for IssueEndCnt.
										m_iIssueEndCnt += 1;
									}

									if (m_iIssMode == (int)enumIssMode.ns_ScanIssSendMode)
									{
										m_sPrinterStatus = sRetStatus;
										m_lResult = lResult;
									}
								}
							}
							else
							{
								// The text comes from the error code; if there is none, a generic
								// template is formatted with the code as its argument.
								if (!m_Bcp.GetMessage(lResult, ref sErrorMessage))
								{
									if (!m_Bcp.GetMessage("IDS_ERR_ERRCODE", ref sResource)) {
										sResource = Generate.GetPrivateResourceString("IDS_ERR_UNKNOWN", m_Bcp.Language);
									}
									sErrorMessage = string.Format(sResource, lResult);
								}

								iLoopState = (int)enumStatusState.ns_Abort;
								m_onStatusMessage = sErrorMessage;
								// Flag -1 makes the abort case force an odd EndOption, so the form
								// waits for Close.
								m_onStatusErrFlg = -1;
								m_bMessageUpdateFlg = true;
								m_lResult = lResult;
								m_sPrinterStatus = "";

								if (lResult == (long)enumErrorCode.ERR_NOTREADY)
								{
									m_sPrinterStatus = sRetStatus;
								}
								bReturn = false;
							}
						}
					}
					#endregion
				}
			}
			#endregion

			// Final sync of the printed count after the loop.
			m_iPrinted = m_iIssueEndCnt;

			#region 印刷終了時の処理
			
			// Reaching the total overrides any earlier false; the checks further down may clear it
			// again.
			if (m_iIssueEndCnt == m_arldatFileData.Count)
			{	// 印刷終了時の処理
				bReturn = true;

				// 送信終了メッセージ
				if (m_iEndOption >= 2 && m_iDeviceNumber != 1 && m_iDeviceNumber != 2)
				{
					// With EndOption 2 or more and a device number other than 1 or 2, status is
					// polled with a 15 s timeout until a success, a not-ready result or a cancel.
					// A kept status is shown with the completion text; otherwise only the
					// completion text appears.
					string sKeepMessage = m_sPrinterStatus;

					// 次の要求送信開始で基点時間取得
					iTime2 = System.Environment.TickCount;
					// Closeを押下されるまで継続
					do
					{
						Application.DoEvents();

						RecvFlgClear();

						if (GetStatusExAllIss(15000, ref sRetStatus, ref lResult))
						{
							if (sKeepMessage != "")
							{
								if (!m_Bcp.GetMessage("IDS_SEND_COMPLETE", ref sResource)) {
									sResource = Generate.GetPrivateResourceString("IDS_SEND_COMPLETE", m_Bcp.Language);
								}
								lblStatus.Text = sResource + CrLf;

								m_Bcp.CheckIssueRetMsg(sKeepMessage, (long)enumErrorCode.ERR_NOTREADY, ref sErrorMessage);
								if (!m_Bcp.GetMessage("IDS_REQUEST_CHECK", ref sResource)) {
									sResource = Generate.GetPrivateResourceString("IDS_REQUEST_CHECK", m_Bcp.Language);
								}
								lblStatus.Text = lblStatus.Text + sErrorMessage + CrLf + sResource;
							}
							else
							{
								lblStatus.Text = "";
								if (!m_Bcp.GetMessage("IDS_SEND_COMPLETE", ref sResource)) {
									sResource = Generate.GetPrivateResourceString("IDS_SEND_COMPLETE", m_Bcp.Language);
								}
								lblStatus.Text = lblStatus.Text + sResource;
							}
							break;
						}
						else if (lResult == (long)enumErrorCode.ERR_NOTREADY)
						{
							if (sKeepMessage != "")
							{
								if (!m_Bcp.GetMessage("IDS_SEND_COMPLETE", ref sResource))
								{
									sResource = Generate.GetPrivateResourceString("IDS_SEND_COMPLETE", m_Bcp.Language);
								}
								lblStatus.Text = sResource + CrLf;

								m_Bcp.CheckIssueRetMsg(sKeepMessage, (long)enumErrorCode.ERR_NOTREADY, ref sErrorMessage);
								if (!m_Bcp.GetMessage("IDS_REQUEST_CHECK", ref sResource))
								{
									sResource = Generate.GetPrivateResourceString("IDS_REQUEST_CHECK", m_Bcp.Language);
								}
								lblStatus.Text = lblStatus.Text + sErrorMessage + CrLf + sResource;
							}
							else
							{
								lblStatus.Text = "";
								if (!m_Bcp.GetMessage("IDS_SEND_COMPLETE", ref sResource))
								{
									sResource = Generate.GetPrivateResourceString("IDS_SEND_COMPLETE", m_Bcp.Language);
								}
								lblStatus.Text = lblStatus.Text + sResource;
							}
							break;
						}
						else
						{
							// 送信中表示
							sResource = m_ContinueMessage;
							// One dot per full 15 s since the polling began.
							for (int i = 0; i < ((System.Environment.TickCount - iTime2) / 15000); i++)
							{
								sResource += ".";
							}
							lblStatus.Text = sResource + CrLf;

							if (sKeepMessage != "")
							{
								m_Bcp.CheckIssueRetMsg(sKeepMessage, (long)enumErrorCode.ERR_NOTREADY, ref sResource);
								if (!m_Bcp.GetMessage("IDS_REQUEST_CHECK", ref sMessage))
								{
									sMessage = Generate.GetPrivateResourceString("IDS_REQUEST_CHECK", m_Bcp.Language);
								}
								sResource = sResource + CrLf + sMessage;
								lblStatus.Text = lblStatus.Text + sResource;
							}
						}
						System.Threading.Thread.Sleep(100);
					} while (!m_DialogCanceled);

					Application.DoEvents();

					// Close押下時
					if (m_DialogCanceled)
					{
						// A cancel during this polling fails the run and clears the status.
						bReturn = false;
						m_sPrinterStatus	= "";
						m_lResult			= 0;
					}
				}
				else
				{	// 終了オプションが有効でない場合
					// Without send polling, the plain completion text is shown.
					if (!m_Bcp.GetMessage("IDS_ISSUE_COMPLETE", ref sResource))
					{
						sResource = Generate.GetPrivateResourceString("IDS_ISSUE_COMPLETE", m_Bcp.Language);
					}
					lblStatus.Text = sResource;
				}

				// Closeボタン=Close表示
				if (!m_Bcp.GetMessage("IDS_CAPTION_CLOSE", ref sResource))	{
					sResource = Generate.GetPrivateResourceString("IDS_CAPTION_CLOSE", m_Bcp.Language);
				}
				btnControl.Text = sResource;
				Application.DoEvents();
			}
			#endregion

			// States above ns_WaitIssueCompletion (ns_WaitIssueDone, ns_GetStsAbort, ns_Abort) or
			// any cancel fail the run. A cancel while still in ns_Issue or ns_GetStsStart is
			// reported as DLGCLOSED with empty status; other states keep the status already
			// recorded.
			if (iLoopState > (int)enumStatusState.ns_WaitIssueCompletion || m_DialogCanceled)
			{
				// エラー、途中キャンセルの場合
				bReturn = false;

				if ((iLoopState < (int)enumStatusState.ns_WaitIssueCompletion && m_DialogCanceled))
				{
					m_sPrinterStatus = "";
					m_lResult = (long)enumErrorCode.DLGCLOSED;
				}
			}

			// An odd EndOption without a cancel keeps the dialog up until Close. Setting
			// m_DialogAbort true makes the click skip the prompt and set m_DialogQuit.
			if (m_iEndOption % 2 != 0 && !m_DialogCanceled)
			{	// 終了オプション設定の場合はcloseボタン押下を待つ
				m_DialogAbort = true;
				m_DialogQuit = false;
				while (!m_DialogQuit)
				{
					System.Threading.Thread.Sleep(100);
					Application.DoEvents();
				}
			}

			return bReturn;
		}

		/// <summary>
		/// スプーラフラグをクリアしてからステータス取得
		/// </summary>
		/// <returns>判定結果</returns>
		bool GetStatusExAllIss(int WaitMs, ref string PrinterStatus, ref long Result)
		{

			#region 変数宣言

			// Polls the printer status once, or again each time the user answers Yes to retry in
			// send mode. Send mode calls m_Bcp.GetStatus directly; the other modes send the WS
			// command and wait up to WaitMs for a notification. Returns false when the last
			// attempt failed, the status check rejected the status, or the dialog was cancelled.
			string sMessage = "";
			string sResMessage = "";
			string sResource = "";

			bool bReturn = false;
			// Stays None on success and becomes No on failure; Yes from the retry prompt repeats
			// the attempt.
			DialogResult Result_tmp = DialogResult.None;

			#endregion

			// 発行待機要求解除
			m_Bcp.Reset((int)enumSendMode.ns_CancelJob, 2, out Result);

			do
			{
				Result_tmp = DialogResult.None;
				// ダイアログ処理の開始
				Application.DoEvents();

				if (m_iIssMode == (int)enumIssMode.ns_ScanIssSendMode)
				{
					// 非スキャンISS側
					bReturn = m_Bcp.GetStatus(ref PrinterStatus, out Result);
				}
				else
				{
					// スキャンISS側　WSは常にフラグクリアが必要
					RecvFlgClear();

					// The flags were cleared just before, so any non-zero m_onStatusResult seen
					// below belongs to this request.
					bReturn = m_Bcp.SendCommand("WS", out Result);
					if (bReturn)
					{
						int iTime1 = System.Environment.TickCount;
						int iWaitTime = WaitMs;			// タイムアウト時間計測用
						// onStatus受信待ち
						while (!m_DialogCanceled)
						{
							System.Threading.Thread.Sleep(100);
							Application.DoEvents();
							lock (m_onStatusString)
							{
								// onStatus受信時
								if (m_onStatusResult != 0)
								{
									// Any result other than not-ready fails at once. A not-ready
									// string whose third character is '1' is accepted; other
									// not-ready strings are cleared and waited for again until
									// WaitMs passes.
									if (m_onStatusResult != (long)enumErrorCode.ERR_NOTREADY)
									{
										// トランザクション処理エラーまたは予期しないエラー
										Result = m_onStatusResult;
										bReturn = false;
										break;
									}
									// 復帰報告
									if (m_onStatusString[2] == '1')
									{
										// 成功で抜ける
										PrinterStatus	= m_onStatusString;
										Result			= m_onStatusResult;
										break;
									}

									// それ以外はフラグをもう一度クリアして待ち続ける
									RecvFlgClear();
								}
							}
							// Exceeding WaitMs gives ERR_RESPONSE; a cancel ends the wait through
							// the loop condition.
							if ((System.Environment.TickCount - iTime1) > iWaitTime)
							{
								Result = (long)enumErrorCode.ERR_RESPONSE;
								bReturn = false;
								break;
							}
						}
					}
				}

				// A cancel overrides any result: empty status, DLGCLOSED and no retry prompt.
				if (m_DialogCanceled)
				{
					PrinterStatus = "";
					Result = (long)enumErrorCode.DLGCLOSED;
					return false;
				}

				// On failure, an unset zero result becomes ERR_RESPONSE_EX and the status is
				// emptied. Only send mode asks whether to retry; scan-issue mode returns false
				// directly.
				if (!bReturn)
				{
					Result_tmp = DialogResult.No;
					if (Result == 0)	Result = (long)enumErrorCode.ERR_RESPONSE_EX;
					if (PrinterStatus != null) PrinterStatus = "";

					if (m_iIssMode == (int)enumIssMode.ns_ScanIssSendMode)
					{
						if (!m_Bcp.GetMessage(Result, ref sResMessage))
						{
							if (!m_Bcp.GetMessage("ERR_RESPONSE", ref sResMessage)) {
								sResMessage = Generate.GetPrivateResourceString("IDS_ERR_RESPONSE", m_Bcp.Language);
							}
						}

						if (!m_Bcp.GetMessage("ERR_CONFIRM", ref sMessage)) {
							sMessage = Generate.GetPrivateResourceString("IDS_CONFIRM", m_Bcp.Language);
						}
						sMessage = sResMessage + CrLf + sMessage;

						if (!m_Bcp.GetMessage("ERR_TITLE", ref sResource)) {
							sResource = Generate.GetPrivateResourceString("IDS_TITLE_ERR", m_Bcp.Language);
						}
						Result_tmp = MessageBox.Show(sMessage, sResource, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
					}
				}
				else
				{
					// A received status is still checked, and any non-zero code from
					// CheckRecStatusAllIss counts as failure, with the same retry prompt in send
					// mode.
					if (CheckRecStatusAllIss(ref PrinterStatus, ref Result) != 0)
					{
						Result_tmp = DialogResult.No;

						if (m_iIssMode == (int)enumIssMode.ns_ScanIssSendMode)
						{
							sMessage = "";
							// The status text is used as the message key. Without a match, the
							// generic status template is formatted with it; otherwise the code
							// template is appended when one exists.
							if (!m_Bcp.GetMessage(PrinterStatus, ref sResMessage))
							{
								if (!m_Bcp.GetMessage("ERR_STATUS", ref sResMessage)) {
									sResMessage = Generate.GetPrivateResourceString("IDS_ERR_STATUS", m_Bcp.Language);
								}
								sResMessage = string.Format(sResMessage, PrinterStatus);
							}
							else
							{
								string sCode = "";
								if (m_Bcp.GetMessage("ERR_CODE", ref sCode))
								{
									sResMessage = sResMessage + string.Format(sCode, PrinterStatus);
								}
							}

							if (!m_Bcp.GetMessage("ERR_CONFIRM", ref sMessage)) {
								sMessage = Generate.GetPrivateResourceString("IDS_CONFIRM", m_Bcp.Language);
							}
							sMessage = sResMessage + CrLf + sMessage;

							if (!m_Bcp.GetMessage("ERR_TITLE", ref sResource)) {
								sResource = Generate.GetPrivateResourceString("IDS_TITLE_ERR", m_Bcp.Language);
							}
							Result_tmp = MessageBox.Show(sMessage, sResource, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
						}
					}
				}
				// リトライ確認
				if (Result_tmp == DialogResult.Yes)
				{
					continue;
				}
				break;

			} while (true);
			// True only when the last attempt left Result_tmp at None.
			return Result_tmp != DialogResult.No;
		}
		/// <summary>
		/// ステータス判定処理
		/// </summary>
		/// <returns>判定結果</returns>
		int CheckRecStatusAllIss(ref string PrinterStatus, ref long Result)
		{
			// 空白時の処理
			if (string.IsNullOrEmpty(PrinterStatus)) {
				// An empty status fails with -1 and ERR_RESPONSE_EX.
				Result = (long)enumErrorCode.ERR_RESPONSE_EX;
				return -1;
			}

			#region ローカル変数宣言
			string sRecStatus;

			#endregion
			sRecStatus = PrinterStatus;

			int iState;
			try
			{
				// The first two characters are read as a decimal code, so "29" gives 29;
				// non-numeric text gives -1.
				iState = Convert.ToInt32(sRecStatus.Substring(0, 2));
			}
			catch (FormatException)
			{
				iState = -1;
			}

			switch (iState)
			{
				// These codes are acceptable and return 0. Every branch sets Result to
				// ERR_NOTREADY, and other codes are returned as they are for the caller to treat
				// as failure when non-zero.
				case (int)enumRpterTrblReq.RPTER_SENDING:			// アクティブ
				case (int)enumRpterTrblReq.RPTER_TRBLRECOVERYED:	// 復帰報告
				case 27:
				case 29:
					// アクティブ 復帰報告 27 29の場合はリトライする必要無し
					if (PrinterStatus != null) PrinterStatus = sRecStatus;
					Result = (long)enumErrorCode.ERR_NOTREADY;
					return 0;
				default:
					// それ以外の場合はリトライ
					if (PrinterStatus != null) PrinterStatus = sRecStatus;
					Result = (long)enumErrorCode.ERR_NOTREADY;
					return iState;
			}
		}

		/// <summary>
		/// 印刷データセット処理
		/// </summary>
		/// <param name="arlIndex"></param>
		/// <param name="strData"></param>
		/// <param name="ExFlg"></param>
		/// <param name="Result"></param>
		/// <returns></returns>
		bool SetObjectFileData(ArrayList arlIndex, string strData, bool ExFlg, out long Result)
		{
			// Walks the index list in step with the fields of strData: field n belongs to index
			// entry n. Entries IssueCnt and CutInterval set the per-record count and cut interval,
			// and keep the current value when the field is not a valid integer. Failures do not
			// stop the walk; later errors overwrite Result, and bReturn becomes false.
			Result = 0;
			bool bReturn = true;
			string tmprecData = "";
			bool nmlFlg = false;
			int IssueCnt = 0;
			int CutInterval = 0;
			long tmpResult = 0;

			// Extended format: every other non-blank entry is a keyword passed to SetObjectDataEx.
			if (ExFlg)
			{	// 拡張データ形式
				string strIssueSubItem = "";
				for (int sCnt = 0; sCnt < arlIndex.Count; sCnt++)
				{
					tmprecData = Generate.GetOneFieldFromString(strData, sCnt);
					strIssueSubItem = (string)arlIndex[sCnt];

					if (strIssueSubItem == "IssueCnt")
					{	// 印刷部数の保持
						try
						{
							IssueCnt = Convert.ToInt32(tmprecData);
						}
						catch
						{
							IssueCnt = m_iObjIssueCnt;
						}
						finally
						{
							m_iObjIssueCnt = IssueCnt;
						}
					}
					else if (strIssueSubItem == "CutInterval")
					{	// カット間隔の保持
						try
						{
							CutInterval = Convert.ToInt32(tmprecData);
						}
						catch
						{
							CutInterval = m_iObjCutInterval;
						}
						finally
						{
							m_iObjCutInterval = CutInterval;
						}
					}
					else
					{	// 印刷データ
						if (string.IsNullOrEmpty(strIssueSubItem.Trim()))
							continue;
						if (!m_Bcp.SetObjectDataEx(strIssueSubItem, tmprecData, out tmpResult))
						{
							// A keyword search error is reported as ERR_START_RANGE_OUT.
							if (tmpResult == (long)enumErrorCode.ERR_SEACH_KEYWORD)
							{
								Result = (long)enumErrorCode.ERR_START_RANGE_OUT;
							}
							else
							{
								Result = tmpResult;
							}
							bReturn = false;
						}
						else
						{
							// 通常印刷データ判別用
							nmlFlg = true;
						}
					}
				}
			}
			else
			{	// 通常データ形式
				// Normal format: an entry lists item numbers joined by '=', and every listed item
				// receives the same field value.
				string strSetItemData = "";
				string strIssueSubItem = "";
				int startPos = 0;
				int crntPos = 0;
				int issueItem = 0;
				bool linkFlg = true;
				for (int sCnt = 0; sCnt < arlIndex.Count; sCnt++)
				{
					tmprecData = Generate.GetOneFieldFromString(strData, sCnt);
					strIssueSubItem = (string)arlIndex[sCnt];

					if (strIssueSubItem == "IssueCnt")
					{	// 印刷部数の保持
						try
						{
							IssueCnt = Convert.ToInt32(tmprecData);
						}
						catch
						{
							IssueCnt = m_iObjIssueCnt;
						}
						finally
						{
							m_iObjIssueCnt = IssueCnt;
						}

					}
					else if (strIssueSubItem == "CutInterval")
					{	// カット間隔の保持
						try
						{
							CutInterval = Convert.ToInt32(tmprecData);
						}
						catch
						{
							CutInterval = m_iObjCutInterval;
						}
						finally
						{
							m_iObjCutInterval = CutInterval;
						}
					}
					else
					{	// 印刷データ
						linkFlg = true;
						startPos = 0;
						crntPos = 0;
						issueItem = 0;
						do
						{
							// For "3=7", '=' at 1 gives item 3 and startPos becomes 2; no further
							// '=' follows, so crntPos is 3 and item 7 is set last. A trailing '='
							// as in "3=" yields an empty segment, which fails to parse.
							crntPos = strIssueSubItem.IndexOf("=", startPos);

							if (crntPos < 0)
							{
								crntPos = strIssueSubItem.Length;
								linkFlg = false;	// '='が無い場合は最後の項目
							}

							// Blank entries are skipped; the check uses the whole entry, not the
							// current segment.
							if (!string.IsNullOrEmpty(strIssueSubItem.Trim()))
							{
								strSetItemData = strIssueSubItem.Substring(startPos, crntPos - startPos);
								try
								{
									issueItem = Convert.ToInt32(strSetItemData);
								}
								catch (FormatException)
								{
									// 項目番号が数字でない場合
									if (Result != (long)enumErrorCode.ERR_DATANULL)
										Result = (long)enumErrorCode.ERR_NOSCANISSKEYS;
									// A non-numeric item sets ERR_NOSCANISSKEYS unless
									// ERR_DATANULL is already recorded, then moves on to the next
									// segment.
									bReturn = false;
									startPos = crntPos + 1;
									continue;
								}

								if (!m_Bcp.SetObjectData(issueItem, tmprecData, out tmpResult))
								{
									if(tmpResult == (long)enumErrorCode.ERR_SEACH_KEYWORD)
									{
										Result = (long)enumErrorCode.ERR_START_RANGE_OUT;
									} else {
										Result = tmpResult;
									}
									bReturn = false;
								}
								else
								{
									// 通常印刷データ判別用
									nmlFlg = true;
								}
							}

							startPos = crntPos + 1;
						} while (linkFlg);
					}
				}
			}

			// 印刷データ無し
			if (!nmlFlg)
				if (Result != (long)enumErrorCode.ERR_DATANULL)
					Result = (long)enumErrorCode.ERR_NODATA;

			// If no item was set, the check just above replaced Result with ERR_NODATA unless
			// ERR_DATANULL was held. bReturn is not changed by that check, so callers must read
			// Result.
			return bReturn;
		}
		/// <summary>
		/// onStatus受信情報をクリアする処理
		/// </summary>
		protected void RecvFlgClear()
		{
			// lock()文：一つのスレッド以外からアクセスされないようにする
			lock (this)
			{
				// A zero result is what the status wait treats as nothing received yet;
				// m_onStatusErrFlg is not touched.
				m_onStatusResult = 0;
				m_onStatusString = "";
				m_onStatusMessage = "";
			}
		}

		#endregion // 印刷ルーチン関連
		#region ローカル変数
		/// <summary>
		/// 開放処理に使用する
		/// </summary>
		private IContainer components;
		/// <summary>btnControl</summary>
		public System.Windows.Forms.Button btnControl;
		/// <summary>lblProgress</summary>
		public System.Windows.Forms.Label lblProgress;
		/// <summary>lblStatus</summary>
		public System.Windows.Forms.Label lblStatus;
		/// <summary>timer1</summary>
		private System.Windows.Forms.Timer timer1;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public frmAllIssue()
		{
			// Windows フォーム デザイナ サポートに必須です。
			InitializeComponent();
		}
		/// <summary>
		/// オブジェクトを解放します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only a managed dispose releases the designer container, which owns the timer.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// コンポーネント初期化（フォームデザイナで使用）
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnControl = new System.Windows.Forms.Button();
			this.lblProgress = new System.Windows.Forms.Label();
			this.lblStatus = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			//
			// btnControl
			//
			this.btnControl.Location = new System.Drawing.Point(106, 119);
			this.btnControl.Name = "btnControl";
			this.btnControl.Size = new System.Drawing.Size(100, 20);
			this.btnControl.TabIndex = 0;
			this.btnControl.Text = "Close";
			this.btnControl.Click += new System.EventHandler(this.btnControl_Click);
			//
			// lblProgress
			//
			this.lblProgress.Location = new System.Drawing.Point(38, 9);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(232, 20);
			this.lblProgress.TabIndex = 0;
			this.lblProgress.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lblProgress.Visible = false;
			//
			// lblStatus
			//
			this.lblStatus.Location = new System.Drawing.Point(16, 31);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(284, 85);
			this.lblStatus.TabIndex = 1;
			//
			// timer1
			//
			this.timer1.Interval = 50;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			//
			// frmAllIssue
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(312, 166);
			this.ControlBox = false;
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.btnControl);
			this.Controls.Add(this.lblStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAllIssue";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "AllIssue";
			this.Load += new EventHandler(this.frmAllIssue_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}

	// ループ状態
	enum enumStatusState
	{
		/// <summary>
		/// Values are not in declaration order. AllIssueMain's comparisons rely on Issue 0 &lt;
		/// GetStsStart 1 &lt; WaitIssueCompletion 2 &lt; WaitIssueDone 3 &lt; GetStsAbort 4 &lt;
		/// Abort 5.
		/// </summary>
		ns_Issue = 0,					// 発行
		ns_GetStsStart = 1,				// ステータス取得開始
		ns_Abort = 5,					// 中止
		ns_WaitIssueDone = 3,			// エラー回復待ち
		ns_WaitIssueCompletion = 2,		// 発行完了待ち
		ns_GetStsAbort = 4				// ステータス取得中止
	}
	// 中止状態
	enum enumAbortedState
	{
		/// <summary>
		/// Saves m_DialogAbort while an error is pending so that it can be restored on recovery.
		/// </summary>
		ns_NotAborted = 0,
		ns_Aborted = 1
	}
}
