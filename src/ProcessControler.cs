/*
 * Schedules downloads from a copied list and keeps at most MaxProcesses running. ThreadProc holds
 * the object's monitor and picks the first idle, error-free, unfinished entry, then starts an
 * NTDownLoadFile for it asynchronously. It waits on the monitor when it reaches the limit or finds
 * nothing to pick. DownloadFinished takes the same lock, frees a slot, drops completed entries and
 * pulses the waiter. When no entry can be picked and none is running, the loop invokes Finish.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;


namespace NTDownload
{
	public class ProcessControler
	{
		//进程管理器，可以控制下载线程个数
		public ArrayList DownLoadList;
		public Thread thr;
		public DlgViewBase viewr;

		public int MaxProcesses=3;    //最大的线程数量
		public int ProcessesCount=0;  //当前线程数
		public long ltotalSize = 0,lDownloadSize = 0;
		public ProcessControler(ArrayList list)
		{
			//首先制作一个列表副本
			DownLoadList=(ArrayList)list.Clone();
			// The totals cover the copied list and include bytes already downloaded (Point) for
			// resumed entries.
			foreach(MyFileInfo info in DownLoadList)
			{
				ltotalSize += info.Length;
				lDownloadSize += info.Point;
			}
		}
		public void Start()
		{
			viewr.Invoke(viewr.Starting);
			thr=new Thread(new ThreadStart(ThreadProc));
			thr.Start();
		}
		//开始信号量控制
		private delegate int StartSyncSqrDelegate(int i);
		/// <summary>
		/// Runs the scheduling loop on the calling thread and returns its argument, which matches
		/// StartSyncSqrDelegate.
		/// </summary>
		public int Start(int iTemp)
		{
			viewr.Invoke(viewr.Starting);
			ThreadProc();
			return iTemp;
		}
		public void ThreadProc()
		{
			lock(this)
			{
				//创建进程开始下载，并监控下载进度
				bool taskFind=false;   //是否找到新任务
                bool errorFind = false;  //是否有错误任务
				int index=0;
				while(true)  //循环检测列表结构
				{
					//检测当前的线程数是否小于最大线程数，如果大，就等待
					if(this.MaxProcesses<= this.ProcessesCount)
					{
						Monitor.Wait(this);
					}
					//在列表中扫描一个可用任务来
					MyFileInfo info=null;
					for(index=0;index<DownLoadList.Count;index++)
					{
						info=(MyFileInfo)DownLoadList[index];
                        // errorFind is never reset, so an error seen in any scan makes Finish
                        // report false.
                        if (info.isError) errorFind = true;
						if(!info.isDownloading && !info.isError)
						{
							if(info.Length == 0 || info.Point != info.Length)
							{
								taskFind=true;  //发现一个任务
								break;
							}
						}
					}
					//找到一个任务
					if(taskFind)
					{
						//开始下载
						info.isDownloading=true;
					
						ProcessesCount++;
						//开一个下载线程
						//首先创建一个目标文件
						NTDownLoadFile file=new NTDownLoadFile(this,info,viewr);
						//创建线程
						StartSyncSqrDelegate syncSqrDelegate = new StartSyncSqrDelegate(file.Start);
						syncSqrDelegate.BeginInvoke(1,null,null);
					}
					else//检查是否没有任务并且下载线程也没有启动？？
						if(ProcessesCount == 0)
					{
						viewr.Invoke(viewr.Finish,!errorFind);  //要求通知上位机
						return;
					}
					else  //等等--再看看
					{
						Monitor.Wait(this);
					}
					taskFind=false;
				}
			}
		}
		//下载完成了，调用此函数
		public void DownloadFinished(MyFileInfo info)
		{
			
			lock(this)
			{

				Console.WriteLine("CLose File");

				ProcessesCount--;
				info.isDownloading=false;
				// A file read to its end leaves the scan, so one of zero length is not taken again.
				if(!info.isError && info.Point == info.Length) DownLoadList.Remove(info);
				Monitor.PulseAll(this);   //发信号给锁
			}
		}
	}
}
