/*
 * Holds a print speed's code and name as two public strings.
 */
namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// 打印速度Entity
	/// </summary>
	internal class PrintSpeed
	{
		public PrintSpeed()
		{
			
		}

		~PrintSpeed()
		{
		}

		/// <summary>
		/// Both fields start null until assigned.
		/// </summary>
		public string			SpeedCode;
		public string           SpeedName;
		
	}
}
