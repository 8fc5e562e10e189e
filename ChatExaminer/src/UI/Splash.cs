/*
 * Start-up screen with no border and no taskbar entry that closes itself after a delay: Load
 * starts the timer, and its first Tick stops the timer and closes the form. SplashInterval reads
 * and writes the timer's interval, which is 2000 ms unless changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChatExaminer.UI
{
	/// <summary>
	/// The start-up screen; it closes itself SplashInterval milliseconds after it is shown.
	/// </summary>
	public class Splash : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Timer timerClose;
		private System.ComponentModel.IContainer components;

		public Splash()
		{
			InitializeComponent();
		}

		/// <summary>
		/// How long the screen stays, in milliseconds.
		/// </summary>
		public int SplashInterval
		{
			get { return timerClose.Interval; }
			set { timerClose.Interval = value; }
		}

		/// <summary>
		/// The timer was created with components as its container, so disposing components also
		/// disposes the timer.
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelTitle = new System.Windows.Forms.Label();
			this.timerClose = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Text = "Chat Examiner";
			this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// timerClose
			// 
			this.timerClose.Interval = 2000;
			this.timerClose.Tick += new System.EventHandler(this.timerClose_Tick);
			// 
			// Splash
			// 
			this.ClientSize = new System.Drawing.Size(360, 180);
			this.Controls.Add(this.labelTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Splash";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Chat Examiner";
			this.Load += new System.EventHandler(this.Splash_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void Splash_Load(object sender, System.EventArgs e)
		{
			timerClose.Start();
		}

		private void timerClose_Tick(object sender, System.EventArgs e)
		{
			// The timer is stopped first, so the screen closes on the first Tick and the timer
			// does not keep firing.
			timerClose.Stop();
			Close();
		}
	}
}
