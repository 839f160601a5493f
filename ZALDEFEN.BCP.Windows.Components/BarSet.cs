using System;
using System.Drawing;
using System.Globalization;

namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// 文字・バーコードの大きさの計算と、ファイルポートの書込み方法
	/// </summary>
	internal class BarSet
	{
		/// <summary>ファイルポート 0:置き換え それ以外:追加書き</summary>
		public static int FileOption = 0;

		// ビットマップ書体 A～U のポイントサイズ
		private static readonly double[] FontPoint = { 12, 15, 15, 18, 21, 18, 9, 15, 18, 18, 21, 18, 27, 14.3, 10.5, 15, 15, 18, 12, 12, 9 };

		/// <summary>
		/// 横倍率(文字列 "1"～"9" や "0.5")を百分率で返す。読めなければ 100。
		/// </summary>
		public double GetWidthRaito(string xSize)
		{
			double d;
			if (!double.TryParse(xSize, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || d <= 0)
				return 100.0;
			return d * 100.0;
		}

		/// <summary>
		/// 縦倍率を百分率で返す。
		/// </summary>
		public double GetHeightRaito(string ySize)
		{
			return GetWidthRaito(ySize);
		}

		/// <summary>
		/// 書体記号のポイントサイズと縦横の補正率(百分率)。未知の書体はサイズ 0。
		/// </summary>
		public void GetFontSize(string Font, ref double fontSize, ref double xmul, ref double ymul)
		{
			xmul = 100.0;
			ymul = 100.0;
			fontSize = 0.0;
			if (string.IsNullOrEmpty(Font))
				return;
			int i = char.ToUpper(Font[0]) - 'A';
			if (i >= 0 && i < FontPoint.Length)
				fontSize = FontPoint[i];
		}
	}

	/// <summary>
	/// 回転ごとの印字原点: Width が 0 以外なら右端、Height が 0 以外なら下端(Figure.SetXYPos)
	/// </summary>
	internal class BarRotate
	{
		public Size Rotate0;
		public Size Rotate90;
		public Size Rotate180;
		public Size Rotate270;
	}
}
