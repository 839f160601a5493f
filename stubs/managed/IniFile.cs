// Stand-in for ZALDEFEN.Util.INIFile, the maker's INI-file library, which no registry serves.
// Reads and writes keys of INI files ([section], key=value) in the encoding the caller gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZALDEFEN.Util.INIFile
{
	public class IniFile
	{
		private readonly string m_Path;
		private readonly Encoding m_Encoding;

		public IniFile(string path, Encoding enc)
		{
			m_Path = path;
			m_Encoding = enc;
		}

		/// <summary>
		/// The value of key in section (names compared without case, value trimmed); def when the
		/// file, the section or the key is missing.
		/// </summary>
		public string GetString(string section, string key, string def)
		{
			if (!File.Exists(m_Path))
				return def;
			string current = null;
			foreach (string line in File.ReadAllLines(m_Path, m_Encoding))
			{
				string s = line.Trim();
				if (s.StartsWith("[") && s.EndsWith("]"))
				{
					current = s.Substring(1, s.Length - 2).Trim();
					continue;
				}
				int eq = s.IndexOf('=');
				if (eq > 0 && Same(current, section) && Same(s.Substring(0, eq).Trim(), key))
					return s.Substring(eq + 1).Trim();
			}
			return def;
		}

		/// <summary>
		/// Sets key in section, adding the section or the key when missing; false when the file
		/// cannot be written.
		/// </summary>
		public bool SetString(string section, string key, string value)
		{
			try
			{
				List<string> lines = File.Exists(m_Path) ? new List<string>(File.ReadAllLines(m_Path, m_Encoding)) : new List<string>();
				string current = null;
				int insertAt = -1;
				for (int i = 0; i < lines.Count; i++)
				{
					string s = lines[i].Trim();
					if (s.StartsWith("[") && s.EndsWith("]"))
					{
						current = s.Substring(1, s.Length - 2).Trim();
						continue;
					}
					if (!Same(current, section))
						continue;
					insertAt = i + 1;
					int eq = s.IndexOf('=');
					if (eq > 0 && Same(s.Substring(0, eq).Trim(), key))
					{
						lines[i] = key + "=" + value;
						File.WriteAllLines(m_Path, lines.ToArray(), m_Encoding);
						return true;
					}
				}
				if (insertAt < 0)
				{
					int at = lines.FindIndex(l => Same(l.Trim(), "[" + section + "]"));
					if (at < 0)
					{
						lines.Add("[" + section + "]");
						at = lines.Count - 1;
					}
					insertAt = at + 1;
				}
				lines.Insert(insertAt, key + "=" + value);
				File.WriteAllLines(m_Path, lines.ToArray(), m_Encoding);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static bool Same(string a, string b)
		{
			return a != null && string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
		}
	}
}
