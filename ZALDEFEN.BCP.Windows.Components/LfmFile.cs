/*
 * Holds one label layout together with its printer settings, and turns both into printer command
 * bytes. LoadPrinterInfo fills PInfo from the paper keys of the layout file, and LoadLfm builds
 * one Figure per object entry into mObArray. The profile readers answer from an in-memory copy
 * when ReadfiletoArray has loaded a file under the same lower-cased name, and otherwise read
 * through Generate. CreateSendData and CreateSaveData reserve blocks from a ComStruct and append,
 * in order, a memory clear, the label size, the position and density adjustments, then every
 * figure's format command and data command. Each command is framed by cTop and cLast1/cLast2 as
 * chosen by SetCtlCode, and caller-supplied byte blocks from SetInsertData are spliced in at fixed
 * points of that sequence.
 */
namespace ZALDEFEN.BCP.Windows.Components
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Text;
  using ZALDEFEN.Util.INIFile;

  /// <summary>
  /// ラベルフォーマットファイルクラス
  /// </summary>
  internal class LfmFile
	{
    /// <summary>
    /// When this is 1, SetDensAdjust emits only the direct-heat density command, and both Create
    /// methods reserve room for one density command instead of two.
    /// </summary>
    public int iErrType;					// エラー発生忌避付加設定
    /// <summary>
    /// Next object ID for figures whose CheckObjID category is 20. LoadLfm hands it out and then
    /// increments it, so with the default the first such object gets 30 and the second 31.
    /// DeleteContents restores 30.
    /// </summary>
    public int iRfid = 30;
    /// <summary>
    /// BarFill, BarEdit and BarMode are read from the BARCODE section by LoadExPrinterInfo. In this
    /// class they are only stored and reset.
    /// </summary>
    public int BarFill;
    public int BarEdit;
    public int BarMode;
    /// <summary>
    /// Holds the CHECKBAR string from the BARCODE section. It stays empty until LoadExPrinterInfo
    /// runs, and DeleteContents empties it again.
    /// </summary>
    public string BarCheck = "";					// バーコード目視データ
    /// <summary>
    /// Holds the PRINTSYSTEM/WPC_SpaceCut value loaded by LoadExPrinterInfo, or 0 when the key is
    /// missing.
    /// </summary>
    public int WpcFlag;						// ＷＰＣ限定フラグ
    /// <summary>
    /// RecordPrintFlag and CopyPrintFlag come from the RECORDPRINT and COPYPRINT keys of
    /// PRINTSYSTEM, each defaulting to 0.
    /// </summary>
    public int RecordPrintFlag;
    public int CopyPrintFlag;
    /// <summary>
    /// ReadObjData copies this into each figure's RotFlag, where any nonzero value means true. It
    /// therefore has to be set before LoadLfm to affect the loaded figures. Clear resets it to 0.
    /// </summary>
    public int mIssueCondition;				// 発行条件
    /// <summary>
    /// SendPosX/SendPosY and iSendX/iSendY are passed to every figure's SetBmpEx by SetRotate.
    /// LoadExPrinterInfo reads them from SENDPOSX, SENDPOSY, SENDBYTE and SENDLINE using these same
    /// values as defaults, and DeleteContents restores them.
    /// </summary>
    public int SendPosY = 5;                    // Formatコマンド送信バッファの座標
    public int SendPosX = 20;
    public int iSendY = 6;
    public int iSendX = 30;
    /// <summary>
    /// Shared by the loaders and every command builder. LoadPrinterInfo clears and refills it, and
    /// its send-state flags decide what CreateSendData emits again.
    /// </summary>
    public PrinterInfo PInfo = new PrinterInfo();	// プリンタ情報

    /// <summary>
    /// 0 selects ESC framing and 1 selects brace framing. The value is passed to each figure's
    /// format and data builders so that their commands are framed the same way as the ones built
    /// here.
    /// </summary>
    protected int m_CtlCode;					// コードモード
    /// <summary>
    /// cTop opens every command built here, and cLast1 followed by cLast2 closes it. With ESC
    /// framing this gives ESC ... LF NUL; with brace framing it gives { ... | }.
    /// </summary>
    protected char cLast2;					// 終了コード　１文字目
    protected char cLast1 = '\n';			// 終了コード　２文字目
    protected char cTop = '\u001B';
    /// <summary>
    /// Per-category ID counters used by LoadLfm. Each figure receives the current count of its
    /// category as its object ID, so two dot-font objects get 0 and 1. These counters are reset
    /// only in DeleteContents.
    /// </summary>
    protected int iBitMap;					// ビットマップの数
    protected int iOutChar;					// アウトラインの数
    protected int iDotChar;					// ドットの数
    protected int iLine;						// ラインの数
    protected int iBarcode;					// バーコードの数
    /// <summary>
    /// Path of the layout file. LoadPrinterInfo and LoadLfm fail with PTRFILEERR while it is empty,
    /// and it is passed to CheckBitmapFilePath whenever bitmap data is set.
    /// </summary>
    protected string m_strPathName = "";		// ファイルパス
    /// <summary>
    /// Handed to bitmap figures through SetGraphicType just before their data commands are built,
    /// in both CreateSendData and CreateSaveData.
    /// </summary>
    protected int m_GraphicType;			  //< 描画処理方法
    /// <summary>
    /// When 1, density commands carry the Head value and use the larger HDENSADJ size.
    /// SetDensAdjust resets it to 0 after one use.
    /// </summary>
    protected int m_SetHeadAdjust;			  //< ヘッド濃淡設定フラグ
    protected ArrayList mObArray = new ArrayList();	// ｵﾌﾞｼﾞｪｸﾄのポインタ配列
    /// <summary>
    /// Parallel lists filled by ReadfiletoArray: entry i of a key list is "Section_Key" and entry i
    /// of the matching param list is its raw value. The Lfm pair serves .lfm/.l90 paths and the Prt
    /// pair serves .ini paths. Both pairs stay null until a file of that kind is read.
    /// </summary>
    protected ArrayList arlLfmKey = null;
    protected ArrayList arlLfmParam = null;
    protected ArrayList arlPrtKey = null;
    protected ArrayList arlPrtParam = null;

    /// <summary>
    /// Six caller-supplied byte blocks, one per insertion point; a null slot inserts nothing.
    /// CreateSendData emits positions 0 through 4.
    /// </summary>
    public List<byte[]> aryInsertData = new List<byte[]>() { null, null, null, null, null, null };
    /// <summary>
    /// Code page chosen by SetCurrentEncoding. GetCurrentEncoding resolves it for data commands and
    /// for SetSendCommand.
    /// </summary>
    internal int m_CodePage;
    /// <summary>
    /// Lower-cased paths whose profile reads and writes go to the in-memory key lists instead of
    /// the file. They are set by ReadfiletoArray or SetArrayFileName.
    /// </summary>
    internal string strLfmName = "";
    internal string strPrtName = "";
    /// <summary>
    /// Passed to the constructor of every Text figure that LoadLfm creates.
    /// </summary>
    internal string m_CurrencySymbol = @"\";

    /// <summary>
    /// 	ラベルフォーマットファイルのパスを取得
    /// </summary>
    /// <returns>ファイルパス</returns>
    public string GetLFMName()
    {
      return (m_strPathName);
    }

    /// <summary>
    /// 	ラベルフォーマットファイルのパスを設定
    /// </summary>
    /// <param name="pPathName">ファイルパス</param>
    public void SetLFMName(string pPathName)
    {
      // Must be set before LoadPrinterInfo or LoadLfm. It is also the file name compared with
      // strLfmName to decide whether profile reads use the in-memory copy.
      m_strPathName = pPathName;
    }

    /// <summary>
    /// 	コンストラクタ
    /// </summary>
    public LfmFile()
    {
      // Clear also empties the figure list and PInfo, so a new instance starts with ESC framing,
      // no figures and an empty path.
      Clear();
    }

    /// <summary>
    /// 	デストラクタ
    /// </summary>
    ~LfmFile()
    {
      Clear();
    }

    /// <summary>
    /// 	[関数] LfmFile.Clear
    /// 	オブジェクト情報をすべてクリアする。
    /// </summary>
    public void Clear()
    {
      // DeleteContents runs first to drop the figures and reset the layout counters and send
      // defaults. The remaining steps restore ESC framing, the same characters SetCtlCode(0) sets,
      // and clear the path, control mode and issue condition. Insert data, code page, graphic
      // type, head-adjust flag and the in-memory profile lists are left unchanged.
      DeleteContents();
      PInfo.Clear();
      m_strPathName = "";
      cLast2 = '\0';
      cLast1 = '\n';
      cTop = '\u001B';
      m_CtlCode = 0;
      mIssueCondition = 0;
    }

    /// <summary>
    /// 	[関数] LfmFile.DeleteContents
    /// 	オブジェクト情報をすべてクリアする。
    /// </summary>
    public void DeleteContents()
    {
      // Figures are only removed from the list. The send defaults restored below match the
      // defaults LoadExPrinterInfo uses for missing keys.
      mObArray.Clear();		// 保存されているオブジェクトを全て削除します
      iBarcode = 0;
      iBitMap = 0;
      iDotChar = 0;
      iLine = 0;
      iOutChar = 0;
      CopyPrintFlag = 0;
      RecordPrintFlag = 0;
      BarCheck = "";
      BarEdit = 0;
      BarFill = 0;
      BarMode = 0;
      WpcFlag = 0;
      iSendX = 30;
      iSendY = 6;
      SendPosX = 20;
      SendPosY = 5;
      iRfid = 30;
    }

    /// <summary>
    /// 	[関数] LfmFile.LoadPrinterInfo
    /// 			プリンタ情報(*.lfm)の読み込み
    /// </summary>
    /// <param name="pPrinter">機種</param>
    /// <param name="err">err</param>
    /// <returns>読み込み結果</returns>
    public bool LoadPrinterInfo(String pPrinter, out long err)
    {
      String lstVerChk = null;
      String lpPrinterType = pPrinter;
      err = 0;
      // An empty printer type or an empty path fails before PInfo is touched, so earlier settings
      // survive these two errors.
      if (lpPrinterType.Length == 0)
      {
        err = (long)MyError.PTRFILEERR;
        return (false);
      }
      if (m_strPathName.Length == 0)
      {
        err = (long)MyError.PTRFILEERR;
        return (false);
      }
      // From here on PInfo is rebuilt from scratch. A type mismatch clears it again, so no partial
      // settings remain after that error.
      PInfo.Clear();
      lstVerChk = GetPrivateProfileString(
                            "Paper",
                            "Printer",
                            "",
                            m_strPathName);
      PInfo.piHead.piType = lstVerChk;
      // Requesting B874 accepts a file written for either B874 or B474. Any other requested type
      // must equal the file's Printer value, ignoring case. For example, a request for b874 with a
      // B474 file passes, while a request for B474 with a B874 file fails with PRINTERTYPEDIFER.
      if (String.Compare(lpPrinterType, "B874", true) == 0)
      {
        if ((String.Compare(PInfo.piHead.piType, "B874", true) != 0) &&
            (String.Compare(PInfo.piHead.piType, "B474", true) != 0))
        {
          PInfo.Clear();
          err = (long)MyError.PRINTERTYPEDIFER;
          return (false);
        }
      }
      else
        if (String.Compare(lpPrinterType, PInfo.piHead.piType, true) != 0)
        {
          PInfo.Clear();
          err = (long)MyError.PRINTERTYPEDIFER;
          return (false);
        }

      lstVerChk = GetPrivateProfileString(
                           "System",
                           "LFMVersion",
                           "",
                           m_strPathName);
      // The version string is stored as read and is not checked.
      PInfo.piHead.piVer = lstVerChk;
      lstVerChk = GetPrivateProfileString(
                                   "Paper",
                                   "PaperSize",
                                   "",
                                   m_strPathName);					// 用紙サイズ(ﾄﾗｯｸ幅,ﾗﾍﾞﾙﾋﾟｯﾁ) [mil]
      // The English key is tried first, and an empty result falls back to the Japanese section and
      // key. The margins below follow the same pattern.
      if (lstVerChk.Length == 0)
      {
        lstVerChk = GetPrivateProfileString(
                                   "用紙",
                                   "ラベルフォーマットサイズ",
                                   "",
                                   m_strPathName);					// 用紙サイズ(ﾄﾗｯｸ幅,ﾗﾍﾞﾙﾋﾟｯﾁ) [mil]
      }

      // ﾗﾍﾞﾙｻｲｽﾞ(ﾄﾗｯｸ幅)
      try
      {
        // PaperSize has the form "width,pitch", so for "1040,720" this takes 1040. Without a
        // comma, Substring(0, -1) throws, the broad catch sets the width to 0, and the next step
        // keeps the whole string as the pitch.
        PInfo.piConfig.LabelSize.Width = Convert.ToInt32(lstVerChk.Substring(0, lstVerChk.IndexOf(',')));
      }
      catch (Exception)
      {
        PInfo.piConfig.LabelSize.Width = 0;
      }
      // IndexOf(',') + 1 is 0 when there is no comma, so in that case the remainder is the whole
      // string.
      lstVerChk = lstVerChk.Substring(lstVerChk.IndexOf(',') + 1,
                                      lstVerChk.Length - lstVerChk.IndexOf(',') - 1);
      try
      {
        // Only FormatException is caught here. An empty string gives 0, but a number too large for
        // int throws OverflowException out of LoadPrinterInfo.
        PInfo.piConfig.LabelSize.Pitch = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.LabelSize.Pitch = 0;
      }
      lstVerChk = GetPrivateProfileString(
                      "Paper",
                      "LabelFormSize",
                      "",
                      m_strPathName);						//	ラベルサイズ(ﾄﾗｯｸ幅,ﾗﾍﾞﾙﾋﾟｯﾁ) [mil]
      try
      {
        // LabelFormSize uses the same width,pitch split into FormWide and FormPitch, and has no
        // Japanese fallback.
        PInfo.piConfig.LabelSize.FormWide = Convert.ToInt32(lstVerChk.Substring(0, lstVerChk.IndexOf(',')));
      }
      catch (Exception)
      {
        PInfo.piConfig.LabelSize.FormWide = 0;
      }
      lstVerChk = lstVerChk.Substring(lstVerChk.IndexOf(',') + 1,
                                      lstVerChk.Length - lstVerChk.IndexOf(',') - 1);
      try
      {
        PInfo.piConfig.LabelSize.FormPitch = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.LabelSize.FormPitch = 0;
      }
      lstVerChk = GetPrivateProfileString(
                      "Paper",
                      "LabelGap",
                      "",
                      m_strPathName);
      try
      {
        PInfo.piConfig.LabelSize.Gap = Convert.ToInt32(lstVerChk);	 // ﾗﾍﾞﾙｷﾞｬｯﾌﾟ
      }
      catch (FormatException)
      {
        PInfo.piConfig.LabelSize.Gap = 0;
      }
      //--- ピッチは紙＋ギャップです ---
      PInfo.piConfig.LabelSize.Pitch += PInfo.piConfig.LabelSize.Gap;
      // The position-adjust type and the X offset are fixed values and are not read from the file.
      PInfo.piConfig.PosAdjust.pos = "P2";														// P1=澱機構プリンタ P2=白黒プリンタ P3=カラープリンタ
      PInfo.piConfig.PosAdjust.xPosOffset = 0;
      lstVerChk = GetPrivateProfileString(
                                  "Paper",
                                  "LeftMergine",
                                  "",
                                  m_strPathName);					// 左余白 [mil]
      if (lstVerChk.Length == 0)
      {
        lstVerChk = GetPrivateProfileString(
                         "用紙",
                         "左余白",
                         "",
                         m_strPathName);						// 左余白 [mil]
      }
      try
      {
        // The left and top margins read here become the offsets SetObjOffset applies to every
        // figure.
        PInfo.piConfig.PosAdjust.leftOffset = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.PosAdjust.leftOffset = 0;
      }

      lstVerChk = GetPrivateProfileString(
                                  "Paper",
                                  "TopMergine",
                                  "",
                                  m_strPathName);					// 上余白 [mil]
      if (lstVerChk.Length == 0)
      {
        lstVerChk = GetPrivateProfileString(
                         "用紙",
                         "上余白",
                         "",
                         m_strPathName);						// 上余白 [mil]
      }
      try
      {
        PInfo.piConfig.PosAdjust.topOffset = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.PosAdjust.topOffset = 0;
      }
      // Column count and column gap are always 0 after loading.
      PInfo.piConfig.LabelSize.Colums = 0;
      PInfo.piConfig.LabelSize.ColumnGap = 0;
      lstVerChk = GetPrivateProfileString(
                                  "Paper",
                                  "CutAdj",
                                  "",
                                  m_strPathName);					// [カットの微調整]			0〜127, ｦﾌﾟﾃｨｰﾆｻ
      try
      {
        PInfo.piConfig.PosAdjust.CutAdjust = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.PosAdjust.CutAdjust = 0;
      }
      lstVerChk = GetPrivateProfileString(
                                  "Paper",
                                  "BFeedAdj",
                                  "",
                                  m_strPathName);					// [バック送りの微調整]		0〜255, ｦﾌﾟﾃｨｰﾆｻ
      try
      {
        PInfo.piConfig.PosAdjust.StopPos = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.PosAdjust.StopPos = 0;
      }
      lstVerChk = GetPrivateProfileString(
                                  "Paper",
                                  "FeedAdj",
                                  "",
                                  m_strPathName);					// [送りの微調整]			0〜255, ｦﾌﾟﾃｨｰﾆｻ
      try
      {
        PInfo.piConfig.PosAdjust.FeedAdjust = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.PosAdjust.FeedAdjust = 0;
      }
      lstVerChk = GetPrivateProfileString(
                                  "Paper",
                                  "VoltAdj_Heat",
                                  "",
                                  m_strPathName);					// [直熱の電圧]				-30〜30, ｦﾌﾟﾃｨｰﾆｻ
      try
      {
        PInfo.piConfig.DensAdjust.Direct = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.DensAdjust.Direct = 0;
      }
      lstVerChk = GetPrivateProfileString(
                                  "Paper",
                                  "VoltAdj_Ribn",
                                  "",
                                  m_strPathName);					// [転写の電圧]				-30〜30, ｦﾌﾟﾃｨｰﾆｻ
      try
      {
        PInfo.piConfig.DensAdjust.Trans = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.DensAdjust.Trans = 0;
      }
      lstVerChk = GetPrivateProfileString(
                                  "Paper",
                                  "VoltAdj_Mult",
                                  "",
                                  m_strPathName);					// [多値の電圧]				-30〜30, ｦﾌﾟﾃｨｰﾆｻ
      try
      {
        PInfo.piConfig.DensAdjust.mulit = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.DensAdjust.mulit = 0;
      }
      lstVerChk = GetPrivateProfileString(
                               "Paper",
                               "Sensore",
                               "",
                               m_strPathName);					// [ｾﾝｻ設定値]				0〜15, ｦﾌﾟﾃｨｰﾆｻ
      try
      {
        // A single character is converted by its offset from '0', so "7" gives 7 and "A" gives 17.
        // Longer strings are parsed as decimal. IssueCommand and FeedCommand reverse this with
        // sensor + '0' for values up to 64.
        if (lstVerChk.Length == 1 && lstVerChk.ToCharArray()[0] >= '0')
        {
          PInfo.piConfig.executeCmd.sensor = lstVerChk.ToCharArray()[0] - '0';
        }
        else
        {
          PInfo.piConfig.executeCmd.sensor = Convert.ToInt32(lstVerChk);
        }
      }
      catch (FormatException)
      {
        PInfo.piConfig.executeCmd.sensor = 0;
      }
      lstVerChk = GetPrivateProfileString(
                               "Paper",
                               "PrintSpeed",
                               "",
                               m_strPathName);					// ﾌﾟﾘﾝﾄｽﾋﾟｰﾄﾞ				1〜13
      try
      {
        // PrintSpeed is parsed as hexadecimal, so "A" gives 10. The command builders write it back
        // with the {:X} format.
        PInfo.piConfig.executeCmd.speed = Convert.ToInt32(lstVerChk, 16);
      }
      catch (FormatException)
      {
        PInfo.piConfig.executeCmd.speed = 0;
      }
      lstVerChk = GetPrivateProfileString(
                               "Paper",
                               "Ribon",
                               "",
                               m_strPathName);					// ﾘﾎﾞﾝのﾀｲﾌﾟ				0:自動ﾘﾎﾞﾝｾｲﾌﾞ
      try
      {
        PInfo.piConfig.executeCmd.ribon = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.executeCmd.ribon = 0;
      }
      lstVerChk = GetPrivateProfileString(
                               "Paper",
                               "Rotation",
                               "",
                               m_strPathName);					// ﾛｰﾀｰの回転方向			0:通常
      try
      {
        PInfo.piConfig.executeCmd.rotation = Convert.ToInt32(lstVerChk);
      }
      catch (FormatException)
      {
        PInfo.piConfig.executeCmd.rotation = 0;
      }
      lstVerChk = GetPrivateProfileString(
                               "Paper",
                               "PrintMode",
                               "",
                               m_strPathName);					// 印字ﾓｰﾄﾞ					0〜4 第18版より文字列も参照
      // Only the first field of PrintMode is kept, as a string. It is inserted verbatim into the
      // issue and feed commands.
      PInfo.piConfig.executeCmd.printMode = Generate.GetOneFieldFromString(lstVerChk, 0);
      // The cut setting, cut pitch and copy count are fixed here rather than read from the file.
      PInfo.piConfig.executeCmd.cut = "0";						// 使用していない項目
      PInfo.piConfig.executeCmd.cutPitch = 0;						// 〃
      PInfo.piComm.numCopies = 0;									// 〃
      // The default "-1" means not set. Any value outside -1 to 9, or any non-number, also becomes
      // -1, and IssueCommand then omits the S field for ribbon types 1 and 2.
      lstVerChk = GetPrivateProfileString(
                                   "Paper",							// セクション取得
                                   "EnergyTypeT",					// 項目取得
                                   "-1",							// 初回値
                                   m_strPathName);					// [熱転写時の省エネ設定]	-1:未使用(IJ-400に設定を合わせる)
      try																
      {
        PInfo.piConfig.executeCmd.energyTypeT = Convert.ToInt32(lstVerChk);
        if (PInfo.piConfig.executeCmd.energyTypeT < -1 || PInfo.piConfig.executeCmd.energyTypeT > 9)
        {
          PInfo.piConfig.executeCmd.energyTypeT = -1;
        }
      }
      catch (FormatException)
      {
        PInfo.piConfig.executeCmd.energyTypeT = -1;
      }
      // Same rule for the direct-thermal setting, which IssueCommand uses when the ribbon type is
      // 0 or 3.
      lstVerChk = GetPrivateProfileString(
                                   "Paper",							// セクション取得
                                   "EnergyTypeD",					// 項目取得
                                   "-1",							// 初回値
                                   m_strPathName);					// [直接熱設定]				-1:未使用(IJ-400に設定を合わせる)
      try
      {
        PInfo.piConfig.executeCmd.energyTypeD = Convert.ToInt32(lstVerChk);
        if (PInfo.piConfig.executeCmd.energyTypeD < -1 || PInfo.piConfig.executeCmd.energyTypeD > 9)
        {
          PInfo.piConfig.executeCmd.energyTypeD = -1;
        }
      }
      catch (FormatException)
      {
        PInfo.piConfig.executeCmd.energyTypeD = -1;
      }
      // Four comma-separated fields: send flag, algorithm, unknown-character handling and
      // character format. The default "0,0,0,1" leaves sending off. A non-numeric field resets all
      // four to those defaults, even fields already assigned.
      lstVerChk = GetPrivateProfileString(
                                   "Paper",							// セクション取得
                                   "OpenTypeFont",					// 項目取得
                                   "0,0,0,1",						// 初回値
                                   m_strPathName);					// [OpenType設定]
      try
      {
        PInfo.piConfig.OtfSetting.Send = Convert.ToInt32(Generate.GetOneFieldFromString(lstVerChk, 0));
        PInfo.piConfig.OtfSetting.Algorithm = Convert.ToInt32(Generate.GetOneFieldFromString(lstVerChk, 1));
        PInfo.piConfig.OtfSetting.UnknownChar = Convert.ToInt32(Generate.GetOneFieldFromString(lstVerChk, 2));
        PInfo.piConfig.OtfSetting.CharFormat = Convert.ToInt32(Generate.GetOneFieldFromString(lstVerChk, 3));
      }
      catch (FormatException)
      {
        PInfo.piConfig.OtfSetting.Send = 0;
        PInfo.piConfig.OtfSetting.Algorithm = 0;
        PInfo.piConfig.OtfSetting.UnknownChar = 0;
        PInfo.piConfig.OtfSetting.CharFormat = 1;
      }
      // Missing or non-numeric keys do not cause a failure; the affected values are left at 0 or
      // at the defaults chosen above.
      return (true);
    }

    /// <summary>
    /// These getters and the setters below read and write the PInfo values that LoadPrinterInfo
    /// fills and that the command builders format.
    /// </summary>
    public int GetFeedAdj()
    {
      return (PInfo.piConfig.PosAdjust.FeedAdjust);
    }

    public int GetHeatAdj()
    {
      return (PInfo.piConfig.DensAdjust.Direct);
    }

    public int GetRibbonAdj()
    {
      return (PInfo.piConfig.DensAdjust.Trans);
    }

    public int GetBackFeedAdj()
    {
      return (PInfo.piConfig.PosAdjust.StopPos);
    }

    public int GetCutAdj()
    {
      return (PInfo.piConfig.PosAdjust.CutAdjust);
    }

    public string GetPrintMode()
    {
      return (PInfo.piConfig.executeCmd.printMode);
    }

    public int GetPrintSpeed()
    {
      return (PInfo.piConfig.executeCmd.speed);
    }

    public int GetRibbonMode()
    {
      return (PInfo.piConfig.executeCmd.ribon);
    }

    public int GetRotation()
    {
      return (PInfo.piConfig.executeCmd.rotation);
    }

    public int GetSensor()
    {
      return (PInfo.piConfig.executeCmd.sensor);
    }

    public int GetEnergyTypeT()
    {
      return (PInfo.piConfig.executeCmd.energyTypeT);
    }

    public int GetEnergyTypeD()
    {
      return (PInfo.piConfig.executeCmd.energyTypeD);
    }

    /// <summary>
    /// Setters write directly into PInfo without range checks. CreateSendData only emits the
    /// position and density commands while the matching send state in PInfo is false, whereas
    /// CreateSaveData always emits them.
    /// </summary>
    public void SetBackFeedAdj(int Adj)
    {
      PInfo.piConfig.PosAdjust.StopPos = Adj;
    }

    public void SetCutAdj(int Adj)
    {
      PInfo.piConfig.PosAdjust.CutAdjust = Adj;
    }

    public void SetFeedAdj(int Adj)
    {
      PInfo.piConfig.PosAdjust.FeedAdjust = Adj;
    }

    public void SetHeatAdj(int Adj)
    {
      PInfo.piConfig.DensAdjust.Direct = Adj;
    }

    public void SetPrintMode(char cMode)
    {
      // Replaces the mode with a single character, whereas LoadPrinterInfo can store a longer
      // first field.
      PInfo.piConfig.executeCmd.printMode = cMode.ToString();
    }

    public void SetPrintSpeed(int iSpeed)
    {
      PInfo.piConfig.executeCmd.speed = iSpeed;
    }

    public void SetRibbonAdj(int Adj)
    {
      PInfo.piConfig.DensAdjust.Trans = Adj;
    }

    public void SetRibbonMode(int iMode)
    {
      PInfo.piConfig.executeCmd.ribon = iMode;
    }

    public void SetRotation(int iRotation)
    {
      PInfo.piConfig.executeCmd.rotation = iRotation;
    }

    public void SetSensor(int iSensor)
    {
      PInfo.piConfig.executeCmd.sensor = iSensor;
    }

    public void SetHeadAdj(int Adj)
    {
      // Head is sent only after SetHeadAdjustFlg(1), and SetDensAdjust writes its absolute value
      // with no sign.
      PInfo.piConfig.DensAdjust.Head = Adj;
    }

    public void SetEnergyTypeT(int Adj)
    {
      PInfo.piConfig.executeCmd.energyTypeT = Adj;
    }

    public void SetEnergyTypeD(int Adj)
    {
      PInfo.piConfig.executeCmd.energyTypeD = Adj;
    }

    /// <summary>
    /// 	[関数] LfmFile.LoadLfm
    /// 			ラベルフォーマットファイル(*.lfm)の読み込み
    /// </summary>
    /// <param name="err">err</param>
    /// <returns>読み込み結果</returns>
    public bool LoadLfm(ref long err)
    {
      int NumQty = 0;					// オブジェクト数
      String ObjVec = null;			// オブジェクト構造文字列
      Figure pFigure = null;			// オブジェクトポインタ

      // Objects are appended to mObArray as they load, so on failure the figures read before the
      // failing one remain in the list.
      err = 0;
      // lpszPathNameチェック
      if (m_strPathName.Length == 0)
      {
        err = (long)MyError.PTRFILEERR;
        return (false);
      }
      // Using -1 as the default marks the English key as absent, so the Japanese key is tried
      // next. A count of 0 from either source is reported as a file error.
      if ((NumQty = GetPrivateProfileInt(
                            "Paper",
                            "NoOfObjects",
                            -1,
                            m_strPathName)) == -1)									// オブジェクト数
      {
        NumQty = GetPrivateProfileInt(
                            "用紙",
                            "オブジェクト数",
                            0,
                            m_strPathName);		// オブジェクト数
      }
      // ｵﾌﾞｼﾞｪｸﾄ数
      if (NumQty == 0)
      {
        err = (long)MyError.PTRFILEERR;
        return (false);
      }
      // ｵﾌﾞｼﾞｪｸﾄ数でﾙｰﾌﾟする
      for (int II = 0; II < NumQty; II++)
      {
        // Object keys are the 1-based strings "1", "2" and so on. Each must exist in the Object
        // section or its Japanese fallback, or loading stops with PTRFILEERR.
        String IID = Convert.ToString(II + 1);
        ObjVec = GetPrivateProfileString("Object",		// セクション
                                         IID,			// キー名
                                         "",			// 初期値
                                         m_strPathName);	// ファイル名
        if (ObjVec.Length == 0)
        {
          ObjVec = GetPrivateProfileString("設定",						// セクション
                                           IID,							// キー名
                                           "",							// 初期値
                                           m_strPathName);	// ファイル名
        }
        if (ObjVec.Length == 0)
        {
          err = (long)MyError.PTRFILEERR;
          return (false);
        }

        // Field 0 of the object line is the figure kind. A non-number is treated as 0.
        String tmpGNo = Generate.GetOneFieldFromString(ObjVec, 0);		// 図形番号
        int gnoInt;
        try
        {
          gnoInt = Convert.ToInt32(tmpGNo);
        }
        catch (FormatException)
        {
          gnoInt = 0;
        }

        String tmpObjID = Generate.GetOneFieldFromString(ObjVec, 7);	 // ｵﾌﾞｼﾞｪｸﾄのID
        try
        {
          Convert.ToInt32(tmpObjID);
        }
        catch (FormatException)
        {
        }
        // Each Mode value maps to its Figure subclass. An unrecognised kind ends loading with
        // COMMANDBUFOVER rather than a file error.
        switch (gnoInt)
        {
          case (int)Mode.TEXT:
            pFigure = new Text(m_CurrencySymbol);
            break;													//文字クラスﾎﾟｲﾝ
          case (int)Mode.LINE:
            pFigure = new Line();
            break;													//ラインクラスﾎﾟｲﾝ
          case (int)Mode.RECT:
            pFigure = new Rect();
            break;												//矩形クラスﾎﾟｲﾝ
          case (int)Mode.ROUNDRECT:
            pFigure = new RoundRect();
            break;												//角丸矩形クラスﾎﾟｲﾝ
          case (int)Mode.CIRCLE:
            pFigure = new Circle();
            break;													//円形クラスﾎﾟｲﾝ
          case (int)Mode.BARCODE:
            pFigure = new Barcode();
            break;												//バーコードクラスﾎﾟｲﾝ
          case (int)Mode.BMP:
            pFigure = new Graphic();
            break;												//ビットマップクラスﾎﾟｲﾝ
          case (int)Mode.POLYGON:
            pFigure = new Polygon();
            break;													//多角形クラスﾎﾟｲﾝ
          case (int)Mode.DATACODE:
            pFigure = new DataCode();
            break;													//マトリックス2次元コードポインタ
          case (int)Mode.PDF417:
            pFigure = new Pdf417();
            break;													//PDF417　2次元コードポインタ
          case (int)Mode.QRCODE:
            pFigure = new QRCode();
            break;													//QR　2次元コードポインタ
          case (int)Mode.POSTCODE:
            pFigure = new PostCode();
            break;													//POST　2次元コードポインタ
          case (int)Mode.MAXICODE:
            pFigure = new MaxiCode();
            break;													//MAXI　2次元コードポインタ
          case (int)Mode.FREEGAIJI:
            pFigure = new FreeGaiji();
            break;												//外字出力コードポインタ
          case (int)Mode.RSS14:
            pFigure = new Rss14();
            break;													// RSS14バーコードクラスポインタ
          case (int)Mode.AZTEC:
            pFigure = new Aztec();
            break;													// Aztecコードクラスポインタ
          case (int)Mode.RFID:
            pFigure = new Rfid();
            break;													// RFID
          default:
            pFigure = null;
            break;
        }
        if (pFigure == null)
        {
          err = (long)MyError.COMMANDBUFOVER;
          return (false);
        }
        // ｵﾌﾞｼﾞｪｸﾄﾃﾞｰﾀの読み出し
        if (!ReadObjData(ref pFigure, II + 1, m_strPathName))
        {
          // ReadObjData stores the raw strings first so that LoadFigure can parse them for the
          // same 1-based key. A failure in either step reports PTRFILEERR.
          err = (long)MyError.PTRFILEERR;
          return (false);
        }
        // 各図形ｵﾌﾞｼﾞｪｸﾄのLOAD
        if (!pFigure.LoadFigure(II + 1, m_strPathName))
        {					// 保存されたオブジェクトを読み出します
          err = (long)MyError.PTRFILEERR;
          return (false);
        }
        // CheckObjID sorts figures into categories 1 to 4 and 20, and each category is numbered by
        // its own counter; any other category gets ID 0. For example, text, barcode, text in
        // categories 1, 3, 1 receive IDs 0, 0 and 1.
        switch (pFigure.CheckObjID())
        {
          case 1:
            pFigure.SetObjID(iDotChar);
            iDotChar++;
            break;
          case 2:
            pFigure.SetObjID(iOutChar);
            iOutChar++;
            break;
          case 3:
            pFigure.SetObjID(iBarcode);
            iBarcode++;
            break;
          case 4:
            pFigure.SetObjID(iBitMap);
            iBitMap++;
            break;
          case 20:
            pFigure.SetObjID(iRfid);
            iRfid++;
            break;
          default:
            pFigure.SetObjID(0);
            break;
        }
        AddFigure(ref pFigure);				// ｵﾌﾞｼﾞｪｸﾄ配列に追加
      }
      // Offsets come from PInfo, so LoadPrinterInfo must run first for the margins to apply.
      // LoadLfm neither clears mObArray nor resets the counters, so a second load without
      // DeleteContents appends and keeps counting.
      SetObjOffset();							// ｵﾌﾞｼﾞｪｸﾄｵﾌｾｯﾄの設定
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.ReadObjData 図形ｵﾌﾞｼﾞｪｸﾄﾃﾞｰﾀの読み出し
    /// </summary>
    /// <param name="pFigure">図形設定情報</param>
    /// <param name="iCnt">cnt</param>
    /// <param name="lpszPathName">lpsz Path Name</param>
    /// <returns>読み出し結果</returns>
    protected bool ReadObjData(ref Figure pFigure,
                               int iCnt,
                               String lpszPathName)
    {
      String buff = String.Empty;
      // Every section below is keyed by the same 1-based object number used in LoadLfm.
      String key = iCnt.ToString();
      try
      {
        // ｵﾌﾞｼﾞｪｸﾄﾃﾞｰﾀの読み出し
        buff = GetPrivateProfileString("Object",				// セクション
                                       key,						// キー名
                                       "",						// 初期値
                                       lpszPathName);								// ファイル名
        if (buff.Length == 0)
        {
          buff = GetPrivateProfileString(
                            "設定",				// セクション
                            key,								// キー名
                            "",									// 初期値
                            lpszPathName);					// ファイル名
        }
        // The object line is read again here and stored whole; LoadLfm only used it to choose the
        // class.
        pFigure.m_ObjectData = buff;

        // ｵﾌﾞｼﾞｪｸﾄ初期化ﾃﾞｰﾀの読み出し
        buff = GetPrivateProfileString("CustomData",			// セクション
                                       key,					// キー名
                                       "",					// 初期値
                                       lpszPathName);									// ファイル名
        // Only the first field of CustomData is kept. A non-number throws, and the outer catch
        // makes the whole read fail.
        if (0 < buff.Length)
        {
          pFigure.m_CustomData = Convert.ToInt32(Generate.GetOneFieldFromString(buff, 0));
        }

        // 拡張データの読み出し
        buff = GetPrivateProfileString("Extention",				// セクション
                                       key,						// キー名
                                       "",						// 初期値
                                       lpszPathName);								// ファイル名
        if (buff.Length == 0)
        {
          buff = GetPrivateProfileString(
                            "拡張",				// セクション
                            key,								// キー名
                            "",									// 初期値
                            lpszPathName);					// ファイル名
        }
        pFigure.m_Extention = buff;
        // 前拡張データを読み出す(ビットマップのみ使用します。)
        pFigure.m_Prextention = GetPrivateProfileString("PREXTENTION",	// セクション
                                                        key,						// キー名
                                                        "",						// 初期値
                                                        lpszPathName);					// ファイル名
        // ｵﾌﾞｼﾞｪｸﾄｻﾝﾌﾟﾙﾃﾞｰﾀの読み出し
        buff = GetPrivateProfileString("Sample",				// セクション
                                       key,						// キー名
                                       "",						// 初期値
                                       lpszPathName);								// ファイル名
        if (buff.Length == 0)
        {
          buff = GetPrivateProfileString(
                            "データ",				// セクション
                            key,								// キー名
                            "",									// 初期値
                            lpszPathName);					// ファイル名
        }
        // Sample data falls back to the Japanese section when the English one is empty, like the
        // object and extension lines.
        pFigure.m_Sample = buff;
        try
        {
          // Convert.ToBoolean on an int is true for any nonzero value and does not throw
          // FormatException.
          pFigure.RotFlag = Convert.ToBoolean(mIssueCondition);
        }
        catch (FormatException)
        {
          pFigure.RotFlag = false;
        }
      }
      catch (Exception)
      {
        return (false);
      }
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.AddFigure
    /// 			ｵﾌﾞｼﾞｪｸﾄ配列に追加
    /// </summary>
    /// <param name="pFigure">図形設定情報</param>
    protected void AddFigure(ref Figure pFigure)
    {
      mObArray.Add(pFigure);
    }

    /// <summary>
    /// 	[関数] LfmFile.SetObjOffset
    /// 			ｵﾌﾞｼﾞｪｸﾄｵﾌｾｯﾄの設定
    /// </summary>
    /// <returns>取得結果</returns>
    public bool SetObjOffset()
    {
      // Applies the top and left margins currently in PInfo to every figure, and always returns
      // true.
      int wd = GetNumFigure();
      for (int I = 0; I < wd; I++)
      {										// ｵﾌﾞｼﾞｪｸﾄｵﾌｾｯﾄをセットします
        GetFigure(I).SetOffset(PInfo.piConfig.PosAdjust.topOffset,			// ｲﾆｼｬﾙ時の上余白
                                PInfo.piConfig.PosAdjust.leftOffset);			// ｲﾆｼｬﾙ時の左余白
      }
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.GetNumFigure
    /// 			ポインタ配列内の図形オブジェクト数を取得
    /// </summary>
    /// <returns>取得数</returns>
    public int GetNumFigure()
    {
      return (mObArray.Count);
    }

    /// <summary>
    /// 	[関数] LfmFile.GetFigure
    /// 			Indexで指定したfigureを取得
    /// </summary>
    /// <param name="Index">Index</param>
    /// <returns>取得結果</returns>
    public Figure GetFigure(int Index)
    {
      // Out-of-range indexes give null instead of throwing. SetObjData relies on this to report
      // NOTEXISTOBJECT.
      if (Index < 0 || Index >= mObArray.Count)
      {
        return (null);
      }
      return ((Figure)mObArray[Index]);
    }

    /// <summary>
    /// 	[関数] LfmFile.SetRotate
    /// 			回転ﾃﾞｰﾀを設定します。
    /// </summary>
    /// <param name="Data">バーコード回転情報</param>
    public void SetRotate(ref BarRotate Data)
    {
      // Every figure receives the same rotation data and then the bitmap send parameters. The
      // fields are read at call time, so values from LoadExPrinterInfo apply only if it ran
      // earlier.
      int wd = GetNumFigure();
      for (int I = 0; I < wd; I++)
      {
        Figure pFig = GetFigure(I);
        pFig.SetRotate(ref Data);
        pFig.SetBmpEx(iSendX, iSendY, SendPosX, SendPosY);
      }
    }

    /// <summary>
    /// 	[関数] LfmFile.LoadExPrinterInfo
    /// 			拡張プリンタ情報の読み込み
    /// </summary>
    /// <param name="lpszPathName">lpsz Path Name</param>
    public void LoadExPrinterInfo(String lpszPathName)
    {
      // Reads through Generate directly rather than through this class's profile readers, so the
      // file on disk is read even when an in-memory copy is registered. Missing keys give the
      // defaults shown, which match DeleteContents.
      CopyPrintFlag = Generate.GetPrivateProfileInt("PRINTSYSTEM",					 // セクション
                                                    "COPYPRINT",				// キー名
                                                    0,							// 初期値
                                                    lpszPathName);  // ファイル名
      RecordPrintFlag = Generate.GetPrivateProfileInt("PRINTSYSTEM",				 // セクション
                                                      "RECORDPRINT",			// キー名
                                                      0,						// 初期値
                                                      lpszPathName);// ファイル名
      WpcFlag = Generate.GetPrivateProfileInt("PRINTSYSTEM",			 // セクション
                                              "WPC_SpaceCut",			// キー名
                                              0,						// 初期値
                                              lpszPathName);// ファイル名
      iSendX = Generate.GetPrivateProfileInt("PRINTSYSTEM",													// セクション
                                             "SENDBYTE",											// キー名
                                             30,											// 初期値
                                             lpszPathName);							// ファイル名
      iSendY = Generate.GetPrivateProfileInt("PRINTSYSTEM",													// セクション
                                             "SENDLINE",											// キー名
                                             6,												// 初期値
                                             lpszPathName);							// ファイル名
      SendPosX = Generate.GetPrivateProfileInt("PRINTSYSTEM",														// セクション
                                               "SENDPOSX",										// キー名
                                               20,												// 初期値
                                               lpszPathName);								// ファイル名
      SendPosY = Generate.GetPrivateProfileInt("PRINTSYSTEM",														// セクション
                                               "SENDPOSY",										// キー名
                                               5,												// 初期値
                                               lpszPathName);								// ファイル名
      BarMode = Generate.GetPrivateProfileInt("BARCODE",													// セクション
                                              "BARMODE",											// キー名
                                              0,												// 初期値
                                              lpszPathName);								// ファイル名
      BarEdit = Generate.GetPrivateProfileInt("BARCODE",													// セクション
                                              "BAREDIT",											// キー名
                                              0,												// 初期値
                                              lpszPathName);								// ファイル名
      BarFill = Generate.GetPrivateProfileInt("BARCODE",													// セクション
                                              "BARFILL",											// キー名
                                              0,											// 初期値
                                              lpszPathName);								// ファイル名
      BarCheck = Generate.GetPrivateProfileString("BARCODE",						// セクション
                                                  "CHECKBAR",							// キー名
                                                  "",									// 初期値
                                                  lpszPathName);// ファイル名
    }


    /// <summary>
    /// 	[関数] LfmFile.SetObjData オブジェクトに印刷するデータを設定します。
    /// </summary>
    /// <param name="iCnt">　作成済みオブジェクトポインタ配列の位置(0開始)</param>
    /// <param name="szData">印刷データ</param>
    /// <param name="Result">作成状態</param>
    /// <returns>処理結果</returns>
    public bool SetObjData(int iCnt, String szData, out long Result)
    {
      Result = 0;
      // iCnt is the 0-based list index, that is, the object key minus 1. A negative or too-large
      // index gives NOTEXISTOBJECT.
      if (iCnt < 0)
      {
        Result = (long)MyError.NOTEXISTOBJECT;
        return (false);
      }
      // ｵﾌﾞｼﾞｪｸﾄの取得
      Figure objData = GetFigure(iCnt);
      if (objData == null)
      {
        Result = (long)MyError.NOTEXISTOBJECT;
        return (false);
      }

      // For bitmap figures the data is a file name that CheckBitmapFilePath may rewrite through
      // ref before it is stored. If the check fails, nothing is stored.
      if (objData.mFigMode == (int)Mode.BMP)
      {
        if (!Generate.CheckBitmapFilePath(m_strPathName, ref szData))
        {
          Result = (long)MyError.GRAPHICNONE;
          return (false);
        }
      }

      // ﾃﾞｰﾀ設定処理
      objData.SetIssData(szData);
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.SetObjDataEx
    /// 			SetObjDataの拡張関数。
    /// 			指定したField名にデータを設定します。
    /// </summary>
    /// <param name="lpField">ｵﾌﾞｼﾞｪｸﾄﾌｨｰﾙﾄﾞ名</param>
    /// <param name="szData">設定文字列</param>
    /// <param name="Result">設定状態</param>
    /// <returns>設定結果</returns>
    public bool SetObjDataEx(String lpField, String szData, out long Result)
    {
      Result = 0;
      bool OK = false;

      int wd = GetNumFigure();
      // Every figure whose field name matches exactly receives the data, not only the first one.
      // String.Compare here is case-sensitive.
      for (int I = 0; I < wd; I++)
      {
        Figure objData = GetFigure(I);
        if (objData == null)
        {
          continue;
        }
        if (String.Compare(objData.GetFieldName(), lpField) == 0)
        {
          if (objData.mFigMode == (int)Mode.BMP)
          {
            // szData is passed by ref, so a path rewritten for one bitmap figure is the value that
            // later matching figures receive.
            if (!Generate.CheckBitmapFilePath(m_strPathName, ref szData))
            {
              Result = (long)MyError.GRAPHICNONE;
              continue;
            }
          }

          // The non-short-circuit | keeps calling SetIssData for every match, and OK becomes true
          // if any call succeeds.
          OK = objData.SetIssData(szData, lpField) | OK;
        }
      }
      // Result stays GRAPHICNONE when a bitmap check failed, even if another figure accepted the
      // data and true is returned. With no successful match and no bitmap failure, it becomes
      // NOTEXISTOBJECT.
      if ((OK == false) && Result != (long)MyError.GRAPHICNONE)
      {
        Result = (long)MyError.NOTEXISTOBJECT;
      }
      return (OK);
    }

    /// <summary>
    /// 	[関数] LfmFile.BadDotCheckCommand
    /// 			眠化チェックコマンドを設定
    /// </summary>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool BadDotCheckCommand(ref TRANSBLOCK pTrans)
    {
      // Either framing yields 10 characters, for example ESC HD001,A LF NUL. The fixed advance
      // below matches this, and the caller must already have reserved that much in pTrans.
      String UString = String.Format(@"{0}HD001,A{1}{2}",
                                     cTop, cLast1, cLast2);
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      // Copies at the current BlockSize, so successive builders append to the same block in the
      // order they are called.
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += 10;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.PrinterResetCommand
    /// 			プリンタリセットコマンドを設定します。
    /// </summary>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool PrinterResetCommand(ref TRANSBLOCK pTrans)
    {
      // A terminator pair comes first, then cTop, WR and the terminators again: 7 characters in
      // either framing.
      String UString = String.Format(@"{0}{1}{2}WR{3}{4}",
                                     cLast1, cLast2, cTop, cLast1, cLast2);
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += 7;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.RequestStatusCommand
    /// 			プリンターへのステイタスリクエストｺﾏﾝﾄﾞを設定します。
    /// </summary>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool RequestStatusCommand(ref TRANSBLOCK pTrans)
    {
      // cTop, WS and the two terminators make 5 characters, matching the fixed advance.
      String UString = String.Format(@"{0}WS{1}{2}",
                                     cTop, cLast1, cLast2);
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += 5;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.IssueCommand 印刷コマンドを設定します
    /// </summary>
    /// <param name="IssueCount">発行枚数</param>
    /// <param name="CutInterval">カット間隔(枚)</param>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool IssueCommand(int IssueCount,
                             int CutInterval,
                             ref TRANSBLOCK pTrans)
    {
      String UString;
      // Ribbon 1 or 2 uses energyTypeT and ribbon 0 or 3 uses energyTypeD for the optional S
      // field; any other ribbon value never sends S. Within each case, a sensor value above 64 is
      // split between the sensor character and a trailing T field.
      if (PInfo.piConfig.executeCmd.ribon == 1 || PInfo.piConfig.executeCmd.ribon == 2)
      {
        if (PInfo.piConfig.executeCmd.energyTypeT != -1)
        {
          if (PInfo.piConfig.executeCmd.sensor > 64)
          {
            // For sensor 70 the character is 70 / 5 - 10 = 4, giving '4', and the T field is 70 %
            // 5 + 1 = 1, giving T1.
            UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1,S{8:D2},T{9}{10}{11}",
                        cTop, IssueCount, CutInterval,
                        Convert.ToChar((PInfo.piConfig.executeCmd.sensor / 5) - 10 + '0'),
                        PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                        PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                        PInfo.piConfig.executeCmd.energyTypeT,
                        (PInfo.piConfig.executeCmd.sensor % 5) + 1, cLast1, cLast2);
          }
          else
          {
            // The energy value is zero-padded to two digits after the fixed 1, so energyTypeT 3
            // appends ,S03.
            UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1,S{8:D2}{9}{10}",
                       cTop, IssueCount, CutInterval,
                       Convert.ToChar(PInfo.piConfig.executeCmd.sensor + '0'),
                       PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                       PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                       PInfo.piConfig.executeCmd.energyTypeT, cLast1, cLast2);
          }
        }
        else
        {
          if (PInfo.piConfig.executeCmd.sensor > 64)
          {
            UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1,T{8}{9}{10}",
                        cTop, IssueCount, CutInterval,
                        Convert.ToChar((PInfo.piConfig.executeCmd.sensor / 5) - 10 + '0'),
                        PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                        PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                        (PInfo.piConfig.executeCmd.sensor % 5) + 1, cLast1, cLast2);
          }
          else
          {
            // With count 12, cut interval 0, sensor 2, mode "C", speed 3, ribbon 1 and rotation 0,
            // this yields XS;I,0012,0002C3101 between the framing characters.
            UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1{8}{9}",
                       cTop, IssueCount, CutInterval,
                       Convert.ToChar(PInfo.piConfig.executeCmd.sensor + '0'),
                       PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                       PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                       cLast1, cLast2);
          }
        }
      }
      else if (PInfo.piConfig.executeCmd.ribon == 0 || PInfo.piConfig.executeCmd.ribon == 3)
      {
        if (PInfo.piConfig.executeCmd.energyTypeD != -1)
        {
          if (PInfo.piConfig.executeCmd.sensor > 64)
          {
            UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1,S{8:D2},T{9}{10}{11}",
                        cTop, IssueCount, CutInterval,
                        Convert.ToChar((PInfo.piConfig.executeCmd.sensor / 5) - 10 + '0'),
                        PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                        PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                        PInfo.piConfig.executeCmd.energyTypeD,
                        (PInfo.piConfig.executeCmd.sensor % 5) + 1, cLast1, cLast2);
          }
          else
          {
            UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1,S{8:D2}{9}{10}",
                       cTop, IssueCount, CutInterval,
                       Convert.ToChar(PInfo.piConfig.executeCmd.sensor + '0'),
                       PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                       PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                       PInfo.piConfig.executeCmd.energyTypeD, cLast1, cLast2);
          }
        }
        else
        {
          if (PInfo.piConfig.executeCmd.sensor > 64)
          {
            UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1,T{8}{9}{10}",
                       cTop, IssueCount, CutInterval,
                       Convert.ToChar((PInfo.piConfig.executeCmd.sensor / 5) - 10 + '0'),
                       PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                       PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                       (PInfo.piConfig.executeCmd.sensor % 5) + 1, cLast1, cLast2);
          }
          else
          {
            UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1{8}{9}",
                       cTop, IssueCount, CutInterval,
                       Convert.ToChar(PInfo.piConfig.executeCmd.sensor + '0'),
                       PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                       PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                       cLast1, cLast2);
          }
        }
      }
      else
      {
        // Ribbon values outside 0 to 3 send no S field, regardless of the energy settings.
        if (PInfo.piConfig.executeCmd.sensor > 64)
        {
          UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1,T{8}{9}{10}",
                     cTop, IssueCount, CutInterval,
                     Convert.ToChar((PInfo.piConfig.executeCmd.sensor / 5) - 10 + '0'),
                     PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                     PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                     (PInfo.piConfig.executeCmd.sensor % 5) + 1, cLast1, cLast2);
        }
        else
        {
          UString = String.Format(@"{0}XS;I,{1:D4},{2:D3}{3}{4}{5:X}{6}{7}1{8}{9}",
                     cTop, IssueCount, CutInterval,
                     Convert.ToChar(PInfo.piConfig.executeCmd.sensor + '0'),
                     PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                     PInfo.piConfig.executeCmd.ribon, PInfo.piConfig.executeCmd.rotation,
                     cLast1, cLast2);
        }
      }
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      // The advance uses the string length because printMode and the D4/D3 fields can widen the
      // command.
      pTrans.BlockSize += UString.Length;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.FeedCommand
    /// 			送りコマンドを設定します
    /// </summary>
    /// <param name="Cut">カット指定</param>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool FeedCommand(long Cut,
                            ref TRANSBLOCK pTrans)
    {
      String UString;
      // Uses the same sensor encoding as IssueCommand. Cut is written without padding, so sensor
      // 2, Cut 1, mode "C", speed 3 and ribbon 1 give the body T21C31.
      if (PInfo.piConfig.executeCmd.sensor > 64)
      {
        UString = String.Format(@"{0}T{1}{2}{3}{4:X}{5},T{6}{7}{8}",
                 cTop, Convert.ToChar((PInfo.piConfig.executeCmd.sensor / 5) - 10 + '0'), Cut,
                 PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                 PInfo.piConfig.executeCmd.ribon,
                 (PInfo.piConfig.executeCmd.sensor % 5) + 1, cLast1, cLast2);
      }
      else
      {
        UString = String.Format(@"{0}T{1}{2}{3}{4:X}{5}{6}{7}",
                   cTop, Convert.ToChar(PInfo.piConfig.executeCmd.sensor + '0'), Cut,
                   PInfo.piConfig.executeCmd.printMode, PInfo.piConfig.executeCmd.speed,
                   PInfo.piConfig.executeCmd.ribon, cLast1, cLast2);
      }
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += UString.Length;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.ExhaustCommand
    /// 			セットしているラベルを全て吐出す
    /// </summary>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool ExhaustCommand(ref TRANSBLOCK pTrans)
    {
      // cTop, IB and the two terminators make 5 characters, matching the fixed advance.
      String UString = String.Format(@"{0}IB{1}{2}",
                                     cTop, cLast1, cLast2);
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += 5;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.ForwardFeedCommand
    /// 			前送りの指定ﾌｨｰﾄﾞ数を設定
    /// </summary>
    /// <param name="FeedCount">送り枚数</param>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool ForwardFeedCommand(int FeedCount,
                                   ref TRANSBLOCK pTrans)
    {
      // FeedCount is zero-padded to four digits, so counts 0 to 9999 give 10 characters, which is
      // the fixed advance below.
      String UString = String.Format(@"{0}U1;{1:D4}{2}{3}",
                                     cTop, FeedCount, cLast1, cLast2);
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += 10;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.BackwardFeedCommand
    /// 			後送りの指定ﾌｨｰﾄﾞ数を設定
    /// </summary>
    /// <param name="FeedCount">後送り枚数</param>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool BackwardFeedCommand(int FeedCount,
                                    ref TRANSBLOCK pTrans)
    {
      // Same layout as the forward feed, with U2 in place of U1.
      String UString = String.Format(@"{0}U2;{1:D4}{2}{3}",
                                     cTop, FeedCount, cLast1, cLast2);
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += 10;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.SetLabelSize
    /// 			ラベルサイズ送信コマンドの設定。
    /// 			ラベル紙のサイズを設定します。
    /// </summary>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool SetLabelSize(ref TRANSBLOCK pTrans)
    {
      String UString = "";
      // A pitch above 9999 switches the pitch and paper length to five digits. For example, pitch
      // 750, width 1040 and gap 30 give D0750,1040,0720.
      if (PInfo.piConfig.LabelSize.Pitch > 9999)
      {
        UString = String.Format(@"{0}D{1:D5},{2:D4},{3:D5}{4}{5}",
                                cTop, PInfo.piConfig.LabelSize.Pitch,			// ラベルピッチ
                                PInfo.piConfig.LabelSize.Width,				// トラック幅
                                PInfo.piConfig.LabelSize.Pitch - PInfo.piConfig.LabelSize.Gap,		// ラベル紙の長さ
                                cLast1, cLast2);
      }
      else
      {
        UString = String.Format(@"{0}D{1:D4},{2:D4},{3:D4}{4}{5}",
                                cTop, PInfo.piConfig.LabelSize.Pitch,			// ラベルピッチ
                                PInfo.piConfig.LabelSize.Width,				// トラック幅
                                PInfo.piConfig.LabelSize.Pitch - PInfo.piConfig.LabelSize.Gap,		// ラベル紙の長さ
                                cLast1, cLast2);
      }
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      // The advance is the string length, because the five-digit form is two characters longer
      // than the four-digit one.
      pTrans.BlockSize += UString.Length;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.SetPosAdjust
    /// 			位置微調整をコマンドに設定
    /// </summary>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool SetPosAdjust(ref TRANSBLOCK pTrans)
    {
      //Rev.3.1.20 送りの微調整 符号付 変更

      String UString = String.Format(@"{0}AX;{1}{2:D3},{3}{4:D3},{5}{6:D2}{7}{8}",
                                     cTop, PInfo.piConfig.PosAdjust.FeedAdjust < 0 ? '-' : '+',
                                     Math.Abs(PInfo.piConfig.PosAdjust.FeedAdjust),
                                     PInfo.piConfig.PosAdjust.CutAdjust < 0 ? '-' : '+',
                                     Math.Abs(PInfo.piConfig.PosAdjust.CutAdjust),
                                     PInfo.piConfig.PosAdjust.StopPos < 0 ? '-' : '+',
                                     Math.Abs(PInfo.piConfig.PosAdjust.StopPos), cLast1, cLast2);

      // Each adjustment is written as a sign followed by its absolute value: feed 5, cut -10 and
      // back feed 3 give AX;+005,-010,+03. The advance is the fixed TSIZE.POSADJ.
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += (int)TSIZE.POSADJ;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.SetDensAdjust
    /// 			プリンタ濃淡の微調整設定
    /// </summary>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool SetDensAdjust(ref TRANSBLOCK pTrans)
    {
      // Without the head flag, direct heat is written first as for example AY;+05,1, then ribbon
      // transfer as AY;-03,0 unless iErrType is 1. With the flag, each command also carries the
      // unsigned Head value, such as AY;+05,1,2, and advances by HDENSADJ.
      if (m_SetHeadAdjust == 0)
      {
        //Rev.3.1.20 熱エネルギーの微調整  符号付 変更
        String UString = String.Format(@"{0}AY;{1}{2:D2},1{3}{4}",
                                       cTop, PInfo.piConfig.DensAdjust.Direct < 0 ? '-' : '+',
                                       Math.Abs(PInfo.piConfig.DensAdjust.Direct), cLast1, cLast2);
        byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
        Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize,
                        tmpBuf.Length);
        pTrans.BlockSize += (int)TSIZE.DENSADJ;
        if (iErrType != 1)
        {
          UString = String.Format(@"{0}AY;{1}{2:D2},0{3}{4}",
                                  cTop, PInfo.piConfig.DensAdjust.Trans < 0 ? '-' : '+',
                                  Math.Abs(PInfo.piConfig.DensAdjust.Trans), cLast1, cLast2);
          tmpBuf = Generate.StrToBytes(UString, UString.Length);
          Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize,
                          tmpBuf.Length);
          pTrans.BlockSize += (int)TSIZE.DENSADJ;
        }
      }
      else
      {
        //Rev.3.1.20 熱エネルギーの微調整  符号付 変更
        String UString = String.Format(@"{0}AY;{1}{2:D2},1,{3}{4}{5}",
                                       cTop, PInfo.piConfig.DensAdjust.Direct < 0 ? '-' : '+',
                                       Math.Abs(PInfo.piConfig.DensAdjust.Direct),
                                       Math.Abs(PInfo.piConfig.DensAdjust.Head), cLast1, cLast2);
        byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
        Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize,
                        tmpBuf.Length);
        pTrans.BlockSize += (int)TSIZE.HDENSADJ;
        if (iErrType != 1)
        {
          UString = String.Format(@"{0}AY;{1}{2:D2},0,{3}{4}{5}",
                                  cTop, PInfo.piConfig.DensAdjust.Trans < 0 ? '-' : '+',
                                  Math.Abs(PInfo.piConfig.DensAdjust.Trans),
                                  Math.Abs(PInfo.piConfig.DensAdjust.Head), cLast1, cLast2);
          tmpBuf = Generate.StrToBytes(UString, UString.Length);
          Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize,
                          tmpBuf.Length);
          pTrans.BlockSize += (int)TSIZE.HDENSADJ;
        }
        // The head flag is consumed here, so the next density command uses the short form again
        // until SetHeadAdjustFlg(1) is called.
        m_SetHeadAdjust = 0;
      }
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.ClrImage
    /// 			メモリクリアコマンドを送る
    /// </summary>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool ClrImage(ref TRANSBLOCK pTrans)
    {
      // cTop, C and the terminators are written, and the advance is TSIZE.CLRIMAGE.
      String UString = String.Format(@"{0}C{1}{2}",
                                     cTop, cLast1, cLast2);
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += (int)TSIZE.CLRIMAGE;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.AreaClearImage
    /// 			範囲指定クリアコマンドを送る
    /// </summary>
    /// <param name="ClrMode">クリアタイプ</param>
    /// <param name="pRect">矩形情報</param>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>結果</returns>
    public bool AreaClearImage(bool ClrMode,
                                ref System.Drawing.Rectangle pRect,
                                ref TRANSBLOCK pTrans)
    {
      String UString = "";
      // Top or bottom above 9999 widens both Y values to five digits, while X values always use
      // four. ClrMode true selects B and false selects A. For example, Rectangle(10, 20, 100, 50)
      // gives XR;0010,0020,0110,0070,A.
      if (pRect.Top > 9999 || pRect.Bottom > 9999)
      {
        UString = String.Format(@"{0}XR;{1:D4},{2:D5},{3:D4},{4:D5},{5}{6}{7}",
                                cTop, pRect.Left, pRect.Top, pRect.Right, pRect.Bottom,
                                (ClrMode ? 'B' : 'A'), cLast1, cLast2);
      }
      else
      {
        UString = String.Format(@"{0}XR;{1:D4},{2:D4},{3:D4},{4:D4},{5}{6}{7}",
                                cTop, pRect.Left, pRect.Top, pRect.Right, pRect.Bottom,
                                (ClrMode ? 'B' : 'A'), cLast1, cLast2);
      }
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      // The buffer advances by the length of the form written.
      pTrans.BlockSize += UString.Length;
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.SetCtlCode
    /// 			制御コードモードの設定
    /// </summary>
    /// <param name="iCode">使用コード  0:ESC  1:{</param>
    public void SetCtlCode(int iCode)
    {
      // Any nonzero code selects brace framing; only 0 restores ESC framing.
      if (iCode != 0)
      {
        cTop = '{';
        cLast1 = '|';
        cLast2 = '}';
        m_CtlCode = 1;
      }
      else
        //--- ESC ---
        // デフォルト値
      {
        cTop = '\u001B';
        cLast1 = '\n';
        cLast2 = '\0';
        m_CtlCode = 0;
      }
    }

    /// <summary>
    /// 	[関数] LfmFile.SetSendCommand 印刷データ送りｺﾏﾝﾄﾞのｾｯﾄ
    /// </summary>
    /// <param name="lpCmd">送信ｺﾏﾝﾄﾞ</param>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <returns>設定結果</returns>
    public bool SetSendCommand(string lpCmd, ref TRANSBLOCK pTrans)
    {
      String UString = String.Format(@"{0}{1}{2}{3}", cTop, lpCmd, cLast1, cLast2);
      // Encodes with the current code page and advances by the byte count, unlike the fixed-width
      // builders that use StrToBytes.
      byte[] tmpBuf = this.GetCurrentEncoding().GetBytes(UString);
      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize, tmpBuf.Length);
      pTrans.BlockSize += tmpBuf.Length;
      return (true);
    }

    public bool SetSendCommand2(ref string lpCmd)
    {
      // Only wraps the string in the framing characters; nothing is written to a send buffer.
      lpCmd = string.Format(@"{0}{1}{2}{3}", cTop, lpCmd, cLast1, cLast2);
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.CreateSendData
    /// 			印刷起動から終了までのｺﾏﾝﾄﾞを送信ﾊﾞｯﾌｧ管理構造体へ設定
    /// </summary>
    /// <param name="pCom">通信管理構造体</param>
    /// <param name="Barset">バーコード児童補正追加設定支援ライブラリ設定</param>
    /// <param name="err">err</param>
    /// <returns>設定結果</returns>
    public bool CreateSendData(ref ComStruct pCom,
                               ref BarSet Barset,
                               ref long err)
    {
      TRANSBLOCK pTrans = null;
      err = 0;

      // bStatus ends true only if label size, position and density had all been sent before this
      // call, and it decides whether insertion point 1 is emitted.
      bool bStatus = true;
      bStatus = PInfo.piConfig.GetLabelSizeSendState() && bStatus;

      // The label-size state captured here controls both memory clears and insertion points 0 and
      // 2, even after the state is set to true below.
      bool bLabelSizeSendState = PInfo.piConfig.GetLabelSizeSendState();
      int insertPosition = 0;
      if (!bLabelSizeSendState)
      {
        // Insertion point 0 comes before the first clear.
        if (!LoadInsertData(insertPosition, ref pCom, ref pTrans, out err))
          return (false);

        // クリアメモリ
        if ((pTrans = pCom.GetTransBlock((int)TSIZE.CLRIMAGE)) == null)
        {
          err = (long)MyError.COMMANDBUFOVER;
          return (false);
        }
        // The OpenType setting is emitted right after the first clear, and only on this first-time
        // path.
        ClrImage(ref pTrans);

        // OpenTypeFont使用設定
        if (!SetOpenTypeFontSetting(PInfo, pCom))
        {
          err = (long)MyError.COMMANDBUFOVER;
          return (false);
        }

        // ラベルサイズコマンド
        if (!PInfo.piConfig.GetLabelSizeSendState())
        {
          if ((pTrans = pCom.GetTransBlock((int)TSIZE.LABELSIZEA)) == null)
          {
            // トランスブロックが取れなかった
            err = (long)MyError.COMMANDBUFOVER;
            return (false);
          }
          SetLabelSize(ref pTrans);
          // Marking the state makes later calls skip the label size.
          PInfo.piConfig.SetLabelSizeSendState(true);
        }
      }
      // Insertion indices advance whether or not a slot was emitted, so each slot always maps to
      // the same point in the sequence.
      insertPosition++;

      bStatus = PInfo.piConfig.GetPosAdjSendState() && bStatus;
      if (!PInfo.piConfig.GetPosAdjSendState())
      {
        // 位置微調整コマンド
        if ((pTrans = pCom.GetTransBlock((int)TSIZE.POSADJ)) == null)
        {
          // トランスブロックが取れなかった
          err = (long)MyError.COMMANDBUFOVER;
          return (false);
        }
        SetPosAdjust(ref pTrans);
        PInfo.piConfig.SetPosAdjSendState(true);
      }

      bStatus = PInfo.piConfig.GetDensAdjSendState() && bStatus;
      if (!PInfo.piConfig.GetDensAdjSendState())
      {
        // 濃度調整コマンド
        int iSize = (int)TSIZE.DENSADJ;
        // Reserves room for one or two density commands of the size SetDensAdjust will write,
        // using the long form when the head flag is 1.
        if (m_SetHeadAdjust == 1) iSize = (int)TSIZE.HDENSADJ;
        if (iErrType != 1)
        {
          if ((pTrans = pCom.GetTransBlock(iSize * 2)) == null)
          {// ﾄﾗﾝｽﾌﾞﾛｯｸが取れない
            err = (long)MyError.COMMANDBUFOVER;
            return (false);
          }
        }
        else
        {
          if ((pTrans = pCom.GetTransBlock(iSize)) == null)
          {// ﾄﾗﾝｽﾌﾞﾛｯｸが取れない
            err = (long)MyError.COMMANDBUFOVER;
            return (false);
          }
        }
        SetDensAdjust(ref pTrans);
        PInfo.piConfig.SetDensAdjSendState(true);
      }
      // Insertion point 1 follows the adjustments only when at least one of the three was sent in
      // this call.
      if (!bStatus && !LoadInsertData(insertPosition, ref pCom, ref pTrans, out err))
        return (false);
      insertPosition++;

      // The second clear and insertion point 2 happen only when the label size had not been sent
      // before this call.
      if (!bLabelSizeSendState)
      {
        // クリアメモリ
        if ((pTrans = pCom.GetTransBlock((int)TSIZE.CLRIMAGE)) == null)
        {
          err = (long)MyError.COMMANDBUFOVER;
          return (false);
        }
        ClrImage(ref pTrans);

        if (!LoadInsertData(insertPosition, ref pCom, ref pTrans, out err))
          return (false);
      }
      insertPosition++;

      //--- フォーマットコマンドの送信 ---
      int iSendSize = 0;		//< 送信ﾌｫｰﾏｯﾄのｻｲｽﾞ

      Figure pFigure = null;
      int wd = GetNumFigure();

      // formatPosition records the first figure whose format is sent in this call, and insertion
      // point 3 goes before that figure's data command.
      int formatPosition = -1;
      for (int I = 0; I < wd; I++)
      {
        pFigure = GetFigure(I);	//送信ﾘｽﾄから取得

        // Figures whose format was sent before are skipped, so repeated calls send each format
        // only once.
        if (pFigure.GetFormatSendState())
          continue;

        iSendSize = pFigure.GetSendFormatSize();
        //   送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
        if ((pTrans = pCom.GetTransBlock(iSendSize)) == null)
        {
          err = (long)MyError.COMMANDBUFOVER;
          // A full buffer stops the loop, and formats already written stay marked as sent.
          break;
        }
        if (formatPosition == -1)
        {
          formatPosition = I;
        }
        //   ﾌｫｰﾏｯﾄｺﾏﾝﾄﾞ作成、送信ﾊﾞｯﾌｧ管理構造体にｾｯﾄ
        pFigure.SetFormatCommand(m_CtlCode, ref pTrans, ref Barset, ref pCom);
        //	一度Formatを送っている場合はtrueとする。
        pFigure.SetFormatSendState();
      }
      if (err != (long)MyError.NOERROR)
        return (false);

      //--- データコマンドの送信 ---
      for (int I = 0; I < wd; I++)
      {
        pFigure = GetFigure(I);	//送信ﾘｽﾄから取得
        // Data is skipped once it has been sent, except for figures with modes from LINE to CIRCLE
        // whose custom data is 1, which are resent each time.
        if (pFigure.GetDataSendState() &&
            !((int)Mode.LINE <= pFigure.mFigMode && pFigure.mFigMode <= (int)Mode.CIRCLE && pFigure.GetCustomData() == 1))
          continue;

        if (formatPosition == -1 || formatPosition == I)
        {
          if (!LoadInsertData(insertPosition, ref pCom, ref pTrans, out err))
            return (false);
          formatPosition = I;
        }

        if (pFigure.mFigMode == (int)Mode.BMP)
        {
          pFigure.SetGraphicType(m_GraphicType);
        }
        // A failed data command is fatal except for bitmaps, which are still marked as sent.
        if (!pFigure.SetDataCommand(m_CtlCode, ref pTrans, ref Barset, ref pCom, GetCurrentEncoding()))
        {
          if (pFigure.mFigMode != (int)Mode.BMP)
          {
            err = (long)MyError.COMMANDBUFOVER;
            return (false);
          }
        }
        pFigure.SetDataSendState();
      }
      if (err != (long)MyError.NOERROR)
        return (false);

      // Insertion point 4 closes the sequence after all data commands.
      insertPosition++;
      if (!LoadInsertData(insertPosition, ref pCom, ref pTrans, out err))
        return (false);
      return (true);
    }

    /// <summary>
    /// 	[関数] LfmFile.CreateSaveData
    /// 			保存印刷起動から終了まで送信ﾊﾞｯﾌｧ管理構造体へ設定
    /// </summary>
    /// <param name="pCom">通信管理構造体</param>
    /// <param name="Barset">バーコード児童補正追加設定支援ライブラリ設定</param>
    /// <param name="err">err</param>
    /// <returns>設定結果</returns>
    public bool CreateSaveData(ref ComStruct pCom,
                               ref BarSet Barset,
                               ref long err)
    {
      TRANSBLOCK pTrans = null;
      int iFormatSize = 0;											// 送信ﾌｫｰﾏｯﾄｺﾏﾝﾄﾞの総ｻｲｽﾞ
      int iI;

      // Unlike CreateSendData, every command here is written unconditionally: no send state is
      // read or set and no insertion data is added. The order is clear, label size, position,
      // density, clear, then every format and every data command.
      err = 0;
      // 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
      if ((pTrans = pCom.GetTransBlock((int)TSIZE.CLRIMAGE)) == null)
      {
        err = (long)MyError.COMMANDBUFOVER;
        return (false);
      }
      // ﾌｫｰﾏｯﾄｺﾏﾝﾄﾞ作成、送信ﾊﾞｯﾌｧ管理構造体にｾｯﾄ
      ClrImage(ref pTrans);
      if ((pTrans = pCom.GetTransBlock((int)TSIZE.LABELSIZEA)) == null)
      {											// 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
        err = (long)MyError.COMMANDBUFOVER;
        return (false);
      }
      SetLabelSize(ref pTrans);				// ﾌｫｰﾏｯﾄｺﾏﾝﾄﾞ作成、送信ﾊﾞｯﾌｧ管理構造体にｾｯﾄ
      if ((pTrans = pCom.GetTransBlock((int)TSIZE.POSADJ)) == null)
      {											// 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
        err = (long)MyError.COMMANDBUFOVER;
        return (false);
      }
      SetPosAdjust(ref pTrans);				// ﾌｫｰﾏｯﾄｺﾏﾝﾄﾞ作成、送信ﾊﾞｯﾌｧ管理構造体にｾｯﾄ
      int iSize = (int)TSIZE.DENSADJ;
      if (m_SetHeadAdjust == 1) iSize = (int)TSIZE.HDENSADJ;
      // Reserves room for two density commands unless iErrType is 1, using the long size when the
      // head flag is set, exactly as SetDensAdjust will write them.
      if (iErrType != 1)
      {
        if ((pTrans = pCom.GetTransBlock(iSize * 2)) == null)
        {											// 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
          err = (long)MyError.COMMANDBUFOVER;
          return (false);
        }
      }
      else
      {
        if ((pTrans = pCom.GetTransBlock(iSize)) == null)
        {										// 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
          err = (long)MyError.COMMANDBUFOVER;
          return (false);
        }
      }
      SetDensAdjust(ref pTrans);				// ﾌｫｰﾏｯﾄｺﾏﾝﾄﾞ作成、送信ﾊﾞｯﾌｧ管理構造体にｾｯﾄ
      if ((pTrans = pCom.GetTransBlock((int)TSIZE.CLRIMAGE)) == null)
      {											// 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
        err = (long)MyError.COMMANDBUFOVER;
        return (false);
      }
      ClrImage(ref pTrans);				// ﾌｫｰﾏｯﾄｺﾏﾝﾄﾞ作成、送信ﾊﾞｯﾌｧ管理構造体にｾｯﾄ

      //--- フォーマットコマンドの送信 ---
      Figure pFigure;
      int wd = GetNumFigure();
      for (iI = 0; iI < wd; iI++)
      {
        pFigure = GetFigure(iI);						// 送信ﾘｽﾄから取得
        iFormatSize = pFigure.GetSendFormatSize();
        // 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
        if ((pTrans = pCom.GetTransBlock(iFormatSize)) == null)
        {
          err = (long)MyError.COMMANDBUFOVER;
          break;
        }
        pFigure.SetFormatCommand(m_CtlCode, ref pTrans, ref Barset, ref pCom);
      }
      if (err != (long)MyError.NOERROR)
        return (false);									// あき容量が足りなかったｴﾗｰ
      //--- データコマンドの送信 ---
      //各オブジェクトのデータ送信コマンドの作成

      for (iI = 0; iI < wd; iI++)
      {
        pFigure = GetFigure(iI);							// 送信ﾘｽﾄから取得
        // Figures whose custom data is 1 get no data command here.
        if (pFigure.GetCustomData() != 1)
        {
          if (pFigure.mFigMode == (int)Mode.BMP)
          {
            pFigure.SetGraphicType(m_GraphicType);
          }
          // Bitmap failures are ignored; any other failure stops with COMMANDBUFOVER.
          if (!pFigure.SetDataCommand(m_CtlCode, ref pTrans, ref Barset, ref pCom, GetCurrentEncoding())
              && pFigure.mFigMode != (int)Mode.BMP)
          {
            err = (long)MyError.COMMANDBUFOVER;
            break;
          }
        }
      }
      if (err != (long)MyError.NOERROR)
        return (false);
      return (true);
    }

    /// <summary>
    /// 印刷データを設定します
    /// </summary>
    /// <param name="Position">監査ﾃﾞｰﾀﾀｲﾐﾝｸﾞ情報ﾎﾟｼﾞｼｮﾝ</param>
    /// <param name="Data">監査ﾃﾞｰﾀ情報</param>
    public void SetInsertData(int Position, Byte[] Data)
    {
      try
      {
        // Position must be 0 to 5; other indexes make the List indexer throw
        // ArgumentOutOfRangeException. Storing null removes that insertion.
        aryInsertData[Position] = Data;
      }
      catch (OutOfMemoryException)
      {
        throw new OutOfMemoryException();
      }
    }

    /// <summary>
    /// 設定済みのデータを印刷ﾊﾞｯﾌｧに設定する
    /// </summary>
    /// <param name="Position"> 監査ﾃﾞｰﾀﾀｲﾐﾝｸﾞ ポジション</param>
    /// <param name="pCom">通信管理構造体</param>
    /// <param name="pTrans">送信ﾊﾞｯﾌｧ管理構造体</param>
    /// <param name="Result">結果</param>
    /// <returns>設定結果</returns>
    public bool LoadInsertData(int Position, ref ComStruct pCom, ref TRANSBLOCK pTrans, out long Result)
    {
      Result = 0;
      // An empty slot writes nothing and leaves pTrans untouched.
      if (aryInsertData[Position] == null)
        return (true);

      int validDataPosition = 0;

      // Byte配列の値の長さが規定のバイト数ごとに書き込む
      while (aryInsertData[Position].Length > validDataPosition)
      {
        // Each chunk is at most COMMANDSIZE bytes and gets its own reserved block. For example,
        // with a COMMANDSIZE of 1024, 2500 bytes go out as 1024, 1024 and 452.
        Byte[] newData = new Byte[Math.Min(pCom.COMMANDSIZE, aryInsertData[Position].Length - validDataPosition)];

        // 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
        if ((pTrans = pCom.GetTransBlock(newData.Length)) == null)
        {
          Result = (long)MyError.COMMANDBUFOVER;
          return (false);
        }

        // The chunk is copied out and then appended at the BlockSize of its block. pTrans ends up
        // pointing at the last block used, which the caller sees through ref.
        Buffer.BlockCopy(aryInsertData[Position], validDataPosition,
                       newData, 0, newData.Length);

        Buffer.BlockCopy(newData, 0, pTrans.pBlock, pTrans.BlockSize, newData.Length);
        pTrans.BlockSize += newData.Length;
        validDataPosition += newData.Length;
      }
      return (true);
    }

    /// <summary>
    /// 監査ﾃﾞｰﾀ内容を削除
    /// </summary>
    public void DelInsertData()
    {
      // Slots are set to null rather than removed, so all six positions stay valid for
      // SetInsertData.
      for (int i = 0; i < aryInsertData.Count; i++)
      {
        aryInsertData[i] = null;
      }
    }

    public void SetGraphicType(int iType)
    {
      m_GraphicType = iType;
    }

    public void SetHeadAdjustFlg(int iFlg)
    {
      // A value of 1 switches SetDensAdjust and the buffer reservations to the long form that
      // includes Head.
      m_SetHeadAdjust = iFlg;
    }


    internal bool WritePrivateProfileString(string AppName, string KeyName, string Value, string FileName)
    {
      // Paths are compared lower-cased against the stored names. A match updates only the
      // in-memory list, never the file; any other path writes through Generate.
      if (FileName.ToLower() == strLfmName || FileName.ToLower() == strPrtName)
      {
        return SetKeyNametoArray(AppName, KeyName, Value, FileName.ToLower());
      }
      else
      {
        return Generate.WritePrivateProfileString(AppName, KeyName, Value, FileName);
      }
    }

    internal string GetPrivateProfileString(string AppName, string KeyName, string Default, string FileName)
    {
      // A path registered by ReadfiletoArray or SetArrayFileName is answered from memory, and any
      // other path from the file.
      if (FileName.ToLower() == strLfmName || FileName.ToLower() == strPrtName)
      {
        return GetPrivateArrayString(AppName, KeyName, Default, FileName.ToLower());
      }
      else
      {
        return Generate.GetPrivateProfileString(AppName, KeyName, Default, FileName);
      }
    }

    internal Int32 GetPrivateProfileInt(string AppName, string KeyName, Int32 Default, string FileName)
    {
      // The default is passed through as text, so both paths return it for a missing key. A
      // non-number also yields the default, but a number too large for int throws
      // OverflowException.
      String value = GetPrivateProfileString(AppName, KeyName, Convert.ToString(Default), FileName);
      try
      {
        return Convert.ToInt32(value);
      }
      catch (FormatException)
      {
        return Default;
      }
    }

    internal bool ReadfiletoArray(string strPath, Encoding enc)
    {
      try
      {
        // A missing file throws FileNotFoundException to the caller, and the stored names are left
        // unchanged.
        if (!File.Exists(strPath))
        {
          throw new FileNotFoundException();
        }

        ArrayList key = new ArrayList();
        ArrayList param = new ArrayList();

        string strLower = strPath.ToLower();
        // The extension is matched anywhere after the first character, so "a.lfm.bak" counts as a
        // layout file. A name matching none of the extensions throws ArgumentException.
        if (strLower.IndexOf(".lfm") > 0 || strLower.IndexOf(".l90") > 0)
        {
          strLfmName = strLower;
        }
        else if (strLower.IndexOf(".ini") > 0)
        {
          strPrtName = strLower;
          // .ini files are always read with Generate's default encoding, whatever enc was passed.
          enc = Generate.GetDefaultEncoding();
        }
        else
        {
          throw new ArgumentException();
        }

        if (File.Exists(strPath))
        {
          using (StreamReader sr = new StreamReader(strPath, enc))
          {
            string wk = "";
            string sectionName = "";
            while (!sr.EndOfStream)
            {
              wk = sr.ReadLine();
              // Lines are split at the first '=' with no trimming, so "Key = v" stores the key
              // "Section_Key " and the value " v".
              int iPos = wk.IndexOf('=');
              if (iPos < 0)
              {
                // A line without '=' that contains '[' becomes the current section by dropping its
                // first and last characters, so "[Paper]" gives Paper; other such lines are
                // ignored. Entries before any section get keys that start with "_".
                if (wk.Length > 0)
                {
                  // セクション行
                  if (wk.IndexOf('[') != -1)
                    sectionName = wk.Substring(1, wk.Length - 2);
                }
              }
              else
              {
                // Keys are flattened to Section_Key. Duplicates are all kept, and lookups find the
                // first one.
                key.Add(sectionName + "_" + wk.Substring(0, iPos));
                param.Add(wk.Substring(iPos + 1, wk.Length - (iPos + 1)));
              }
            }
          }

          // The new lists replace any previous lists for that file type entirely.
          if (strLower.IndexOf(".lfm") > 0 || strLower.IndexOf(".l90") > 0)
          {
            arlLfmKey = key;
            arlLfmParam = param;
          }
          else
          {
            arlPrtKey = key;
            arlPrtParam = param;
          }

          return true;
        }
        return false;
      }
      catch (Exception e)
      {
        throw e;
      }
    }
    /// <summary>
    /// .LfmファイルPath←引渡し
    /// .IniファイルPath←引渡し
    /// </summary>
    /// <param name="strPath"></param>
    internal void SetArrayFileName(string strPath)
    {
      string strLower = strPath.ToLower();
      // Uses the same extension rule as ReadfiletoArray but reads nothing. A path that starts with
      // ".lfm" or ".ini" clears the stored name, which sends later reads for that type back to the
      // file.
      if (strLower.IndexOf(".lfm") > 0 || strLower.IndexOf(".l90") > 0)
      {
        strLfmName = strLower;
      }
      else if (strLower.IndexOf(".ini") > 0)
      {
        strPrtName = strLower;
      }
      else if (strLower.IndexOf(".lfm") == 0)
      {
        strLfmName = "";
      }
      else if (strLower.IndexOf(".ini") == 0)
      {
        strPrtName = "";
      }
      else
      {
        throw new ArgumentException();
      }
    }

    /// <summary>
    /// 配列Data情報からString値を取得
    /// </summary>
    /// <param name="strSection"></param>
    /// <param name="strKey"></param>
    /// <param name="strDefault"></param>
    /// <param name="strPath"></param>
    /// <returns></returns>
    internal string GetPrivateArrayString(string strSection, string strKey, string strDefault, string strPath)
    {
      string RetV = strDefault;

      int keyIndex = -1;
      ArrayList key = null;
      ArrayList param = null;

      // Any path containing .lfm or .l90 after its first character uses the layout lists; every
      // other path uses the .ini lists.
      if (strPath.IndexOf(".lfm") > 0 || strPath.IndexOf(".l90") > 0)
      {
        key = arlLfmKey;
        param = arlLfmParam;
      }
      else
      {
        key = arlPrtKey;
        param = arlPrtParam;
      }

      string strKeytitle = strSection + "_" + strKey;
      try
      {
        // Lookup is an exact, case-sensitive match on Section_Key. With no match, or when the
        // lists are still null and the resulting exception is caught, the default is returned.
        keyIndex = key.IndexOf(strKeytitle);
        if (keyIndex >= 0)
        {
          RetV = (string)param[keyIndex];
        }
      }
      catch (Exception)
      {
      }
      return RetV;
    }

    /// <summary>
    /// Keyの追加
    /// </summary>
    /// <param name="strSection">セクション</param>
    /// <param name="strKey">キー</param>
    /// <param name="strValue">値</param>
    /// <param name="strPath">ファイル名</param>
    /// <returns>結果</returns>
    internal bool SetKeyNametoArray(string strSection, string strKey, string strValue, string strPath)
    {
      int keyIndex = -1;
      ArrayList key;
      ArrayList param;

      // Unlike the reader, a path with no recognised extension returns false.
      if (strPath.IndexOf(".lfm") > 0 || strPath.IndexOf(".l90") > 0)
      {
        key = arlLfmKey;
        param = arlLfmParam;
      }
      else if (strPath.IndexOf(".ini") > 0)
      {
        key = arlPrtKey;
        param = arlPrtParam;
      }
      else
      {
        return false;
      }

      string strKeytitle = strSection + "_" + strKey;
      try
      {
        // Existing keys are overwritten in place and new ones are appended, so the lists stay
        // parallel. Lists not yet loaded make this return false.
        keyIndex = key.IndexOf(strKeytitle);
        if (keyIndex >= 0)
        {
          param[keyIndex] = strValue;
        }
        else
        {
          key.Add(strKeytitle);
          param.Add(strValue);
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// 文字コードページを設定
    /// </summary>
    /// <param name="iCode">文字コード種別</param>
    /// <returns>結果</returns>
    public bool SetCurrentEncoding(int iCode)
    {
      int codePage = 1252;
      // Indexes 0 to 16 select fixed code pages. Any other value is used as the code page number
      // itself, so SetCurrentEncoding(65001) also selects UTF-8. The result is stored without
      // validation and true is always returned.
      switch (iCode)
      {
        case 0:		// Shift_JIS
          try
          {
            codePage = 932;
            // Probes for code page 932; if the runtime cannot supply it, the selection falls back
            // to 850.
            Encoding sample = Encoding.GetEncoding(codePage);
          }
          catch { codePage = 850; }
          break;

        case 1:		// UTF-8
          codePage = 65001;
          break;

        case 2:		// Latin1Ansi
          codePage = 1252;
          break;

        case 3:		// Latin1OEM
          codePage = 850;
          break;

        case 4:		// Latin2
          codePage = 852;
          break;

        case 5:		// Latin3
          codePage = 857;
          break;

        case 6:		// '437
          codePage = 437;
          break;

        case 7:		// '850
          codePage = 850;
          break;

        case 8:		// '855
          codePage = 855;
          break;

        case 9:		// Windows Latin
          codePage = 1250;
          break;

        case 10:	// Cyrillic
          codePage = 1251;
          break;

        case 11:	// Greek
          codePage = 1253;
          break;

        case 12:	// Turkish
          codePage = 1254;
          break;

        case 13:	// Baltic
          codePage = 1257;
          break;

        case 14:  // InternationalIA5
          codePage = 28605;
          break;

        case 15:  // Arabic
          codePage = 1256;
          break;

        case 16:  // Cyrillic Ⅱ
          codePage = 866;
          break;

        default:
          codePage = iCode;
          break;
      }
      m_CodePage = codePage;
      return true;
    }

    /// <summary>
    /// 文字コードページを取得
    /// </summary>
    /// <returns>取得文字コードページ</returns>
    public Encoding GetCurrentEncoding()
    {
      try
      {
        // A code page the runtime cannot supply falls back to UTF-8, so data commands can still be
        // encoded.
        return Encoding.GetEncoding(m_CodePage);
      }
      catch
      {
        try
        {
          return Encoding.UTF8;
        }
        catch
        {
          return Encoding.Default;
        }
      }
    }

    public bool SetOpenTypeFontSetting(PrinterInfo pInfo, ComStruct pCom)
    {
      // Nothing is sent unless the OpenTypeFont send field is 1, and that case counts as success.
      if (pInfo.piConfig.OtfSetting.Send != 1)
        return (true);

      TRANSBLOCK pTrans;
      // With algorithm 0, unknown-character handling 0 and format 1, the body is PS;0,0,1 between
      // the framing characters.
      string UString = String.Format(
          @"{0}PS;{1},{2},{3}{4}{5}",
                      cTop,
                      pInfo.piConfig.OtfSetting.Algorithm,
                      pInfo.piConfig.OtfSetting.UnknownChar,
                      pInfo.piConfig.OtfSetting.CharFormat,
                      cLast1, cLast2);
      // Unlike the other builders, this one reserves its own block sized to the encoded bytes, and
      // returns false when no block is left.
      byte[] tmpBuf = Generate.StrToBytes(UString, UString.Length);

      // 送信ﾊﾞｯﾌｧ管理構造体に空きがあるか確認
      if ((pTrans = pCom.GetTransBlock(tmpBuf.Length)) == null)
      {
        return (false);
      }

      Buffer.BlockCopy(tmpBuf, 0, pTrans.pBlock, pTrans.BlockSize,
                       tmpBuf.Length);
      pTrans.BlockSize += tmpBuf.Length;
      return (true);
    }
  }
}
