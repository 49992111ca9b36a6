using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NTDownload.Tests
{
	/// <summary>
	/// The tests' place: a temporary current directory whose module0.ini points at the stub
	/// upgrade server (on a free port of 127.0.0.1), which serves the Packages folder.
	/// </summary>
	static class Host
	{
		public const string Ready = "更新文件已经就绪，请重启动！";
		public static readonly string Dir = Path.Combine(Path.GetTempPath(), "ntdownload-" + Guid.NewGuid().ToString("N"));
		public static readonly string Packages = Path.Combine(Dir, "packages");
		public static readonly string Desktop = Path.Combine(Dir, "Desktop");
		public static readonly string Url;

		static Host()
		{
			Directory.CreateDirectory(Packages);
			// The dialog's controls may change on its UI thread alone.
			Control.CheckForIllegalCrossThreadCalls = true;
			Directory.SetCurrentDirectory(Dir);
			int port = FreePort();
			Url = "http://127.0.0.1:" + port + "/";
			File.WriteAllText("module0.ini", "[Upgrade]\nUprUrl=" + Url + "upgrade\nNewUprUrl=" + Url + "download\nSoftwareNo=1\n[MODULE0]\nNewDownload=1\n");
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desktop);
			new UpgradeStub.UpgradeServer(port, Packages).Start();
		}

		/// <summary>
		/// Empties the server's, download, upgrade and desktop folders. It names no DefaultParam
		/// field: Mono sets those up when it compiles a method that reads them, before the current
		/// directory above is set.
		/// </summary>
		public static void Reset()
		{
			foreach (string dir in new string[] { Packages, Path.Combine(Dir, "NTDownload"), Path.Combine(Dir, "~upgrade"), Desktop })
			{
				if (Directory.Exists(dir)) Directory.Delete(dir, true);
				Directory.CreateDirectory(dir);
			}
		}

		/// <summary>Writes a zip into the server's folder from (entry name, text) pairs.</summary>
		public static string Package(string name, params string[] entries)
		{
			string path = Path.Combine(Packages, name);
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
			{
				for (int i = 0; i < entries.Length; i += 2)
				{
					zip.PutNextEntry(new ZipEntry(entries[i]));
					byte[] data = Encoding.UTF8.GetBytes(entries[i + 1]);
					zip.Write(data, 0, data.Length);
				}
			}
			return path;
		}

		/// <summary>What the client's check-in gets back from the server.</summary>
		public static string CheckIn(string corpCode)
		{
			string request = "<iDeclMsg version=\"1.0\" type=\"UpgradeRequest\"><CorpCode>" + corpCode + "</CorpCode></iDeclMsg>";
			return module0.HttpConnection.postData(Url + "upgrade", request, null).strData;
		}

		public static DlgDownLoad Handed(DlgDownLoad dlg, string answer)
		{
			dlg.strDeclCheckUrl = Url + "upgrade";
			dlg.strDeclCheckPostData = answer;
			return dlg;
		}

		/// <summary>Starts a server that ignores Range and sends each package whole; gives its URL.</summary>
		public static string Whole()
		{
			string url = "http://127.0.0.1:" + FreePort() + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext ctx = listener.GetContext();
					byte[] data = File.ReadAllBytes(Path.Combine(Packages, Path.GetFileName(ctx.Request.Url.AbsolutePath)));
					ctx.Response.ContentLength64 = data.Length;
					ctx.Response.OutputStream.Write(data, 0, data.Length);
					ctx.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return url;
		}

		static int FreePort()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			return port;
		}

		public static string Downloaded(string name)
		{
			return DefaultParam.strTmpDir + @"\" + name;
		}

		/// <summary>
		/// Runs the dialog as the client does (timer, message loop) on its own UI thread until it
		/// shows the message awaited; gives the messages and the progress column of the list.
		/// </summary>
		public static List<string> Run(Func<DlgDownLoad> create, string awaited, List<string> progress = null)
		{
			List<string> messages = new List<string>();
			ManualResetEvent shown = new ManualResetEvent(false);
			DlgDownLoad dlg = null;
			ManualResetEvent created = new ManualResetEvent(false);
			Thread ui = new Thread(() =>
			{
				dlg = create();
				dlg.ShowMsg += msg => { lock (messages) messages.Add(msg); if (msg == awaited) shown.Set(); };
				dlg.DlgDownLoad_StartTimer();
				created.Set();
				Application.Run(dlg);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			created.WaitOne();
			bool ok = shown.WaitOne(60000);
			Thread.Sleep(300);
			dlg.Invoke(new MethodInvoker(() =>
			{
				if (progress != null)
					foreach (ListViewItem item in ((ListView)dlg.Controls["lvDownFile"]).Items) progress.Add(item.SubItems[2].Text);
				Application.ExitThread();
			}));
			ui.Join(10000);
			lock (messages)
			{
				Assert.True(ok, "awaited \"" + awaited + "\", shown: " + string.Join(" | ", messages));
				return new List<string>(messages);
			}
		}
	}
}
