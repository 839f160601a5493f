/*
 * Shared static helpers for the label component: picking comma-separated fields, turning strings
 * into one byte per character, reading and writing INI values in code page 932, resolving bitmap
 * paths against the .lfm folder, appending barcode check digits, and looking up built-in messages.
 * The only state is the two resource managers, created once; each INI helper builds a new IniFile
 * per call, so nothing is kept between reads.
 */
using System;
using System.IO;
using System.Resources;
using System.Text;
using ZALDEFEN.Util.INIFile;

namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// 共通処理
	/// </summary>
	internal static class Generate
	{
		// 内蔵メッセージ(0:日本語 それ以外:英語)
		private static readonly ResourceManager MessagesJa = new ResourceManager("ZALDEFEN.BCP.Windows.Components.MessagesJa", typeof(Generate).Assembly);
		private static readonly ResourceManager MessagesEn = new ResourceManager("ZALDEFEN.BCP.Windows.Components.MessagesEn", typeof(Generate).Assembly);

		/// <summary>
		/// カンマ区切りの n 番目(0開始)の項目。無ければ空文字列。
		/// </summary>
		public static string GetOneFieldFromString(string text, int n)
		{
			// A null text or a negative index gives "" instead of throwing. Split keeps empty
			// fields, so for "a,,c" index 1 gives "" and index 2 gives "c".
			if (text == null || n < 0)
				return "";
			string[] fields = text.Split(',');
			return (n < fields.Length) ? fields[n] : "";
		}

		/// <summary>
		/// 1文字を1バイトにする(ESC, NUL, 枠文字はそのまま)
		/// </summary>
		public static byte[] StrToBytes(string text, int length)
		{
			// The array is clipped to the text length when length is larger. The cast keeps only
			// the low 8 bits of each character: 'A' (0x41) stays 0x41.
			byte[] bytes = new byte[Math.Min(length, text.Length)];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (byte)text[i];
			}
			return bytes;
		}

		/// <summary>
		/// ini ファイルの文字コード
		/// </summary>
		public static Encoding GetDefaultEncoding()
		{
			try
			{
				// GetEncoding throws when the runtime cannot supply this code page;
				// Encoding.Default is used instead.
				return Encoding.GetEncoding(932);
			}
			catch (Exception)
			{
				return Encoding.Default;
			}
		}

		public static string GetPrivateProfileString(string AppName, string KeyName, string Default, string FileName)
		{
			return new IniFile(FileName, GetDefaultEncoding()).GetString(AppName, KeyName, Default);
		}

		public static int GetPrivateProfileInt(string AppName, string KeyName, int Default, string FileName)
		{
			int value;
			// The key is read with "" as default, so a missing key, an empty value or a non-number
			// such as "12a" all give Default; "42" gives 42.
			return int.TryParse(GetPrivateProfileString(AppName, KeyName, "", FileName), out value) ? value : Default;
		}

		public static bool WritePrivateProfileString(string AppName, string KeyName, string Value, string FileName)
		{
			return new IniFile(FileName, GetDefaultEncoding()).SetString(AppName, KeyName, Value);
		}

		/// <summary>
		/// ビットマップファイルのパス。相対パスは lfm ファイルのフォルダから完全パスにする。
		/// ファイルが無ければ false。
		/// </summary>
		public static bool CheckBitmapFilePath(string lfmPath, ref string path)
		{
			if (string.IsNullOrEmpty(path))
				return false;
			string full = path;
			// A relative path is joined to the .lfm file's folder: "C:\fmt\a.lfm" with "img\x.bmp"
			// gives "C:\fmt\img\x.bmp". path is replaced only when the file exists, so on false
			// the caller keeps its value.
			if (!Path.IsPathRooted(full))
				full = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(lfmPath)), full);
			if (!File.Exists(full))
				return false;
			path = full;
			return true;
		}

		/// <summary>
		/// チェックデジットを付加する。種別は Figure.CheckBarKind の戻り値:
		/// 数字の桁数で選ばれる A,B,C,D,E,I,K,M,N,O と R はモジュラス10(ウェイト3・1、JAN/UPC/ITF),
		/// T はモジュラス43(CODE39), H はモジュラス16(NW-7), Q はモジュラス10(ウェイト2・1、MSI),
		/// F,P,V はモジュラス11(ウェイト2～7)。計算できないデータは false。
		/// </summary>
		public static bool GenerateBarcode(string BarKind, string CDKind, ref StringBuilder Data)
		{
			// The check digit is computed from this copy, then written into Data; on any false
			// return Data is left as it was.
			string data = Data.ToString();
			if (data.Length == 0 || BarKind.Length == 0)
				return false;
			int sum = 0;
			switch (BarKind[0])
			{
				case 'T':
					// The table indexes of all characters are summed, and the character at sum mod
					// 43 is appended: "AB" gives 10 + 11 = 21, so 'L'.
					const string code39 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
					foreach (char c in data)
					{
						int v = code39.IndexOf(c);
						if (v < 0)
							return false;
						sum += v;
					}
					Data.Append(code39[sum % 43]);
					return true;
				case 'H':
					// NW-7: 前後のスタート/ストップ(A～D)も計算に含め、ストップの前に付ける
					const string nw7 = "0123456789-$:/.+ABCD";
					foreach (char c in data.ToUpper())
					{
						int v = nw7.IndexOf(c);
						if (v < 0)
							return false;
						sum += v;
					}
					// The check value makes the total a multiple of 16. "A12B" sums 16+1+2+17 =
					// 36; (16 - 4) % 16 = 12 gives ':'. Because the last character 'B' is a
					// start/stop letter, it goes before it: "A12:B".
					Data.Insert((nw7.IndexOf(char.ToUpper(data[data.Length - 1])) < 16) ? data.Length : data.Length - 1, nw7[(16 - sum % 16) % 16]);
					return true;
			}
			// The remaining kinds accept digits only.
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] < '0' || data[i] > '9')
					return false;
			}
			int pos = 0;
			int check;
			switch (BarKind[0])
			{
				case 'Q':
					// Weights 2 and 1 alternate from the rightmost digit, and a two-digit product
					// adds its digits: "1234" gives 8+3+4+1 = 16, so check 4.
					for (int i = data.Length - 1; i >= 0; i--, pos++)
					{
						int d = (data[i] - '0') * ((pos % 2 == 0) ? 2 : 1);
						sum += d / 10 + d % 10;
					}
					check = (10 - sum % 10) % 10;
					break;
				case 'F':
				case 'P':
				case 'V':
					// Weights run 2 to 7 from the right and repeat. "123" gives 6+6+4 = 16, 16 %
					// 11 = 5, so check 6. A result of 10 fits no single digit.
					for (int i = data.Length - 1; i >= 0; i--, pos++)
					{
						sum += (data[i] - '0') * (pos % 6 + 2);
					}
					check = (11 - sum % 11) % 11;
					if (check == 10)
						return false;
					break;
				case 'A': case 'B': case 'C': case 'D': case 'E': case 'I':
				case 'K': case 'M': case 'N': case 'O': case 'R':
					// Weights 3 and 1 alternate from the right: "123" gives 9+2+3 = 14, so check
					// 6.
					for (int i = data.Length - 1; i >= 0; i--, pos++)
					{
						sum += (data[i] - '0') * ((pos % 2 == 0) ? 3 : 1);
					}
					check = (10 - sum % 10) % 10;
					break;
				default:
					return false;
			}
			Data.Append((char)('0' + check));
			return true;
		}

		/// <summary>
		/// すべて ASCII 文字なら true
		/// </summary>
		public static bool IsASCII(string text)
		{
			// An empty string gives true.
			foreach (char c in text)
			{
				if (c > 0x7F)
					return false;
			}
			return true;
		}

		/// <summary>
		/// 内蔵メッセージ(IDS_…)。language 0 は日本語、それ以外は英語。
		/// </summary>
		public static string GetPrivateResourceString(string id, int language)
		{
			// A resource id that is not found gives null, returned as "".
			return ((language == 0) ? MessagesJa : MessagesEn).GetString(id) ?? "";
		}
	}
}
