/*
 * Shows the wizard's row of Back, Next, Finish and Cancel buttons under a two-line separator, all
 * starting disabled. Owners turn each button on or off and show or hide it through the Enable and
 * Visible properties, and each click is re-raised as a matching event with this control as sender.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace RennoVia.Controls.Wizard
{
	internal class ButtonControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button buttonBack;
		/// <summary>
		/// Finish and Next share the point (310, 11), so they overlap when both are visible;
		/// VisibleNext and VisibleFinish pick which one shows.
		/// </summary>
		private System.Windows.Forms.Button buttonFinish;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonNext;

		public ButtonControl()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonBack = new System.Windows.Forms.Button();
			this.buttonFinish = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonBack
			// 
			this.buttonBack.Enabled = false;
			this.buttonBack.Location = new System.Drawing.Point(235, 11);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.TabIndex = 0;
			this.buttonBack.Text = "< &Back";
			this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
			// 
			// buttonFinish
			// 
			this.buttonFinish.Enabled = false;
			this.buttonFinish.Location = new System.Drawing.Point(310, 11);
			this.buttonFinish.Name = "buttonFinish";
			this.buttonFinish.TabIndex = 1;
			this.buttonFinish.Text = "&Finish";
			this.buttonFinish.Click += new System.EventHandler(this.buttonFinish_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Enabled = false;
			this.buttonCancel.Location = new System.Drawing.Point(400, 11);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.Enabled = false;
			this.buttonNext.Location = new System.Drawing.Point(310, 11);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.TabIndex = 3;
			this.buttonNext.Text = "&Next >";
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// ButtonControl
			// 
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonFinish);
			this.Controls.Add(this.buttonBack);
			this.Name = "ButtonControl";
			this.Size = new System.Drawing.Size(490, 47);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ButtonControl_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		private void ButtonControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// A ControlDark line at y 0 and an ActiveCaptionText line at y 1 span the full width,
			// giving an etched edge along the top.
			e.Graphics.DrawLine(new Pen(SystemColors.ControlDark), 0, 0, this.Size.Width, 0);
			e.Graphics.DrawLine(new Pen(SystemColors.ActiveCaptionText), 0, 1, this.Size.Width, 1);
		}

		public bool VisibleFinish
		{
			get
			{
				return this.buttonFinish.Visible;
			}
			set
			{
				this.buttonFinish.Visible = value; 
			}
		}

		public bool VisibleNext
		{
			get
			{
				return this.buttonNext.Visible;
			}
			set
			{
				this.buttonNext.Visible = value; 
			}
		}

		public bool VisibleBack
		{
			get
			{
				return this.buttonBack.Visible;
			}
			set
			{
				this.buttonBack.Visible = value; 
			}
		}

		public bool VisibleCancel
		{
			get
			{
				return this.buttonCancel.Visible;
			}
			set
			{
				this.buttonCancel.Visible = value; 
			}
		}

		public bool EnableFinish
		{
			get
			{
				return this.buttonFinish.Enabled;
			}
			set
			{
				this.buttonFinish.Enabled = value; 
			}
		}

		public bool EnableNext
		{
			get
			{
				return this.buttonNext.Enabled;
			}
			set
			{
				this.buttonNext.Enabled = value; 
			}
		}

		public bool EnableBack
		{
			get
			{
				return this.buttonBack.Enabled;
			}
			set
			{
				this.buttonBack.Enabled = value; 
			}
		}

		public bool EnableCancel
		{
			get
			{
				return this.buttonCancel.Enabled;
			}
			set
			{
				this.buttonCancel.Enabled = value; 
			}
		}

		#region Events
		/// <summary>
		/// Each is raised only from the matching button's Click, so nothing fires while that button
		/// is disabled.
		/// </summary>
		public event EventHandler NextClick;
		public event EventHandler BackClick;
		public event EventHandler FinishClick;
		public event EventHandler CancelClick;
		#endregion	

		#region Event handlers
		/// <summary>
		/// The sender passed on is this control, not the inner button; with no subscriber the click
		/// is dropped. The other three handlers work the same way.
		/// </summary>
		private void buttonBack_Click(object sender, System.EventArgs e)
		{
			if (BackClick != null)
				BackClick(this, e);
		}

		private void buttonNext_Click(object sender, System.EventArgs e)
		{
			if (NextClick != null)
				NextClick(this, e);
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			if (CancelClick != null)
				CancelClick(this, e);
		}

		private void buttonFinish_Click(object sender, System.EventArgs e)
		{
			if (FinishClick != null)
				FinishClick(this, e);
		}


		#endregion
	}
}
