/*
 * Drives a label printer through synchronous calls that return a bool and fill a numeric Result:
 * ComStruct owns the port and its send and receive queues, LfmFile builds command bytes from the
 * loaded label format, and BarSet supplies sizing rules. OpenPort must succeed first, because each
 * sending call checks the open flag. Commands pass through FlushBlock, which takes a block from
 * ComStruct, lets a builder fill it and flushes it; SendBlock and WaitSent then wait for the port
 * to take it. GetStatus and Issue read replies themselves, while during AllIssue the asynchronous
 * handler passes each status to the dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// BCP コントロール: ポート、ラベルフォーマット、発行、ステータス、一括発行
	/// 失敗はすべて false と Result で返す(例外は投げない)
	/// </summary>
	public class BCPControl : IDisposable
	{
		private delegate bool CommandBuilder(ref TRANSBLOCK pTrans);

		private ComStruct m_Com = new ComStruct();
		private LfmFile m_Lfm = new LfmFile();
		private BarSet m_BarSet = new BarSet();
		/// <summary>
		/// Set only after InitializeDevice succeeds and cleared at the start of ClosePort;
		/// CheckPortOpen reads it before each port operation.
		/// </summary>
		private bool m_PortOpen;
		private int m_CodePage;
		private int m_CtlCode;
		private frmAllIssue m_AllIssue;			// 一括発行中のダイアログ

		/// <summary>ポート設定 COMn:…, DRV:名前, FILE:パス, TCP://ホスト:ポート, USB:デバイス, Bluetooth:COMn</summary>
		public string PortSetting { get; set; } = "";
		/// <summary>発行モード(enumIssMode)</summary>
		public int IssMode { get; set; }
		/// <summary>内蔵メッセージの言語 0:日本語 それ以外:英語</summary>
		public int Language { get; set; }
		/// <summary>受信タイムアウト(秒)</summary>
		public int RecvTimeout { get; set; } = 90;
		/// <summary>メッセージファイル(ini)</summary>
		public string MessageFile { get; set; } = "";

		public BCPControl()
		{
			// m_CodePage is still 0 here, so the format object starts with encoding number 0 until
			// CodePage is set.
			m_Lfm.SetCurrentEncoding(m_CodePage);
			m_Com.BcpUnSyncMessage += new BcpUnSyncMessageEventHandler(OnUnSyncMessage);
		}

		public void Dispose()
		{
			m_Com.Dispose();
		}

		#region 設定

		/// <summary>文字コード(LfmFile.SetCurrentEncoding の番号)</summary>
		public int CodePage
		{
			get { return m_CodePage; }
			set { m_CodePage = value; m_Lfm.SetCurrentEncoding(value); }
		}

		/// <summary>制御コード 0:ESC 1:{ }</summary>
		public int ControlCode
		{
			get { return m_CtlCode; }
			set { m_CtlCode = value; m_Lfm.SetCtlCode(value); }
		}

		/// <summary>ファイルポート 0:置き換え それ以外:追加書き</summary>
		public int FileOption
		{
			get { return BarSet.FileOption; }
			// The option is static on BarSet, so setting it here changes it for every BCPControl
			// in the process.
			set { BarSet.FileOption = value; }
		}

		public int Sensor { get { return m_Lfm.GetSensor(); } set { m_Lfm.SetSensor(value); } }
		public char PrintMode
		{
			get { string s = m_Lfm.GetPrintMode(); return (s.Length > 0) ? s[0] : '\0'; }
			set { m_Lfm.SetPrintMode(value); }
		}
		public int PrintSpeed { get { return m_Lfm.GetPrintSpeed(); } set { m_Lfm.SetPrintSpeed(value); } }
		public int RibbonMode { get { return m_Lfm.GetRibbonMode(); } set { m_Lfm.SetRibbonMode(value); } }
		public int Rotation { get { return m_Lfm.GetRotation(); } set { m_Lfm.SetRotation(value); } }
		public int EnergyTypeT { get { return m_Lfm.GetEnergyTypeT(); } set { m_Lfm.SetEnergyTypeT(value); } }
		public int EnergyTypeD { get { return m_Lfm.GetEnergyTypeD(); } set { m_Lfm.SetEnergyTypeD(value); } }

		// 微調整は変更したら次の発行で送り直す
		public int FeedAdjust
		{
			get { return m_Lfm.GetFeedAdj(); }
			set { m_Lfm.SetFeedAdj(value); m_Lfm.PInfo.piConfig.SetPosAdjSendState(false); }
		}
		public int CutAdjust
		{
			get { return m_Lfm.GetCutAdj(); }
			set { m_Lfm.SetCutAdj(value); m_Lfm.PInfo.piConfig.SetPosAdjSendState(false); }
		}
		public int BackFeedAdjust
		{
			get { return m_Lfm.GetBackFeedAdj(); }
			set { m_Lfm.SetBackFeedAdj(value); m_Lfm.PInfo.piConfig.SetPosAdjSendState(false); }
		}
		public int HeatAdjust
		{
			get { return m_Lfm.GetHeatAdj(); }
			set { m_Lfm.SetHeatAdj(value); m_Lfm.PInfo.piConfig.SetDensAdjSendState(false); }
		}
		public int RibbonAdjust
		{
			get { return m_Lfm.GetRibbonAdj(); }
			set { m_Lfm.SetRibbonAdj(value); m_Lfm.PInfo.piConfig.SetDensAdjSendState(false); }
		}
		/// <summary>ヘッド濃淡(次の濃度調整コマンドで一度だけ送る)</summary>
		public int HeadAdjust
		{
			set { m_Lfm.SetHeadAdj(value); m_Lfm.SetHeadAdjustFlg(1); m_Lfm.PInfo.piConfig.SetDensAdjSendState(false); }
		}
		/// <summary>ダウンロードグラフィックの描画方法</summary>
		public int GraphicType
		{
			set { m_Lfm.SetGraphicType(value); }
		}

		#endregion

		#region ポート

		/// <summary>
		/// ポートを開く。ラベルサイズと微調整は次の発行で送り直す。
		/// </summary>
		public bool OpenPort(out long Result)
		{
			long lResult;
			if (m_PortOpen)
			{
				ClosePort(out lResult);
			}
			string sPort = PortSetting ?? "";
			m_Com.DeviceNumber = GetDeviceNumber(sPort);
			m_Com.iIssMode = IssMode;
			// For USB the text after the four-character "USB:" prefix is the device name, e.g.
			// "USB:dev1" gives "dev1"; other port kinds pass null.
			string sUsbDevice = (m_Com.DeviceNumber == 4) ? sPort.Substring(4) : null;
			if (!m_Com.InitializeDevice(sPort, sUsbDevice, out Result))
			{
				return false;
			}
			m_PortOpen = true;
			m_Lfm.PInfo.piConfig.SetLabelSizeSendState(false);
			m_Lfm.PInfo.piConfig.SetPosAdjSendState(false);
			m_Lfm.PInfo.piConfig.SetDensAdjSendState(false);
			return true;
		}

		public bool ClosePort(out long Result)
		{
			if (!CheckPortOpen(out Result))
			{
				return false;
			}
			// The flag is cleared before CloseDevice, so even a failed close leaves the object
			// closed and a later OpenPort will not try to close it again.
			m_PortOpen = false;
			if (!m_Com.CloseDevice())
			{
				Result = (long)enumErrorCode.ERR_CLOSEPORT;
				return false;
			}
			return true;
		}

		// ポート種別 0:COM 1:ドライバ 2:ファイル 3:TCP 4:USB 5:Bluetooth
		private static int GetDeviceNumber(string sPort)
		{
			// The array order gives the port kind number; "COM" has no colon, so "COM3:9600"
			// matches index 0, and an unknown prefix yields -1, which is stored as the device
			// number unchanged.
			string[] prefix = { "COM", "DRV:", "FILE:", "TCP:", "USB:", "Bluetooth:" };
			for (int i = 0; i < prefix.Length; i++)
			{
				if (sPort.StartsWith(prefix[i], StringComparison.Ordinal))
					return i;
			}
			return -1;
		}

		private bool CheckPortOpen(out long Result)
		{
			Result = m_PortOpen ? 0 : (long)enumErrorCode.ERR_PORTCLOSED;
			return m_PortOpen;
		}

		/// <summary>
		/// コマンドを1ブロックに作って送信キューに入れる
		/// </summary>
		private bool FlushBlock(int iSize, CommandBuilder build, out long Result)
		{
			if (!CheckPortOpen(out Result))
			{
				return false;
			}
			TRANSBLOCK pTrans = m_Com.GetTransBlock(iSize);
			// A missing block, a builder failure or a failed flush all report ERR_SEND; the data
			// is only queued here and may not have left the port yet.
			if (pTrans == null || !build(ref pTrans) || !m_Com.FlushSendBuffer())
			{
				Result = (long)enumErrorCode.ERR_SEND;
				return false;
			}
			return true;
		}

		/// <summary>
		/// コマンドを送り、ポートが受け取るまで待つ
		/// </summary>
		private bool SendBlock(int iSize, CommandBuilder build, out long Result)
		{
			return FlushBlock(iSize, build, out Result) && WaitSent(out Result);
		}

		/// <summary>
		/// 送信キューに入れたコマンドへのプリンタの応答を待って読む(古い応答は送信前に捨てておく)
		/// </summary>
		private bool ReadReply(ref string PrinterStatus, out long Result)
		{
			Result = 0;
			if (!m_Com.WaitReceiveStatus5(RecvTimeout * 1000))
			{
				Result = (long)enumErrorCode.ERR_RESPONSE;
				return false;
			}
			return m_Com.CheckRecStatus(ref PrinterStatus, ref Result) != -1;
		}

		private bool WaitSent(out long Result)
		{
			Result = 0;
			if (!m_Com.WaitReceiveStatus2(RecvTimeout * 1000))
			{
				Result = (m_Com.iStatus == -2) ? (long)enumErrorCode.ERR_SEND_TIMEOUT : (long)enumErrorCode.ERR_SEND;
				return false;
			}
			return true;
		}

		/// <summary>
		/// コマンドを枠(ESC…LF NUL または {…|})を付けて送る
		/// </summary>
		public bool SendCommand(string Command, out long Result)
		{
			string sFramed = Command;
			// The framed copy only sizes the block in bytes under the current encoding;
			// SetSendCommand then writes into the block from the unframed string.
			m_Lfm.SetSendCommand2(ref sFramed);
			return SendBlock(m_Lfm.GetCurrentEncoding().GetByteCount(sFramed),
				(ref TRANSBLOCK t) => m_Lfm.SetSendCommand(Command, ref t), out Result);
		}

		/// <summary>
		/// 枠の付いたデータをそのまま現在の文字コードで送り、ポートが受け取るまで待つ
		/// </summary>
		public bool SendData(string Data, out long Result)
		{
			if (!CheckPortOpen(out Result))
			{
				return false;
			}
			// Null data is sent as an empty string; the whole text is encoded in one go with the
			// current code page.
			if (!m_Com.SetTransData(m_Lfm.GetCurrentEncoding().GetBytes(Data ?? "")) || !m_Com.FlushSendBuffer())
			{
				Result = (long)enumErrorCode.ERR_SEND;
				return false;
			}
			return WaitSent(out Result);
		}

		/// <summary>
		/// ステータス要求(WS)を送り、応答を読む。応答があれば true(内容は PrinterStatus で判断する)
		/// </summary>
		public bool GetStatus(ref string PrinterStatus, out long Result)
		{
			if (m_PortOpen)
			{
				// Clearing received records before the request keeps an older reply from being
				// taken as the answer; with the port closed, FlushBlock reports ERR_PORTCLOSED
				// instead.
				m_Com.ListClear();
			}
			if (!FlushBlock(5, m_Lfm.RequestStatusCommand, out Result) || !ReadReply(ref PrinterStatus, out Result))
			{
				return false;
			}
			// Any reply counts as success whatever its content; Result is reset because
			// CheckRecStatus may have set it.
			Result = 0;
			return true;
		}

		/// <summary>
		/// ns_CancelJob: Param 0 送信待ちを破棄、1 送信を保留、2 保留を解除。それ以外はプリンタリセット。
		/// </summary>
		public bool Reset(int SendMode, int Param, out long Result)
		{
			if (SendMode != (int)enumSendMode.ns_CancelJob)
			{
				// Any mode other than cancel sends a printer reset through the normal send path,
				// which also checks the port.
				return SendBlock(7, m_Lfm.PrinterResetCommand, out Result);
			}
			if (!CheckPortOpen(out Result))
			{
				return false;
			}
			if (Param == 0)
			{
				m_Com.TransClear();
			}
			else if (Param == 1)
			{
				m_Com.SetSleepThread(true);
			}
			else if (Param == 2)
			{
				m_Com.SetSleepThread(false);
			}
			return true;
		}

		/// <summary>
		/// 送信待ちのブロック数
		/// </summary>
		public bool GetSendBuffCount(out int Count, out long Result)
		{
			Count = m_PortOpen ? m_Com.pTransBlock.Count : 0;
			return CheckPortOpen(out Result);
		}

		#endregion

		#region メッセージ

		/// <summary>
		/// メッセージファイルの [MESSAGE] から読む。プリンタステータスは先頭2桁で引く。
		/// ファイルか項目が無ければ false。
		/// </summary>
		public bool GetMessage(string Key, ref string Message)
		{
			// A printer status such as "021" is looked up as "02"; keys not starting with two
			// digits are used whole.
			if (Key != null && Key.Length >= 2 && char.IsDigit(Key[0]) && char.IsDigit(Key[1]))
			{
				Key = Key.Substring(0, 2);
			}
			return ReadMessage(Key, ref Message);
		}

		/// <summary>
		/// エラーコードは16進の文字列(例 800A044E)で引く
		/// </summary>
		public bool GetMessage(long Code, ref string Message)
		{
			// Uppercase hex with no padding: 255 becomes "FF", and a negative code gives the
			// 16-digit two's complement form.
			return ReadMessage(Code.ToString("X"), ref Message);
		}

		private bool ReadMessage(string Key, ref string Message)
		{
			if (string.IsNullOrEmpty(MessageFile) || !File.Exists(MessageFile) || string.IsNullOrEmpty(Key))
			{
				return false;
			}
			string sMessage = Generate.GetPrivateProfileString("MESSAGE", Key, "", MessageFile);
			// An empty value cannot be told from a missing key, since the default is empty, so
			// both return false.
			if (sMessage.Length == 0)
			{
				return false;
			}
			Message = sMessage.Replace("\\n", "\r\n");
			return true;
		}

		/// <summary>
		/// 失敗した呼び出しのメッセージ: ERR_NOTREADY はプリンタステータスの、それ以外はコードの文言
		/// </summary>
		public bool CheckIssueRetMsg(string PrinterStatus, long Result, ref string Message)
		{
			// Always returns true: when the message file has no entry, a built-in resource text in
			// the chosen Language is formatted with the status or the numeric code.
			if (Result == (long)enumErrorCode.ERR_NOTREADY)
			{
				if (!GetMessage(PrinterStatus, ref Message))
				{
					Message = string.Format(Generate.GetPrivateResourceString("IDS_ERR_STATUS", Language), PrinterStatus);
				}
			}
			else if (!GetMessage(Result, ref Message))
			{
				Message = string.Format(Generate.GetPrivateResourceString("IDS_ERR_UNKNOWN", Language), Result);
			}
			return true;
		}

		#endregion

		#region ラベルフォーマットと発行

		/// <summary>
		/// ラベルフォーマットファイル(.lfm)を機種を確かめて読む。IniPath はプリンタの拡張情報(省略可)。
		/// </summary>
		public bool LoadLfmFile(string LfmPath, string PrinterType, string IniPath, out long Result)
		{
			Result = 0;
			// Any previously loaded format is cleared first, so a failed load never leaves the old
			// format in place.
			m_Lfm.DeleteContents();
			try
			{
				// 項目の欠けたファイルは読込み中に例外になる
				m_Lfm.ReadfiletoArray(LfmPath, Generate.GetDefaultEncoding());
				m_Lfm.SetLFMName(LfmPath);
				if (!m_Lfm.LoadPrinterInfo(PrinterType ?? "", out Result) || !m_Lfm.LoadLfm(ref Result))
				{
					return false;
				}
			}
			catch (Exception)
			{
				m_Lfm.DeleteContents();
				// Exceptions clear the partly read contents again and map to PTRFILEERR; failures
				// reported by LoadPrinterInfo or LoadLfm return with their own Result.
				Result = (long)MyError.PTRFILEERR;
				return false;
			}
			BarRotate Rotate = new BarRotate();
			if (!string.IsNullOrEmpty(IniPath))
			{
				if (!File.Exists(IniPath))
				{
					Result = (long)MyError.PTRFILEERR;
					return false;
				}
				m_Lfm.LoadExPrinterInfo(IniPath);
				Rotate.Rotate0 = ReadRotate(IniPath, "ROTATE0");
				Rotate.Rotate90 = ReadRotate(IniPath, "ROTATE90");
				Rotate.Rotate180 = ReadRotate(IniPath, "ROTATE180");
				Rotate.Rotate270 = ReadRotate(IniPath, "ROTATE270");
			}
			// SetRotate runs on every successful load, so without an extension file every rotation
			// origin is reset to zero sizes.
			m_Lfm.SetRotate(ref Rotate);
			return true;
		}

		// [BARCODE] ROTATEn=幅,高さ (0 以外で右端/下端を原点にする)
		private static System.Drawing.Size ReadRotate(string IniPath, string Key)
		{
			// A value such as "120,80" gives Size(120, 80); a missing key uses "0,0", and a field
			// that does not parse leaves 0.
			string s = Generate.GetPrivateProfileString("BARCODE", Key, "0,0", IniPath);
			int w, h;
			int.TryParse(Generate.GetOneFieldFromString(s, 0), out w);
			int.TryParse(Generate.GetOneFieldFromString(s, 1), out h);
			return new System.Drawing.Size(w, h);
		}

		/// <summary>
		/// 項目番号(.lfm のオブジェクト番号、1から)にデータを設定する
		/// </summary>
		public bool SetObjectData(int ItemNo, string Data, out long Result)
		{
			// Callers number items from 1 and the format from 0, so ItemNo 3 addresses index 2;
			// null data is set as empty.
			return m_Lfm.SetObjData(ItemNo - 1, Data ?? "", out Result);
		}

		/// <summary>
		/// フィールド名の一致するオブジェクトすべてにデータを設定する
		/// </summary>
		public bool SetObjectDataEx(string FieldName, string Data, out long Result)
		{
			return m_Lfm.SetObjDataEx(FieldName, Data ?? "", out Result);
		}

		/// <summary>
		/// 発行する。双方向ポートの通常/スキャンISS送信モードではプリンタの応答を読む。
		/// </summary>
		public bool Issue(int IssueCnt, int CutInterval, ref string PrinterStatus, out long Result)
		{
			if (!CheckPortOpen(out Result))
			{
				return false;
			}
			m_Com.ListClear();
			if (!m_Lfm.CreateSendData(ref m_Com, ref m_BarSet, ref Result))
			{
				return false;
			}
			TRANSBLOCK pTrans = m_Com.GetTransBlock(64);
			if (pTrans == null || !m_Lfm.IssueCommand(IssueCnt, CutInterval, ref pTrans) || !m_Com.FlushSendBuffer())
			{
				Result = (long)enumErrorCode.ERR_SEND;
				return false;
			}
			// Driver and file ports give no printer reply, so success there only means the port
			// accepted the data.
			if (m_Com.DeviceNumber == 1 || m_Com.DeviceNumber == 2)
			{
				return WaitSent(out Result);
			}
			// In scan mode replies arrive through OnUnSyncMessage, so the call returns once the
			// data is queued.
			if (IssMode == (int)enumIssMode.ns_ScanIssMode)
			{
				return true;
			}
			// Only statuses starting 00, 40 or 41 count as success; any other reply fails with
			// whatever Result CheckRecStatus left.
			if (!ReadReply(ref PrinterStatus, out Result) || !IsNormalStatus(PrinterStatus))
			{
				return false;
			}
			Result = 0;
			return true;
		}

		// 正常(00)・動作中(40)・復帰報告(41)
		private static bool IsNormalStatus(string sStatus)
		{
			return sStatus != null && (sStatus.StartsWith("00") || sStatus.StartsWith("40") || sStatus.StartsWith("41"));
		}

		/// <summary>
		/// データファイル(1行目は項目名、以降1行1レコード)を一括発行ダイアログで発行する
		/// </summary>
		public bool AllIssue(string DataFile, int EndOption, out int Printed, ref string PrinterStatus, out long Result)
		{
			Printed = 0;
			if (!CheckPortOpen(out Result))
			{
				return false;
			}
			string[] lines;
			try
			{
				lines = File.ReadAllLines(DataFile, m_Lfm.GetCurrentEncoding());
			}
			catch (Exception)
			{
				Result = (long)enumErrorCode.ERR_DATANULL;
				return false;
			}
			using (frmAllIssue dlg = new frmAllIssue())
			{
				foreach (string name in (lines.Length > 0) ? lines[0].Split(',') : new string[0])
				{
					// Every header name is kept in order; the trims strip spaces, then digits and
					// '=' from both ends, so "3" and "3=7" leave nothing, while "Name" or "3a=7"
					// leave text and select the extended data format.
					dlg.m_arldatFileIndex.Add(name);
					// 項目番号(3=7 など)以外の項目名があれば拡張データ形式
					if (name != "IssueCnt" && name != "CutInterval" && name.Trim().Trim("0123456789=".ToCharArray()).Length > 0)
					{
						dlg.m_dataFileExFlg = true;
					}
				}
				for (int i = 1; i < lines.Length; i++)
				{
					if (lines[i].Length > 0)
					{
						dlg.m_arldatFileData.Add(lines[i]);
					}
				}
				if (dlg.m_arldatFileData.Count == 0)
				{
					Result = (long)enumErrorCode.ERR_DATANULL;
					return false;
				}
				dlg.IssMode = IssMode;
				dlg.EndOption = EndOption;
				dlg.DeviceNumber = m_Com.DeviceNumber;
				dlg.m_Bcp = this;
				// m_AllIssue is set only while the modal dialog runs, so OnUnSyncMessage feeds
				// statuses to it during that time; finally clears it even if the dialog throws.
				m_AllIssue = dlg;
				try
				{
					dlg.ShowDialog();
				}
				finally
				{
					m_AllIssue = null;
				}
				Printed = dlg.Printed;
				PrinterStatus = dlg.m_sPrinterStatus;
				Result = dlg.m_lResult;
				return dlg.DialogResult == DialogResult.OK;
			}
		}

		/// <summary>
		/// スキャンISS: 一括発行中は届いたステータスをキューから取り出してダイアログに渡す
		/// (ダイアログが無いときは GetStatus / Issue が読む)
		/// </summary>
		private void OnUnSyncMessage()
		{
			// Takes one snapshot of m_AllIssue so the checks and updates below all use the same
			// dialog.
			frmAllIssue dlg = m_AllIssue;
			RecObject pHead = m_Com.GetHeadRecData();
			if (dlg == null || pHead == null)
			{
				return;
			}
			string sStatus = "";
			long lResult = pHead.GetRecData(ref sStatus);
			m_Com.DellRecData();
			int iErrFlg = -1;								// ステータス無し(通信異常)
			if (sStatus.Length >= 3)
			{
				// A status shorter than three characters keeps -1; otherwise, e.g. "002" is normal
				// with '2' third and is counted as finished here only when EndOption is below 2.
				iErrFlg = IsNormalStatus(sStatus) ? 0 : 1;
				// 終了オプション>=2 ではダイアログが送信成功で発行終了を数える
				if (iErrFlg == 0 && sStatus[2] == '2' && dlg.EndOption < 2)
				{
					dlg.IssueEndCnt += 1;					// 発行完了
				}
			}
			string sMessage = "";
			CheckIssueRetMsg(sStatus, lResult, ref sMessage);
			dlg.onStatusString = sStatus;
			dlg.onStatusErrFlg = iErrFlg;
			dlg.onStatusMessage = sMessage;
			dlg.MessageUpdate = true;
			dlg.onStatusResult = lResult;
		}

		#endregion

		#region 用紙送り・保守

		public bool Feed(long Cut, out long Result)
		{
			// Each maintenance command is built into a block of fixed size and waits until the
			// port has taken it, like the other SendBlock callers.
			return SendBlock(12, (ref TRANSBLOCK t) => m_Lfm.FeedCommand(Cut, ref t), out Result);
		}

		public bool Exhaust(out long Result)
		{
			return SendBlock(5, m_Lfm.ExhaustCommand, out Result);
		}

		public bool ForwardFeed(int FeedCount, out long Result)
		{
			return SendBlock(10, (ref TRANSBLOCK t) => m_Lfm.ForwardFeedCommand(FeedCount, ref t), out Result);
		}

		public bool BackwardFeed(int FeedCount, out long Result)
		{
			return SendBlock(10, (ref TRANSBLOCK t) => m_Lfm.BackwardFeedCommand(FeedCount, ref t), out Result);
		}

		public bool BadDotCheck(out long Result)
		{
			return SendBlock(10, m_Lfm.BadDotCheckCommand, out Result);
		}

		/// <summary>
		/// 範囲クリア ClrMode false:A true:B
		/// </summary>
		public bool AreaClear(bool ClrMode, System.Drawing.Rectangle Area, out long Result)
		{
			return SendBlock(29, (ref TRANSBLOCK t) => m_Lfm.AreaClearImage(ClrMode, ref Area, ref t), out Result);
		}

		/// <summary>
		/// ラベル全体(設定、フォーマット、データ)を送る。ファイルポートへの保存などに使う。
		/// </summary>
		public bool SaveData(out long Result)
		{
			if (!CheckPortOpen(out Result))
			{
				return false;
			}
			// CreateSaveData may set its own Result; only when it left 0 is the failure reported
			// as ERR_SEND.
			if (!m_Lfm.CreateSaveData(ref m_Com, ref m_BarSet, ref Result) || !m_Com.FlushSendBuffer())
			{
				if (Result == 0)
					Result = (long)enumErrorCode.ERR_SEND;
				return false;
			}
			return WaitSent(out Result);
		}

		/// <summary>
		/// 発行時に挿入するデータ(位置 0～4)
		/// </summary>
		public bool SetInsertData(int Position, byte[] Data, out long Result)
		{
			Result = 0;
			// The valid range follows the format's insert list size, e.g. with 5 slots positions 0
			// to 4; anything else fails with ERR_START_RANGE_OUT.
			if (Position < 0 || Position >= m_Lfm.aryInsertData.Count)
			{
				Result = (long)enumErrorCode.ERR_START_RANGE_OUT;
				return false;
			}
			m_Lfm.SetInsertData(Position, Data);
			return true;
		}

		public bool DelInsertData(out long Result)
		{
			Result = 0;
			m_Lfm.DelInsertData();
			return true;
		}

		#endregion
	}
}
