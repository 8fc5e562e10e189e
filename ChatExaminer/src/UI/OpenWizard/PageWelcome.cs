/*
 * A static first wizard page with a bold title and a short text telling the user to choose the
 * messenger type and base location, then press Next; it builds its two labels and has no other
 * logic.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChatExaminer.UI.OpenWizard
{
	/// <summary>
	/// First page of the open-database wizard: what the wizard does.
	/// </summary>
	public class PageWelcome : RennoVia.Controls.WizardControl.WizardPage
	{
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelText;
		private System.ComponentModel.Container components = null;

		public PageWelcome()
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
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelText = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.labelTitle.Location = new System.Drawing.Point(16, 16);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(224, 48);
			this.labelTitle.Text = "Welcome to the Open Chat Database Wizard";
			// 
			// labelText
			// 
			this.labelText.Location = new System.Drawing.Point(16, 80);
			this.labelText.Name = "labelText";
			this.labelText.Size = new System.Drawing.Size(224, 120);
			this.labelText.Text = "This wizard opens the chat database of a messenger: choose its type and where it is, " +
				"then load it.\n\nClick Next to continue.";
			// 
			// PageWelcome
			// 
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.labelText);
			this.Name = "PageWelcome";
			this.Size = new System.Drawing.Size(260, 273);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
