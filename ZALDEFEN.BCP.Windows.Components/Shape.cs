using System;
using System.Text;

namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// The drawn figures, sent as LC (line format) commands by SetDataCommand. Extension field 0
    /// is the line width in every figure; the further fields are those of each class.
    /// </summary>
    abstract class Shape : Figure
    {
        protected int m_LineWidth;   //線幅

        public override bool LoadFigure(int iCnt, string lpszPathName)
        {
            if (!base.LoadFigure(iCnt, lpszPathName))
            {
                return false;
            }
            m_LineWidth = GetExtentionField(0);
            return true;
        }

        // 送る LC コマンド
        protected abstract string GetLineCommand();

        /// <summary>
        /// One LC command: start, end, type (0 line, 1 rectangle) and width, then the 3-digit
        /// corner radius when radius is 0 or more.
        /// </summary>
        protected string LineCommand(int sx, int sy, int ex, int ey, int type, int radius)
        {
            return string.Format("{0}LC;{1:D4},{2:D4},{3:D4},{4:D4},{5},{6}{7}{8}{9}",
                cTop, sx, sy, ex, ey, type, m_LineWidth, radius < 0 ? "" : string.Format(",{0:D3}", radius),
                cLast1, cLast2);
        }

        public override bool SetDataCommand(int iCode, ref TRANSBLOCK pTrans, ref BarSet Barset, ref ComStruct pCom, Encoding enc)
        {
            SetCtlCode(iCode);
            return pCom.SetTransData(enc.GetBytes(GetLineCommand()));
        }
    }

    /// <summary>
    /// Figure 1: a line from the stored start corner (left, top) to the end corner (right,
    /// bottom). Extension: width.
    /// </summary>
    class Line : Shape
    {
        protected override string GetLineCommand()
        {
            return LineCommand(mFieldRect.Left, mFieldRect.Top, mFieldRect.Right, mFieldRect.Bottom, 0, -1);
        }
    }

    /// <summary>
    /// Figure 2: the box of the field. Extension: width.
    /// </summary>
    class Rect : Shape
    {
        protected override string GetLineCommand()
        {
            return LineCommand(mFieldRect.Left, mFieldRect.Top, mFieldRect.Right, mFieldRect.Bottom, 1, -1);
        }
    }

    /// <summary>
    /// Figure 3: the box of the field with rounded corners. Extension: width, corner radius.
    /// </summary>
    class RoundRect : Shape
    {
        int m_Radius;   //角丸の半径

        public override bool LoadFigure(int iCnt, string lpszPathName)
        {
            if (!base.LoadFigure(iCnt, lpszPathName))
            {
                return false;
            }
            m_Radius = GetExtentionField(1);
            return true;
        }

        protected override string GetLineCommand()
        {
            return LineCommand(mFieldRect.Left, mFieldRect.Top, mFieldRect.Right, mFieldRect.Bottom, 1, m_Radius);
        }
    }

    /// <summary>
    /// Figure 4: the box of the field rounded by half its smaller side. Extension: width.
    /// </summary>
    class Circle : Shape
    {
        protected override string GetLineCommand()
        {
            return LineCommand(mFieldRect.Left, mFieldRect.Top, mFieldRect.Right, mFieldRect.Bottom, 1,
                Math.Min(mFieldRect.Width, mFieldRect.Height) / 2);
        }
    }

    /// <summary>
    /// Figure 7: one line from each point to the next, the last back to the first. Extension:
    /// width, number of points n, then n pairs x, y relative to the field's top-left, so that
    /// the margins move them with the field.
    /// </summary>
    class Polygon : Shape
    {
        int[] m_X;
        int[] m_Y;

        public override bool LoadFigure(int iCnt, string lpszPathName)
        {
            if (!base.LoadFigure(iCnt, lpszPathName))
            {
                return false;
            }
            int n = GetExtentionField(1);
            m_X = new int[n];
            m_Y = new int[n];
            for (int i = 0; i < n; i++)
            {
                m_X[i] = GetExtentionField(2 + i * 2);
                m_Y[i] = GetExtentionField(3 + i * 2);
            }
            return true;
        }

        protected override string GetLineCommand()
        {
            StringBuilder cmd = new StringBuilder();
            for (int i = 0; i < m_X.Length; i++)
            {
                int j = (i + 1) % m_X.Length;
                cmd.Append(LineCommand(mFieldRect.Left + m_X[i], mFieldRect.Top + m_Y[i],
                    mFieldRect.Left + m_X[j], mFieldRect.Top + m_Y[j], 0, -1));
            }
            return cmd.ToString();
        }
    }
}
