using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RennoVia.Controls.Wizard
{
	/// <summary>
	/// Header is in this case the control in the top of all wizardPage
	/// </summary>
	internal class Header : UserControl
	{
		#region Constructors
		public Header()
		{
			InitializeComponent();
		}
		#endregion

		#region Internal Methods
		private void InitializeComponent()
		{
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelSubtitle = new System.Windows.Forms.Label();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.labelTitle.Location = new System.Drawing.Point(16, 12);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(392, 23);
			this.labelTitle.TabIndex = 0;
			// 
			// labelSubtitle
			// 
			this.labelSubtitle.Location = new System.Drawing.Point(34, 30);
			this.labelSubtitle.Name = "labelSubtitle";
			this.labelSubtitle.Size = new System.Drawing.Size(374, 30);
			this.labelSubtitle.TabIndex = 1;
			// 
			// pictureBox
			// 
			this.pictureBox.Location = new System.Drawing.Point(424, 8);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(56, 56);
			this.pictureBox.TabIndex = 2;
			this.pictureBox.TabStop = false;
			// 
			// Header
			// 
			this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.labelSubtitle);
			this.Controls.Add(this.labelTitle);
			this.Name = "Header";
			this.Size = new System.Drawing.Size(490, 67);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Header_Paint);
			this.ResumeLayout(false);
		}

		private void Header_Paint(object sender, PaintEventArgs e)
		{			
			// The line runs from (0, Height-2) to (Width, Height-2). For the 490x67 size that is a
			// horizontal line at y = 65.
			int sx = 0, ex = base.Size.Width, sy = base.Size.Height-2, ey = base.Size.Height-2;
			e.Graphics.DrawLine(SystemPens.ControlDark, sx, sy, ex, ey);		
		}

		#endregion

		#region Public Properties
		/// <summary>
		/// Get or set the title
		/// </summary>
		public string Title
		{
			get	{ return labelTitle.Text; }
			set { labelTitle.Text = value; }
		}

		/// <summary>
		/// Get or set the subtitle
		/// </summary>
		public string Subtitle
		{
			get	{ return labelSubtitle.Text; }
			set { labelSubtitle.Text = value; }
		}

		/// <summary>
		/// Get or set the icon
		/// </summary>
		public System.Drawing.Image Icon
		{
			get	{ return pictureBox.Image; }
			set { pictureBox.Image = value; }
		}

		#endregion

		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelSubtitle;
		private System.Windows.Forms.PictureBox pictureBox;
	}
}
