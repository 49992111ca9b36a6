using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using module0.log;

namespace NTDownload
{
	/// <summary>
	/// 实现单个文件的下载
	/// </summary>
	public class NTDownLoadFile
	{
		private Thread thr;
		public bool IsKeepOnDownload = false;
		public DlgViewBase Viewer= null;
		public DownLoadInfo info = null;
        private ProcessControler controler = null;
        private MyFileInfo FileInfo = null;

        /// <summary>
        /// Clears the error flag so a reused file record does not keep a failure from an earlier
        /// run.
        /// </summary>
        public NTDownLoadFile(ProcessControler control, MyFileInfo fileInfo, DlgViewBase viwer)
        {
            controler = control;
            FileInfo = fileInfo;
            Viewer = viwer;
            FileInfo.isError = false;
        }

        /// <summary>
        /// 开始下载，用多线程的方式
        /// </summary>
		public void Start()
		{
            info = new DownLoadInfo();
            info.isCanceled = false;
            info.strFileName = FileInfo.strFileName;
            info.strUrl = FileInfo.DownloadUrl;
            info.iPosition = FileInfo.Point;
            // Returns at once; the transfer runs on a new thread, and each call replaces info.
            thr = new Thread(new ThreadStart(this.GoDownLoad));
            thr.Start(); 
		}
        /// <summary>
        /// 开始下载，用非多线程的方式
        /// </summary>
        /// <param name="itemp"></param>
        /// <returns></returns>
        public int Start(int itemp)
        {
            {
                // Runs the transfer inline and blocks until it ends; the argument is returned
                // unchanged.
                info = new DownLoadInfo();
                info.isCanceled = false;
                info.strFileName = FileInfo.strFileName;
                info.strUrl = FileInfo.DownloadUrl;
                info.iPosition = FileInfo.Point;
                GoDownLoad();
            }
            return itemp;
        }

        /// <summary>
        /// 实现下载功能的主函数，从网上读出文件，并写入本地文件。
        /// 可读可写属性是个过度，把网上的文件读出来，然后直接写入本文文件。不保存在中间介质中，如内存。
        /// </summary>
		public void GoDownLoad()
		{
            // Control.Invoke runs the callback on the form's UI thread and waits for it, so a busy
            // UI thread stalls the download.
            Viewer.Invoke(Viewer.Connecting, info);
            HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(FileInfo.DownloadUrl);
            // A Range header is sent only when the file is opened for resume, so the server sends
            // just the bytes after the saved point.
            if (FileInfo.fileMode.Equals(FileMode.OpenOrCreate))
                myReq.AddRange((int)FileInfo.Point);
            WebResponse wr = null;
            try
            {
                wr = myReq.GetResponse();
                Stream stm = wr.GetResponseStream();
                // A server that ignores the range sends the whole file, which is then written
                // from the start.
                if (((HttpWebResponse)wr).StatusCode != HttpStatusCode.PartialContent)
                    FileInfo.Point = 0;
                // A ranged reply holds only the part after Point, so the whole size is its length
                // plus Point; ContentLength is -1 when the server gives no length.
                FileInfo.Length = wr.ContentLength + FileInfo.Point; // 总尺寸
                Viewer.Invoke(Viewer.Connected, info);
                byte[] bytes = new byte[2048];
                info.iReadSize = stm.Read(bytes, 0, bytes.Length);
                while (info.iReadSize > 0)
                {
                    Viewer.Invoke(Viewer.ReadData, info, info.iReadSize);
                    // Each chunk goes straight to disk, so memory use stays at one 2048-byte
                    // buffer.
                    FileInfo.Write(bytes, 0, info.iReadSize);

                    info.iReadSize = stm.Read(bytes, 0, bytes.Length);

                }
                // With no length given, the file is all that was read.
                if (wr.ContentLength < 0)
                    FileInfo.Length = FileInfo.Point;

                Viewer.Invoke(Viewer.ReadFinished, info);
                stm.Close();
            }
            catch (System.Exception Ex)
            {
                LogHandler.Instance().LogException(Ex);
                info.ErrorMessage = Ex.ToString(); 
                Viewer.Invoke(Viewer.Error, info, Ex.Message);
                FileInfo.isError = true; // 置错误
                // The handle is closed before the deletes, so the partial file and its position
                // file can be removed and the next attempt starts from zero.
                FileInfo.CloseFile();
                File.Delete(FileInfo.strFileName);
                File.Delete(FileInfo.strFileName + DefaultParam.strPointFileExtendName);
            }
            finally
            {
                // Runs on success and on failure, so the controller always hears that this file
                // ended, after the file is closed so it can be unpacked then. CloseFile may
                // already have run in the catch, so it is called twice then.
                FileInfo.CloseFile();
                controler.DownloadFinished(FileInfo);
                if (wr != null)
                    wr.Close();
            }
		}
	}
}
