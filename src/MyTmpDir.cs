using System;
using System.Collections;
using System.IO;
using System.Xml;
using NTDownload;

namespace NTDownload
{
	/// <summary>
	/// 临时目录
	/// </summary>
	public class MyTmpDir
	{
		public MyTmpDir()
		{
			 
		}
		/// <summary>
		/// 取文件或地址
		/// </summary>
		/// <param name="strXml"></param>
		/// <returns></returns>
		public static ArrayList GetFileInfoFormXml(String strXml)
		{
			return GetFileInfoFormXml(strXml, "UpgradeResponse");
		}
		/// <summary>
		/// 取文件或地址，strType为应答报文类型
		/// </summary>
		public static ArrayList GetFileInfoFormXml(String strXml, String strType)
		{
			ArrayList ar=new ArrayList();
			string id="";
			string version="";
			string url="";
			string desc = "";
			string hash = "";
     
			XmlDocument dom = new XmlDocument();
			dom.XmlResolver = null;
			dom.LoadXml(strXml);
			XmlNode root = dom.SelectSingleNode("iDeclMsg");
			if (root.Attributes["type"].Value.Equals(strType) 
				&& root.Attributes["version"].Value.Equals("1.0"))
			{
				foreach (XmlNode node in root.ChildNodes)
				{
					foreach (XmlNode chnode in node.ChildNodes)
					{
						foreach (XmlNode cchnode in chnode.ChildNodes)
						{
							if (cchnode.Name.Equals("ModuleID"))
								id=cchnode.InnerText;
							if (cchnode.Name.Equals("ModuleVersion"))
								version=cchnode.InnerText;
							if (cchnode.Name.Equals("Url"))
								url=cchnode.InnerText;
							if (cchnode.Name.Equals("ModuleVersion_desc"))
								desc = cchnode.InnerText;
							if (cchnode.Name.Equals("Hash"))
								hash = cchnode.InnerText;
						}
                        // A child group with no Url adds no entry; url is reset after each add so
                        // a later group without its own Url is not added again. ID, version,
                        // description and hash are not reset and can carry over to the next group.
                        if (!url.Equals(""))
                        {
                            String fileName = MyTmpDir.GetFileNameFormDownload(url);
                            // Both lists build paths from the same temporary directory, so
                            // CompareFiles can match old and new entries by full path string.
                            MyFileInfo mfi = new MyFileInfo(DefaultParam.strTmpDir + @"\" + fileName);
                            mfi.DownloadUrl = url;//下载路径
                            mfi.strHash = hash;//文件哈希值
                            mfi.ModuleVersion_desc = desc;//文件模块版本整体描述
                            mfi.ModuleID = id;
                            mfi.ModuleVersion = version;
                            ar.Add(mfi);
                            url=""; 
                        }
					}
				}
			}
			// The reply is saved to the cache directory even when the type or version check fails
			// and the list is empty.
			dom.Save(DefaultParam.strTmpDir+@"\rsptemp.xml");//保存响应文件信息到缓冲目录里的rsptemp.xml
			return ar;
		}
		/// <summary>
		/// 取临时目录中文件信息
		/// </summary>
		/// <param name="strTmpDir"></param>
		/// <returns></returns>
		public static ArrayList GetFileInfoFormDir(String strTmpDir)
		{
			ArrayList ar=new ArrayList();
			String[] allFiles=Directory.GetFiles(strTmpDir,@"*.zip");
			foreach (string filename in allFiles)
			{
				MyFileInfo mfi=new MyFileInfo(strTmpDir + @"\" + Path.GetFileName(filename));
				mfi.ReadPoint();//读文件记录点
				ar.Add(mfi);
			}
			return ar;
		}
		/// <summary>
		/// 文件比较，URL返回列表中与旧文件列表中相同文件比较哈希值
		/// </summary>
		/// <param name="urlList"></param>
		/// <param name="oldFileList"></param>
		/// <returns></returns>
		public static ArrayList CompareFiles(ArrayList urlList,ArrayList oldFileList)
		{
			int idx=0;
			bool isDelete=true;
			while (idx<oldFileList.Count)
			{
				MyFileInfo oldMfi=(MyFileInfo)oldFileList[idx];
				foreach (object obj in urlList)
				{
					MyFileInfo urlMfi=(MyFileInfo)obj;
					// isDelete is reset for each candidate, so a match on an earlier entry is lost
					// unless it breaks out; an old file is kept only when both path and hash
					// match.
					isDelete=true;
					if (oldMfi.strFileName.Equals(urlMfi.strFileName))
					{
						if (oldMfi.strHash.Equals(urlMfi.strHash))
						{
							isDelete=false;
							break;
						}
						else
						    isDelete=true;
					}
				}
				if (isDelete)
				{
                    File.Delete(oldMfi.strFileName);//删除文件
                    File.Delete(oldMfi.strFileName+DefaultParam.strPointFileExtendName);//删除该文件记录
					// Removing shifts the next item into idx, so idx only advances when the file
					// is kept.
					oldFileList.RemoveAt(idx);
				}
				else
					idx++;
			}

			//赋长度
			idx=0;
			while (idx<urlList.Count)
			{
				MyFileInfo urlMfi=(MyFileInfo)urlList[idx];
				// ReadPoint overwrites the hash from the server with the one in an existing record
				// file, which matched above when the file was kept.
				urlMfi.ReadPoint();
				if (urlMfi.Length==0)
					urlMfi.Length=-1;

				idx++;
			}
			return urlList;
		}
	    /// <summary>
	    /// 下载URL获取文件名
	    /// </summary>
	    /// <param name="strUrl"></param>
	    /// <returns></returns>
	    public static string GetFileNameFormDownload(String strUrl)
	    {
			int startIndex=strUrl.LastIndexOfAny(new char[] { '/', '\\' });//在URL中取文件名
			String strFileName=strUrl.Substring(startIndex+1);
			return strFileName;
	    }
	}
}
