/*
 * Opening page of the report wizard: a completion-style page with a bold welcome heading, a prompt
 * to click Next, and a stretched watermark image loaded from the resources. On entry it hides the
 * Back button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ChatExaminer.UI.ReportsComponent
{
	/// <summary>
	/// Summary description for PageWelcome.
	/// </summary>
	public class PageWelcome : RennoVia.Controls.Wizard.CompletionPage
	{
		#region local components
		private System.Windows.Forms.Label labelWelcome;
        private System.Windows.Forms.Label labelText;
		private System.ComponentModel.Container components = null;
		#endregion
		#region Constructor/Destructor
		public PageWelcome()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PageWelcome));
            this.labelWelcome = new System.Windows.Forms.Label();
            this.labelText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelWelcome
            // 
            this.labelWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.labelWelcome.Location = new System.Drawing.Point(176, 16);
            this.labelWelcome.Name = "labelWelcome";
            this.labelWelcome.Size = new System.Drawing.Size(272, 48);
            this.labelWelcome.TabIndex = 1;
            this.labelWelcome.Text = "Welcome to Zenvador\'s Chat Examiner Report Wizard";
            this.labelWelcome.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelText
            // 
            this.labelText.Location = new System.Drawing.Point(176, 80);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(304, 224);
            this.labelText.TabIndex = 2;
            this.labelText.Text = "Click \"Next\" to get started.";
            // 
            // PageWelcome
            // 
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.labelWelcome);
            this.Name = "PageWelcome";
            this.WatermarkImage = ((System.Drawing.Image)(resources.GetObject("$this.WatermarkImage")));
            this.WatermarkImageSizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Controls.SetChildIndex(this.labelWelcome, 0);
            this.Controls.SetChildIndex(this.labelText, 0);
            this.ResumeLayout(false);

		}
		#endregion
		#region overridden methods
		public override void OnEnterPage(EventArgs args)
		{
			OnEnter(args);
			// Back is hidden rather than just disabled, and this happens after the base entry
			// handling in OnEnter has run.
			Wizard.ShowButton(RennoVia.Controls.Wizard.WizardButtons.Back, false);
		}
		#endregion
	}
}
