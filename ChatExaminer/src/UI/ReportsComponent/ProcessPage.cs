using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ChatExaminer.UI.ReportsComponent
{
	/// <summary>
	/// Summary description for ProcessPage.
	/// </summary>
	public class ProcessPage : RennoVia.Controls.Wizard.InteriorPage
	{
		#region MSCoroton
		private System.Windows.Forms.PictureBox ProcessPicture;
		private System.ComponentModel.IContainer components = null;
		private ReportManager manager = null;
		#endregion

		#region Constructor, Destructor
		public ProcessPage()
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProcessPage));
            this.ProcessPicture = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // ProcessPicture
            // 
            this.ProcessPicture.Location = new System.Drawing.Point(88, 144);
            this.ProcessPicture.Name = "ProcessPicture";
            this.ProcessPicture.Size = new System.Drawing.Size(310, 60);
            this.ProcessPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.ProcessPicture.TabIndex = 1;
            this.ProcessPicture.TabStop = false;
            // 
            // ProcessPage
            // 
            this.Controls.Add(this.ProcessPicture);
            this.Icon = ((System.Drawing.Image)(resources.GetObject("$this.Icon")));
            this.Name = "ProcessPage";
            this.Subtitle = "Please wait while the report is being generated.";
            this.Title = "Report Wizard";
            this.VisibleWizardPage = true;
            this.Controls.SetChildIndex(this.ProcessPicture, 0);
            this.ResumeLayout(false);

		}
		#endregion

		#region Properties
		public ReportManager Manager
		{
			get{ return manager;}
			set
			{
				manager = value;
				// Each assignment adds a handler and never removes the previous one, so the setter
				// is expected to be called once per manager.
				manager.Reported += new ReportedEventHandler(ManagerReported);
			}
		}
		#endregion
		#region overridden methods
		/// <summary>
		/// Entering the page starts the report at once. Back and Next stay disabled until
		/// ManagerReported enables Next.
		/// </summary>
		public override void OnEnterPage(EventArgs args)
		{
			OnEnter(args);			
			Wizard.EnableButton(RennoVia.Controls.Wizard.WizardButtons.Back, false);			
			Wizard.EnableButton(RennoVia.Controls.Wizard.WizardButtons.Next, false);			
			manager.Proceed();
		}	

		/// <summary>
		/// Aborts the report thread only after the user confirms; answering No leaves the report
		/// running.
		/// </summary>
		public override void OnCancel(EventArgs args)
		{
			if(MessageBox.Show(this, 
						"The reporting process has been already started.\n" + 
						"Are You sure You want to cancel it?",
						"Zenvador's Chat Examiner Report Wizard",						
						MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				manager.Abort();
			}
		}
		#endregion

		#region Manager events processors
		/// <summary>
		/// Raised from the report thread, not the UI thread, so the button is enabled on the
		/// page's own thread.
		/// </summary>
		private void ManagerReported(ReportManager Manager)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new ReportedEventHandler(ManagerReported), new object[] {Manager});
				return;
			}
			Wizard.EnableButton(RennoVia.Controls.Wizard.WizardButtons.Next, true);			
		}
		#endregion
	}
}
