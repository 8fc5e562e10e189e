/*
 * Each public constructor shows the content to be bookmarked and stores in add a closure over its
 * own arguments. buttonOk_Click passes the typed name and description to that closure, which calls
 * the matching MainProcess method, then closes with OK. Cancel closes through DialogResult.Cancel
 * without calling add, so nothing is added.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ChatExaminer.Business;
using ChatExaminer.Process;

namespace ChatExaminer.UI
{
	/// <summary>
	/// Asks the name and description of a new bookmark and shows its content. OK adds the
	/// bookmark through the MainProcess method that fits where it was made: a selection in the
	/// RTF view, a message of the grid, or a journal entry or picture.
	/// </summary>
	public class BookMark : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.TextBox textBoxDescription;
		private System.Windows.Forms.Label labelContent;
		private System.Windows.Forms.TextBox textBoxContent;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set by each public constructor; the private constructor leaves it null, and
		/// buttonOk_Click relies on it being set.
		/// </summary>
		private Action<string, string> add;

		private BookMark(string content)
		{
			InitializeComponent();
			textBoxContent.Text = content;
		}

		/// <summary>
		/// A bookmark on text selected in the RTF view.
		/// </summary>
		public BookMark(MainProcess process, string selection, Messages messages, int indexInBase, string from, string to, string text, DateTime time)
			: this(selection)
		{
			// The selected text is both the content shown in the dialog and the first argument
			// passed to AddingRTFBookMark.
			add = delegate(string name, string description)
			{
				process.AddingRTFBookMark(selection, name, description, messages, indexInBase, from, to, time, text);
			};
		}

		/// <summary>
		/// A bookmark on a message of the grid.
		/// </summary>
		public BookMark(MainProcess process, Messages messages, DataGrid grid, int key, string from, string to, string text, DateTime time, int indexInBase)
			: this(text)
		{
			add = delegate(string name, string description)
			{
				process.AddingBookMark(name, description, messages, grid, key, from, to, text, time, indexInBase);
			};
		}

		/// <summary>
		/// A bookmark on a journal entry or a picture.
		/// </summary>
		public BookMark(MainProcess process, BookmarkData data)
			: this(data.Content)
		{
			// The typed name and description are stored on data just before it is handed to
			// AddBookmark.
			add = delegate(string name, string description)
			{
				data.Name = name;
				data.Description = description;
				process.AddBookmark(data);
			};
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
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelDescription = new System.Windows.Forms.Label();
			this.textBoxDescription = new System.Windows.Forms.TextBox();
			this.labelContent = new System.Windows.Forms.Label();
			this.textBoxContent = new System.Windows.Forms.TextBox();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(8, 12);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(80, 16);
			this.labelName.Text = "Name:";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(96, 8);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(288, 20);
			this.textBoxName.TabIndex = 0;
			this.textBoxName.Text = "Bookmark";
			// 
			// labelDescription
			// 
			this.labelDescription.Location = new System.Drawing.Point(8, 40);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(80, 16);
			this.labelDescription.Text = "Description:";
			// 
			// textBoxDescription
			// 
			this.textBoxDescription.Location = new System.Drawing.Point(96, 36);
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.Size = new System.Drawing.Size(288, 20);
			this.textBoxDescription.TabIndex = 1;
			this.textBoxDescription.Text = "Description";
			// 
			// labelContent
			// 
			this.labelContent.Location = new System.Drawing.Point(8, 68);
			this.labelContent.Name = "labelContent";
			this.labelContent.Size = new System.Drawing.Size(80, 16);
			this.labelContent.Text = "Content:";
			// 
			// textBoxContent
			// 
			this.textBoxContent.Location = new System.Drawing.Point(96, 64);
			this.textBoxContent.Multiline = true;
			this.textBoxContent.Name = "textBoxContent";
			this.textBoxContent.ReadOnly = true;
			this.textBoxContent.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxContent.Size = new System.Drawing.Size(288, 96);
			this.textBoxContent.TabIndex = 2;
			// 
			// buttonOk
			// 
			this.buttonOk.Location = new System.Drawing.Point(228, 172);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 3;
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(309, 172);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// BookMark
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(392, 204);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.textBoxDescription);
			this.Controls.Add(this.labelContent);
			this.Controls.Add(this.textBoxContent);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BookMark";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Bookmark";
			this.ResumeLayout(false);
		}
		#endregion

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			// The bookmark is added before the dialog result is set, so a caller that sees
			// DialogResult.OK knows add has run; if add throws, the dialog stays open.
			add(textBoxName.Text, textBoxDescription.Text);
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
