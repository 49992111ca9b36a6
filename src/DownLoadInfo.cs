/*
 * Carries one download's state to the viewer callbacks; GoDownLoad updates iReadSize after each
 * read of up to 2048 bytes and sets ErrorMessage on failure.
 */
using System;

namespace NTDownload
{
	/// <summary>
	/// 下载信息
	/// </summary>
	public class DownLoadInfo
	{
		public long iSize  = 0;
		public long iPosition = 0; // 文件断点续传位置
		public long iTotalSize =0; 
		public int  iReadSize =0; // 实际读入长度
		public bool isCanceled = false; // 是否已取消 
		public String strFileName = "";
		public String strUrl = "";
		public String ErrorMessage = "";
		public DownLoadInfo()
		{
		}

	}

}
