namespace ChatExaminer.UI.ReportsComponent
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using ChatExaminer.Process;

	/// <summary>
	/// <b>ReportsForm</b> provides a wizard interface for generating reports upon the
	/// results of the main process.
	/// </summary>
	public class ReportsForm : Form
	{
		/// <summary>
		/// Page indices double as the positions passed to AddPage; WelcomePage and FinishPage below
		/// refer to them, so renumbering here must keep all three in step.
		/// </summary>
		private const int start = 0;
		private const int scheme = 1;
		private const int mode = 2;
		private const int target = 3;
		private const int preprocess = 4;
		private const int process = 5;
		private const int finish = 6;

		private RennoVia.Controls.Wizard.WizardControl ReportWizard;
		private MainProcess processing;
		private PageWelcome _start = new PageWelcome();
		private ReportManager _manager = null;
		private SchemePage _schemes = new SchemePage();
		private ModePage _mode = new ModePage();
		private TargetPage _target = new TargetPage();
		private PreprocessPage _preprocess = new PreprocessPage();
		private ProcessPage _process = new ProcessPage();
		private FinishPage _finish = new FinishPage();

		/// <summary>
		/// Constructor; Dispatches a reports form.
		/// </summary>
		/// <param name="proc">MainProcess represents the wrapper around the results.</param>
		public ReportsForm(MainProcess proc)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.processing = proc;
			// The manager gets the process before any page receives it, so every page sees the
			// results from its first use.
			this._manager = new ReportManager();
			this._manager.process = this.processing;

			ReportWizard.SuspendLayout();
            
			//add pages in this order 
			ReportWizard.AddPage(start, this._start);
			// Pages are added in index order, which is the order the wizard walks them.
			ReportWizard.AddPage(scheme, this._schemes);
			ReportWizard.AddPage(mode, this._mode);
			ReportWizard.AddPage(target, this._target);
			ReportWizard.AddPage(preprocess, this._preprocess);
			ReportWizard.AddPage(process, this._process);
			ReportWizard.AddPage(finish, this._finish);
			ReportWizard.ResumeLayout(true);

			//set welcome and finish page indices
			ReportWizard.WelcomePage = 0;
			// Reaching this index raises Finish, which closes the form without the cancel prompt.
			ReportWizard.FinishPage = finish;

			//display pages
			ReportWizard.Activate();

			//Update the pages.
			this._schemes.Manager = this._manager;
			// All interior pages share this one manager, so a scheme picked on one page is what
			// later pages read. The welcome and finish pages get no manager.
			this._mode.Manager = this._manager;
			this._target.Manager = this._manager;
			this._preprocess.Manager = this._manager;
			this._process.Manager = this._manager;
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ReportWizard = new RennoVia.Controls.Wizard.WizardControl();
			this.SuspendLayout();
			// 
			// ReportWizard
			// 
			this.ReportWizard.FinishPage = -1;
			this.ReportWizard.Location = new System.Drawing.Point(0, 0);
			this.ReportWizard.Name = "ReportWizard";
			this.ReportWizard.SelectedPage = 0;
			this.ReportWizard.Size = new System.Drawing.Size(490, 361);
			this.ReportWizard.TabIndex = 0;
			this.ReportWizard.WelcomePage = -1;
			this.ReportWizard.Cancel += new System.EventHandler(this.ReportWizardCancel);
			this.ReportWizard.Finish += new System.EventHandler(this.ReportWizardFinish);
			// 
			// ReportsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 362);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.ReportWizard});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ReportsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Chat Examiner Report Wizard";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Event Handler; Handles the clicks to the wizards close buttons.
		/// </summary>
		/// <param name="sender">Represents the sender object.</param>
		/// <param name="e">Represents the events being passed to the function.</param>
		private void ReportWizardCancel(object sender, EventArgs e)
		{
			// Answering No leaves the wizard open on its current page.
			if(MessageBox.Show(this, "Are you sure you wish to quit the Report Wizard?", "Zenvador's Chat Examiner Report Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				Close();
			}
		}


		/// <summary>
		/// Event Handler; Handles close when the finish page has been reached.
		/// </summary>
		/// <param name="sender">Represents the sender object.</param>
		/// <param name="e">Represents the events being passed to the function.</param>
		private void ReportWizardFinish(object sender, EventArgs e)
		{
			Close();
		}
	}
}
