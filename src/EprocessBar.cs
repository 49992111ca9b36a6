/*
 * A user control that pairs a progress bar with a label showing the estimated time left. Setting
 * Value updates the bar and raises OnUserRefresh, which the constructor wires to DisplayLeaveTime.
 * That method derives an average speed from Value and the time since StartTime, then writes the
 * estimate into LB_Leave_Time.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NTDownload
{
	public class EProcessBar : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ProgressBar progressBar1;
		/// <summary>
		/// Start of the timing window; it is reset whenever Value is set to 0, so a run should
		/// begin by setting Value to 0.
		/// </summary>
		System.DateTime StartTime = DateTime.Now;
		private event UserRefresh OnUserRefresh;
		public System.Windows.Forms.Label LB_Leave_Time;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;
        public int Value
		{
			get
			{
				return progressBar1.Value;
			}
			set 
			{
				// ProgressBar rejects values outside Minimum..Maximum, so set Maximum before
				// Value.
				progressBar1.Value = value;
				if(OnUserRefresh != null)
				{
					OnUserRefresh();
				}
			}
		}
		public int Maximum
		{
			get
			{
				return progressBar1.Maximum;
			}
			set 
			{
				progressBar1.Maximum = value;
			}
		}
		public int Minimum
		{
			get
			{
				return progressBar1.Minimum;
			}
			set 
			{
				progressBar1.Minimum = value;
			}
		}
		public EProcessBar()
		{
			// 该调用是 Windows.Forms 窗体设计器所必需的。
			InitializeComponent();
			OnUserRefresh +=new UserRefresh(DisplayLeaveTime);
		}
		private void DisplayLeaveTime()
		{
			if(progressBar1.Value == 0)
			{
				StartTime = System.DateTime.Now;
				return;
			}
			System.TimeSpan  ts = System.DateTime.Now - StartTime;
			// Average units per second since StartTime; e.g. Value 50 after 10 s gives 5, and with
			// Maximum 200 the time left is 150 / 5 = 30 s.
			double dSpeed = progressBar1.Value*1.0/ts.TotalSeconds;
			if(dSpeed == 0)
				return;
			double dTemp = ((progressBar1.Maximum - progressBar1.Value)/dSpeed);
			long lTime = long.Parse(dTemp.ToString("0"));
			if(lTime < 60)
			{
				long S = lTime;
				LB_Leave_Time.Text = "剩余" + S.ToString() + "秒";
			}
			// The blocks run in order and each larger threshold overwrites the text, e.g. 3725 s
			// ends as 1 hour, 2 minutes, 5 seconds.
			if(lTime >= 60)
			{
				long M = lTime / 60;
				long S = lTime - 60 * M;
				LB_Leave_Time.Text = "剩余" + M.ToString() + "分" + S.ToString() + "秒";
			}
			if(lTime >= 3600)
			{
				long H = lTime / 3600;
				long M = (lTime - H*3600) / 60;
				long S = lTime -  60*M - H*3600;
				LB_Leave_Time.Text = "剩余" + H.ToString() + "小时" + M.ToString()+ "分" + S.ToString() + "秒";
			}
			if(lTime >= 3600*24)
			{
				long J = lTime / (3600*24);
				long H = (lTime - J*3600*24) / 3600;
				long M = (lTime - H*3600 - J*3600*24) / 60;
				long S = lTime -  60*M - H*3600 - J*3600*24;
				LB_Leave_Time.Text = "剩余" + J.ToString() + "天" + H.ToString() + "小时" + M.ToString()+ "分" + S.ToString() + "秒";
			}
			progressBar1.Refresh();
			LB_Leave_Time.Refresh();
		}
		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region 组件设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.LB_Leave_Time = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(288, 40);
			this.progressBar1.TabIndex = 0;
			// 
			// LB_Leave_Time
			// 
			this.LB_Leave_Time.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.LB_Leave_Time.Location = new System.Drawing.Point(0, 48);
			this.LB_Leave_Time.Name = "LB_Leave_Time";
			this.LB_Leave_Time.Size = new System.Drawing.Size(288, 16);
			this.LB_Leave_Time.TabIndex = 1;
			// 
			// EProcessBar
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.LB_Leave_Time,
																		  this.progressBar1});
			this.Name = "EProcessBar";
			this.Size = new System.Drawing.Size(288, 64);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
