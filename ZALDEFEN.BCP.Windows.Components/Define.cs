namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// 非同期(スキャンISS)モードで受信電文が届いたことを知らせるイベント
	/// </summary>
	internal delegate void BcpUnSyncMessageEventHandler();

	/// <summary>
	/// BCPControl が Result に返すエラーコード。
	/// ComStruct が受信電文・接続結果に書くコードもこの値。
	/// </summary>
	public enum enumErrorCode : long
	{
		ERR_OPENPORT			= 0x800A03E8,	// ポートを開けない
		ERR_PORTCLOSED			= 0x800A03E9,	// ポートが開かれていない
		ERR_SEND				= 0x800A03EA,	// 送信バッファに設定できない / 送信できない
		ERR_SEND_TIMEOUT		= 0x800A03EB,	// 送信タイムアウト
		ERR_CLOSEPORT			= 0x800A03EC,	// ポートを閉じられない(印刷が終わらない)
		ERR_RESPONSE			= 0x800A044D,	// ステータス応答無し
		ERR_NOTREADY			= 0x800A044E,	// ステータス受信(プリンタ異常)
		ERR_NOTREADY_ISS		= 0x800A044F,	// 発行時のプリンタ異常
		ERR_RESPONSE_EX			= 0x800A0450,	// 予期しない応答
		ERR_SPOOLID_MATCH		= 0x800A0451,	// スプールID一致
		ERR_SPOOLID_RANGE_OUT	= 0x800A0452,	// スプールID範囲外
		ERR_PORTSETTING			= 0x800A0834,	// ポート設定不正
		ERR_SEACH_KEYWORD		= 0x800A0835,	// 指定オブジェクト無し
		ERR_START_RANGE_OUT		= 0x800A0836,	// 項目番号範囲外
		ERR_NODATA				= 0x800A0837,	// 印刷データ無し
		ERR_DATANULL			= 0x800A0838,	// データファイル無し/空
		ERR_NOSCANISSKEYS		= 0x800A0839,	// 項目番号が数字でない
		DLGCLOSED				= 0x800A083A	// 一括発行ダイアログを閉じた
	}

	/// <summary>
	/// ラベルフォーマット処理(LfmFile)のエラー
	/// </summary>
	internal enum MyError : long
	{
		NOERROR				= 0,
		PTRFILEERR			= 0x800A07D1,	// lfm / ini ファイル不正
		PRINTERTYPEDIFER	= 0x800A07D2,	// 機種違い
		COMMANDBUFOVER		= 0x800A07D3,	// 送信バッファ不足
		NOTEXISTOBJECT		= (long)enumErrorCode.ERR_SEACH_KEYWORD,	// オブジェクト無し
		GRAPHICNONE			= 0x800A07D5	// ビットマップファイル無し
	}

	/// <summary>
	/// 発行モード(ComStruct.iIssMode)
	/// </summary>
	public enum enumIssMode
	{
		ns_IssMode			= 0,	// 通常
		ns_ScanIssMode		= 1,	// スキャンISS(非同期)
		ns_ScanIssSendMode	= 2		// スキャンISS送信
	}

	/// <summary>
	/// Reset の送信モード
	/// </summary>
	public enum enumSendMode
	{
		ns_CancelJob		= 0,	// 発行停止/待機/待機解除
		ns_PrinterReset		= 1		// プリンタリセット
	}

	/// <summary>
	/// 特別扱いするステータスコード
	/// </summary>
	internal enum enumRpterTrblReq
	{
		RPTER_SENDING			= 40,	// 動作中
		RPTER_TRBLRECOVERYED	= 41	// 復帰報告
	}

	/// <summary>
	/// LfmFile のコマンド長(固定)
	/// </summary>
	internal enum TSIZE
	{
		CLRIMAGE	= 4,	// ESC C LF NUL
		DENSADJ		= 11,	// ESC AY;+dd,n LF NUL
		HDENSADJ	= 13,	// ESC AY;+dd,n,h LF NUL
		POSADJ		= 19,	// ESC AX;+ddd,+ddd,+dd LF NUL
		LABELSIZEA	= 20	// ESC D ddddd,dddd,ddddd LF NUL
	}

	/// <summary>
	/// 図形番号(LfmFile.LoadLfm)
	/// </summary>
	internal enum Mode
	{
		TEXT = 0, LINE = 1, RECT = 2, ROUNDRECT = 3, CIRCLE = 4, BARCODE = 5, BMP = 6, POLYGON = 7,
		DATACODE = 8, PDF417 = 9, QRCODE = 10, POSTCODE = 11, MAXICODE = 12, FREEGAIJI = 13,
		RSS14 = 15, AZTEC = 16, RFID = 20
	}

	/// <summary>
	/// 送信ブロック
	/// </summary>
	internal class TRANSBLOCK
	{
		public byte[] pBlock;
		public int BlockSize;
	}

	/// <summary>
	/// 送り量(FeedAdj)
	/// </summary>
	internal class Marjin
	{
		public int Value;

		public void Clear()
		{
			Value = 0;
		}
	}
}
