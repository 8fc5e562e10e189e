namespace ChatExaminer.UI.ReportsComponent
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using RennoVia.Controls.Wizard;

	/// <summary>
	/// <b>TargetPage</b> is the interior page of the reports wizard providing the target
	/// file name as a text box and file dialog;  The target name is the filename that will
	/// be used to generate the report.
	/// </summary>
	public class TargetPage : InteriorPage
	{
		private System.Windows.Forms.GroupBox TargetGroupBox;
		private System.Windows.Forms.TextBox TargetTextBox;
		private System.Windows.Forms.Button TargetButton;
		private System.Windows.Forms.SaveFileDialog TargetSaveDialog;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Constructor; Dispatches an instance of the target page.
		/// </summary>
		public TargetPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TargetPage));
			this.TargetGroupBox = new System.Windows.Forms.GroupBox();
			this.TargetButton = new System.Windows.Forms.Button();
			this.TargetTextBox = new System.Windows.Forms.TextBox();
			this.TargetSaveDialog = new System.Windows.Forms.SaveFileDialog();
			this.TargetGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// TargetGroupBox
			// 
			this.TargetGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.TargetButton,
																						 this.TargetTextBox});
			this.TargetGroupBox.Location = new System.Drawing.Point(24, 136);
			this.TargetGroupBox.Name = "TargetGroupBox";
			this.TargetGroupBox.Size = new System.Drawing.Size(440, 64);
			this.TargetGroupBox.TabIndex = 1;
			this.TargetGroupBox.TabStop = false;
			this.TargetGroupBox.Text = "Report Name";
			// 
			// TargetButton
			// 
      this.TargetButton.Image = ((System.Drawing.Image)(resources.GetObject("TargetButton.Image")));
      this.TargetButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.TargetButton.Location = new System.Drawing.Point(400, 22);
			this.TargetButton.Name = "TargetButton";
			this.TargetButton.Size = new System.Drawing.Size(24, 24);
			this.TargetButton.TabIndex = 1;
			this.TargetButton.Click += new System.EventHandler(this.TargetButtonClick);
			// 
			// TargetTextBox
			// 
			this.TargetTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.TargetTextBox.Enabled = false;
			this.TargetTextBox.Location = new System.Drawing.Point(16, 24);
			this.TargetTextBox.Name = "TargetTextBox";
			this.TargetTextBox.Size = new System.Drawing.Size(376, 20);
			this.TargetTextBox.TabIndex = 0;
			this.TargetTextBox.Text = "";
			this.TargetTextBox.Leave += new System.EventHandler(this.TargetTextBoxLeave);
			// 
			// TargetPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.TargetGroupBox});
			this.Icon = ((System.Drawing.Image)(resources.GetObject("$this.Icon")));
			this.Name = "TargetPage";
			this.Subtitle = "Please enter the name for the report.";
			this.Title = "Report Wizard";
			this.VisibleWizardPage = true;
			this.Controls.SetChildIndex(this.TargetGroupBox, 0);
			this.TargetGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Report Manager
		/// <summary>
		/// Instance of the report manager.
		/// </summary>
		private ReportManager manager = new ReportManager();

		/// <summary>
		/// Manager accessor for the report.
		/// </summary>
		public ReportManager Manager
		{
			get
			{
				return this.manager;
			}
			set
			{
				if(this.manager != null)
				{
					this.manager.TargetChanged -= new TargetChangedEventHandler(this.ManagerTargetChanged);
				}
				this.manager = value;
				this.manager.TargetChanged += new TargetChangedEventHandler(this.ManagerTargetChanged);
			}
		}

		/// <summary>
		/// Event Handler; Overloaded method that triggers the target to be set and next event to be fired.
		/// </summary>
		/// <param name="args">Represents the events being passed to the function.</param>
		public override void OnEnterPage(EventArgs args)
		{
			this.OnEnter(args);
			// Reassigning the current target lets ManagerTargetChanged refresh the text box and
			// Next button on entry, provided the setter raises TargetChanged.
			this.manager.Target = this.manager.Target;
		}

		/// <summary>
		/// Event Handler; On change of target sets the target text box and allows for forwardation.
		/// </summary>
		/// <param name="Manager">The report to be examined.</param>
		/// <param name="Target">The target to be examined.</param>
		private void ManagerTargetChanged(ReportManager Manager, string Target)
		{
			this.TargetTextBox.Text = Target;
			// An empty target keeps Next disabled.
			this.Wizard.EnableButton(WizardButtons.Next, Target != string.Empty);
		}

		/// <summary>
		/// Event Handler; Grabs the target from the save dialog and then sets the report target.
		/// </summary>
		/// <param name="sender">Represents the sender object.</param>
		/// <param name="e">Represents the events being passed to the function.</param>
		private void TargetButtonClick(object sender, System.EventArgs e)
		{
			if(this.TargetTextBox.Text != string.Empty)
			{
				// Opens the dialog in the folder of the current target.
				this.TargetSaveDialog.InitialDirectory = System.IO.Path.GetDirectoryName(this.TargetTextBox.Text);
			}
			if(this.TargetSaveDialog.ShowDialog(this) == DialogResult.OK)
			{
				string str = this.TargetSaveDialog.FileName;
				// The extension is taken from the last dot. With Xml, "report.txt" becomes
				// "report.txt.xml". With Html, "report.HTM" is kept, since the check ignores case.
				if(str.LastIndexOf(".") != (-1))
				{
					string ext = str.Substring(str.LastIndexOf("."));
					if((ext.ToLower() != ".xml") && (this.manager.SelectedType == "Xml"))
					{
						str = str + ".xml";
					}
					else if((ext.ToLower() != ".htm" && ext.ToLower() != ".html") && (this.manager.SelectedType == "Html"))
					{
						str = str + ".html";
					}
				}
				else if(this.manager.SelectedType == "Xml")
				{
					str = str + ".xml";
				}
				else if(this.manager.SelectedType == "Html")
				{
					str = str + ".html";
				}
				// A cancelled dialog leaves the target unchanged.
				this.manager.Target = str;
			}
		}

		/// <summary>
		/// Event Handler; On leave sets the target to the value contained in the text box;
		/// Used when user entres target.
		/// </summary>
		/// <param name="sender">Represents the sender object.</param>
		/// <param name="e">Represents the events being passed to the function.</param>
		private void TargetTextBoxLeave(object sender, System.EventArgs e)
		{
			// Text set this way is taken as typed; no extension is added on this path.
			this.manager.Target = this.TargetTextBox.Text;
		}
		#endregion	
	}
}
