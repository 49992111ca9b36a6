/*
 * Each test runs one whole job of DlgDownLoad through the Host helper and then checks what is left
 * on disk. It lays out .zip packages with Host.Package, gets the server's answer with
 * Host.CheckIn, and hands that answer to a new dialog inside Host.Run together with the message
 * that ends the job. The assertions compare downloaded bytes with the served packages, the
 * unpacked files in DefaultParam.strUpgradeDir, the .point markers, the desktop shortcut, and the
 * remaining-time text of EProcessBar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using module0;
using Xunit;

namespace NTDownload.Tests
{
	/// <summary>One test a job of the upgrade dialog, against the stub upgrade server.</summary>
	public class JobTests
	{
		public JobTests()
		{
			// xUnit makes a new instance for every test, so Host.Reset runs ahead of each one.
			Host.Reset();
		}

		[Fact]
		public void CheckInUpgradeDownloadsAndUnpacksEveryPackage()
		{
			Host.Package("MODULE001_1.1.zip", "a.txt", "one");
			// The entry under iDecl2010 must come out unpacked with its folder kept, as checked
			// below.
			Host.Package("MODULE002_2.0.zip", "iDecl2010/b.txt", "two");
			string checkIn = Host.CheckIn("C001");

			Host.Run(() => Host.Handed(new DlgDownLoad(true), checkIn), Host.Ready);

			// Each download must equal the served package byte for byte, not merely exist.
			Assert.Equal(File.ReadAllBytes(Path.Combine(Host.Packages, "MODULE001_1.1.zip")), File.ReadAllBytes(Host.Downloaded("MODULE001_1.1.zip")));
			Assert.Equal(File.ReadAllBytes(Path.Combine(Host.Packages, "MODULE002_2.0.zip")), File.ReadAllBytes(Host.Downloaded("MODULE002_2.0.zip")));
			Assert.Equal("one", File.ReadAllText(DefaultParam.strUpgradeDir + @"\a.txt"));
			Assert.Equal("two", File.ReadAllText(DefaultParam.strUpgradeDir + @"\iDecl2010\b.txt"));
			Assert.True(File.Exists(DefaultParam.strUpgradeDir + @"\rspsucc.xml"));
		}

		[Fact]
		public void RequestUpgradeWithoutLicenceStopsBeforePosting()
		{
			// No answer is handed in here, so the dialog has to stop at the activation message,
			// before the one saying the request is being sent.
			List<string> messages = Host.Run(() => new DlgDownLoad(true), "您还没有激活,不能更新,请先激活软件!...");

			Assert.DoesNotContain("正在向升级服务器发送请求...", messages);
		}

		[Fact]
		public void ErrorAnswerAndMissingOrEmptyPackageEndTheUpgrade()
		{
			// An empty CorpCode makes the server reply with an ErrorResponse, and the dialog must
			// end on that reply's own ErrorDesc text.
			string refused = Host.CheckIn("");
			XmlDocument answer = new XmlDocument();
			answer.LoadXml(refused);
			string desc = answer.SelectSingleNode("iDeclMsg/ErrorDesc").InnerText;
			Host.Run(() => Host.Handed(new DlgDownLoad(true), refused), desc);

			Host.Package("MODULE003_1.0.zip", "c.txt", "gone");
			string checkIn = Host.CheckIn("C001");
			// The answer still lists MODULE003, but the server now replies 404 to its GET.
			File.Delete(Path.Combine(Host.Packages, "MODULE003_1.0.zip"));
			List<string> progress = new List<string>();
			Host.Run(() => Host.Handed(new DlgDownLoad(true), checkIn), "下载过程中出现了错误，请重新执行系统升级程序！", progress);

			// A failed download must report an error first and leave neither a partial file nor
			// its .point marker in the cache.
			Assert.StartsWith("错误:", progress[0]);
			Assert.False(File.Exists(Host.Downloaded("MODULE003_1.0.zip")));
			Assert.False(File.Exists(Host.Downloaded("MODULE003_1.0.zip") + ".point"));

			// A zero-byte package downloads and matches its hash, so the failure shows up only at
			// unpacking.
			File.WriteAllBytes(Path.Combine(Host.Packages, "MODULE011_1.0.zip"), new byte[0]);
			string empty = Host.CheckIn("C001");
			Host.Run(() => Host.Handed(new DlgDownLoad(true), empty), "解压缩过程中出现错误，请重新执行系统升级程序！");
		}

		[Fact]
		public void HalfDownloadIsResumedAndStaleCacheFetchedAnew()
		{
			string resumed = Host.Package("MODULE004_1.0.zip", "d.txt", new string('d', 5000));
			string stale = Host.Package("MODULE005_1.0.zip", "e.txt", "fresh");
			string sentWhole = Host.Package("MODULE010_1.0.zip", "h.txt", new string('h', 5000));
			// Only MODULE010's address is switched to Host.Whole(); the half-written copy below
			// must still end up equal to the full package.
			string checkIn = Host.CheckIn("C001").Replace(Host.Url + "MODULE010", Host.Whole() + "MODULE010");
			ArrayList listed = MyTmpDir.GetFileInfoFormXml(checkIn);
			foreach (string package in new string[] { resumed, sentWhole })
			{
				byte[] whole = File.ReadAllBytes(package);
				MyFileInfo half = new MyFileInfo(Host.Downloaded(Path.GetFileName(package)));
				foreach (MyFileInfo file in listed) if (file.strFileName == half.strFileName) half.strHash = file.strHash;
				half.Length = whole.Length;
				// The first half is written with the listed hash and the full length; for example,
				// a 5000-character entry leaves a half-filled cache file, as an interrupted
				// download would.
				half.Write(whole, 0, whole.Length / 2);
				half.CloseFile();
			}
			MyFileInfo old = new MyFileInfo(Host.Downloaded("MODULE005_1.0.zip"));
			// A hash of "0123" matches nothing in the answer, so this cached file must be thrown
			// away and fetched again, not resumed.
			old.strHash = "0123";
			old.Length = 3;
			old.Write(new byte[] { 1, 2, 3 }, 0, 3);
			old.CloseFile();

			Host.Run(() => Host.Handed(new DlgDownLoad(true), checkIn), Host.Ready);

			Assert.Equal(File.ReadAllBytes(resumed), File.ReadAllBytes(Host.Downloaded("MODULE004_1.0.zip")));
			Assert.Equal(File.ReadAllBytes(sentWhole), File.ReadAllBytes(Host.Downloaded("MODULE010_1.0.zip")));
			Assert.Equal(File.ReadAllBytes(stale), File.ReadAllBytes(Host.Downloaded("MODULE005_1.0.zip")));
			// A full 5000 characters after unpacking shows that the resumed halves were joined
			// correctly.
			Assert.Equal(5000, File.ReadAllText(DefaultParam.strUpgradeDir + @"\d.txt").Length);
			Assert.Equal(5000, File.ReadAllText(DefaultParam.strUpgradeDir + @"\h.txt").Length);
			Assert.Equal("fresh", File.ReadAllText(DefaultParam.strUpgradeDir + @"\e.txt"));
		}

		[Fact]
		public void UpdaterInPackageRetargetsDesktopShortcut()
		{
			Host.Package("MODULE006_3.0.zip", "QportUpdate.exe", "updater");
			string shortcut = Path.Combine(Host.Desktop, "client.lnk");
			// The shortcut here is plain text holding the upper-cased startup path; after the job
			// it must point at QportUpdate.exe under ~upgrade and still be the only file on the
			// desktop.
			File.WriteAllText(shortcut, Application.StartupPath.ToUpper() + @"\IDECL.EXE");
			string checkIn = Host.CheckIn("C001");

			Host.Run(() => Host.Handed(new DlgDownLoad(true), checkIn), Host.Ready);

			Assert.Equal(GlobalParam.getCurrentDir() + @"\~upgrade\QportUpdate.exe", File.ReadAllText(shortcut));
			Assert.Single(Directory.GetFiles(Host.Desktop));
		}

		[Fact]
		public void NewModulesAskTheServerAndJoinACheckInUpgrade()
		{
			List<string> messages = new List<string>();
			using (DlgDownLoad asking = new DlgDownLoad(true))
			{
				// Reading Handle makes WinForms create the window before the dialog is used.
				IntPtr handle = asking.Handle;
				asking.ShowMsg += messages.Add;
				// With an empty list the call must return null and raise exactly one message.
				Assert.Null(asking.IsNeedNewDownLoad(new ArrayList()));
			}
			Assert.Equal(new string[] { "与产品平台通讯时发生异常!" }, messages);

			Host.Package("MODULE007_1.0.zip", "f.txt", "listed");
			string checkIn = Host.CheckIn("C001");
			// MODULE008 is packaged after the check-in answer was taken, so it reaches the job
			// only through the list given to the constructor.
			Host.Package("MODULE008_1.0.zip", "g.txt", "new");
			MyFileInfo added = new MyFileInfo(Host.Downloaded("MODULE008_1.0.zip"));
			added.DownloadUrl = Host.Url + "MODULE008_1.0.zip";

			Host.Run(() => Host.Handed(new DlgDownLoad(new ArrayList { added }, true), checkIn), Host.Ready);

			Assert.Equal("listed", File.ReadAllText(DefaultParam.strUpgradeDir + @"\f.txt"));
			Assert.Equal("new", File.ReadAllText(DefaultParam.strUpgradeDir + @"\g.txt"));
		}

		[Fact]
		public void ProgressBarShowsTimeLeftInLargestUnits()
		{
			using (EProcessBar bar = new EProcessBar())
			{
				// The helper sets Value to 0, moves the private StartTime back by the given
				// seconds through reflection, and then sets Value, so the elapsed time is fixed.
				// Renaming StartTime breaks it.
				Func<int, int, double, string> left = (maximum, value, seconds) =>
				{
					bar.Value = 0;
					bar.Maximum = maximum;
					typeof(EProcessBar).GetField("StartTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.SetValue(bar, DateTime.Now.AddSeconds(-seconds));
					bar.Value = value;
					return bar.LB_Leave_Time.Text;
				};
				// Half done in 10 s leaves 10 s; half done in 100 s leaves 100 s, shown as 1分40秒.
				Assert.Equal("剩余10秒", left(100, 50, 10));
				Assert.Equal("剩余1分40秒", left(100, 50, 100));
				Assert.Equal("剩余1小时1分40秒", left(2, 1, 3700));
				// 90061 s is 86400 + 3600 + 60 + 1, so every unit from days down appears once.
				Assert.Equal("剩余1天1小时1分1秒", left(2, 1, 90061));
			}
		}
	}
}
