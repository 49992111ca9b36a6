/*
 * Small global helpers: read an on/off switch from the settings file through GlobalParam, and
 * launch the program's executable again.
 */
using System;

namespace module0
{
	/// <summary>
	/// 全局函数
	/// </summary>
	public class GlobalFunc
	{
		/// <summary>
		/// 读module0.ini中的开关，1或true为开
		/// </summary>
		public static bool getSwitchState(string strSection, string strKey, bool bDefault)
		{
			string strValue = GlobalParam.GetSetting(strSection, strKey, bDefault ? "1" : "0").Trim();
			// Only "1" or "true" in any case counts as on; the default is passed as "1" or "0" so
			// that it passes the same test.
			return strValue.Equals("1") || strValue.ToLower().Equals("true");
		}
		/// <summary>
		/// 重新启动本程序
		/// </summary>
		public static void ReStart()
		{
			// This only starts a new copy of the program; it does not end the one that is running.
			System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
		}
	}
}
