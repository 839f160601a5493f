using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// Bitmap file figure (mode 6). Its data is the bitmap path, and the sample is the path printed
    /// until data is set. Extension field 0: the brightness (0 to 255) below which a pixel is
    /// printed, 128 when empty.
    /// </summary>
    class Graphic : Figure
    {
        int Threshold;       //黒とする明るさ
        int GraphicType;     //SG の描画方法

        /// <summary>
        /// Reads the settings from the extension and the sample path. A relative sample path is
        /// taken from the .lfm file's folder; a missing file keeps the path as given, and
        /// SetDataCommand then sends nothing for it.
        /// </summary>
        public override bool LoadFigure(int iCnt, string lpszPathName)
        {
            string p;

            if (!base.LoadFigure(iCnt, lpszPathName))
            {
                return false;
            }

            p = Generate.GetOneFieldFromString(m_Extention, 0);
            try
            {
                Threshold = Convert.ToInt32(p);
            }
            catch (FormatException)
            {
                Threshold = 128;
            }

            m_szIssData = m_Sample;
            Generate.CheckBitmapFilePath(lpszPathName, ref m_szIssData);
            return true;
        }

        public override int CheckObjID()
        {
            return 4;
        }

        public override void SetGraphicType(int iType)
        {
            GraphicType = iType;
        }

        /// <summary>
        /// Writes the bitmap as SG commands. Returns false if the file cannot be read.
        /// </summary>
        public override bool SetDataCommand(int iCode, ref TRANSBLOCK wpTrans, ref BarSet Barset, ref ComStruct pCom, Encoding enc)
        {
            SetCtlCode(iCode);
            byte[] buffer = GraphicCommands();
            return buffer != null && pCom.SetTransData(buffer);
        }

        /// <summary>
        /// One SG command for each piece of at most iSendX bytes by iSendY lines:
        /// SG;X,Y,width in bytes,height in lines,type,rows. Even types take each byte as two
        /// nibbles 0x30 to 0x3F, odd types as the byte itself. The field holds the whole bitmap,
        /// so a piece's origin is its first dot scaled to the field. Null if the file cannot be read.
        /// </summary>
        byte[] GraphicCommands()
        {
            Bitmap bmp;
            try
            {
                bmp = new Bitmap(m_szIssData);
            }
            catch (Exception)
            {
                return null;
            }
            using (bmp)
            using (MemoryStream ms = new MemoryStream())
            {
                int width = (bmp.Width + 7) / 8;
                for (int y0 = 0; y0 < bmp.Height; y0 += iSendY)
                {
                    for (int x0 = 0; x0 < width; x0 += iSendX)
                    {
                        int cx = Math.Min(iSendX, width - x0);
                        int cy = Math.Min(iSendY, bmp.Height - y0);
                        string head = string.Format("{0}SG;{1:D4},{2:D4},{3:D4},{4:D4},{5},", cTop,
                            mFieldRect.Left + x0 * 8 * mFieldRect.Width / bmp.Width,
                            mFieldRect.Top + y0 * mFieldRect.Height / bmp.Height, cx, cy, GraphicType);
                        ms.Write(Generate.StrToBytes(head, head.Length), 0, head.Length);
                        for (int y = y0; y < y0 + cy; y++)
                        {
                            for (int x = x0; x < x0 + cx; x++)
                            {
                                int b = Dots(bmp, x, y);
                                if (GraphicType % 2 == 0)
                                {
                                    ms.WriteByte((byte)(0x30 + (b >> 4)));
                                    ms.WriteByte((byte)(0x30 + (b & 0x0F)));
                                }
                                else
                                {
                                    ms.WriteByte((byte)b);
                                }
                            }
                        }
                        ms.WriteByte((byte)cLast1);
                        ms.WriteByte((byte)cLast2);
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The 8 dots from byte column bx of line y, the first dot in the top bit.
        /// </summary>
        int Dots(Bitmap bmp, int bx, int y)
        {
            int b = 0;
            for (int i = 0; i < 8 && bx * 8 + i < bmp.Width; i++)
            {
                if (bmp.GetPixel(bx * 8 + i, y).GetBrightness() * 255 < Threshold)
                {
                    b |= 0x80 >> i;
                }
            }
            return b;
        }
    }
}
