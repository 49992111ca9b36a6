using System;
using System.Xml;
using System.IO;

namespace NTDownload
{
	/// <summary>
	///文件下载类，写文件，读文件记录点
	/// </summary>
	public class MyFileInfo
	{
		/// <summary>
		/// 文件名
		/// </summary>
		public String strFileName="";
		/// <summary>
		/// 文件哈希值
		/// </summary>
		public String strHash="";
		/// <summary>
		/// 文件总长度
		/// </summary>
		public long Length=0;
		/// <summary>
		/// 当前位置
		/// </summary>
		public long Point=0;
		/// <summary>
		/// 点记录文件名
		/// </summary>
		public String strPointFileName;
		/// <summary>
		/// 下载路径
		/// </summary>
		public String DownloadUrl="";
		/// <summary>
		/// 是否正在下载
		/// </summary>
		public bool isDownloading=false;
		/// <summary>
		///版本描述
		/// </summary>
		public String ModuleVersion_desc="";
		/// <summary>
		///模块编号
		/// </summary>
		public String ModuleID="";
		/// <summary>
		///模块版本
		/// </summary>
		public String ModuleVersion="";
		/// <summary>
		/// 是否下载错误
		/// </summary>
		public bool isError=false;
		/// <summary>
		/// 文件操作方式
		/// </summary>
		public FileMode fileMode;
		/// <summary>
		/// 文件写的文件流对象
		/// </summary>
		FileStream fs=null;
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="fileName"></param>

		 public MyFileInfo(String fileName)
		{
			strFileName=fileName;//文件路径和名称
			if(File.Exists(fileName))
			  fileMode=FileMode.OpenOrCreate;
			else
			{
				fileMode=FileMode.Create;
				Point=0;
			}
		}
		/// <summary>
		/// 写文件
		/// </summary>
		/// <param name="data">字节数组</param>
		/// <param name="startIndex">开始位置</param>
		/// <param name="size">写入大小</param>
		public void Write(Byte[] data,int startIndex,int size)
		{
            //文件流对象，先打开文件
            if (fs == null)
            {
                // A fresh stream is opened on the first write after construction or CloseFile;
                // Point must already hold the resume offset from ReadPoint before this runs.
                fs = new FileStream(strFileName, fileMode);
                // The stream starts at offset zero, so seeking from Current lands at Point; for
                // FileMode.Create the file is empty and Point is 0.
                fs.Seek(Point, SeekOrigin.Current);
                // Later reopens must keep the bytes already written, so Create is never reused
                // after the first open.
                fileMode = FileMode.OpenOrCreate;
            }
			fs.Write(data,startIndex,size);//文件写入数据
			// Point counts every byte written and is what WritePoint records, so it must advance
			// only after the write succeeds.
			Point+=size;

		}
		/// <summary>
		/// 记录位置，写xml文件
		/// </summary>
		public void WritePoint()
		{
			XmlDocument dom = new XmlDocument();
			XmlElement el;
			XmlElement root = dom.CreateElement("FileInfo");
             dom.AppendChild(root);
			el= dom.CreateElement("FileName");
			el.InnerText=strFileName;//文件名加路径
			root.AppendChild(el);
			el= dom.CreateElement("FileHash");
			el.InnerText=strHash;//文件哈希值
			root.AppendChild(el);
			el= dom.CreateElement("TotalSize");
			el.InnerText=Length.ToString();//文件总长度
			root.AppendChild(el);
			el= dom.CreateElement("CurrentPoint");
			el.InnerText=Point.ToString();//文件当前位置
			root.AppendChild(el);
			dom.Save(strFileName+DefaultParam.strPointFileExtendName);//记录文件
		}
		/// <summary>
		/// 读文件记录点信息
		/// </summary>
		public void ReadPoint()
		{
			if(File.Exists(strFileName+DefaultParam.strPointFileExtendName))
			{
				XmlDocument dom = new XmlDocument();
				dom.XmlResolver = null;
				try
				{
					dom.Load(strFileName+DefaultParam.strPointFileExtendName);
					XmlNodeList nl = dom.SelectSingleNode("FileInfo").ChildNodes;
					foreach (XmlNode item in nl)
					{
						if (item.Name.Equals("FileHash"))
							this.strHash = item.InnerText;
						if (item.Name.Equals("TotalSize"))
							this.Length = long.Parse(item.InnerText);
						if (item.Name.Equals("CurrentPoint"))
							this.Point = long.Parse(item.InnerText);
					}
				}
				catch(Exception e)
				{
				
				  //保存记录文件不完整，用系统下载
					Console.WriteLine("异常形成了记录文件没有保存"+e.Message);
					// An unreadable record means the resume offset is unknown, so the partial
					// package is dropped with it and the download starts over from zero.
					File.Delete(strFileName);
					File.Delete(strFileName+DefaultParam.strPointFileExtendName);
					strHash="";
                    Length = 0;
                    Point = 0;
				}
			}
			else
			{
                Point =0;
				Length = 0;
			}
		}
		/// <summary>
		/// 获取文件名
		/// </summary>
		/// <returns></returns>
		public String GetFileName()
		{
			// With no backslash LastIndexOf returns -1, so the whole string is returned.
			int startIndex=strFileName.LastIndexOf(@"\");
			return strFileName.Substring(startIndex+1);
		}
		/// <summary>
		/// 获取下载进度百分比
		/// </summary>
		/// <returns></returns>
		public string GetPercent()
		{
            try
            {
                // With Length 0 the division throws and the exception text is returned instead of
                // a percentage. Example: Point 512, Length 2048 gives "25%".
                long i = Point * 100 / Length;
                return i.ToString() + "%";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
		}
		/// <summary>
		///关闭文件流
		/// </summary>
		public void CloseFile()
		{
            if (fs != null)
            {
                Console.WriteLine(this.strFileName + "closed");
                fs.Close();
                fs = null;
                // The record is written only after the stream is closed, so the saved point
                // matches bytes flushed to disk; without an open stream nothing is recorded.
                WritePoint();
            }
		}
	}
}
