/*
 * ShowCurrentFolder shows this window modeless over the auto-search form and runs TryOpenFiles on
 * each checked drive in turn on the calling thread, then hides the window. ShowFolder updates the
 * folder label during that walk.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChatExaminer.UI.OpenWizard
{
	/// <summary>
	/// Shows which folder the auto-search scans while it walks the drives checked in its
	/// SelectBaseForm.
	/// </summary>
	public class SearchingProcess : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelSearching;
		private System.Windows.Forms.Label labelFolder;
		private System.ComponentModel.Container components = null;
		private SelectBaseForm form;

		public SearchingProcess(SelectBaseForm form)
		{
			this.form = form;
			InitializeComponent();
		}

		/// <summary>
		/// Scans every checked drive of the form for chat bases.
		/// </summary>
		public void ShowCurrentFolder()
		{
			Show(form);
			foreach (object drive in form.checkedListBoxDrive.CheckedItems)
				form.TryOpenFiles(drive.ToString());
			Hide();
		}

		/// <summary>
		/// Shows the folder being scanned.
		/// </summary>
		public void ShowFolder(string folder)
		{
			labelFolder.Text = folder;
			// Refresh forces an immediate repaint; without it, the label would not redraw until
			// the synchronous scan in ShowCurrentFolder returns to the message loop.
			labelFolder.Refresh();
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
			this.labelSearching = new System.Windows.Forms.Label();
			this.labelFolder = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelSearching
			// 
			this.labelSearching.Location = new System.Drawing.Point(8, 8);
			this.labelSearching.Name = "labelSearching";
			this.labelSearching.Size = new System.Drawing.Size(376, 16);
			this.labelSearching.Text = "Searching for chat databases in:";
			// 
			// labelFolder
			// 
			this.labelFolder.Location = new System.Drawing.Point(8, 32);
			this.labelFolder.Name = "labelFolder";
			this.labelFolder.Size = new System.Drawing.Size(376, 32);
			// 
			// SearchingProcess
			// 
			this.ClientSize = new System.Drawing.Size(392, 72);
			this.ControlBox = false;
			this.Controls.Add(this.labelSearching);
			this.Controls.Add(this.labelFolder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SearchingProcess";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Searching";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
