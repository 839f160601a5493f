/*
 * Turns a barcode or 2D code object from a label format file into printer commands: LoadFigure
 * reads rotation and code settings from the extension fields and preloads the first sample as
 * data, CopyIssOne prepares the data to print, SetFormatCommand appends the XB format command to a
 * shared block and SetDataCommand queues the RB data command. The small subclasses only choose the
 * type character and whether the code is 2D.
 */
using System;
using System.Text;

namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// バーコードと2次元コードの共通部分。拡張データ(m_Extention)の項目:
    ///  0 回転(0～3)
    ///  バーコード(Barcode, PostCode, Rss14): 1 細エレメント幅, 2 太エレメント幅, 3 高さ,
    ///   4 解読文字(0:なし 1:あり), 5 チェックデジット種別('0':なし, '1'～'9', 'A'～'D'),
    ///   6 種類の文字(Barcode, PostCode のみ。ほかはクラスで決まる)
    ///  2次元コード(DataCode, Pdf417, QRCode, MaxiCode, Aztec): 1 セルサイズ, 2 誤り訂正, 3 モード
    /// サンプルデータ(m_Sample)の先頭項目が初期データ。
    /// </summary>
    class CodeFigure : Figure
    {
        string m_Type;          // 種類の文字(null なら拡張データの 6)
        bool m_2D;              // 2次元コード
        BarRotate m_BarRotate;
        int m_Rotate;
        int m_Narrow;
        int m_Wide;
        int m_Height;
        int m_Readable;
        char m_CheckDigit;
        int m_Cell;
        string m_ErrorLevel;
        string m_Mode;

        protected CodeFigure(string type, bool is2D)
        {
            m_Type = type;
            m_2D = is2D;
        }

        public override bool LoadFigure(int iCnt, string lpszPathName)
        {
            // Fails without any extension or sample text, as every field below is read from them.
            if (!base.LoadFigure(iCnt, lpszPathName) || m_Extention.Length == 0 || m_Sample.Length == 0)
            {
                return false;
            }
            m_Rotate = GetExtentionField(0);
            if (m_2D)
            {
                m_Cell = GetExtentionField(1);
                m_ErrorLevel = Generate.GetOneFieldFromString(m_Extention, 2);
                m_Mode = Generate.GetOneFieldFromString(m_Extention, 3);
            }
            else
            {
                m_Narrow = GetExtentionField(1);
                m_Wide = GetExtentionField(2);
                m_Height = GetExtentionField(3);
                m_Readable = GetExtentionField(4);
                try
                {
                    // Convert.ToChar needs exactly one character, so an empty or longer field
                    // falls back to '0'.
                    m_CheckDigit = Convert.ToChar(Generate.GetOneFieldFromString(m_Extention, 5));
                }
                catch (FormatException)
                {
                    m_CheckDigit = '0';
                }
            }
            // 改行の変換と CopyIssOne を通して、データ設定が無くてもサンプルを印字する
            SetIssData(Generate.GetOneFieldFromString(m_Sample, 0));
            return true;
        }

        public override int CheckObjID()
        {
            // Every barcode and 2D code subclass reports the same object kind.
            return 3;
        }

        public override void SetRotate(ref BarRotate Data)
        {
            // Keeps the reference, so FormatCommand uses whatever origin sizes that object holds
            // when formatting.
            m_BarRotate = Data;
        }

        // バーコードはチェックデジットを付け、2次元コードは改行をプリンタの形にする
        public override void CopyIssOne()
        {
            m_szIssData2 = m_szIssData;
            if (m_2D)
            {
                Set2BarData();
            }
            else
            {
                SetCheckDigit(m_CheckDigit);
            }
        }

        // XB: 番号;X,Y,種類,チェックデジット種別,細,太,回転,高さ,解読文字 または 番号;X,Y,種類,誤り訂正,セル,モード,回転
        string FormatCommand()
        {
            int x = 0, y = 0;
            // X and Y come from the field rectangle adjusted for rotation by SetXYPos, not
            // straight from its corner.
            SetXYPos(m_Rotate, ref mFieldRect, ref m_BarRotate, ref x, ref y);
            string type = m_Type ?? Generate.GetOneFieldFromString(m_Extention, 6);
            if (m_2D)
            {
                // D2 and D4 are minimum widths: object 3 at x 120, y 45 prints as
                // "XB03;0120,0045", while x 12345 keeps all five digits.
                return string.Format("{0}XB{1:D2};{2:D4},{3:D4},{4},{5},{6:D2},{7},{8}{9}{10}",
                    cTop, m_ObjID, x, y, type, m_ErrorLevel, m_Cell, m_Mode, m_Rotate, cLast1, cLast2);
            }
            return string.Format("{0}XB{1:D2};{2:D4},{3:D4},{4},{5},{6:D2},{7:D2},{8},{9:D4},{10}{11}{12}",
                cTop, m_ObjID, x, y, type, m_CheckDigit, m_Narrow, m_Wide, m_Rotate, m_Height, m_Readable, cLast1, cLast2);
        }

        public override bool SetFormatCommand(int iCode, ref TRANSBLOCK pTrans, ref BarSet Barset, ref ComStruct pCom)
        {
            SetCtlCode(iCode);
            string tmp = FormatCommand();
            byte[] buffer = Generate.StrToBytes(tmp, tmp.Length);
            // The block needs room for the whole command after BlockSize, or Array.Copy throws;
            // BlockSize then advances so the next figure appends after it.
            Array.Copy(buffer, 0, pTrans.pBlock, pTrans.BlockSize, buffer.Length);
            pTrans.BlockSize += buffer.Length;
            return true;
        }

        public override bool SetDataCommand(int iCode, ref TRANSBLOCK wpTrans, ref BarSet Barset, ref ComStruct pCom, Encoding enc)
        {
            SetCtlCode(iCode);
            // Unlike the format, the data goes into its own queued transfer encoded with the given
            // encoding, for example "RB03;" followed by the data and the frame end.
            return pCom.SetTransData(enc.GetBytes(string.Format("{0}RB{1:D2};{2}{3}{4}", cTop, m_ObjID, m_szIssData2, cLast1, cLast2)));
        }

        // 枠の文字は ESC でも括弧でも3文字なので、どちらでも同じ長さ
        public override int GetSendFormatSize()
        {
            // Builds the full command to measure it, so the size matches the string
            // SetFormatCommand copies for the same settings.
            return FormatCommand().Length;
        }
    }

    // 図形 5: 種類は拡張データの 6 (JAN13 は 5 など)
    class Barcode : CodeFigure
    {
        /// <summary>
        /// A null type makes FormatCommand read the type from extension field 6.
        /// </summary>
        public Barcode() : base(null, false) { }
    }

    // 図形 11: 郵便バーコード、種類は拡張データの 6
    class PostCode : CodeFigure
    {
        public PostCode() : base(null, false) { }
    }

    // 図形 15
    class Rss14 : CodeFigure
    {
        public Rss14() : base("b", false) { }
    }

    // 図形 8: データマトリックス
    class DataCode : CodeFigure
    {
        public DataCode() : base("Q", true) { }
    }

    // 図形 9
    class Pdf417 : CodeFigure
    {
        public Pdf417() : base("P", true) { }
    }

    // 図形 10
    class QRCode : CodeFigure
    {
        public QRCode() : base("T", true) { }
    }

    // 図形 12
    class MaxiCode : CodeFigure
    {
        public MaxiCode() : base("X", true) { }
    }

    // 図形 16
    class Aztec : CodeFigure
    {
        public Aztec() : base("d", true) { }
    }
}
