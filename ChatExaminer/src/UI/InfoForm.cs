/*
 * Subclasses set the title and call AddField in their constructors, after the base constructor has
 * built the list; each call appends one Property/Value row in call order. OK is both the accept
 * button and DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChatExaminer.UI
{
	/// <summary>
	/// A properties dialog: a list of named values and an OK button. UserInfo, UserInfoAll and
	/// DialogMessage fill it.
	/// </summary>
	public class InfoForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listViewFields;
		private System.Windows.Forms.ColumnHeader columnName;
		private System.Windows.Forms.ColumnHeader columnValue;
		private System.Windows.Forms.Button buttonOk;
		private System.ComponentModel.Container components = null;

		public InfoForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Adds a row; a null value shows empty.
		/// </summary>
		protected void AddField(string name, object value)
		{
			ListViewItem item = new ListViewItem(name);
			// The value's ToString fills the second column; for example, a DateTime shows in the
			// culture's default format.
			item.SubItems.Add(value == null ? "" : value.ToString());
			listViewFields.Items.Add(item);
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
			this.listViewFields = new System.Windows.Forms.ListView();
			this.columnName = new System.Windows.Forms.ColumnHeader();
			this.columnValue = new System.Windows.Forms.ColumnHeader();
			this.buttonOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listViewFields
			// 
			this.listViewFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewFields.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.columnName,
																							 this.columnValue});
			this.listViewFields.FullRowSelect = true;
			this.listViewFields.Location = new System.Drawing.Point(8, 8);
			this.listViewFields.Name = "listViewFields";
			this.listViewFields.Size = new System.Drawing.Size(376, 224);
			this.listViewFields.TabIndex = 0;
			this.listViewFields.View = System.Windows.Forms.View.Details;
			// 
			// columnName
			// 
			this.columnName.Text = "Property";
			this.columnName.Width = 110;
			// 
			// columnValue
			// 
			this.columnValue.Text = "Value";
			this.columnValue.Width = 260;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(309, 240);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "OK";
			// 
			// InfoForm
			// 
			this.AcceptButton = this.buttonOk;
			this.ClientSize = new System.Drawing.Size(392, 272);
			this.Controls.Add(this.listViewFields);
			this.Controls.Add(this.buttonOk);
			this.MinimizeBox = false;
			this.Name = "InfoForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
