/*
 * Holds the printer settings read from a label format file: type and version, copy count, and the
 * label configuration with flags telling whether label size, position and density adjustments are
 * to be sent. Clear resets every part. PrinterConfig clears its size, density and position objects
 * in place but replaces executeCmd and OtfSetting with new objects, so a reference kept to an old
 * one stops following the configuration.
 */
namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// プリンタ情報(ラベルフォーマットファイルから読み込む)
	/// </summary>
	internal class PrinterInfo
	{
		public PrinterHead piHead = new PrinterHead();
		public PrinterComm piComm = new PrinterComm();
		public PrinterConfig piConfig = new PrinterConfig();

		public void Clear()
		{
			piHead.piType = "";
			piHead.piVer = "";
			piComm.numCopies = 0;
			piConfig.Clear();
		}
	}

	/// <summary>
	/// 機種とバージョン
	/// </summary>
	internal class PrinterHead
	{
		public string piType = "";
		public string piVer = "";
	}

	/// <summary>
	/// 通信情報
	/// </summary>
	internal class PrinterComm
	{
		public int numCopies;
	}

	/// <summary>
	/// 発行条件(XS コマンドの各パラメータ)
	/// </summary>
	internal class ExecuteCmd
	{
		public int sensor;
		public int ribon;
		public int speed;
		public string printMode = "";
		public int rotation;
		public int energyTypeT = -1;
		public int energyTypeD = -1;
		public string cut = "0";
		public int cutPitch;
	}

	/// <summary>
	/// OpenType フォント設定(PS コマンド)
	/// </summary>
	internal class OtfSetting
	{
		public int Send;
		public int Algorithm;
		public int UnknownChar;
		public int CharFormat = 1;
	}

	/// <summary>
	/// ラベル設定と、ラベルサイズ・位置微調整・濃度調整の送信状態
	/// </summary>
	internal class PrinterConfig
	{
		public BXLabelSize LabelSize = new BXLabelSize();
		public BXDensAdjust DensAdjust = new BXDensAdjust();
		public BXPosAdjust PosAdjust = new BXPosAdjust();
		public ExecuteCmd executeCmd = new ExecuteCmd();
		public OtfSetting OtfSetting = new OtfSetting();

		/// <summary>
		/// These flags start false, change only through the Set…SendState methods, and Clear sets
		/// all three back to false.
		/// </summary>
		private bool m_LabelSizeSend;
		private bool m_PosAdjSend;
		private bool m_DensAdjSend;

		public void Clear()
		{
			LabelSize.Clear();
			DensAdjust.Clear();
			PosAdjust.Clear();
			// New objects bring back the field initializers (energy types -1, cut "0", CharFormat
			// 1), which a field-by-field reset would have to repeat.
			executeCmd = new ExecuteCmd();
			OtfSetting = new OtfSetting();
			m_LabelSizeSend = m_PosAdjSend = m_DensAdjSend = false;
		}

		public bool GetLabelSizeSendState() { return m_LabelSizeSend; }
		public void SetLabelSizeSendState(bool bSend) { m_LabelSizeSend = bSend; }
		public bool GetPosAdjSendState() { return m_PosAdjSend; }
		public void SetPosAdjSendState(bool bSend) { m_PosAdjSend = bSend; }
		public bool GetDensAdjSendState() { return m_DensAdjSend; }
		public void SetDensAdjSendState(bool bSend) { m_DensAdjSend = bSend; }
	}
}
