/*
 * "Please wait" window that a label fills completely. It has no control box and no taskbar entry,
 * so the user cannot close it from its title bar; closing it is left to the code that shows it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChatExaminer.UI
{
	/// <summary>
	/// Modeless "please wait" box shown while a long change runs.
	/// </summary>
	public class Wait : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelWait;
		private System.ComponentModel.Container components = null;

		public Wait()
		{
			InitializeComponent();
		}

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
			this.labelWait = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelWait
			// 
			this.labelWait.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelWait.Name = "labelWait";
			this.labelWait.Text = "Please wait...";
			this.labelWait.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Wait
			// 
			this.ClientSize = new System.Drawing.Size(200, 60);
			this.ControlBox = false;
			this.Controls.Add(this.labelWait);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "Wait";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Chat Examiner";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
