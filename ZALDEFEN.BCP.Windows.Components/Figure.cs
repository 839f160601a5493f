/*
 * Holds one print object's definition and its issue data. LoadFigure parses indexed fields of
 * m_ObjectData into the mode, field name, rectangle, colour index and flag, so m_ObjectData must
 * be filled first. SetIssData, called after LoadFigure because CheckCrlf depends on mFigMode,
 * stores new data, rewrites its line breaks and copies it into m_szIssData2 through the virtual
 * CopyIssOne. The command-building members are virtual no-ops or stubs for derived classes to
 * override. The send-state flags record whether format and data have gone out, and FeedAdj groups
 * three Marjin values that are cleared together.
 */
using System;
using System.Text;
using System.Drawing;

namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// Groups the BackFed, Cut and Feed Marjin values so that a single Clear resets all three.
    /// </summary>
    class FeedAdj
    {
        // 送りリスト用メンバ変数
        public Marjin BackFed = new Marjin();
        public Marjin Cut = new Marjin();
        public Marjin Feed = new Marjin();

        public FeedAdj()
        {
        }

        ~FeedAdj()
        {
        }

        /// <summary>
        /// Calls Clear on each existing Marjin instead of creating new objects, so any references
        /// already taken to them stay attached to the same objects.
        /// </summary>
        public void Clear()
        {
            BackFed.Clear();
            Cut.Clear();
            Feed.Clear();
        }
    }

    // 印字オブジェクト・空白情報
    class Figure
    {
        /// <summary>
        /// Framing characters chosen by SetCtlCode; the defaults here match SetCtlCode(0), since
        /// cLast2 defaults to '\0'.
        /// </summary>
        protected char cLast1 = '\n';
        protected char cLast2;
        protected char cTop = '\x1b';
        /// <summary>
        /// Field layout read by LoadFigure: index 0 is the mode, 1 the field name, 2 to 5 the left,
        /// top, right and bottom edges, 6 the colour index and 7 the flag.
        /// </summary>
        internal string m_ObjectData = string.Empty;	// 9.3 追加
        internal string m_Extention  = string.Empty;		// 9.3 追加
        internal string m_Prextention = string.Empty;	// 10.0 add リンクバーコード用
        internal string m_Sample = string.Empty;		// 10.0 add リンクバーコード用
        /// <summary>
        /// Mode 1 skips the rectangle normalising; modes 6, 8, 9, 10, 12, 16 and 20 get their own
        /// line-break handling in CheckCrlf.
        /// </summary>
        public int mFigMode;
        public Rectangle mFieldRect;
        public bool m_DataSend;
        public bool m_FormatSend;
        protected int SendPosY;
        protected int SendPosX;
        protected int iSendY;
        protected int iSendX;
        public int m_ObjID;
        /// <summary>
        /// m_szIssData is the incoming data after CheckCrlf; m_szIssData2 is the working copy that
        /// CopyIssOne, SetCheckDigit and Set2BarData adjust.
        /// </summary>
        protected string m_szIssData2;
        protected string m_szIssData;
        protected int mFigFlag;
        protected int mLColorIndex;
        protected string mFieldName;
        internal int m_CustomData;
        internal bool RotFlag;

        public Figure()
        {
        }

        ~Figure()
        {
        }

        public virtual bool LoadFigure(int iCnt)
        {
            // Forwards with an empty path, so the loaded values come only from m_ObjectData.
            return LoadFigure(iCnt, string.Empty);
        }
        // ファイルをロードする。
        public virtual bool LoadFigure(int iCnt, string lpszPathName)
        {
            string tmp = m_ObjectData;
            // With no object data it returns false, and every member keeps its previous value.
            if (tmp.Length == 0)
                return false;

            // Each numeric field falls back to 0 only on FormatException; any other exception from
            // Convert.ToInt32 propagates to the caller.
            try
            {
                mFigMode = Convert.ToInt32(Generate.GetOneFieldFromString(tmp, 0));
            }
            catch (FormatException) //9.2(00) 例外処理
            {
                mFigMode = 0;
            }
            mFieldName = Generate.GetOneFieldFromString(tmp, 1);

            int l;
            try
            {
                l = Convert.ToInt32(Generate.GetOneFieldFromString(tmp, 2));
            }
            catch (FormatException)
            {
                l = 0;
            }
            int t;
            try
            {
                t = Convert.ToInt32(Generate.GetOneFieldFromString(tmp, 3));
            }
            catch (FormatException)
            {
                t = 0;
            }
            int r;
            try
            {
                r = Convert.ToInt32(Generate.GetOneFieldFromString(tmp, 4));
            }
            catch (FormatException)
            {
                r = 0;
            }
            int b;
            try
            {
                b = Convert.ToInt32(Generate.GetOneFieldFromString(tmp, 5));
            }
            catch (FormatException)
            {
                b = 0;
            }
            // For example, fields 10, 20, 110 and 60 give a rectangle at (10, 20) with a width of
            // 100 and a height of 40.
            mFieldRect = Rectangle.FromLTRB(l, t, r, b);

            try
            {
                mLColorIndex = Convert.ToInt32(Generate.GetOneFieldFromString(tmp, 6));
            }
            catch (FormatException) //9.2(00) 例外処理
            {
                mLColorIndex = 0;
            }
            try
            {
                mFigFlag = Convert.ToInt32(Generate.GetOneFieldFromString(tmp, 7));
            }
            catch (FormatException) //9.2(00) 例外処理
            {
                mFigFlag = 0;
            }

            // Clears both data strings so that data from an earlier load is not sent with the new
            // definition.
            m_szIssData = "";
            m_szIssData2 = "";

            // Swaps edges so that Top <= Bottom and Left <= Right; for example, t=60 and b=20
            // become top 20 and bottom 60. Mode 1 keeps reversed edges, so it can have a negative
            // width or height.
            if (mFigMode != 1)
            {
                if (mFieldRect.Top > mFieldRect.Bottom)
                    mFieldRect = Rectangle.FromLTRB(mFieldRect.Left, mFieldRect.Bottom, mFieldRect.Right, mFieldRect.Top);

                if (mFieldRect.Left > mFieldRect.Right)
                    mFieldRect = Rectangle.FromLTRB(mFieldRect.Right, mFieldRect.Top, mFieldRect.Left, mFieldRect.Bottom);
            }

            return true;

        }
        // 拡張データ(m_Extention)の数値項目。数値でなければ 0
        protected int GetExtentionField(int iField)
        {
            // Only non-numeric text maps to 0; a number out of the int range still throws
            // OverflowException.
            try
            {
                return Convert.ToInt32(Generate.GetOneFieldFromString(m_Extention, iField));
            }
            catch (FormatException)
            {
                return 0;
            }
        }
        // ID の設定
        public void SetObjID(int iID)
        {
            m_ObjID = iID;
        }
        // オフセットのセット
        public bool SetOffset(int iTop, int iLeft)
        {
            // The top offset comes first in the arguments but is added to the vertical edges; all
            // four edges move, so the size is kept before the re-normalising below.
            mFieldRect = Rectangle.FromLTRB(mFieldRect.Left + iLeft, mFieldRect.Top + iTop,
                mFieldRect.Right + iLeft, mFieldRect.Bottom + iTop);

            if (mFigMode != 1)
            {
                if (mFieldRect.Top > mFieldRect.Bottom)
                    mFieldRect = Rectangle.FromLTRB(mFieldRect.Left, mFieldRect.Bottom, mFieldRect.Right, mFieldRect.Top);

                if (mFieldRect.Left > mFieldRect.Right)
                    mFieldRect = Rectangle.FromLTRB(mFieldRect.Right, mFieldRect.Top, mFieldRect.Left, mFieldRect.Bottom);
            }
            return true;
        }
        // 発行データのセット
        public bool SetIssData(string szData)
        {
            return SetIssData(szData, null);
        }
        public bool SetIssData(string szData, string szField)
        {
            // A null szField accepts any object; otherwise the name must match exactly under the
            // culture-sensitive, case-sensitive Compare, and a mismatch returns false with nothing
            // changed.
            if (szField != null && string.Compare(mFieldName, szField) != 0)
                return false;

            m_szIssData = szData;

            // Line breaks are converted before CopyIssOne so that the working copy sees the
            // converted text; clearing m_DataSend afterwards marks the new data as not yet sent.
            CheckCrlf();

            CopyIssOne();

            m_DataSend = false;

            return true;
        }
        public bool SetXYPos(int Rotation, ref Rectangle lpRect, ref BarRotate Data, ref int pX, ref int pY)
        {
            int s, c;

            // Rotations 1 to 3 pick their own BarRotate entry, and any other value uses Rotate0.
            switch (Rotation)
            {
                case 1:
                    s = Data.Rotate90.Width;
                    c = Data.Rotate90.Height;
                    break;
                case 2:
                    s = Data.Rotate180.Width;
                    c = Data.Rotate180.Height;
                    break;
                case 3:
                    s = Data.Rotate270.Width;
                    c = Data.Rotate270.Height;
                    break;
                default:
                    s = Data.Rotate0.Width;
                    c = Data.Rotate0.Height;
                    break;
            }
            // A zero value picks the left or top edge, and any non-zero value picks the right or
            // bottom edge. For example, rotation 2 with Rotate180 of width 1 and height 0 gives
            // pX=Right and pY=Top.
            pX = (s == 0) ? lpRect.Left : lpRect.Right;
            pY = (c == 0) ? lpRect.Top : lpRect.Bottom;
            return true;
        }

        public int AsciiToHex(char bData)
        {
            try
            {
                // Parses one hex digit, so 'B' gives 11; a character that is not hex gives -1.
                return Convert.ToInt32(bData.ToString(), 16);
            }
            catch (FormatException)
            {
                return -1;
            }

        }

        // フォーマット送り情報の取得
        public virtual bool SetFormatCommand(int iCode, ref TRANSBLOCK pTrans,
            ref BarSet Barset, ref ComStruct pCom)
        {
            // The base version only sets the framing characters and reports success; overrides add
            // the actual command content.
            SetCtlCode(iCode);
            return true;
        }
        // データ送り情報の取得
        public virtual bool SetDataCommand(int iCode, ref TRANSBLOCK pTrans,
            ref BarSet Barset, ref ComStruct pCom, Encoding enc)
        {
            SetCtlCode(iCode);
            return true;
        }
        // ビットマップ位置取得
        public void SetBmpEx(int iSx, int iSy, int iSpX, int iSpY)
        {
            // The first two arguments go to iSendX and iSendY, and the last two to SendPosX and
            // SendPosY.
            iSendX = iSx;
            iSendY = iSy;
            SendPosX = iSpX;
            SendPosY = iSpY;
        }
        // ESPL2/DPL の識別
        public void SetCtlCode(int iCode)
        {
            // Only zero selects ESC as the start and LF as the end with no second terminator; any
            // other code selects '{', '|' and '}'.
            if (iCode == 0)
            {
                cTop = '\x1b';
                cLast1 = '\n';
                cLast2 = '\0';
            }
            else
            {
                cTop = '{';
                cLast1 = '|';
                cLast2 = '}';
            }
        }
        // 送りサイズを渡す
        public virtual int GetSendFormatSize()
        {
            return 0;
        }
        public virtual int GetSendDataSize(Encoding enc)
        {
            return 0;
        }
        // バーコードの調整
        public virtual void CopyIssOne()
        {
            m_szIssData2 = m_szIssData;
        }
        protected int SetCheckDigit(char CDKind)
        {
            // NUL or '0' means no check digit, and the current length is returned unchanged.
            if (CDKind == 0 || CDKind == '0')	//マニュアルより
                return m_szIssData2.Length;

            char iBarKind;

            // The barcode kind depends on the current data length; an unsupported combination
            // returns 0 and leaves the data as it is.
            if ((iBarKind = CheckBarKind(CDKind, m_szIssData2.Length)) == 0)
                return 0;

            StringBuilder szTemp = new StringBuilder(m_szIssData2);
            string szBarKind = iBarKind.ToString();
            string szBarCD = CDKind.ToString();
            // GenerateBarcode edits a builder copy, and m_szIssData2 is replaced only on success;
            // on failure the result is 0.
            if (!Generate.GenerateBarcode(szBarKind, szBarCD, ref szTemp))   // 9.3 修正
                return 0;

            m_szIssData2 = szTemp.ToString();

            return m_szIssData2.Length;
        }
        protected void Set2BarData()
        {
            // Only CRLF pairs become ">M>J"; a lone LF or CR is kept as it is.
            m_szIssData2 = m_szIssData2.Replace("\r\n", ">M>J");
        }
        // \n を \r\n にする
        protected void CheckCrlf()
        {
            // These modes turn every literal backslash-n pair into a real CRLF.
            if (mFigMode == 8 || mFigMode == 9 || mFigMode == 10 || mFigMode == 12 || mFigMode == 16)
            {
                m_szIssData = m_szIssData.Replace("\\n", "\r\n");
                return;
            }

            // Modes 6 and 20 keep the text unchanged; any other mode cuts it at the first
            // backslash-n pair, so "AB\\nCD" becomes "AB".
            if (mFigMode != 6 && mFigMode != 20)
            {
                int index = m_szIssData.IndexOf("\\n");
                if (index == -1)
                    return;

                // '\\n' から後をカット
                m_szIssData = m_szIssData.Substring(0, index);
            }
        }

        // / 印字オブジェクトの状態
        public void SetDataSendState()
        {
            SetDataSendState(true);
        }
        public void SetDataSendState(bool iSet)
        {
            m_DataSend = iSet;
        }
        public bool GetDataSendState()
        {
            return m_DataSend;
        }

        public void SetFormatSendState()
        {
            SetFormatSendState(true);
        }
        public void SetFormatSendState(bool iSet)
        {
            m_FormatSend = iSet;
        }
        public bool GetFormatSendState()
        {
            return m_FormatSend;
        }
        // フィールド取得
        public string GetFieldName()
        {
            return mFieldName;
        }
        // カスタムデータの取得
        public int GetCustomData()
        {
            return m_CustomData;
        }
        /// <summary>
        /// Maps a check-digit kind and a data length to a barcode kind character, where (char)0
        /// means unsupported. With '1', an unlisted length falls back to 'R'.
        /// </summary>
        protected char CheckBarKind(char cd, int iLeng)
        {
            switch (cd)
            {
                case '0':
                    return (char)0;
                case '1':
                    switch (iLeng)
                    {
                        case 6:
                            return 'C';
                        case 7:
                            return 'A';
                        case 8:
                            return 'I';
                        case 9:
                            return 'K';
                        case 11:
                            return 'M';
                        case 12:
                            return 'B';
                        case 14:
                            return 'D';
                        case 16:
                            return 'O';
                        case 17:
                            return 'E';
                        default:
                            return 'R';
                    }
                case '2':
                case '3':
                    // For '2' and '3', an unlisted length breaks out and returns 0; for example,
                    // length 13 gives 'D' but length 14 gives 0.
                    switch (iLeng)
                    {
                        case 10:
                            return 'M';
                        case 11:
                            return 'B';
                        case 12:
                            return 'N';
                        case 13:
                            return 'D';
                        case 15:
                            return 'O';
                        case 16:
                            return 'E';
                        default:
                            break;
                    }
                    break;
                // From here on the length is ignored; lowercase letters and any character not
                // listed return 0.
                case '4':
                    return 'T';
                case '5':
                    return 'H';
                case '6':
                case '7':
                case '8':
                case '9':
                    return 'Q';
                case 'A':
                    return 'F';
                case 'B':
                    return 'P';
                case 'C':
                    return 'V';
                case 'D':
                    return 'R';
            }

            return (char)0;
        }
        // オブジェクトの回転
        public virtual void SetRotate(ref BarRotate Data)
        {
        }

        // ID の検査
        public virtual int CheckObjID()
        {
            // The base class reports 0; derived classes override this check.
            return 0;
        }

        // ダウンロードグラフィック区別情報のセット
        public virtual void SetGraphicType(int iType)
        {
        }
    }
}
