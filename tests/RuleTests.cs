/*
 * Tests of the rules beneath the jobs: how DlgDownLoad.CopyFiles places zip entries, which parts
 * of an answer MyTmpDir.GetFileInfoFormXml keeps, and how MyTmpDir.CompareFiles judges the cached
 * downloads.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

namespace NTDownload.Tests
{
	/// <summary>The rules the jobs rest on: unpacking, reading the answer, keeping the cache.</summary>
	public class RuleTests
	{
		public RuleTests()
		{
			Host.Reset();
		}

		[Fact]
		public void CopyFilesPlacesEntriesAndRefusesClimbingOut()
		{
			string target = DefaultParam.strUpgradeDir;
			using (DlgDownLoad dlg = new DlgDownLoad(true))
			{
				IntPtr handle = dlg.Handle;
				// Top-level entries go into the target itself, IDECL2010 entries keep their path,
				// and other folders are placed under iDecl2010. IDECL2010 and iDecl2010 name the
				// same folder on Windows.
				Assert.True(dlg.CopyFiles(Host.Package("p.zip", "root.txt", "1", "IDECL2010/x/in.txt", "2", "other/o.txt", "3"), target));
				// An entry climbing out with "../" makes CopyFiles return false and writes nothing
				// outside the target.
				Assert.False(dlg.CopyFiles(Host.Package("q.zip", "../../out.txt", "4"), target));
			}
			Assert.Equal("1", File.ReadAllText(target + @"\root.txt"));
			Assert.Equal("2", File.ReadAllText(target + @"\IDECL2010\x\in.txt"));
			Assert.Equal("3", File.ReadAllText(target + @"\iDecl2010\other\o.txt"));
			Assert.False(File.Exists(Path.Combine(Host.Dir, "out.txt")));
		}

		[Fact]
		public void AnswerOfOtherTypeOrVersionOrWithoutUrlListsNothing()
		{
			string group = "<ModuleInfo><ModuleID>M1</ModuleID><ModuleVersion>1.2</ModuleVersion><Url>http://h/M1.zip</Url><Hash>AB</Hash></ModuleInfo>";
			string noUrl = "<ModuleInfo><ModuleID>M2</ModuleID><Hash>CD</Hash></ModuleInfo>";
			Func<string, string, string> answer = (type, version) =>
				"<iDeclMsg version=\"" + version + "\" type=\"" + type + "\"><ModuleList>" + group + noUrl + "</ModuleList></iDeclMsg>";

			// By default only an UpgradeResponse with version 1.0 is read; a DownloadResponse
			// needs its type given as the second argument.
			Assert.Empty(MyTmpDir.GetFileInfoFormXml(answer("DownloadResponse", "1.0")));
			Assert.Empty(MyTmpDir.GetFileInfoFormXml(answer("UpgradeResponse", "2.0")));
			ArrayList list = MyTmpDir.GetFileInfoFormXml(answer("DownloadResponse", "1.0"), "DownloadResponse");
			MyFileInfo only = (MyFileInfo)Assert.Single(list);
			// The group without a Url is dropped, and the file name is the last segment of the
			// Url, here "M1.zip".
			Assert.Equal(new string[] { "M1", "1.2", "AB", "M1.zip" }, new string[] { only.ModuleID, only.ModuleVersion, only.strHash, only.GetFileName() });
		}

		[Fact]
		public void CompareFilesKeepsSameHashAndDeletesOtherWithItsPoint()
		{
			foreach (string name in new string[] { "keep.zip", "drop.zip" })
			{
				MyFileInfo cached = new MyFileInfo(DefaultParam.strTmpDir + @"\" + name);
				cached.strHash = "H-" + name;
				cached.Length = 1;
				cached.Write(new byte[] { 7 }, 0, 1);
				cached.CloseFile();
			}
			// The groups are named L and G here, so the Url and Hash children are found whatever
			// their parent elements are called.
			ArrayList answer = MyTmpDir.GetFileInfoFormXml("<iDeclMsg version=\"1.0\" type=\"UpgradeResponse\"><L>"
				+ "<G><Url>http://h/keep.zip</Url><Hash>H-keep.zip</Hash></G><G><Url>http://h/drop.zip</Url><Hash>new</Hash></G></L></iDeclMsg>");

			ArrayList result = MyTmpDir.CompareFiles(answer, MyTmpDir.GetFileInfoFormDir(DefaultParam.strTmpDir));

			// Results follow the order of the answer. keep.zip has the same hash, so it stays with
			// Point 1 for the one byte already on disk. drop.zip's hash differs, so it gets Length
			// -1, and its file and .point are deleted.
			Assert.Equal(new long[] { 1, -1 }, new long[] { ((MyFileInfo)result[0]).Point, ((MyFileInfo)result[1]).Length });
			Assert.True(File.Exists(DefaultParam.strTmpDir + @"\keep.zip.point"));
			Assert.False(File.Exists(DefaultParam.strTmpDir + @"\drop.zip"));
			Assert.False(File.Exists(DefaultParam.strTmpDir + @"\drop.zip.point"));
		}
	}
}
