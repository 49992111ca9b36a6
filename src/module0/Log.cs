/*
 * Two console loggers: LogHandler is one shared instance that writes timestamped exceptions to
 * standard error, and LogWrite gives each caller a new object that writes timestamped info lines
 * to standard output.
 */
using System;

namespace module0.log
{
	/// <summary>
	/// 异常日志，写到标准错误输出
	/// </summary>
	public class LogHandler
	{
		private static LogHandler instance = new LogHandler();

		public static LogHandler Instance()
		{
			return instance;
		}
		public void LogException(Exception e)
		{
			Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ERROR " + e);
		}
	}
}

namespace module0.cscommon
{
	/// <summary>
	/// 运行日志，写到标准输出，DestClass为写日志的类名
	/// </summary>
	public class LogWrite
	{
		/// <summary>
		/// Left empty, each line shows "[]" where the class name would be.
		/// </summary>
		public string DestClass = "";

		public static LogWrite CreateInstance()
		{
			return new LogWrite();
		}
		public void Info(string strMsg)
		{
			Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " INFO [" + DestClass + "] " + strMsg);
		}
	}
}
