using System;
using System.Windows.Forms;

namespace NTDownload.Example
{
	/// <summary>
	/// The host's part: open the upgrade dialog the way the client does when the user asks for an
	/// upgrade, and run it. Settings come from module0.ini in the current directory.
	/// </summary>
	class Program
	{
		[STAThread]
		static void Main()
		{
			DlgDownLoad dlg = new DlgDownLoad(true);
			dlg.DlgDownLoad_StartTimer();
			Application.Run(dlg);
		}
	}
}
