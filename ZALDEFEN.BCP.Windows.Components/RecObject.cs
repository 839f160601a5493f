using System;

namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// Summary description for RecObject.
	/// </summary>
	internal class RecObject
	{
		public RecObject()
		{
		}

		~RecObject()
		{
		}

		#region lpData(返回的数据)
		//Data to be Received
		internal string lpData = "";
		
		//结果返回(不用动,本方法里边用到)
		protected UInt32	ReceiveStatus;
		/// <summary>
		/// 取得从串口或者LPT传回来的数据和执行的结果
		/// </summary>
		/// <param name="szData"></param>
		/// <returns></returns>
		public UInt32 GetRecData(ref string szData)
		{
			if(lpData!=null)
			{
				szData = lpData;
			}
			else
			{
				szData = "";
			}

			return ReceiveStatus;
		}

		/// <summary>
		/// 设置ReceiveStatus
		/// </summary>
		/// <param name="lStatus"></param>
		public void SetRecDataEx(UInt32 lStatus,string lpcData,int iLen)
		{
			// Null or zero-length input keeps the old lpData, but the status still changes.
			if((lpcData!=null)&&(iLen!=0))
			{
				// Drops two leading chars and keeps iLen-6: iLen 10 keeps chars 2 to 5. iLen under
				// 6 throws.
				lpData = lpcData.Substring(2,iLen-6);
			}

			ReceiveStatus = lStatus;
		}
		#endregion
	}
}
