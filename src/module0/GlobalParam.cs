/*
 * Process-wide settings read from module0.ini in the current working directory through the Win32
 * GetPrivateProfileString call, together with a hardware serial and a shared license object.
 * Static fields are initialized in textual order, so strIniFile must stay above strUprUrl and
 * strNewUprUrl, which call GetSetting while the class is being initialized. The license stays null
 * until loadLicense runs.
 */
using System;
using System.Net.NetworkInformation;
using com.ms.win32;

namespace module0
{
	/// <summary>
	/// 全局参数，设置取自当前目录下的module0.ini
	/// </summary>
	public class GlobalParam
	{
		/// <summary>
		/// The path follows the working directory at first use of the class, not the folder of the
		/// executable.
		/// </summary>
		static public string strIniFile = getCurrentDir() + @"\module0.ini";
		static public string strUprUrl = GetSetting("Upgrade", "UprUrl", "");		//升级服务地址
		static public string strNewUprUrl = GetSetting("Upgrade", "NewUprUrl", "");	//新模块下载服务地址
		static private ClsLicense license = null;

		public static string getCurrentDir()
		{
			return System.IO.Directory.GetCurrentDirectory();
		}
		public static string GetSetting(string strSection, string strKey, string strDefault)
		{
			java.lang.StringBuffer sbTmp = new java.lang.StringBuffer(255);
			// A missing section or key gives strDefault; a value longer than the 255-character
			// buffer comes back cut short.
			Kernel32.GetPrivateProfileString(strSection, strKey, strDefault, sbTmp, 255, strIniFile);
			return sbTmp.ToString();
		}
		public static string GetSoftWareNo()
		{
			return GetSetting("Upgrade", "SoftwareNo", "");
		}
		/// <summary>
		/// 硬件序列号：第一块非回环网卡的物理地址
		/// </summary>
		public static string getHardwareSerialNo()
		{
			// The first interface in enumeration order that is not loopback wins, whatever its
			// state or kind; the result is "" when there is none.
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
					return ni.GetPhysicalAddress().ToString();
			}
			return "";
		}
		public static void loadLicense()
		{
			license = new ClsLicense();
			license.load();
		}
		/// <summary>
		/// Returns null unless loadLicense has been called before.
		/// </summary>
		public static ClsLicense getLicense()
		{
			return license;
		}
	}
}
