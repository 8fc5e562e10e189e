using System.Drawing;
using System.Windows.Forms;

namespace RennoVia.Controls.Wizard
{
	/// <summary>
	/// Left picture of a WizardPage
	/// </summary>
	internal class Watermark : UserControl
	{		
		#region Constructor
		public Watermark()
		{			
			InitializeComponent();			
		}
		#endregion

		#region Internals Methods
		/// <summary>
		/// Background fills the control; the symbol is added first, which puts it in front of the
		/// background in z-order.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBoxBackground = new PictureBox();
			this.pictureBoxSymbol = new PictureBox();
			this.SuspendLayout();
			// 
			// pictureBoxBackground
			// 
			this.pictureBoxBackground.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBoxBackground.Location = new Point(0, 0);
			this.pictureBoxBackground.Name = "pictureBoxBackground";
			this.pictureBoxBackground.Size = new Size(184, 360);
			this.pictureBoxBackground.TabIndex = 0;
			this.pictureBoxBackground.TabStop = false;
			// 
			// pictureBoxSymbol
			// 
			this.pictureBoxSymbol.Location = new Point(32, 32);
			this.pictureBoxSymbol.Name = "pictureBoxSymbol";
			this.pictureBoxSymbol.Size = new Size(61, 61);
			this.pictureBoxSymbol.TabIndex = 1;
			this.pictureBoxSymbol.TabStop = false;
			this.pictureBoxSymbol.Visible = false;
			// 
			// Watermark
			// 
			this.Controls.Add(this.pictureBoxSymbol);
			this.Controls.Add(this.pictureBoxBackground);
			this.Name = "Watermark";
			this.Size = new System.Drawing.Size(184, 360);
			this.ResumeLayout(false);
		}
		#endregion

		#region Public Methods		
		
		/// <summary>
		/// Get or set the image at the left of the WizardPage
		/// </summary>
		public Image Image
		{
			get { return pictureBoxBackground.Image; }
			set { pictureBoxBackground.Image = value; }
		}

		/// <summary>
		/// Get or set the size mode of image couple with Image Property
		/// </summary>
		public PictureBoxSizeMode ImageSizeMode
		{
			get { return pictureBoxBackground.SizeMode; }
			set { pictureBoxBackground.SizeMode = value; }
		}

		/// <summary>
		/// Get or set the symbol image
		/// </summary>
		public Image Symbol
		{
			get { return pictureBoxSymbol.Image; }
			set
			{
				pictureBoxSymbol.Image = value;
				pictureBoxSymbol.Visible = value != null;
			}
		}
		#endregion

		private PictureBox pictureBoxBackground;
		private PictureBox pictureBoxSymbol;
	}

}
