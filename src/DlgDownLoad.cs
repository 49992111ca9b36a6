/*
 * Runs an online update: it asks an update server which files are needed, downloads them, unpacks
 * them and prepares a restart. A one-shot timer starts InitData on a worker thread. InitData
 * builds or reuses an XML request, posts it, and compares the files in the reply with the temp
 * directory. It fills the list view and hands the needed files to a ProcessControler, whose events
 * come back through the _On* handlers. When the download finishes without errors, OperatFile
 * extracts each archive into the upgrade directory, repoints desktop shortcuts to the updater and
 * tells the user to restart.
 */
namespace NTDownload
{
	using System;
	using System.Collections;
	using System.Net.Sockets;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.IO;
	using System.Threading;
	using System.Xml;
	using com.ms.win32;
    using System.Collections.Generic;
    using module0;
    using module0.log;
	using ICSharpCode.SharpZipLib.Zip;

	public class DlgDownLoad : DlgViewBase
	{
        /// <summary>
        /// Logger tagged with this class name; only the first and third constructors create it.
        /// </summary>
        private module0.cscommon.LogWrite m_Log = null;
		/// <summary>
		/// Status-line delegate bound to _ShowMsg; worker threads call it through dlg.Invoke so the
		/// label is changed on the UI thread.
		/// </summary>
		public OnShowMsg ShowMsg;
		/// <summary>
		/// Always this form; used as the Invoke target so worker code reaches the UI thread.
		/// </summary>
		public DlgDownLoad dlg;
		/// <summary>
		/// Bound to _ButtonEnabled in InitData; enables or disables the Close button and may show
		/// the form.
		/// </summary>
		public OnFinish ButtonEnabled;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label lbMsg;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.ListView lvDownFile;
		private EProcessBar pgsBar;
		private System.Windows.Forms.Label lbDesc;
		private System.Windows.Forms.Button bt_Hid;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
        public java.util.Vector vecLocalModuleList = new java.util.Vector();
		/// <summary>
		/// URL the request is posted to; set by InitData and by IsNeedNewDownLoad.
		/// </summary>
		private string strPostUrl="";
		/// <summary>
		/// Running byte count; seeded from the controller in InitData and raised by every _OnRead.
		/// </summary>
		public long ReadSize = 0;
		public long TotalSize = 0;
		/// <summary>
		/// Set by any per-file download error and overwritten by each extraction result in
		/// OperatFile; while true, _OnFinish does not start extraction.
		/// </summary>
		public bool bHasErrors = false;
		/// <summary>
		/// Set as OperatFile starts, so a later Finish call goes to the finishing branch of
		/// _OnFinish instead of starting extraction again.
		/// </summary>
		public bool bUnZipped = false;
		/// <summary>
		/// When non-empty, InitData posts nothing and parses strDeclCheckPostData as if it were the
		/// server reply; the hide handlers also stop hiding the window.
		/// </summary>
		public String strDeclCheckUrl=""; //签到url
		public String strDeclCheckPostData="";//签到data
		/// <summary>
		/// While true, error paths leave the Close button disabled and OperatFile raises Finish
		/// only on failure.
		/// </summary>
		public bool bAutoDownload = true;
		/// <summary>
		/// True while the window is hidden; a failed request then closes the form instead of
		/// showing a message.
		/// </summary>
		public bool bIsHide = true;
		public bool bIsClose = false;
		/// <summary>
		/// Set once OperatFile has staged files; makes the Close button restart the application.
		/// </summary>
		private bool bIsUpdate = false;
		public bool bIsDownloadNew = false;
		public bool bIsUserUpdate = false;
		/// <summary>
		/// Extra MyFileInfo entries from the third constructor, appended by AddNeedNewDownLoad.
		/// </summary>
		private ArrayList aryNewDownloadList = new ArrayList();
		/// <summary>
		/// Automatic-mode constructor: the first check waits a random delay. For example, Next
		/// returning 3 gives 3 * 2000 = 6000 ms; the full range is 2000 to 9,998,000 ms.
		/// </summary>
		public DlgDownLoad()
		{
			dlg = this;
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();
			ShowMsg += new OnShowMsg(_ShowMsg);
            Random rRandom = new Random();
			m_Log = module0.cscommon.LogWrite.CreateInstance();
			m_Log.DestClass = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name;
			int intInterval = rRandom.Next(1, 5000);
			intInterval = intInterval * 2000;
			m_Log.Info("自动升级：随机获取升级时间为：  " + intInterval + "  毫秒！！...................");
            timer1.Interval = intInterval;

		}
		/// <summary>
		/// User-started update: the first check runs one second after DlgDownLoad_StartTimer.
		/// </summary>
		public DlgDownLoad(bool isuserupdate)
		{
			dlg = this;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			bIsUserUpdate = isuserupdate;
            timer1.Interval = 1000;
			ShowMsg += new OnShowMsg(_ShowMsg);
		}

