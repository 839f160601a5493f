using System;
using System.Text;

namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// RFID figure (mode 20). Its data, line breaks kept, is written to the tag with the data
    /// command RB under the number LoadLfm gives it (from 30). The sample is the data until data
    /// is set.
    /// </summary>
    class Rfid : Figure
    {
        public override bool LoadFigure(int iCnt, string lpszPathName)
        {
            if (!base.LoadFigure(iCnt, lpszPathName))
            {
                return false;
            }
            m_szIssData = m_Sample;
            return true;
        }

        public override int CheckObjID()
        {
            return 20;
        }

        public override bool SetDataCommand(int iCode, ref TRANSBLOCK wpTrans, ref BarSet Barset, ref ComStruct pCom, Encoding enc)
        {
            SetCtlCode(iCode);
            return pCom.SetTransData(enc.GetBytes(string.Format("{0}RB{1:D2};{2}{3}{4}", cTop, m_ObjID, m_szIssData, cLast1, cLast2)));
        }

    }
}
