// Replacement for com.ms.win32.Kernel32 (the J# binding of the Windows INI call): reads the
// .ini file for real through the ini-parser package.
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

namespace com.ms.win32
{
	public class Kernel32
	{
		/// <summary>
		/// Puts the value of key in section of the file, or the default where the file, section
		/// or key is missing, into the buffer in place of what it held; at most size - 1 chars.
		/// Returns the number of chars put.
		/// </summary>
		public static int GetPrivateProfileString(string section, string key, string def, java.lang.StringBuffer ret, int size, string file)
		{
			string value = null;
			if (File.Exists(file))
			{
				KeyDataCollection keys = new FileIniDataParser().ReadFile(file, Encoding.Default)[section];
				if (keys != null) value = keys[key];
			}
			if (value == null) value = def;
			if (value.Length > size - 1) value = value.Substring(0, size - 1);
			ret.sb.Length = 0;
			ret.sb.Append(value);
			return value.Length;
		}
	}
}
