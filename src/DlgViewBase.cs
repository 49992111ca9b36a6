/*
 * Holds the callback delegates that a download reports through. GoDownLoad calls Viewer.Invoke
 * with Connecting, Connected, ReadData, ReadFinished and Error, so each delegate runs on the
 * form's UI thread rather than the download thread. The properties only store and return the
 * delegates. A caller or subclass assigns them, and each stays null until it is set.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NTDownload
{
	public class DlgViewBase : System.Windows.Forms.Form, INTDownLoadFileViewer, INTProcessControlerViwer
	{
        private OnConnecting _Connecting;
		private OnConnected _Connected;
		private OnDisConnected _DisConnected;
		private OnReadFinished _ReadFinished;
		private OnRead _ReadData;
		private OnError _Error;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DlgViewBase()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is true only on an explicit Dispose call, so the designer container is
			// released then and not from the finalizer.
			if( disposing )
			{
				if (components != null) 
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
            this.Size = new System.Drawing.Size(300,300);
            this.Text = "DlgViewBase";
		}
		#endregion

        public OnConnecting Connecting
        {
            get { return _Connecting; }
            set { _Connecting = value; }

        }
		public OnConnected Connected
		{
			set
			{
				_Connected = value;
			}
			get
			{
				return _Connected;
			}
		}
		public OnDisConnected DisConnected
		{
			set{ _DisConnected = value;}
			get{return _DisConnected;}
		}

		public OnReadFinished ReadFinished
		{
			set{ _ReadFinished = value;}
			get{return _ReadFinished;}
		}
		public OnRead ReadData
		{
			set{ _ReadData = value;}
			get{return _ReadData;}
		}
		public  OnError Error
		{
			set{ _Error = value;}
			get{return _Error;}
		}
		/// <summary>
		/// Starting and Finish are stored like the other delegates, but GoDownLoad does not invoke
		/// them.
		/// </summary>
		private OnStarting _Starting;
        public OnStarting Starting
		{
			set{_Starting = value;}
			get{return _Starting;}
		}
		private OnFinish _Finish;
        public OnFinish Finish
		{
			set{_Finish = value;}
			get{return _Finish;}
		}
	}
}
