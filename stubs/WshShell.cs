// Replacement for IWshRuntimeLibrary (Windows Script Host shortcuts): a shortcut here is a file
// at its path that holds its target path; CreateShortcut reads an existing one, Save writes it.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface WshShell
	{
		object CreateShortcut(string PathLink);
	}

	public interface IWshShortcut
	{
		string TargetPath { get; set; }
		void Save();
	}

	public class WshShellClass : WshShell
	{
		public object CreateShortcut(string PathLink) { return new WshShortcut(PathLink); }
	}

	class WshShortcut : IWshShortcut
	{
		private string strPath;

		public WshShortcut(string path)
		{
			strPath = path;
			TargetPath = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
		}
		public string TargetPath { get; set; }
		public void Save() { File.WriteAllText(strPath, TargetPath); }
	}
}