		/// <summary>
		/// Like the user-started form, but carries a preset list that InitData may append when
		/// isDownloadNew is true.
		/// </summary>
		public DlgDownLoad(ArrayList aryDownList,bool isDownloadNew)
		{
			dlg = this;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			aryNewDownloadList = aryDownList;
			bIsDownloadNew = isDownloadNew;
			timer1.Interval = 1000;
			ShowMsg += new OnShowMsg(_ShowMsg);
			m_Log = module0.cscommon.LogWrite.CreateInstance();
			m_Log.DestClass = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name;
		}




		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgDownLoad));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lvDownFile = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lbDesc = new System.Windows.Forms.Label();
			this.lbMsg = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.pgsBar = new EProcessBar();
			this.bt_Hid = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 16);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(120, 232);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// lvDownFile
			// 
			this.lvDownFile.BackColor = System.Drawing.SystemColors.Menu;
			this.lvDownFile.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnHeader1,
																						 this.columnHeader2,
																						 this.columnHeader3});
			this.lvDownFile.FullRowSelect = true;
			this.lvDownFile.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvDownFile.Location = new System.Drawing.Point(144, 56);
			this.lvDownFile.MultiSelect = false;
			this.lvDownFile.Name = "lvDownFile";
			this.lvDownFile.Size = new System.Drawing.Size(328, 128);
			this.lvDownFile.SmallImageList = this.imageList1;
			this.lvDownFile.TabIndex = 1;
			this.lvDownFile.UseCompatibleStateImageBehavior = false;
			this.lvDownFile.View = System.Windows.Forms.View.Details;
			this.lvDownFile.SelectedIndexChanged += new System.EventHandler(this.lvDownFile_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "文件名";
			this.columnHeader1.Width = 200;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "大小";
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "进度";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.lbDesc);
			this.groupBox1.Location = new System.Drawing.Point(144, 184);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(328, 64);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "说明";
			// 
			// lbDesc
			// 
			this.lbDesc.Location = new System.Drawing.Point(8, 17);
			this.lbDesc.Name = "lbDesc";
			this.lbDesc.Size = new System.Drawing.Size(312, 39);
			this.lbDesc.TabIndex = 0;
			this.lbDesc.Text = "点击文件名，显示详细升级说明";
			// 
			// lbMsg
			// 
			this.lbMsg.Location = new System.Drawing.Point(8, 252);
			this.lbMsg.Name = "lbMsg";
			this.lbMsg.Size = new System.Drawing.Size(464, 28);
			this.lbMsg.TabIndex = 3;
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(383, 308);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(89, 24);
			this.button1.TabIndex = 5;
			this.button1.Text = "关闭(&C)";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(128, 304);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(232, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "剩余4分11秒";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(144, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(320, 23);
			this.label3.TabIndex = 7;
			this.label3.Text = "欢迎使用软件在线自动更新系统   V1.1";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(144, 32);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(320, 16);
			this.label4.TabIndex = 8;
			this.label4.Text = "升级文件列表";
			// 
			// timer1
			// 
			this.timer1.Interval = 1000000000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// pgsBar
			// 
			this.pgsBar.Location = new System.Drawing.Point(8, 280);
			this.pgsBar.Maximum = 100;
			this.pgsBar.Minimum = 0;
			this.pgsBar.Name = "pgsBar";
			this.pgsBar.Size = new System.Drawing.Size(464, 48);
			this.pgsBar.TabIndex = 10;
			this.pgsBar.Value = 0;
			// 
			// bt_Hid
			// 
			this.bt_Hid.Location = new System.Drawing.Point(294, 308);
			this.bt_Hid.Name = "bt_Hid";
			this.bt_Hid.Size = new System.Drawing.Size(80, 24);
			this.bt_Hid.TabIndex = 11;
			this.bt_Hid.Text = "隐藏(&H)";
			this.bt_Hid.Click += new System.EventHandler(this.bt_Hid_Click);
			// 
			// DlgDownLoad
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(480, 341);
			this.ControlBox = false;
			this.Controls.Add(this.bt_Hid);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.pgsBar);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lbMsg);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.lvDownFile);
			this.Controls.Add(this.pictureBox1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgDownLoad";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "在线升级";
			this.Deactivate += new System.EventHandler(this.DlgDownLoad_Deactivate);
			this.Load += new System.EventHandler(this.DlgDownLoad_Load);
			this.Leave += new System.EventHandler(this.DlgDownLoad_Leave);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Arms the one-shot timer; timer1_Tick then disables it and runs InitData.
		/// </summary>
		public void DlgDownLoad_StartTimer()
		{
			timer1.Enabled = true;
		}
		/// <summary>
		/// Sets Visible to the argument, so true shows the form.
		/// </summary>
		public void DlgDownLoad_SetHide(bool bIsHide)
		{
			this.Visible = bIsHide;
		}
		private void DlgDownLoad_Load(object sender, System.EventArgs e)
		{
		

		}

		/// <summary>
		/// Runs on the thread started by timer1_Tick, so every UI change goes through dlg.Invoke.
		/// On success it returns as soon as the download controller has started; results arrive
		/// later through the subscribed handlers.
		/// </summary>
		public void InitData()
		{
			string strPostData = "";
			
			// An empty check-in URL means normal mode: use the configured update URL and build the
			// request here.
			if(this.strDeclCheckUrl.Equals(""))
			{ //如果不是用的自检报升级则生成发送报文
				this.strPostUrl = GlobalParam.strUprUrl;
				strPostData = MakePostData();
			}
			else//如果是用的自检报升级则使用自检送出的报文
			{
				this.strPostUrl = this.strDeclCheckUrl;
				strPostData = this.strDeclCheckPostData;
			}
			// MakePostData returns an empty string when the license has no company code, which is
			// reported as an unactivated product.
			if(strPostData.Equals(""))
			{
				dlg.Invoke(dlg.ShowMsg, new object[] {"您还没有激活,不能更新,请先激活软件!..."});
			}
			else
			{
				// Handlers are attached before the controller starts, so every connection, read,
				// error and finish event reaches this form.
				this.Connecting += new OnConnecting(_OnConnecting);
				this.Connected += new OnConnected(_OnConnected);
				this.DisConnected += new OnDisConnected(_OnDisConnected);
				this.Error += new OnError(_OnError);
				this.ReadData += new OnRead(_OnRead);
				this.ReadFinished += new OnReadFinished(_OnReadFinished); 
				this.ButtonEnabled += new OnFinish(_ButtonEnabled);
				this.Finish += new OnFinish(_OnFinish);
				this.Starting += new OnStarting(_OnStarting);

				dlg.Invoke(dlg.ShowMsg, new object[] {"正在向升级服务器发送请求..."});
				//post请求
				module0.HttpDataStruct httpDS = null;
				//自检方式
				if (strDeclCheckUrl == "")
				{
					
					httpDS = module0.HttpConnection.postData(strPostUrl, strPostData, null);
					if (httpDS.nResult != 0)
					{
						dlg.Invoke(dlg.ShowMsg, new object[] {"访问升级服务器失败!请检查网络是否正常，稍后重试!"});
						// Hidden mode leaves an empty errtemp.xml in the temp directory as a
						// marker for the failed attempt, then closes.
						if (bIsHide)
						{
							FileStream fs = System.IO.File.Create(DefaultParam.strTmpDir + @"\errtemp.xml");
							fs.Close();
							this.bIsClose = true;
							dlg.Invoke(new MethodInvoker(this.Close));
						}
						else
						{
							if(!bAutoDownload)
							{
								dlg.Invoke(dlg.ButtonEnabled, new object[]{true});
							}
						}
						
						return;
					}
					//删除网络不正常文件
					if(System.IO.File.Exists(DefaultParam.strTmpDir + @"\errtemp.xml"))
					{
						System.IO.File.Delete(DefaultParam.strTmpDir + @"\errtemp.xml");
					}
				} 
				//后台签到方式
				else
				{
					// Check-in mode: the supplied data is treated as an already successful reply
					// and parsed below.
					httpDS = new module0.HttpDataStruct();
                    httpDS.strData = strPostData;
                    httpDS.nResult = 0;
				}
                        
				
				dlg.Invoke(dlg.ShowMsg, new object[] {"正在分析服务器回应..."});
				new DefaultParam();
			
				
                XmlDocument xmlMessage = new XmlDocument();
				if ((httpDS.strData != null) && (httpDS.strData != ""))
				{
					xmlMessage.LoadXml(httpDS.strData);
				}
				else
				{
					dlg.Invoke(dlg.ShowMsg, new object[] {"控制平台异常，请联系九城集团客服。"});
					if(!bAutoDownload)
					{
						dlg.Invoke(dlg.ButtonEnabled, new object[]{true});
					}
					return;
				}
				// The reply root is iDeclMsg; a type of ErrorResponse carries the text to show in
				// its ErrorDesc child.
				XmlNode xmlMessageNode = xmlMessage.SelectSingleNode("iDeclMsg");
				if (xmlMessageNode.Attributes["type"].Value.Equals("ErrorResponse"))
				{
					dlg.Invoke(dlg.ShowMsg, new object[] {xmlMessageNode.SelectSingleNode("ErrorDesc").InnerText});
					if(!bAutoDownload)
					{
						dlg.Invoke(dlg.ButtonEnabled, new object[]{true});
					}
					return;
				}
				
				
				// The needed files are the server's files compared with what is already in the
				// temp directory; the MyTmpDir helpers decide the result.
				ArrayList xmlMessageFileList = MyTmpDir.GetFileInfoFormXml(httpDS.strData); //xml中文件列表
				ArrayList localFilelist = MyTmpDir.GetFileInfoFormDir(DefaultParam.strTmpDir); //本地文件列表
				ArrayList aryNeedDownloadList = MyTmpDir.CompareFiles(xmlMessageFileList,localFilelist);  //下载列表
				
				try
				{
					// The preset list is appended only when the form was built for it, the switch
					// is on, and the URL does not contain the fixed host name; any exception here
					// is written to the console and the current list is kept.
					if(bIsDownloadNew)
					{
						if(GlobalFunc.getSwitchState("MODULE0","NewDownload",false))
						{
							if(this.strPostUrl.IndexOf("www.upgrade-center.example")<0)
							{
								aryNeedDownloadList = AddNeedNewDownLoad(aryNeedDownloadList);
							}
							
						}
					}
				}
				catch(Exception e)
				{
					Console.WriteLine(e.ToString());
				}
				
				//初始化ListView中的项目
				foreach(Object o in aryNeedDownloadList)
				{
					
					MyFileInfo myFileInfo = (MyFileInfo)o;
			
					ListViewItem item = new ListViewItem();
					item.Text = myFileInfo.GetFileName();
					item.SubItems.Add(myFileInfo.Length.ToString());
					item.SubItems.Add(myFileInfo.GetPercent());
					// Icon 2 marks a finished file and icon 0 an untouched one; any other
					// percentage keeps the default icon until _OnRead sets 1.
					if(item.SubItems[2].Text.Equals("100%")) item.ImageIndex=2;
					if(item.SubItems[2].Text.Equals("0%")) item.ImageIndex=0;
					item.Tag = o;
					dlg.Invoke(new MethodInvoker(delegate { lvDownFile.Items.Add(item); }));
				}
					
				dlg.Invoke(dlg.ShowMsg, new object[] {"准备下载..."});
				// The viewer is set before BeginInvoke so the controller can report back from its
				// first step. Byte totals are copied from the controller, and the progress bar
				// counts files, not bytes.
				ProcessControler p = new ProcessControler(aryNeedDownloadList);
				
				StartSyncSqrDelegate d = new StartSyncSqrDelegate(p.Start);
				
				p.viewr = this;
				this.TotalSize = p.ltotalSize;
				this.ReadSize = p.lDownloadSize;
				dlg.Invoke(new MethodInvoker(delegate { pgsBar.Maximum = aryNeedDownloadList.Count; pgsBar.Value = 0; }));
				// Start(1) runs asynchronously through the delegate, so this thread ends while the
				// download goes on.
				d.BeginInvoke(1,null,null);
			}	
				
		}

		/// <summary>
		/// Lists installed modules: subdirectories of the current directory whose name starts with
		/// MODULE (any case), has no dot, is longer than six characters (MODULE0 qualifies, MODULE
		/// does not) and holds a Version.ini file.
		/// </summary>
		private static java.util.Vector getModuleList()
		{
			module0.ClsLicense license = new module0.ClsLicense();
			license.load();
			java.util.Vector vectMyLicene = license.vectModule;

			java.util.Vector vectModule = new java.util.Vector();		//模块列表

			java.lang.StringBuffer sbTmp = new java.lang.StringBuffer(255);
			string strDirTemp = module0.GlobalParam.getCurrentDir() + @"\";
			java.io.File fileTemp = new java.io.File(strDirTemp);
			string[] strarrDir = fileTemp.list();
			if(strarrDir == null) return vectModule;

			for(int i=0;i<strarrDir.Length;i++)
			{
				string strDirName = strarrDir[i].Trim();
				if(!strDirName.ToUpper().StartsWith("MODULE")) continue;		//如果找不到
				if(strDirName.IndexOf(".")>=0) continue;
				if(strDirName.Length<=6) continue;
				java.io.File DirFile = new java.io.File(strDirTemp+strDirName);
				if(!DirFile.isDirectory()) continue;
                module0.ModuleInfoStruct moduleLS = new module0.ModuleInfoStruct();
				moduleLS.ModuleDir = strDirName;
				// Name and kind are read from MainFrame.ini and the version from Version.ini.
				string strFName = strDirTemp + moduleLS.ModuleDir + @"\MainFrame.ini";
				string strVName = strDirTemp + moduleLS.ModuleDir + @"\Version.ini";
				if(!new java.io.File(strVName).exists()) continue;
				moduleLS.ModuleID = moduleLS.ModuleDir;
				Kernel32.GetPrivateProfileString("ModuleInfo", "ModuleName","",sbTmp,255,strFName);
				moduleLS.ModuleName = sbTmp.ToString();
				Kernel32.GetPrivateProfileString("ModuleInfo", "ModuleKind","",sbTmp,255,strFName);
				moduleLS.ModuleKind = sbTmp.ToString();
				moduleLS.ModuleRight="";
				// A missing version key reads as 001.00.000, so only a key that is present but
				// empty drops the module.
				Kernel32.GetPrivateProfileString("ModuleInfo", "ModuleVersion","001.00.000",sbTmp,255,strVName);
				moduleLS.ModuleVersion = sbTmp.ToString();	
				if (moduleLS.ModuleVersion.Equals(""))
				{
                    
					continue;
				}
                moduleLS.FrameStartup = false;
				vectModule.addElement(moduleLS);
			}
			return vectModule;

		}


		/***************************************************************
		*        功int:  MakePostData();
		*        传int:  strtype 类型标识符
		*        回int:  报文building好的string
		*        详述:   post数据入口
		***************************************************************/
		public static string MakePostData(string strType)
		{
			module0.GlobalParam.loadLicense();
			java.util.Vector vectModuList = new java.util.Vector();
			java.util.Vector vectLocal = getModuleList();
			int iForNum = vectLocal.size();
			for (int i=0; i<iForNum; i++)
			{
				module0.ModuleInfoStruct moduleLS = (module0.ModuleInfoStruct)vectLocal.elementAt(i);
                module0.ModuleInfoStruct moduleLS2 =
					new module0.ModuleInfoStruct();
				moduleLS2.ModuleID = moduleLS.ModuleID;
				moduleLS2.ModuleVersion = moduleLS.ModuleVersion;
				vectModuList.addElement(moduleLS2);
			}
			return getUpgradeData(vectModuList,strType);
		}
		public static string MakePostData() 
		{
			return MakePostData("");
		}


		/***************************************************************
		*        功int:  getUpraderData
		*        传int:  strType 消息类型
		*                vectModuleList 需要升级的模块列表
		*        回int:  报文building好的string
		*        详述:   报文构建函
		***************************************************************/
		public static string getUpgradeData(java.util.Vector vectModule, string strType) 
		{
			string strCorpCode="";	//企业编码
			string strHardwareNo="";
			string strModuleData="";							//模块的请求列
			string strData="";									//数据包
			string strMesType = "UpgradeRequest";				//报文消息类型
			//如果类型不为空
			if(!strType.Equals("")) 
			{
				strMesType = strType;
			}
			string strSoftWareNo = GlobalParam.GetSoftWareNo();
			string subProductCode = "IDECL2010";

			//企业编码
			if (GlobalParam.getLicense() != null)
			{
				strCorpCode = GlobalParam.getLicense().strCorpCode;		//企业代号
			}
			strHardwareNo=GlobalParam.getHardwareSerialNo();			//序列号增强

			int iForNum = vectModule.size();						//循环次数
			for(int i=0; i<iForNum; i++)
			{
                module0.ModuleInfoStruct moduleLS =
                    (module0.ModuleInfoStruct)vectModule.elementAt(i);
				string strModuleID = moduleLS.ModuleID;				//模块名称
				if (strModuleID == null)
				{
					strModuleID = "";
				}
				// Modules with a null or empty ID are left out, while a null version is sent as
				// empty.
				if(strModuleID.Equals(""))
					continue;
				string strModuleVersion = moduleLS.ModuleVersion;	//模块版本
				if (strModuleVersion == null)
				{
					strModuleVersion = "";
				}
				//组模块部分
				string strOneMData = 
					"<ModuleInfo>"
					+ "<ModuleID>" + strModuleID + "</ModuleID>"
					+ "<ModuleVersion>" + strModuleVersion + "</ModuleVersion>"
					+ "<subProductCode>" + subProductCode + "</subProductCode>"
					+ "</ModuleInfo>";
				strModuleData += strOneMData;
			}

			//如果没有得到企业编码
			if(strCorpCode.Equals(""))
			{
				return "";
			}

			//组包体
			strData += "<?xml version=\"1.0\" encoding=\"gb2312\"?>";
			strData += "<iDeclMsg version=\"1.0\" type=\"" + strMesType + "\">";
			strData += "<CorpCode>" + strCorpCode + "</CorpCode>";
			strData += "<softwareNo>" + GlobalParam.GetSoftWareNo() + "</softwareNo>";
			strData += "<HardwareSerialNo>" + strHardwareNo + "</HardwareSerialNo>";
			strData += strModuleData;
			strData += "</iDeclMsg>";
			return strData;
		}


		//-------------------_OnConnecting-----------------------------------------
		public void _OnConnecting( Object Sender )
		{
			ShowMsg("正在向服务器请求文件..."+((DownLoadInfo) Sender).strFileName);
		}

		public void _OnConnected(Object Sender)
		{
			ShowMsg("连接成功");
		}

		public void _OnDisConnected(Object Sender)
		{
			ShowMsg("已经断开与服务器的连接");
		}

		/// <summary>
		/// Adds the chunk size to the running total, then refreshes the row whose Tag file name
		/// matches the sender. Size and percentage come from that row's MyFileInfo, and icon 1
		/// marks the file as in progress.
		/// </summary>
		public void _OnRead(Object Sender, int BytesCount)
		{
			ReadSize+=BytesCount;
			ShowMsg("已下载完成"+ReadSize.ToString());
			
			for (int i = 0; i<lvDownFile.Items.Count ; i++){
				
				if (((MyFileInfo)lvDownFile.Items[i].Tag).strFileName.Equals(((DownLoadInfo) Sender).strFileName))
				{
					lvDownFile.Items[i].SubItems[1].Text = ((MyFileInfo)lvDownFile.Items[i].Tag).Length.ToString();
					lvDownFile.Items[i].SubItems[2].Text = ((MyFileInfo)lvDownFile.Items[i].Tag).GetPercent();
					lvDownFile.Items[i].ImageIndex=1;
				}
			}
		}

		/// <summary>
		/// Marks the matching row complete and advances the progress bar by one file, which matches
		/// the Maximum set to the file count in InitData.
		/// </summary>
		public void _OnReadFinished(Object Sender)
		{
			for (int i = 0; i<lvDownFile.Items.Count ; i++){
				
				if (((MyFileInfo)lvDownFile.Items[i].Tag).strFileName.Equals(((DownLoadInfo) Sender).strFileName))
				{
					lvDownFile.Items[i].SubItems[2].Text = "100%";
					lvDownFile.Items[i].ImageIndex=2;
					pgsBar.Value = pgsBar.Value + 1;
				}
			}

		}

		/// <summary>
		/// Shows the error in the row with icon 3; the flag then stops _OnFinish from starting
		/// extraction.
		/// </summary>
		public void _OnError(Object Sender, string ErrorDesc)
		{
			for (int i = 0; i<lvDownFile.Items.Count ; i++){
				
				if (((MyFileInfo)lvDownFile.Items[i].Tag).strFileName.Equals(((DownLoadInfo) Sender).strFileName))
				{
					lvDownFile.Items[i].SubItems[2].Text = "错误:"+ErrorDesc;
					lvDownFile.Items[i].ImageIndex=3;
				}
			}
			bHasErrors = true;
		}

		public void _OnStarting()
		{
			button1.Enabled = false;
			ShowMsg("正在启动下载任务管理器");
		}
		/// <summary>
		/// Called with the download result and later again by OperatFile. For example, b=false
		/// before extraction enables Close and shows the download error. b=true with no errors
		/// starts OperatFile, which sets bUnZipped, so its own Finish call only enables Close and
		/// shows the extraction error if bHasErrors is set.
		/// </summary>
		public void _OnFinish( bool b)
		{
			if (!(b || bUnZipped))
			{
				button1.Enabled = true;
				ShowMsg("下载过程中出现了错误，请重新执行系统升级程序！");
			}
			else
			{
					
				if (bUnZipped)
				{						
					button1.Enabled = true;
				}

				if (bHasErrors)
				{
					ShowMsg("解压缩过程中出现错误，请重新执行系统升级程序！");

				}
								
				if (!(bHasErrors || bUnZipped))
				{		
                    Thread t = new Thread(new ThreadStart(this.OperatFile));
                    t.Start();
					
				}
			}
		}
		/// <summary>
		/// Enabling also shows the form unless it is hidden; disabling never hides it.
		/// </summary>
		public void _ButtonEnabled(bool b)
		{
			if(b)
			{
				if(!bIsHide)
				{
					Show();
				}
			}
			button1.Enabled = b;	//关闭按钮
		}

        /// <summary>
        /// Runs on its own thread after a clean download. It extracts the files listed in the view
        /// in order, stops at the first missing or failing archive, and counts how many were
        /// extracted.
        /// </summary>
        public void OperatFile()
        {
            bUnZipped = true;
            int iCount = 0;
            for (int i = 0; i < lvDownFile.Items.Count; i++)
            {
                string selectedFile = ((MyFileInfo)lvDownFile.Items[i].Tag).strFileName;
                if (System.IO.File.Exists(selectedFile))
                {
                    iCount++;
                    bHasErrors = !CopyFiles(selectedFile,DefaultParam.strUpgradeDir);
                    if (!bHasErrors) continue;
                    else break;
                }
                else
                {
                    bHasErrors = true;
                    break;
                }
            }
            #region 带替换桌面快捷方式
            // Zero extracted files with no errors means nothing was needed, which is reported as
            // already up to date.
            if (!bHasErrors)
            {
                if (iCount > 0)
                {//判断是否存在更新 文件
                    // When the package includes the updater, desktop shortcuts that point to any
                    // of the four launchers under the startup path are repointed to it. The
                    // comparison ignores case, and a shortcut that cannot be read is skipped.
                    if (System.IO.File.Exists(GlobalParam.getCurrentDir() + @"\~upgrade\QportUpdate.exe"))
                    {
                        string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(desktopPath);
                        bool ificon = false;
                        System.IO.FileInfo[] lnkFile = dir.GetFiles("*.lnk");
                        for (int j = 0; j < lnkFile.Length; j++)
                        {
                            System.IO.FileInfo fi = lnkFile[j];
                            try
                            {
                                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                                IWshRuntimeLibrary.IWshShortcut sc = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(fi.FullName);
                                string urlPath = sc.TargetPath.ToUpper();
                                string path1 = System.Windows.Forms.Application.StartupPath.ToUpper() + @"\IDECL.EXE";
                                string path2 = System.Windows.Forms.Application.StartupPath.ToUpper() + @"\LOAD.EXE";
                                string path3 = System.Windows.Forms.Application.StartupPath.ToUpper() + @"\IDECLLOADER.EXE";
                                string path4 = System.Windows.Forms.Application.StartupPath.ToUpper() + @"\LOADER.EXE";
                                if(urlPath.Equals(path1)|| urlPath.Equals(path2)|| urlPath.Equals(path3) || urlPath.Equals(path4))
                                {
                                    ificon = true;
                                    sc.TargetPath = module0.GlobalParam.getCurrentDir() + @"\~upgrade\QportUpdate.exe";
                                    sc.Save();
                                }
                            }
                            catch (Exception e)
                            {
                                e.ToString();
                            }

                        }

                        // Builds an All Users desktop path from the current user's desktop path; a
                        // failure leaves it empty, and that pass is skipped, as it is when the
                        // directory does not exist.
                        string AllUsersDesktop = "";
                        try
                        {
                            int index = desktopPath.LastIndexOf("\\");
                            AllUsersDesktop = desktopPath.Substring(0, index);
                            index = AllUsersDesktop.LastIndexOf("\\");
                            AllUsersDesktop = desktopPath.Substring(0, index) + "\\All Users\\桌面";
                        }
                        catch (Exception e)
                        {
                            e.ToString();
                        }

                        System.IO.DirectoryInfo dir2 = AllUsersDesktop.Equals("") ? null : new System.IO.DirectoryInfo(AllUsersDesktop);
                        System.IO.FileInfo[] AllUsersLnk = dir2 != null && dir2.Exists ? dir2.GetFiles("*.lnk") : new System.IO.FileInfo[0];
                        for (int j = 0; j < AllUsersLnk.Length; j++)
                        {
                            System.IO.FileInfo fi = AllUsersLnk[j];
                            try
                            {
                                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                                IWshRuntimeLibrary.IWshShortcut sc = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(fi.FullName);
                                string urlPath = sc.TargetPath.ToUpper();
                                string path1 = System.Windows.Forms.Application.StartupPath.ToUpper() + @"\IDECL.EXE";
                                string path2 = System.Windows.Forms.Application.StartupPath.ToUpper() + @"\LOAD.EXE";
                                string path3 = System.Windows.Forms.Application.StartupPath.ToUpper() + @"\IDECLLOADER.EXE";
                                string path4 = System.Windows.Forms.Application.StartupPath.ToUpper() + @"\LOADER.EXE";
                                if (urlPath.Equals(path1) || urlPath.Equals(path2) || urlPath.Equals(path3) || urlPath.Equals(path4))
                                {
                                    ificon = true;
                                    sc.TargetPath = module0.GlobalParam.getCurrentDir() + @"\~upgrade\QportUpdate.exe";
                                    sc.Save();
                                }
                            }
                            catch (Exception e)
                            {
                                e.ToString();
                            }

                        }
                        // If no existing shortcut was repointed, a new one pointing to the updater
                        // is created on the user's desktop.
                        if (!ificon)
                        {
                            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                            string linkURL = desktopPath + @"\网连速报.lnk";
                            IWshRuntimeLibrary.IWshShortcut sc = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(linkURL);
                            sc.TargetPath = module0.GlobalParam.getCurrentDir() + @"\~upgrade\QportUpdate.exe";
                            sc.Save();
                        }
                    }
                    // Copies the saved server reply into the upgrade directory as rspsucc.xml,
                    // overwriting any earlier copy.
                    System.IO.File.Copy(DefaultParam.strTmpDir + @"\rsptemp.xml", DefaultParam.strUpgradeDir + @"\rspsucc.xml", true);
                    dlg.Invoke(dlg.ShowMsg, new object[] { "更新文件已经就绪，请重启动！" });
                    if (!bAutoDownload)
                        dlg.Invoke(new MethodInvoker(base.Show));
                    bIsUpdate = true;
                }
                else
                {
                    dlg.Invoke(dlg.ShowMsg, new object[] { "您当前运行的软件已经是最新版本，暂时无需升级。" });
                }
                if (!this.bAutoDownload)
                    dlg.Invoke(dlg.Finish, new object[] { true });

            }
            else
            {
                dlg.Invoke(dlg.Finish, new object[] { false });
            }
            #endregion
        }
       
		/// <summary>
		/// Sets bIsClose, closes the form, and once OperatFile has staged an update, restarts the
		/// application and ends the process.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			this.bIsClose = true;
			Close();
			if(this.bIsUpdate)
			{
				GlobalFunc.ReStart();
				System.Environment.Exit(System.Environment.ExitCode);
			}
		}


		/// <summary>
		/// Unpacks one zip into strPath. It returns true only after every entry is written and
		/// false on open failure, on any exception, or on an entry whose path falls outside
		/// strPath.
		/// </summary>
		public bool CopyFiles(string strZipFile,string strPath) 
		{
			bool bRet = false;
			
            ZipInputStream s;
			try 
			{
				try
				{					
					s = new ZipInputStream(System.IO.File.OpenRead(strZipFile));
				}
				catch(System.Exception ex)
				{
					module0.log.LogHandler.Instance().LogException(ex);
					return false;
				}

				if(!System.IO.Directory.Exists(strPath))
				{
					System.IO.Directory.CreateDirectory(strPath);
				}

				System.IO.FileStream streamWriter = null;
				try
				{
					ZipEntry theEntry;
					string strBaseFull = System.IO.Path.GetFullPath(strPath).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
					while ((theEntry = s.GetNextEntry()) != null) 
					{
						string strFileName = System.IO.Path.GetFileName(theEntry.Name);

						string strTemAr;

						// Entries already under IDECL2010 (any case), or without a folder part, go
						// directly under strPath. Others are placed under iDecl2010: bin/a.dll
						// becomes strPath\iDecl2010\bin\a.dll, and readme.txt becomes
						// strPath\readme.txt.
						if(theEntry.Name.ToUpper().StartsWith("IDECL2010") || theEntry.Name.IndexOf("/")<0)
						{
							strTemAr = strPath + "\\" + theEntry.Name ;
						}
						else
						{
							strTemAr = strPath + "\\iDecl2010\\" + theEntry.Name;
						}
								
						dlg.Invoke(dlg.ShowMsg, new object[] {"正在释放文件:"+theEntry.Name});
								
						strTemAr = strTemAr.Replace(@"/", @"\");
						// The resolved target must start with the resolved base plus a separator,
						// so an entry such as ../x.dll stops the whole archive with false.
						string strTargetFull = System.IO.Path.GetFullPath(strTemAr);
						if(!strTargetFull.StartsWith(strBaseFull, StringComparison.OrdinalIgnoreCase))
						{
							s.Close();
							return false;
						}
						int theChar = strTemAr.LastIndexOf(@"\");
						if(theChar <= 0)
						{
							return false;
						}
											
						string theDir = strTemAr.Substring(0,theChar);
								
						if(theDir == null)
						{
							return false;
						}
						// An entry with no file name is a directory and is only created; for files
						// the parent directory is created first.
						if(strFileName.Equals(""))
						{
							System.IO.Directory.CreateDirectory(strTemAr);
						}
						else
						{
							System.IO.Directory.CreateDirectory(theDir);
						}
								
						if (strFileName != String.Empty) 
						{						
							streamWriter = 
								System.IO.File.Create(strTemAr);

							// Copies in 2048-byte chunks until Read returns 0, which ends the
							// current entry.
							int size = 2048;
							byte[] data = new byte[2048];
							while (true) 
							{
								size = s.Read(data, 0, data.Length);
								if (size > 0) 
								{
									streamWriter.Write(data, 0, size);
								} 
								else 
								{
									break;
								}
							}
							streamWriter.Close();
						}
					}
				}
				catch(System.Exception ex)
				{
					module0.log.LogHandler.Instance().LogException(ex);
					if(streamWriter != null) streamWriter.Close();
					s.Close();
					return false;
				}
	            s.Close();
				bRet = true;
			}
			catch(System.Exception ex)
			{
				module0.log.LogHandler.Instance().LogException(ex);
				dlg.Invoke(dlg.ShowMsg, new object[] {"释放文件失败:"+strZipFile});
				return false;
			}
			
			return bRet;
		}

		public void _ShowMsg(string msg) 
		{
			lbMsg.Text = msg;
		}
		
		public void ShowPosition(long i) 
		{
		}


		/// <summary>
		/// Disables the timer so each start triggers exactly one run, and keeps the network and XML
		/// work off the UI thread.
		/// </summary>
		public void timer1_Tick(object sender, System.EventArgs e)
		{
			timer1.Enabled = false;
			Thread thread =new Thread(new ThreadStart(InitData));
			thread.Start();				
		}

		/// <summary>
		/// Shows the version description of the selected file's MyFileInfo.
		/// </summary>
		private void lvDownFile_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(lvDownFile.SelectedItems.Count > 0)
			{
				lbDesc.Text = ((MyFileInfo)lvDownFile.SelectedItems[0].Tag).ModuleVersion_desc;
			}

		}
		
		/// <summary>
		/// Hides only in normal mode; in check-in mode the window stays on screen.
		/// </summary>
		private void bt_Hid_Click(object sender, System.EventArgs e)
		{
			if(this.strDeclCheckUrl.Equals(""))
			{
				this.Hide();
				this.bIsHide = true;
			}
		}

		private void DlgDownLoad_Leave(object sender, System.EventArgs e)
		{
			if(this.strDeclCheckUrl.Equals(""))
			{
				this.Hide();
				this.bIsHide = true;
			}
		}

		/// <summary>
		/// Losing focus hides the window in the same way as the Hide button.
		/// </summary>
		private void DlgDownLoad_Deactivate(object sender, System.EventArgs e)
		{
			if(this.strDeclCheckUrl.Equals(""))
			{
				this.Hide();
				this.bIsHide = true;
			}
		}

		/// <summary>
		/// Appends each preset file after ReadPoint and returns the same list it was given.
		/// </summary>
		private ArrayList AddNeedNewDownLoad(ArrayList downlist)
		{

			for(int i = 0;i<aryNewDownloadList.Count;i++)
			{
				MyFileInfo info = (MyFileInfo)aryNewDownloadList[i];
				info.ReadPoint();
				downlist.Add(info);
			}
			return downlist;
		}
		

		/// <summary>
		/// Sends a DownloadRequest to the new-download URL, then adds files for licensed modules
		/// that are not installed. For example, a module whose license status is "1", with no local
		/// folder and listed by the server with a version, is appended. It returns null for an
		/// empty URL, a failed post, an error reply, an empty server list or any exception.
		/// </summary>
		public ArrayList IsNeedNewDownLoad(ArrayList downloadList)
		{
			try
			{
				this.strPostUrl = module0.GlobalParam.strNewUprUrl;
				string strPostData = MakePostData("DownloadRequest");
				module0.HttpDataStruct httpDS = null;
				if(!this.strPostUrl.Equals(""))
				{
					httpDS = module0.HttpConnection.postData(strPostUrl, strPostData, null);
					if (httpDS.nResult != 0)
					{
						dlg.Invoke(dlg.ShowMsg, new object[] {"与产品平台通讯时出错,请检查网络状况!"});					
						return null;
					}
				}
				else
				{
					return null;
				}
			

			
				XmlDocument xmlMessage = new XmlDocument();
				xmlMessage.LoadXml(httpDS.strData);
			
				XmlNode xmlMessageNode = xmlMessage.SelectSingleNode("iDeclMsg");
				if (xmlMessageNode.Attributes["type"].Value.Equals("ErrorResponse"))
				{
					dlg.Invoke(dlg.ShowMsg, new object[] {"与产品平台通讯时发生异常!"});
					return null;
				}
				ArrayList xmlMessageFileList = MyTmpDir.GetFileInfoFormXml(httpDS.strData,"DownloadResponse"); //xml中文件列表
				
				java.util.Vector vectLocal = getModuleList();
				module0.ClsLicense license2 = new module0.ClsLicense();
				license2.load();
				java.util.Vector vectMyLicene = license2.vectModule;
				if(xmlMessageFileList.Count>0)
				{
					for(int i=0;i<vectMyLicene.size();i++)
					{
						module0.ClsModuleStatus moduleLicene = (module0.ClsModuleStatus) vectMyLicene.elementAt(i);
						if(moduleLicene.strModuleStatus.Equals("1"))
						{
							bool bShow = false;
							for (int j = 0; j < vectLocal.size(); j++)
							{
								module0.ModuleInfoStruct moduleLs = (module0.ModuleInfoStruct) vectLocal.elementAt(j);
								if (moduleLs.ModuleID.Equals(moduleLicene.strModuleID)) {
									bShow = true;
									break;
								}
							}
							if(!bShow)
							{
								for(int j=0;j<xmlMessageFileList.Count;j++)
								{
									MyFileInfo info = (MyFileInfo)xmlMessageFileList[j];
									if(!info.ModuleVersion.Equals(""))
									{
										// Only the first matching server file with a non-empty
										// version is added for each module.
										if(moduleLicene.strModuleID.Equals(info.ModuleID))
										{
											info.ReadPoint();
											downloadList.Add(info);
											break;
										}
									}
								}
							}
						}
					}
					return downloadList;
				}
				else
				{
					return null;
				}
			}
			catch(Exception)
			{
				return null;
			}

		}

		/// <summary>
		/// Matches ProcessControler.Start so InitData can run it asynchronously with BeginInvoke.
		/// </summary>
		private delegate int StartSyncSqrDelegate(int i);

	}
}
