/*
 * Wizard page where the user picks which items the report covers: a checkbox for the entire
 * workspace, or one of two radio buttons for selected or bookmarked items. Each control change
 * becomes a ReportMode written to the shared ReportManager. The manager's ModeChanged event then
 * calls back into ManagerModeChanged, which enables Next only when the mode is defined. Assign
 * Manager before the page is entered so that this handler is attached.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ChatExaminer.UI.ReportsComponent
{
	/// <summary>
	/// Summary description for ModePage.
	/// </summary>
	public class ModePage : RennoVia.Controls.Wizard.InteriorPage
	{
		#region MSCoroton
        private System.Windows.Forms.CheckBox checkBoxEntire;
        private System.Windows.Forms.Label labelReport;
        private System.Windows.Forms.RadioButton radioButtonSelected;
        private System.Windows.Forms.RadioButton radioButtonBookmarks;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// This default instance is replaced through Manager. Only the setter subscribes to
        /// ModeChanged, so this instance drives no button.
        /// </summary>
        private ReportManager manager = new ReportManager();
        #endregion

        #region Constructor, Destructor
		public ModePage()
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ModePage));
            this.checkBoxEntire = new System.Windows.Forms.CheckBox();
            this.labelReport = new System.Windows.Forms.Label();
            this.radioButtonSelected = new System.Windows.Forms.RadioButton();
            this.radioButtonBookmarks = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // checkBoxEntire
            // 
            this.checkBoxEntire.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.checkBoxEntire.Location = new System.Drawing.Point(104, 128);
            this.checkBoxEntire.Name = "checkBoxEntire";
            this.checkBoxEntire.Size = new System.Drawing.Size(184, 20);
            this.checkBoxEntire.TabIndex = 2;
            this.checkBoxEntire.Text = "Entire Workspace";
            this.checkBoxEntire.CheckStateChanged += new System.EventHandler(this.checkBoxEntire_CheckStateChanged);
            // 
            // labelReport
            // 
            this.labelReport.Location = new System.Drawing.Point(64, 88);
            this.labelReport.Name = "labelReport";
            this.labelReport.Size = new System.Drawing.Size(96, 24);
            this.labelReport.TabIndex = 3;
            this.labelReport.Text = "Report Mode";
            // 
            // radioButtonSelected
            // 
            this.radioButtonSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.radioButtonSelected.Location = new System.Drawing.Point(128, 160);
            this.radioButtonSelected.Name = "radioButtonSelected";
            this.radioButtonSelected.Size = new System.Drawing.Size(145, 20);
            this.radioButtonSelected.TabIndex = 4;
            this.radioButtonSelected.Text = "Selected Items Only";
            this.radioButtonSelected.CheckedChanged += new System.EventHandler(this.radioButtonSelected_CheckedChanged);
            // 
            // radioButtonBookmarks
            // 
            this.radioButtonBookmarks.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.radioButtonBookmarks.Location = new System.Drawing.Point(128, 192);
            this.radioButtonBookmarks.Name = "radioButtonBookmarks";
            this.radioButtonBookmarks.Size = new System.Drawing.Size(165, 20);
            this.radioButtonBookmarks.TabIndex = 5;
            this.radioButtonBookmarks.Text = "Bookmarked Items Only";
            this.radioButtonBookmarks.CheckedChanged += new System.EventHandler(this.radioButtonBookmarks_CheckedChanged);
            // 
            // ModePage
            // 
            this.Controls.Add(this.radioButtonBookmarks);
            this.Controls.Add(this.radioButtonSelected);
            this.Controls.Add(this.labelReport);
            this.Controls.Add(this.checkBoxEntire);
            this.Icon = ((System.Drawing.Image)(resources.GetObject("$this.Icon")));
            this.Name = "ModePage";
            this.Subtitle = "Please select the mode you wish to use when generating the report.";
            this.Title = "Report Wizard";
            this.VisibleWizardPage = true;
            this.Controls.SetChildIndex(this.checkBoxEntire, 0);
            this.Controls.SetChildIndex(this.labelReport, 0);
            this.Controls.SetChildIndex(this.radioButtonSelected, 0);
            this.Controls.SetChildIndex(this.radioButtonBookmarks, 0);
            this.ResumeLayout(false);
		}
		#endregion
		#region Properties
		public ReportManager Manager
		{
			get{ return manager;}
			set
			{
				// Unhooks the previous manager so that its later mode changes no longer toggle
				// this page's Next button.
				if(manager != null) manager.ModeChanged -= new ModeChangedEventHandler(ManagerModeChanged);
				manager = value;
				manager.ModeChanged += new ModeChangedEventHandler(ManagerModeChanged);
			}
		}
		#endregion

		#region overridden methods
		public override void OnEnterPage(EventArgs args)
		{
			OnEnter(args);		
			// Reassigning the same value raises ModeChanged, so Next is set from the stored mode
			// each time the page is shown.
			manager.Mode = manager.Mode;
		}
		#endregion
		
		#region event processors
		private void checkBoxEntire_CheckStateChanged(object sender, System.EventArgs e)
		{
			if(checkBoxEntire.Checked)
			{
				radioButtonSelected.Enabled = false;
				radioButtonBookmarks.Enabled = false;				
				manager.Mode = ReportMode.All;
			}
			else
			{
				radioButtonSelected.Enabled = true;
				radioButtonBookmarks.Enabled = true;
				// With the box cleared and neither radio button checked, the mode returns to
				// Undefined and Next is disabled.
				if(!radioButtonSelected.Checked && !radioButtonBookmarks.Checked) manager.Mode = ReportMode.Undefined;
				else 
				{
					// Calling both handlers reapplies whichever radio button is checked; only the
					// checked one writes a mode.
					radioButtonSelected_CheckedChanged(sender, e);
					radioButtonBookmarks_CheckedChanged(sender, e);
				}
			}
		}

		private void radioButtonSelected_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButtonSelected.Checked) manager.Mode = ReportMode.Selected;
		}

		private void radioButtonBookmarks_CheckedChanged(object sender, System.EventArgs e)
		{
			if(radioButtonBookmarks.Checked) manager.Mode = ReportMode.BookMarks;
		}
		private void ManagerModeChanged(ReportManager Manager, ReportMode Mode)
		{
			// Next stays disabled while the mode is Undefined, so the user cannot move on without
			// choosing a scope.
			Wizard.EnableButton(RennoVia.Controls.Wizard.WizardButtons.Next, Mode != ReportMode.Undefined);
		}	
		#endregion

		
	}
}
