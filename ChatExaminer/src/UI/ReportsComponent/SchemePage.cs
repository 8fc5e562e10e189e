namespace ChatExaminer.UI.ReportsComponent
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	using RennoVia.Controls.Wizard;

	/// <summary>
	/// <b>SchemePage</b> is the scheme selection page for the reports wizard;
	/// allows users to define the encoding scheme for the report.
	/// </summary>
	public class SchemePage : InteriorPage
	{
		private System.Windows.Forms.GroupBox DescriptionGroupBox;
		private System.Windows.Forms.TreeView SchemesTreeView;
		private System.Windows.Forms.Label DescriptionLabel;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Constructor; Dispatches the instance of the schema page.
		/// </summary>
		public SchemePage()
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SchemePage));
			this.DescriptionGroupBox = new System.Windows.Forms.GroupBox();
			this.DescriptionLabel = new System.Windows.Forms.Label();
			this.SchemesTreeView = new System.Windows.Forms.TreeView();
			this.DescriptionGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// DescriptionGroupBox
			// 
			this.DescriptionGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																							  this.DescriptionLabel});
			this.DescriptionGroupBox.Location = new System.Drawing.Point(248, 72);
			this.DescriptionGroupBox.Name = "DescriptionGroupBox";
			this.DescriptionGroupBox.Size = new System.Drawing.Size(232, 232);
			this.DescriptionGroupBox.TabIndex = 2;
			this.DescriptionGroupBox.TabStop = false;
			this.DescriptionGroupBox.Text = "Description";
			// 
			// DescriptionLabel
			// 
			this.DescriptionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DescriptionLabel.Location = new System.Drawing.Point(3, 16);
			this.DescriptionLabel.Name = "DescriptionLabel";
			this.DescriptionLabel.Size = new System.Drawing.Size(226, 213);
			this.DescriptionLabel.TabIndex = 0;
			// 
			// SchemesTreeView
			// 
			this.SchemesTreeView.HideSelection = false;
			this.SchemesTreeView.ImageIndex = -1;
			this.SchemesTreeView.Location = new System.Drawing.Point(8, 77);
			this.SchemesTreeView.Name = "SchemesTreeView";
			this.SchemesTreeView.SelectedImageIndex = -1;
			this.SchemesTreeView.Size = new System.Drawing.Size(232, 227);
			this.SchemesTreeView.TabIndex = 3;
			this.SchemesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.SchemesTreeView_AfterSelect);
			// 
			// SchemePage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.SchemesTreeView,
																		  this.DescriptionGroupBox});
			this.Icon = ((System.Drawing.Image)(resources.GetObject("$this.Icon")));
			this.Name = "SchemePage";
			this.Subtitle = "Please select the type of report you wish to generate.";
			this.Title = "Report Wizard";
			this.VisibleWizardPage = true;
			this.Controls.SetChildIndex(this.DescriptionGroupBox, 0);
			this.Controls.SetChildIndex(this.SchemesTreeView, 0);
			this.DescriptionGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Event Handler; Fills treeview and sets default schemes on enter.
		/// </summary>
		/// <param name="args">Represents the events being passed to the function.</param>
		public override void OnEnterPage(EventArgs args)
		{
			this.OnEnter(args);
			this.Wizard.ShowButton(WizardButtons.Cancel, true);
			// The tree is built only on the first visit. Later visits keep the user's selection
			// and only recompute whether Next is allowed.
			if(this.SchemesTreeView.Nodes.Count == 0)
			{
				// Next stays off until a report node under a format is selected.
				this.Wizard.EnableButton(WizardButtons.Next, false);
				TreeNode html = new TreeNode("Html");
				TreeNode xml = new TreeNode("Xml");
				TreeNode htmlSimpleReport = new TreeNode("Simple Report");
				// Both children show the same text. Descriptions are keyed by node instance, not
				// text, so the lookup still tells them apart.
				TreeNode xmlSimpleReport = new TreeNode("Simple Report");
				this.SchemesTreeView.Nodes.Add(html);
				this.SchemesTreeView.Nodes.Add(xml);
				this.SchemesTreeView.Nodes[0].Nodes.Add(htmlSimpleReport);
				// Keys are TreeNode references, so only these exact node objects find a
				// description.
				this.hash.Add(htmlSimpleReport, "Creates the report in HTML format");
				this.SchemesTreeView.Nodes[1].Nodes.Add(xmlSimpleReport);
				this.hash.Add(xmlSimpleReport, "Creates the report in XML format");
			}
			else
			{
				if(this.SchemesTreeView.SelectedNode != null)
				{
					// A top-level node (Html or Xml) is a format group, not a report, and cannot
					// be taken forward.
					if(this.SchemesTreeView.SelectedNode.Parent == null)
					{
						this.Wizard.EnableButton(WizardButtons.Next, false);
					}
					else
					{
						this.Wizard.EnableButton(WizardButtons.Next, true);
					}
				}
				else
				{
					this.Wizard.EnableButton(WizardButtons.Next, false);
				}
			}
			
		}

		/// <summary>
		/// Hashtable containing descriptions for each scheme.
		/// </summary>
		private Hashtable hash = new System.Collections.Hashtable();
		
		#region Report Manager
		/// <summary>
		/// Instance of the manager.
		/// </summary>
		private ReportManager manager = null;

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
				// Unhooks the old manager before hooking the new one, so each page holds a single
				// subscription.
				if(this.manager != null)
				{
					this.manager.SelectedSchemeChanged -= new SelSchemeChangedEventHandler(this.ManagerSelectedSchemeChanged);
				}
				this.manager = value;
				this.manager.SelectedSchemeChanged += new SelSchemeChangedEventHandler(this.ManagerSelectedSchemeChanged);
			}
		}
		
		/// <summary>
		/// Event Handler; Changes description based on selected node.
		/// </summary>
		/// <param name="sender">Represents the sender object.</param>
		/// <param name="e">Represents the events being passed to the function.</param>
		private void SchemesTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(e.Node != null)
			{
				if(e.Node.Parent != null)
				{
					IDictionaryEnumerator ite = this.hash.GetEnumerator();
					while(ite.MoveNext())
					{
						// Reference comparison on the key; the selected node must be the same
						// instance stored in the table.
						if(ite.Key == e.Node)
						{
							this.DescriptionLabel.Text = (string)ite.Value;
							// Parent index 0 is Html and 1 is Xml, matching the order the roots
							// are added on first entry.
							if(e.Node.Parent.Index == 0)//html
							{
								this.manager.Scheme = ReportScheme.HTML;
							}
							else if(e.Node.Parent.Index == 1) //xml
							{
								this.manager.Scheme = ReportScheme.XML;
							}
							// Stores the root text, "Html" or "Xml". TargetPage compares against
							// these exact strings to choose the file extension.
							this.manager.SelectedType = e.Node.Parent.Text;
						}
					}
				}
				else
				{
					// Selecting a format group clears the description but leaves the manager's
					// scheme as it was.
					this.Wizard.EnableButton(WizardButtons.Next, false);
					//description box needs to be empty
					this.DescriptionLabel.Text = "";
				}
			}
			else
			{
				this.Wizard.EnableButton(WizardButtons.Next, false);
				//description box needs to be empty
				this.DescriptionLabel.Text = "";
			}
		}

		/// <summary>
		/// Event Handler; Enables the next button based on the selected scheme.
		/// </summary>
		/// <param name="Manager">The report to be used.</param>
		/// <param name="Scheme">Scheme of the report.</param>
		private void ManagerSelectedSchemeChanged(ReportManager Manager, ReportScheme Scheme)
		{
			// Next follows the manager's scheme: Undefined keeps it disabled, any other value
			// enables it.
			if(Scheme == ReportScheme.Undefined)
			{
				this.Wizard.EnableButton(WizardButtons.Next, false);
			}
			else
			{
				this.Wizard.EnableButton(WizardButtons.Next, true);
			}
		}
		#endregion	
	}
}
