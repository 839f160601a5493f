/*
 * Turns one text field of a layout into two printer command strings: a format command with
 * position, size, font, rotation and decoration, and a data command that carries the text itself.
 * LoadFigure must run first, because it parses the field lists in m_Extention, m_Prextention and
 * m_Sample into the private fields that every later method reads. SetFormatCommand sizes the font,
 * places the text inside mFieldRect through CharTurnPos, and then hands off to the raster or
 * outline builder according to selectFont. SetDataCommand trims the loaded text with
 * SetCharPosition, adds a check digit, applies numeric decoration through DecorateCharField and
 * spreads the encoded bytes over transfer blocks.
 */
using System;
using System.Text;
using System.Drawing;

namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// Text item that keeps its settings in private fields between LoadFigure and the command
    /// builders. m_szIssData holds the loaded text, and m_szIssData2 is the working copy that
    /// SetCharPosition, DecorateCharField and the data command rewrite.
    /// </summary>
    class Text : Figure
    {
        /// <summary>
        /// Print position that CharTurnPos writes during SetFormatCommand and that the raster or
        /// outline builder reads right after.
        /// </summary>
        Point m_PrnPos;
        /// <summary>
        /// BackWidth and BackHeight are zero whenever Back is 'B'. A nonzero value in either one
        /// selects a background form in both format builders.
        /// </summary>
        int BackHeight;
        int BackWidth;
        /// <summary>
        /// Length read from field 0 of m_Extention; SetCharPosition uses it when called with false.
        /// </summary>
        int charlen;
        /// <summary>
        /// Length of the loaded text, set in LoadFigure; SetDataCommand trims to this length
        /// through SetCharPosition(true).
        /// </summary>
        int charlen2;
        /// <summary>
        /// Double-strike values that only the raster builder writes, as two digits each after 'J'.
        /// </summary>
        int yDoubleStrike;
        int xDoubleStrike;
        /// <summary>
        /// A nonzero value from extension field 7 makes LoadFigure read xDoubleStrike and
        /// yDoubleStrike; zero forces both to 0.
        /// </summary>
        int kyou;
        /// <summary>
        /// Background letter from field 5 of m_Prextention, or 'B' when that field is empty; it
        /// chooses the background form of the format command.
        /// </summary>
        char Back;
        /// <summary>
        /// RotateString and RotateChar are copies of rotayLine and rotaChar that go into the
        /// command text, while the originals drive the geometry in SetFormatCommand and
        /// CharTurnPos.
        /// </summary>
        int RotateString;
        int RotateChar;
        int rotayLine;
        int rotaChar;
        /// <summary>
        /// Character that DecorateCharField inserts among the digits; '\0' turns that step off.
        /// </summary>
        char cData;
        /// <summary>
        /// Currency character placed in front of the number; DecorateCharField may replace it with
        /// CurrencySymbol.
        /// </summary>
        char cTop1;
        /// <summary>
        /// LoadFigure sets only 0 or 3 here, and any nonzero value turns on comma grouping in
        /// DecorateCharField.
        /// </summary>
        int iDelimita;
        /// <summary>
        /// Count of digits after the decimal point; zero suppression also keeps at least iDecimal +
        /// 1 characters.
        /// </summary>
        int iDecimal;
        char iCheckDigit;
        /// <summary>
        /// Signed step written into the format command as a sign and ten digits; LoadFigure zeroes
        /// it when any other numeric decoration is on.
        /// </summary>
        long Increment;
        /// <summary>
        /// True unless extension field 11 is exactly "0"; it gates the numeric options in
        /// LoadFigure and the calls to DecorateCharField.
        /// </summary>
        bool NumFlag;
        /// <summary>
        /// Character spacing from field 8, written with its sign and two digits in raster commands
        /// and three digits in outline commands.
        /// </summary>
        int Interval;
        /// <summary>
        /// LoadFigure caps this at 2. CharTurnPos and SetCharPosition read it as the alignment
        /// choice, and the format command carries DrawFlag + 1.
        /// </summary>
        int DrawFlag;        //描画方法
        int CharType;        //フォント種類
        int ZeroSup;         //ゼロサープレス
        string ySize;        //文字縦サイズ
        string xSize;        //文字横サイズ
        string Font;         //フォント名
        /// <summary>
        /// Zero selects the raster path (CheckObjID 1, RC and PC strings); any other value selects
        /// the outline path (CheckObjID 2, RV and PV strings).
        /// </summary>
        int selectFont;      //フォント種類
        /// <summary>
        /// OtfFileName through OtfDirection are read only when selectFont is nonzero, and are
        /// written only by the file form that OutLineFontFormat uses when selectFont is 1 and Font
        /// is "!".
        /// </summary>
        string OtfFileName;
        int OtfFileExt;
        int OtfDrive;
        int OtfDirection;

        /// <summary>
        /// The constructor replaces this value; DecorateCharField uses it in place of cTop1 when it
        /// is nonempty and the encoding test passes.
        /// </summary>
        private string CurrencySymbol = "\\";

        /// <summary>
        /// The symbol given here becomes the prefix DecorateCharField may put before numbers.
        /// </summary>
        public Text(string _CurrencySymbol)
        {
            CurrencySymbol = _CurrencySymbol;
        }
        ~Text() { }
        /// <summary>
        /// Parses the strings left by the base load into this object's fields. It returns false
        /// when the base load fails or when m_Extention or m_Sample is empty. A numeric field falls
        /// back to 0 on a FormatException. Only that exception is caught, so an out-of-range number
        /// raises an OverflowException out of this method. Order matters, because kyou and
        /// selectFont, read earlier, decide whether some later m_Prextention fields are read at
        /// all.
        /// </summary>
        public override bool LoadFigure(int iCnt, string lpszPathName)
        {
            string p;
            string wData;

            if (!base.LoadFigure(iCnt, lpszPathName))
            {
                return false;
            }
            wData = m_Extention;
            if (wData.Length == 0)
            {
                return false;
            }

            p = Generate.GetOneFieldFromString(wData, 0);

            try
            {
                charlen = Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                charlen = 0;
            }

            p = Generate.GetOneFieldFromString(wData, 4);

            try
            {
                DrawFlag = Convert.ToInt32(p);
                // Values above 2 are capped at 2 and negative values pass through unchanged; for
                // example, 5 becomes 2.
                DrawFlag = (DrawFlag > 0x2) ? 0x2 : Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                DrawFlag = 0;
            }

            p = Generate.GetOneFieldFromString(wData, 7);

            try
            {
                kyou = Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                kyou = 0;
            }

            p = Generate.GetOneFieldFromString(wData, 9);

            try
            {
                rotayLine = Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                rotayLine = 0;
            }
            // rotayLine is the line rotation CharTurnPos switches on; RotateString keeps the same
            // value for the command text.
            RotateString = rotayLine;

            p = Generate.GetOneFieldFromString(wData, 10);

            try
            {
                rotaChar = Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                rotaChar = 0;
            }

            RotateChar = rotaChar;

            p = Generate.GetOneFieldFromString(wData, 11);


            // Any value other than exactly "0", including an empty field, turns the numeric
            // options on.
            if (p == "0")
            {
                NumFlag = false;
            }
            else
            {
                NumFlag = true;
            }

            // Extension fields 12 to 22 are read only here. When NumFlag is false they keep
            // whatever values they had, which on a fresh object are 0 and '\0'.
            if (NumFlag)
            {
                int iOptionFlag;
                ///////////////////////////////
                p = Generate.GetOneFieldFromString(wData, 12);

                try
                {
                    ZeroSup = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    ZeroSup = 0;
                }

                //////////////////////////////
                p = Generate.GetOneFieldFromString(wData, 13);

                try
                {
                    iOptionFlag = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    iOptionFlag = 0;
                }

                p = Generate.GetOneFieldFromString(wData, 14);

                if (iOptionFlag == 0)
                {
                    iCheckDigit = '\0';
                }
                else
                {
                    // p[0] throws if field 14 is empty while field 13 is nonzero. The same holds
                    // for cData with field 22.
                    iCheckDigit = p[0];
                }

                /////////////////////////////
                p = Generate.GetOneFieldFromString(wData, 15);

                try
                {
                    iOptionFlag = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    iOptionFlag = 0;
                }

                p = Generate.GetOneFieldFromString(wData, 16);

                try
                {
                    // Field 16 counts only when the flag in field 15 is nonzero; otherwise
                    // Increment is 0 and field 16 is not parsed.
                    Increment = (iOptionFlag == 0) ? 0 : Convert.ToInt64(p);
                }
                catch (FormatException)
                {
                    Increment = 0;
                }
                /////////////////////////////

                p = Generate.GetOneFieldFromString(wData, 17);
                try
                {
                    iOptionFlag = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    iOptionFlag = 0;
                }

                p = Generate.GetOneFieldFromString(wData, 18);
                try
                {
                    // Field 18 counts only when the flag in field 17 is nonzero; otherwise no
                    // decimal point is inserted.
                    iDecimal = (iOptionFlag == 0) ? 0 : Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    iDecimal = 0;
                }

                /////////////////////////////
                p = Generate.GetOneFieldFromString(wData, 19);
                try
                {
                    iOptionFlag = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    iOptionFlag = 0;
                }

                if (iOptionFlag == 0)
                {
                    iDelimita = 0;
                }
                else
                {
                    // Any nonzero flag gives a group size of 3.
                    iDelimita = 3;
                }

                /////////////////////////////

                p = Generate.GetOneFieldFromString(wData, 20);
                try
                {
                    iOptionFlag = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    iOptionFlag = 0;
                }

                if (iOptionFlag == 0)
                {
                    cTop1 = '\0';
                }
                else
                {
                    // A nonzero flag stores the default backslash currency character;
                    // DecorateCharField may swap it for CurrencySymbol.
                    cTop1 = '\\';
                }

                ////////////////////////////////

                p = Generate.GetOneFieldFromString(wData, 21);
                try
                {
                    iOptionFlag = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    iOptionFlag = 0;
                }

                p = Generate.GetOneFieldFromString(wData, 22);

                if (iOptionFlag == 0)
                {
                    cData = '\0';
                }
                else
                {
                    cData = p[0];
                }

                // These three tests settle conflicts between options, and their order matters. The
                // Increment test reads iCheckDigit before the next test may clear it, so a check
                // digit that ZeroSup removes still zeroes Increment. Example: ZeroSup 1, check
                // digit 'X' and no other option give Increment 0, and then iCheckDigit becomes
                // '\0'.
                if ((iCheckDigit != '\0') | (iDecimal != 0) | (cData != '\0') | (iDelimita != 0) | (cTop1 != '\0'))
                {
                    Increment = 0;
                }
                if ((ZeroSup != 0) | (iDecimal != 0) | (cData != '\0') | (iDelimita != 0) | (cTop1 != '\0'))
                {
                    iCheckDigit = '\0';
                }
                // An inserted character survives only when there is no decimal point, no grouping
                // and no currency prefix.
                if ((iDecimal != 0) | (iDelimita != 0) | (cTop1 != '\0'))
                {
                    cData = '\0';
                }
            }

            // Font settings come from m_Prextention. Fields 0 to 5 and 8 are always read, 9 and 10
            // only with a background, 11 and 12 only when kyou is nonzero, and 13 to 16 only for
            // an outline font.
            wData = m_Prextention;
            p = Generate.GetOneFieldFromString(wData, 0);
            try
            {
                selectFont = Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                selectFont = 0;
            }

            // Font, xSize and ySize stay strings. The raster builder writes them as they are,
            // while SetFormatCommand and OutLineFontFormat parse xSize and ySize as integers.
            Font = Generate.GetOneFieldFromString(wData, 1);
            xSize = Generate.GetOneFieldFromString(wData, 2);
            ySize = Generate.GetOneFieldFromString(wData, 3);

            p = Generate.GetOneFieldFromString(wData, 4);
            try
            {
                CharType = Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                CharType = 0;
            }

            p = Generate.GetOneFieldFromString(wData, 5);
            // An empty field defaults the background to 'B'; otherwise only the first character
            // counts.
            Back = (p.Length == 0) ? 'B' : p[0];
            p = Generate.GetOneFieldFromString(wData, 8);

            try
            {
                Interval = Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                Interval = 0;
            }

            // With background 'B' the width and height stay zero, which makes the format builders
            // take the no-background command.
            if (Back != 'B')
            {
                p = Generate.GetOneFieldFromString(wData, 9);
                try
                {
                    BackWidth = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    BackWidth = 0;
                }

                p = Generate.GetOneFieldFromString(wData, 10);
                try
                {
                    BackHeight = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    BackHeight = 0;
                }
            }
            else
            {
                BackWidth = 0;
                BackHeight = 0;
            }

            if (kyou != 0)
            {
                p = Generate.GetOneFieldFromString(wData, 11);
                try
                {
                    xDoubleStrike = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    xDoubleStrike = 0;
                }

                p = Generate.GetOneFieldFromString(wData, 12);
                try
                {
                    yDoubleStrike = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    yDoubleStrike = 0;
                }
            }
            else
            {
                xDoubleStrike = 0;
                yDoubleStrike = 0;
            }

            if (selectFont != 0)
            {
                OtfFileName = Generate.GetOneFieldFromString(wData, 13);
                p = Generate.GetOneFieldFromString(wData, 14);
                try
                {
                    OtfFileExt = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    OtfFileExt = 0;
                }

                p = Generate.GetOneFieldFromString(wData, 15);
                try
                {
                    OtfDrive = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    OtfDrive = 0;
                }

                p = Generate.GetOneFieldFromString(wData, 16);
                try
                {
                    OtfDirection = Convert.ToInt32(p);
                }
                catch (FormatException)
                {
                    OtfDirection = 0;
                }
            }

            // The text comes from field 0 of m_Sample, and its length sets charlen2, the trim
            // length for SetCharPosition(true).
            wData = m_Sample;
            if (wData.Length == 0)
            {
                return false;
            }

            m_szIssData = Generate.GetOneFieldFromString(wData, 0);
            charlen2 = m_szIssData.Length;
            CheckCrlf();
            return true;
        }


        /// <summary>
        /// Return Font type(When select TrueType is "2")
        /// </summary>
        /// <returns>1 or 2</returns>
        public override int CheckObjID()
        {
            // Any nonzero selectFont gives 2, not only the value 2.
            if (selectFont == 0)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Create font format
        /// </summary>
        /// <param name="iCode"></param>
        /// <param name="pTrans"></param>
        /// <param name="Barset"></param>
        /// <param name="pCom"></param>
        public override bool SetFormatCommand(int iCode, ref TRANSBLOCK pTrans, ref BarSet Barset, ref ComStruct pCom)
        {
            SetCtlCode(iCode);
            double fontSize = 0.0, xmul = 0.0, ymul = 0.0;
            double xz, yz, f;
            Point m_FontStru = new Point();

            xz = Barset.GetWidthRaito(xSize);
            yz = Barset.GetHeightRaito(ySize);
            Barset.GetFontSize(Font, ref fontSize, ref xmul, ref ymul);
            // When the line and character rotations are equal, height stays in Y and width in X.
            // 254/72 is the number of tenths of a millimetre in a point, and the multipliers and
            // ratios are percentages. Example: fontSize 12, ymul 100 and yz 100 give 12*254/72 =
            // 42.33, so Y = 42.
            if ((rotayLine == rotaChar))
            {
                f = fontSize * 254.0 / 72.0;
                f *= ymul / 100;
                m_FontStru.Y = ((int)(f * (yz / 100.0)));
                f = fontSize * 254.0 / 72.0;
                f *= xmul / 100;
                m_FontStru.X = ((int)(f * (xz / 100.0)));
            }
            else
            {
                // When the rotations differ the box is turned: X takes half the scaled height and
                // Y twice the scaled width. Example: with the numbers above plus xmul 100 and xz
                // 100, X = 21 and Y = 84.
                f = fontSize * 254.0 / 72.0;
                f *= ymul / 100;
                m_FontStru.X = ((int)(f / 2 * (yz / 100.0)));
                f = fontSize * 254.0 / 72.0;
                f *= xmul / 100;
                m_FontStru.Y = ((int)(f * 2 * (xz / 100.0)));
            }
            // Outline fonts take the box straight from xSize and ySize, swapped when the rotations
            // differ; text that does not parse as an integer gives 0.
            if (selectFont != 0)
            {
                if ((rotayLine == rotaChar))
                {
                    try
                    {
                        m_FontStru.X = Convert.ToInt32(xSize);
                    }
                    catch (FormatException)
                    {
                        m_FontStru.X = 0;
                    }

                    try
                    {
                        m_FontStru.Y = Convert.ToInt32(this.ySize);
                    }
                    catch (FormatException)
                    {
                        m_FontStru.Y = 0;
                    }
                }
                else
                {
                    try
                    {
                        m_FontStru.X = Convert.ToInt32(this.ySize);
                    }
                    catch (FormatException)
                    {
                        m_FontStru.X = 0;
                    }

                    try
                    {
                        m_FontStru.Y = Convert.ToInt32(this.xSize);
                    }
                    catch (FormatException)
                    {
                        m_FontStru.Y = 0;
                    }
                }
                // For a nonzero CharType the width is halved with integer division, so 25 becomes
                // 12; a zero width is left alone.
                if (this.CharType != 0 && m_FontStru.X != 0)
                {
                    m_FontStru.X = m_FontStru.X / 2;
                }
            }

            // CharTurnPos reads mFieldRect, rotayLine, rotaChar and DrawFlag and writes the result
            // into m_PrnPos, which the builder below reads.
            CharTurnPos(ref m_PrnPos, ref m_FontStru);

            if (selectFont == 0)
                return RasterFontFormat(ref m_PrnPos, ref pTrans);
            else
                return OutLineFontFormat(ref m_PrnPos, ref pTrans);
        }

        /// <summary>
        /// Create Index data format
        /// </summary>
        /// <param name="iCode"></param>
        /// <param name="pCom">Command structure</param>
        public override bool SetDataCommand(int iCode, ref TRANSBLOCK wpTrans, ref BarSet Barset, ref ComStruct pCom, Encoding enc)
        {
            string wbuf = "";
            SetCtlCode(iCode);

            // These assignments end with m_szIssData2 equal to m_szIssData, giving a fresh working
            // copy for the steps below.
            m_szIssData2 = m_szIssData;
            m_szIssData = "";
            m_szIssData = m_szIssData2;

            m_szIssData2 = "";
            m_szIssData2 = m_szIssData;

            SetCharPosition(true);

            // The check digit is added after trimming and before decoration; LoadFigure already
            // clears iCheckDigit whenever zero suppression or another decoration is on.
            if (iCheckDigit != '\0')
            {
                SetCheckDigit(iCheckDigit);
            }

            if (NumFlag)
            {
                DecorateCharField(enc);
            }

            if (selectFont == 0)
            {
                // {1:D3} pads the ID to three digits, and {1:D2} in the outline form pads it to
                // two. The fixed text around the data is what GetSendDataSize adds to the data
                // length.
                wbuf = string.Format("{0}RC{1:D3};{2}{3}{4}", cTop, m_ObjID, m_szIssData2, cLast1, cLast2);
            }
            else
            {
                wbuf = string.Format("{0}RV{1:D2};{2}{3}{4}", cTop, m_ObjID, m_szIssData2, cLast1, cLast2);
            }

            // The data string is encoded with enc here, whereas the format builders convert
            // through Generate.StrToBytes.
            byte[] buffer = enc.GetBytes(wbuf);

            int intDoneLength = 0;
            TRANSBLOCK trans;
            // Each pass takes at most pCom.COMMANDSIZE bytes and asks GetTransBlock for its own
            // block, appending at that block's BlockSize. Example: 300 bytes with COMMANDSIZE 256
            // go out as 256 and then 44.
            while (buffer.Length > intDoneLength)
            {
                byte[] copy_buffer = new byte[Math.Min(pCom.COMMANDSIZE, buffer.Length - intDoneLength)];
                trans = pCom.GetTransBlock(copy_buffer.Length);
                Array.Copy(buffer, intDoneLength, copy_buffer, 0, copy_buffer.Length);
                Array.Copy(copy_buffer, 0, trans.pBlock, trans.BlockSize, copy_buffer.Length);
                trans.BlockSize += copy_buffer.Length;
                intDoneLength += copy_buffer.Length;
            }
            return true;
        }

        /// <summary>
        /// Return transmission size of format data
        /// </summary>
        /// <returns>Transmission size of format data</returns>
        public override int GetSendFormatSize()
        {
            // The size depends only on selectFont, not on the background form, the signs or the
            // width of Y.
            return ((selectFont == 0) ? 61 : 76);
        }

        /// <summary>
        /// Return transmission size of index data
        /// </summary>
        /// <returns>Transmission size of index data</returns>
        public override int GetSendDataSize(Encoding enc)
        {
            string tmp = m_szIssData2;
            if (NumFlag)
            {
                DecorateCharField(enc);
            }

            byte[] buffer = enc.GetBytes(m_szIssData2);
            m_szIssData2 = tmp;
            if (buffer == null)
            {
                buffer = new byte[0];
            }
            // The additions match the fixed characters around the data in SetDataCommand when
            // cTop, cLast1 and cLast2 are one byte each. That gives 1 + 2 + 3 + 1 + 2 = 9 for the
            // three-digit raster ID, and 8 for the two-digit outline ID.
            return ((selectFont == 0) ? (buffer.Length + 9) : (buffer.Length + 8));
        }

        /// <summary>
        /// Formats the raster font command, appends its bytes to pTrans.pBlock at BlockSize and
        /// advances BlockSize; pBlock must have room, or Array.Copy throws. A nonzero BackWidth or
        /// BackHeight selects a background form. Interval goes out as a sign and two digits,
        /// Increment as a sign and ten digits, and DrawFlag as DrawFlag + 1 after 'P'. Example:
        /// Interval -3 gives "-03" and Increment 5 gives "+0000000005".
        /// </summary>
        protected bool RasterFontFormat(ref Point pPoint, ref TRANSBLOCK pTrans)
        {
            string tmp = "";

            if ((BackWidth != 0) || (BackHeight != 0))
            {
                // With background 'C' only BackWidth is written; other letters write BackWidth and
                // BackHeight as two digits each.
                if (Back == 'C')
                {
                    // Y above 9999 is padded to five digits and otherwise to four; X always uses
                    // four.
                    if (pPoint.Y > 9999)
                    {
                        tmp = string.Format("{0}PC{1:D3};{2:D4},{3:D5},{4},{5},{6},{7}{8:D2},{9}{10},{11}{12:D2},J{13:D2}{14:D2},{15}{16:D10},P{17}{18}{19}",
                            cTop, m_ObjID, pPoint.X, pPoint.Y, xSize, ySize, Font,
                            Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back,
                            BackWidth, xDoubleStrike, yDoubleStrike, Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1,
                            cLast1, cLast2);
                    }
                    else
                    {
                        tmp = string.Format("{0}PC{1:D3};{2:D4},{3:D4},{4},{5},{6},{7}{8:D2},{9}{10},{11}{12:D2},J{13:D2}{14:D2},{15}{16:D10},P{17}{18}{19}",
                            cTop, m_ObjID, pPoint.X, pPoint.Y, xSize, ySize, Font,
                            Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back,
                            BackWidth, xDoubleStrike, yDoubleStrike, Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1,
                            cLast1, cLast2);
                    }
                }
                else if (Back != 'B')
                {
                    if (pPoint.Y > 9999)
                    {
                        tmp = string.Format("{0}PC{1:D3};{2:D4},{3:D5},{4},{5},{6},{7}{8:D2},{9}{10},{11}{12:D2}{13:D2},J{14:D2}{15:D2},{16}{17:D10},P{18}{19}{20}",
                            cTop, m_ObjID, pPoint.X, pPoint.Y, xSize, ySize, Font,
                            Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, BackWidth,
                            BackHeight, xDoubleStrike, yDoubleStrike, Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1,
                            cLast1, cLast2);
                    }
                    else
                    {
                        tmp = string.Format("{0}PC{1:D3};{2:D4},{3:D4},{4},{5},{6},{7}{8:D2},{9}{10},{11}{12:D2}{13:D2},J{14:D2}{15:D2},{16}{17:D10},P{18}{19}{20}",
                            cTop, m_ObjID, pPoint.X, pPoint.Y, xSize, ySize, Font,
                            Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, BackWidth,
                            BackHeight, xDoubleStrike, yDoubleStrike, Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1,
                            cLast1, cLast2);
                    }
                }
                else
                {
                    if (pPoint.Y > 9999)
                    {
                        tmp = string.Format("{0}PC{1:D3};{2:D4},{3:D5},{4},{5},{6},{7}{8:D2},{9}{10},{11},J{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
                            cTop, m_ObjID, pPoint.X, pPoint.Y, xSize, ySize, Font,
                            Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, xDoubleStrike,
                            yDoubleStrike, Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                    }
                    else
                    {
                        tmp = string.Format("{0}PC{1:D3};{2:D4},{3:D4},{4},{5},{6},{7}{8:D2},{9}{10},{11},J{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
                            cTop, m_ObjID, pPoint.X, pPoint.Y, xSize, ySize, Font,
                            Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, xDoubleStrike,
                            yDoubleStrike, Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                    }
                }
                // Generate.StrToBytes converts tmp by its length, and the bytes go after whatever
                // pTrans already holds.
                byte[] buffer = Generate.StrToBytes(tmp, tmp.Length);
                System.Array.Copy(buffer, 0, pTrans.pBlock, pTrans.BlockSize, buffer.Length);
                pTrans.BlockSize += buffer.Length;
                return true;
            }

            // Without a background the layout matches the 'B' form above: the Back letter but no
            // sizes.
            if (pPoint.Y > 9999)
            {
                tmp = string.Format("{0}PC{1:D3};{2:D4},{3:D5},{4},{5},{6},{7}{8:D2},{9}{10},{11},J{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
                      cTop, m_ObjID, pPoint.X, pPoint.Y, xSize, ySize, Font,
                   Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, xDoubleStrike,
                   yDoubleStrike, Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
            }
            else
            {
                tmp = string.Format("{0}PC{1:D3};{2:D4},{3:D4},{4},{5},{6},{7}{8:D2},{9}{10},{11},J{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
                      cTop, m_ObjID, pPoint.X, pPoint.Y, xSize, ySize, Font,
                   Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, xDoubleStrike,
                   yDoubleStrike, Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
            }
            byte[] buff = Generate.StrToBytes(tmp, tmp.Length);
            System.Array.Copy(buff, 0, pTrans.pBlock, pTrans.BlockSize, buff.Length);
            pTrans.BlockSize += buff.Length;
            return true;
        }

        /// <summary>
        /// Formats the outline font command and appends it to pTrans the same way the raster
        /// builder does. xSize and ySize are parsed here into four-digit integers, or 0 when they
        /// are not numeric. Interval uses three digits instead of two, and no double-strike values
        /// are written.
        /// </summary>
        protected bool OutLineFontFormat(ref Point pPoint, ref TRANSBLOCK pTrans)
        {
            int ysiz, xsiz;
            string tmp = "";
            try
            {
                xsiz = Convert.ToInt32(xSize);
            }
            catch (FormatException)
            {
                xsiz = 0;
            }

            try
            {
                ysiz = Convert.ToInt32(ySize);
            }
            catch (FormatException)
            {
                ysiz = 0;
            }

            // Only selectFont 1 with the font name "!" uses the file form. It writes extension
            // code, file name, drive, the letter B and OtfDirection, with no background, increment
            // or DrawFlag.
            if (selectFont == 1 && Font.Equals("!"))
            {
                tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D4},{4:D4},{5:D4},{6},{7},{8},{9}{10:D3},{11}{12},B,{13}{14}{15}",
                    cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, OtfFileExt, OtfFileName, OtfDrive, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, OtfDirection,
                    cLast1, cLast2);
            }
            else
            {
                // The background forms return from inside this block; the file form and the
                // no-background form fall through to the shared append at the end.
                if ((BackWidth != 0) || (BackHeight != 0))
                {
                    if (Back == 'C')
                    {
                        if (pPoint.Y > 9999)
                        {
                            tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D5},{4:D4},{5:D4},{6},{7}{8:D3},{9}{10},{11}{12:D2},{13}{14:D10},P{15}{16}{17}",
                                cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, Font, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, BackWidth,
                                Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                        }
                        else
                        {
                            tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D4},{4:D4},{5:D4},{6},{7}{8:D3},{9}{10},{11}{12:D2},{13}{14:D10},P{15}{16}{17}",
                                cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, Font, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, BackWidth,
                                Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                        }
                    }
                    else if (Back != 'B')
                    {
                        if (pPoint.Y > 9999)
                        {
                            tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D5},{4:D4},{5:D4},{6},{7}{8:D3},{9}{10},{11}{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
                                cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, Font, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, BackWidth, BackHeight,
                                Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                        }
                        else
                        {
                            tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D4},{4:D4},{5:D4},{6},{7}{8:D3},{9}{10},{11}{12:D2}{13:D2},{14}{15:D10},P{16}{17}{18}",
                                cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, Font, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back, BackWidth, BackHeight,
                                Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                        }
                    }
                    else
                    {
                        if (pPoint.Y > 9999)
                        {
                            tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D5},{4:D4},{5:D4},{6},{7}{8:D3},{9}{10},{11},{12}{13:D10},P{14}{15}{16}",
                                cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, Font, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back,
                                Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                        }
                        else
                        {
                            tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D4},{4:D4},{5:D4},{6},{7}{8:D3},{9}{10},{11},{12}{13:D10},P{14}{15}{16}",
                                cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, Font, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back,
                                Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                        }

                        pTrans.BlockSize += 54;
                    }

                    byte[] buffer = Generate.StrToBytes(tmp, tmp.Length);
                    System.Array.Copy(buffer, 0, pTrans.pBlock, pTrans.BlockSize, buffer.Length);
                    pTrans.BlockSize += buffer.Length;
                    return true;
                }
                else
                {
                    // Without a background only the Back letter is written, matching the 'B' form
                    // above.
                    if (pPoint.Y > 9999)
                    {
                        tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D5},{4:D4},{5:D4},{6},{7}{8:D3},{9}{10},{11},{12}{13:D10},P{14}{15}{16}",
                            cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, Font, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back,
                            Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                    }
                    else
                    {
                        tmp = string.Format("{0}PV{1:D2};{2:D4},{3:D4},{4:D4},{5:D4},{6},{7}{8:D3},{9}{10},{11},{12}{13:D10},P{14}{15}{16}",
                            cTop, m_ObjID, pPoint.X, pPoint.Y, xsiz, ysiz, Font, Interval < 0 ? '-' : '+', Math.Abs(Interval), RotateChar, RotateString, Back,
                            Increment < 0 ? '-' : '+', Math.Abs(Increment), DrawFlag + 1, cLast1, cLast2);
                    }
                }
            }
            byte[] buf = Generate.StrToBytes(tmp, tmp.Length);
            System.Array.Copy(buf, 0, pTrans.pBlock, pTrans.BlockSize, buf.Length);
            pTrans.BlockSize += buf.Length;
            return true;
        }

        /// <summary>
        /// Computes the print position from mFieldRect and the font box in pFont. rotayLine picks
        /// the edge the line runs along and its direction. DrawFlag picks the anchor on that line:
        /// the start by default, the end for 2, the midpoint for 1 and 3. rotaChar then offsets the
        /// anchor by the font box. Results below 0 are clamped to 0, and a rotayLine outside 0 to 3
        /// leaves pPos as it was before the clamp.
        /// </summary>
        protected void CharTurnPos(ref Point pPos, ref Point pFont)
        {
            int xpos = 0;

            switch (rotayLine) // = 回転方法
            {
                case 0x00:  // 方向0
                    // The line runs left to right along the top. Example: Left 100, Right 300 and
                    // DrawFlag 1 give xpos 200; with rotaChar 0, Top 50 and pFont.Y 42 the
                    // position is (200, 92).
                    switch (DrawFlag)
                    {
                        case 0x01: // 項目領域 左寄せ
                        case 0x03: // 項目領域 中央寄せ
                            xpos = mFieldRect.Left + (mFieldRect.Right - mFieldRect.Left) / 2;
                            break;
                        case 0x02: // 項目領域 右寄せ
                            xpos = mFieldRect.Right;
                            break;
                        default:
                            xpos = mFieldRect.Left;
                            break;
                    }
                    switch (rotaChar)
                    {
                        case 0x00: // 方向0
                            pPos.X = xpos;
                            pPos.Y = mFieldRect.Top + pFont.Y;
                            break;
                        case 0x01: // 方向1
                            pPos.X = xpos + pFont.Y;
                            pPos.Y = mFieldRect.Top;
                            break;
                        case 0x02: // 方向2
                            pPos.X = xpos - pFont.X;
                            pPos.Y = mFieldRect.Top + pFont.Y;
                            break;
                        default: // 方向3
                            pPos.X = xpos + pFont.X * 2;
                            pPos.Y = mFieldRect.Top + pFont.Y;
                            break;
                    }
                    break;
                case 0x01:  // 方向1
                    // The line runs downward: the anchor is measured on the Y axis from Top, and
                    // the character rotation offsets from the Right or Left edge.
                    switch (DrawFlag)
                    {
                        case 0x01: // 項目領域 左寄せ
                        case 0x03: // 項目領域 中央寄せ
                            xpos = mFieldRect.Top + (mFieldRect.Bottom - mFieldRect.Top) / 2;
                            break;
                        case 0x02: // 項目領域 右寄せ
                            xpos = mFieldRect.Bottom;
                            break;
                        default:
                            xpos = mFieldRect.Top;
                            break;
                    }
                    switch (rotaChar)
                    {
                        case 0x00: // 方向0
                            pPos.X = mFieldRect.Right - pFont.Y;
                            pPos.Y = xpos + pFont.X * 2;
                            break;
                        case 0x01: // 方向1
                            pPos.X = mFieldRect.Right - pFont.Y;
                            pPos.Y = xpos;
                            break;
                        case 0x02: // 方向2
                            pPos.X = mFieldRect.Left + pFont.Y;
                            pPos.Y = xpos;
                            break;
                        default:
                            pPos.X = mFieldRect.Left + pFont.X;
                            pPos.Y = xpos + pFont.Y;
                            break;
                    }
                    break;
                case 0x02:  // 方向2
                    // The line runs right to left: the start is Right, the end is Left, and
                    // positions sit on or above the Bottom edge.
                    switch (DrawFlag)
                    {
                        case 0x01: // 項目領域 左寄せ
                        case 0x03: // 項目領域 中央寄せ
                            xpos = mFieldRect.Right - (mFieldRect.Right - mFieldRect.Left) / 2;
                            break;
                        case 0x02: // 項目領域 右寄せ
                            xpos = mFieldRect.Left;
                            break;
                        default:
                            xpos = mFieldRect.Right;
                            break;
                    }
                    switch (rotaChar)
                    {
                        case 0x00: // 方向0
                            pPos.X = xpos - pFont.Y;
                            pPos.Y = mFieldRect.Bottom;
                            break;
                        case 0x01: // 方向1
                            pPos.X = xpos - pFont.X * 2;
                            pPos.Y = mFieldRect.Bottom - pFont.Y;
                            break;
                        case 0x02: // 方向2
                            pPos.X = xpos;
                            pPos.Y = mFieldRect.Bottom - pFont.Y;
                            break;
                        default:
                            pPos.X = xpos;
                            pPos.Y = mFieldRect.Bottom;
                            break;
                    }
                    break;
                case 0x03:  // 方向3
                    // The line runs bottom to top: the start is Bottom, the end is Top, and
                    // positions sit at or right of the Left edge.
                    switch (DrawFlag)
                    {
                        case 0x01: // 項目領域 左寄せ
                        case 0x03: // 項目領域 中央寄せ
                            xpos = mFieldRect.Bottom - (mFieldRect.Bottom - mFieldRect.Top) / 2;
                            break;
                        case 0x02: // 項目領域 右寄せ
                            xpos = mFieldRect.Top;
                            break;
                        default:
                            xpos = mFieldRect.Bottom;
                            break;
                    }
                    switch (rotaChar)
                    {
                        case 0x00: // 方向0
                            pPos.X = mFieldRect.Left;
                            pPos.Y = xpos;
                            break;
                        case 0x01: // 方向1
                            pPos.X = mFieldRect.Left;
                            pPos.Y = xpos - pFont.Y;
                            break;
                        case 0x02: // 方向2
                            pPos.X = mFieldRect.Left + pFont.Y;
                            pPos.Y = xpos - pFont.X * 2;
                            break;
                        default:
                            pPos.X = mFieldRect.Left + pFont.Y;
                            pPos.Y = xpos;
                            break;
                    }
                    break;
                default:
                    break;
            }
            // Clamping keeps both coordinates non-negative, so the D4 and D5 formats never get a
            // minus sign.
            if (pPos.X < 0)
            {
                pPos.X = 0;
            }
            if (pPos.Y < 0)
            {
                pPos.Y = 0;
            }
        }

        /// <summary>
        /// Rewrites m_szIssData2 in place as a formatted number, in a fixed order: cut at the first
        /// CRLF, zero suppression, character insertion, decimal point, thousands grouping, currency
        /// prefix. Grouping looks for the point that the decimal step inserted, so those two steps
        /// must keep this order. It always returns true.
        /// </summary>
        protected bool DecorateCharField(Encoding enc)
        {
            #region 変数宣言
            int i, j, m, n, p;
            string wd, d1, d2;
            #endregion

            #region 改行判定
            // Everything from the first CRLF onward is dropped, so only the first line is
            // decorated.
            if ((i = m_szIssData2.IndexOf("\r\n")) != -1)
            {
                m_szIssData2 = m_szIssData2.Substring(0, i);
            }
            #endregion

            // 0充当印刷またはスペース充当印刷処理

            #region ゼロサプレス
            if (ZeroSup != 0)
            {
                // Leading '0' and ' ' characters are removed one at a time while more than one
                // character and more than iDecimal + 1 characters remain. Example: "0005" with
                // iDecimal 2 becomes "005", which the decimal step turns into "0.05". An empty
                // string throws at m_szIssData2[0].
                while ((m_szIssData2[0] == '0') || (m_szIssData2[0] == ' '))
                {
                    i = m_szIssData2.Length - 1;
                    if ((i > 0) && i > iDecimal)
                    {
                        m_szIssData2 = m_szIssData2.Substring(1, i);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            #endregion

            #region 任意文字挿入
            if (cData != '\0')
            {
                // The character is inserted at most twice, two and five characters from the
                // right, the second counting the first. Example: "20261213" with '-' gives
                // "2026-12-13".
                for (j = 0; j < 2; j++)
                {
                    i = m_szIssData2.Length;
                    if ((i -= (2 + (j * 3))) <= 0)
                    {
                        break;
                    }
                    d1 = m_szIssData2.Substring(0, i);
                    d2 = m_szIssData2.Substring(m_szIssData2.Length - (2 + (j * 3)));
                    m_szIssData2 = d1 + cData.ToString() + d2;
                }
            }
            #endregion

            #region 10進数
            // The point goes iDecimal characters from the right, and only when the text is longer
            // than that. Example: "12345" with 2 becomes "123.45", while "45" with 2 stays "45".
            if (iDecimal != 0)
            {
                p = m_szIssData2.Length;
                if (p > iDecimal)
                {
                    d1 = m_szIssData2.Substring(0, p - iDecimal); //、前データ取得
                    d2 = m_szIssData2.Substring(m_szIssData2.Length - iDecimal); //、後ろデータ取得

                    m_szIssData2 = d1 + "." + d2;  //"."位置調整
                }
            }
            #endregion

            #region 3桁区切り
            if (iDelimita != 0)
            {
                p = m_szIssData2.Length;
                // Scans from the right for the last '.'; j ends as the point's index plus one, or
                // 0 when there is no point.
                for (j = p; j > 0; j--)
                {
                    if (((m_szIssData2[j - 1] == '.') && (m_szIssData2[j - 1] != ' ')))
                    {
                        break;
                    }
                }
                if (j == 0)
                {
                    // With no point, a comma goes before every group of three characters from the
                    // right, and each later cut reaches one character further because of the comma
                    // already inserted. Example: "1234567" becomes "1,234,567".
                    for (j = 0; ; j++)
                    {
                        i = m_szIssData2.Length;
                        if ((i -= (3 + (j * 4))) <= 0)
                        {
                            break;
                        }
                        d1 = m_szIssData2.Substring(0, i);
                        d2 = m_szIssData2.Substring(m_szIssData2.Length - (3 + (j * 4)));
                        m_szIssData2 = d1 + "," + d2;
                    }
                }
                else
                {
                    for (m = 0; ; m++)
                    {
                        i = m_szIssData2.Length;
                        // n is the length of the point and its fraction, so grouping starts left
                        // of the point; the point has moved right by the m commas already put in.
                        // Example: "1234567.56" gives "1,234,567.56".
                        n = i - (j + m) + 1;
                        i -= (3 + (m * 4) + n);
                        if (i <= 0)
                        {
                            break;
                        }
                        d1 = m_szIssData2.Substring(0, i);
                        d2 = m_szIssData2.Substring(m_szIssData2.Length - (3 + (m * 4) + n));
                        m_szIssData2 = d1 + "," + d2;
                    }
                }
            }
            #endregion

            #region 通貨記号付加
            // The prefix starts as cTop1 and becomes CurrencySymbol when that symbol is nonempty
            // and either enc is UTF-8 or Generate.IsASCII accepts the symbol. Any exception in
            // that test keeps cTop1.
            if (cTop1 != '\0')
            {
                wd = Convert.ToString(cTop1);

                try
                {
                    if (enc.CodePage.Equals(Encoding.UTF8.CodePage) || Generate.IsASCII(this.CurrencySymbol))
                    {
                        if (CurrencySymbol.Length > 0)
                        {
                            wd = CurrencySymbol;
                        }
                    }
                }
                catch (Exception) { }

                wd = wd + m_szIssData2;
                m_szIssData2 = wd;
            }
            #endregion
            return true;
        }


        /// <summary>
        /// Trims m_szIssData2 to a set length: charlen2 when flg is true, charlen when false. Right
        /// alignment (DrawFlag 2) keeps the rightmost characters and every other DrawFlag keeps the
        /// leftmost; shorter text is left as it is. Example: "ABCDEFG" with length 5 gives "CDEFG"
        /// for DrawFlag 2 and "ABCDE" otherwise.
        /// </summary>
        protected void SetCharPosition(bool flg)
        {
            int end_seek = m_szIssData2.Length;
            int start_seek = 0;

            string tmp = "";//コピー配列

            int len = flg ? charlen2 : charlen;// 設定サイズ; flg=0x01 : 変更後文字データ(BCD後)サイズ  flg=0x00 : 変更前文字データ(BCD前)サイズ

            // CharType 0 and 2 share this path. A CharType other than 0, 1 or 2 leaves tmp empty,
            // so m_szIssData2 becomes empty.
            if (this.CharType == 0 || this.CharType == 2)//文字種 = 半角
            {
                switch (DrawFlag) //描画方法
                {
                    case 0x01: // 項目領域 左寄せ
                    case 0x03: // 項目領域 中央寄せ
                        tmp = m_szIssData2;
                        break;

                    case 0x02: // 項目領域 右寄せ
                        if (end_seek < len)//ペイン＿szISDATAのサイズが変更後文字データサイズより小さい場合
                        {
                            start_seek = 0x0;
                        }
                        else
                        {
                            // end_seek is at least len here, so this is the count of extra
                            // characters on the left.
                            start_seek = System.Math.Abs(len - end_seek); // flgによって 変更前or後文字データサイズとペイン＿szISDATAのサイズ&ずれ を比較するか、
                        }
                        tmp = m_szIssData2.Substring(start_seek);
                        break;

                    default: // 項目領域 左寄せ
                        tmp = m_szIssData2;
                        break;
                }
            }
            else if (this.CharType == 1)//文字種 = 全角
            {
                switch (DrawFlag) //描画方法
                {
                    case 0x01: // 項目領域 左寄せ
                    case 0x03: // 項目領域 中央寄せ
                        tmp = m_szIssData2;
                        break;

                    case 0x02: // 項目領域 右寄せ
                        if (end_seek < len)
                        {
                            start_seek = 0x0;
                        }
                        else
                        {
                            // The cut is rounded down to an even count. Example: 8 characters with
                            // length 5 give an excess of 3, a cut of 2 and "CDEFGH", which the
                            // final step trims to "CDEFG".
                            start_seek = System.Math.Abs(len - end_seek) / 2 * 2; //ずれ 2バイト
                        }
                        tmp = m_szIssData2.Substring(start_seek);
                        break;

                    default: // 項目領域 左寄せ
                        tmp = m_szIssData2;
                        break;
                }
            }

            // The final step keeps the first len characters of tmp.
            if (tmp.Length < len)
            {
                m_szIssData2 = tmp; // 変更後(cBuf) ->  変更前(IXDATA)
                return;
            }
            m_szIssData2 = tmp.Substring(0, len); // 変更後(cBuf) ->  変更前(IXDATA)
        }
    }
}
