/*
 * Summary page shown before the report is generated. A list box with selection turned off holds
 * three caption lines, each followed by a placeholder line. On entry, the placeholders at indexes
 * 1, 3 and 5 are overwritten with the type and scheme, the mode, and the target file, all read
 * from the shared ReportManager. The item order set in InitializeComponent must therefore stay as
 * it is.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ChatExaminer.UI.ReportsComponent
{
	/// <summary>
	/// Summary description for PreprocessPage.
	/// </summary>
	public class PreprocessPage : RennoVia.Controls.Wizard.InteriorPage
	{
		#region MSCoroton
		private System.Windows.Forms.ListBox PreprocessListBox;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Stays null until Manager is assigned, and OnEnterPage reads it directly, so set it
		/// before the page is entered.
		/// </summary>
		private ReportManager manager = null;
		#endregion

		#region Constructor, Destructor
		public PreprocessPage()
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PreprocessPage));
            this.PreprocessListBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // PreprocessListBox
            // 
            this.PreprocessListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.PreprocessListBox.ItemHeight = 16;
            this.PreprocessListBox.Items.AddRange(new object[] {
            "Current Scheme:",
            "[]",
            "Current Mode:",
            "[]",
            "Current Target File:",
            "[]"});
            this.PreprocessListBox.Location = new System.Drawing.Point(16, 80);
            this.PreprocessListBox.Name = "PreprocessListBox";
            this.PreprocessListBox.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.PreprocessListBox.Size = new System.Drawing.Size(456, 212);
            this.PreprocessListBox.TabIndex = 1;
            // 
            // PreprocessPage
            // 
            this.Controls.Add(this.PreprocessListBox);
            this.Icon = ((System.Drawing.Image)(resources.GetObject("$this.Icon")));
            this.Name = "PreprocessPage";
            this.Subtitle = "Make sure the options you\'ve selected are correct before generating the report.";
            this.Title = "Report Wizard";
            this.VisibleWizardPage = true;
            this.Controls.SetChildIndex(this.PreprocessListBox, 0);
            this.ResumeLayout(false);

		}
		#endregion

		#region Properties
		public ReportManager Manager
		{
			get{ return manager;}
			set{ manager = value;} 
		}
		#endregion

		#region overridden metods
		public override void OnEnterPage(EventArgs args)
		{
			OnEnter(args);		
			
			// For example, a selected type "T" with scheme HTML is shown as "T - HTML". Any scheme
			// other than HTML, including Undefined, is shown as XML.
			PreprocessListBox.Items[1] = "          " + manager.SelectedType + " - " +
                (manager.Scheme == ReportScheme.HTML ? "HTML" : "XML");
            // Any mode other than Selected or BookMarks, including Undefined, is shown as All
            // Workspace.
            PreprocessListBox.Items[3] = "          " +
                (manager.Mode == ReportMode.Selected ? "Selected Items" :
                manager.Mode == ReportMode.BookMarks ? "Bookmarked Items" : "All Workspace");
            PreprocessListBox.Items[5] = "          " + manager.Target;
		}
		#endregion
	}
}
