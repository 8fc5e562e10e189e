/*
 * Final page of the report wizard: a completion page with a bold success heading, a note telling
 * the user to click Finish, and a stretched watermark image loaded from the resources. When the
 * wizard enters this page, the Back button is disabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ChatExaminer.UI.ReportsComponent
{
	/// <summary>
	/// Summary description for FinishPage.
	/// </summary>
	public class FinishPage : RennoVia.Controls.Wizard.CompletionPage
	{
		#region MSCoroton
        private System.Windows.Forms.Label CongratulationLabel;
        private System.Windows.Forms.Label TextLabel;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructor, Destructor
		public FinishPage()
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
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FinishPage));
            this.CongratulationLabel = new System.Windows.Forms.Label();
            this.TextLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // CongratulationLabel
            // 
            this.CongratulationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.CongratulationLabel.Location = new System.Drawing.Point(184, 16);
            this.CongratulationLabel.Name = "CongratulationLabel";
            this.CongratulationLabel.Size = new System.Drawing.Size(288, 23);
            this.CongratulationLabel.TabIndex = 1;
            this.CongratulationLabel.Text = "Success!";
            this.CongratulationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TextLabel
            // 
            this.TextLabel.Location = new System.Drawing.Point(184, 48);
            this.TextLabel.Name = "TextLabel";
            this.TextLabel.Size = new System.Drawing.Size(288, 256);
            this.TextLabel.TabIndex = 2;
            this.TextLabel.Text = "Your report has been generated. Click \"Finish\" to exit the Report Wizard.";
            // 
            // FinishPage
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.TextLabel);
            this.Controls.Add(this.CongratulationLabel);
            this.Name = "FinishPage";
            this.WatermarkImage = ((System.Drawing.Image)(resources.GetObject("$this.WatermarkImage")));
            this.WatermarkImageSizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Controls.SetChildIndex(this.CongratulationLabel, 0);
            this.Controls.SetChildIndex(this.TextLabel, 0);
            this.ResumeLayout(false);

		}
		#endregion

		#region overridden methods
		public override void OnEnterPage(EventArgs args)
		{
			// Disabling Back keeps the user from returning to earlier wizard pages once the report
			// is done.
			Wizard.EnableButton(RennoVia.Controls.Wizard.WizardButtons.Back, false);
			OnEnter(args);
		}
		#endregion
	}
}
