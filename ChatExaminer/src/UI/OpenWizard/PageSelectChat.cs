/*
 * The first time the page is entered, it fills the type list from the ColumnVisible table of the
 * owning dialog's process. Next copies the chosen type index and path to the dialogOpen that owns
 * the wizard; Browse and the auto-search dialog only fill the path box. Browse keeps, per type,
 * the last folder used in the user's registry area.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using ChatExaminer.Business;

namespace ChatExaminer.UI.OpenWizard
{
	/// <summary>
	/// Second page of the open-database wizard: the messenger type and the path of its chat base,
	/// typed, browsed for or found by the auto-search. A path given on the command line is taken
	/// at once and loaded.
	/// </summary>
	public class PageSelectChat : RennoVia.Controls.WizardControl.WizardPage
	{
		private System.Windows.Forms.Label labelType;
		private System.Windows.Forms.ListBox listBoxTypes;
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.TextBox textBoxPath;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Button buttonAutoSearch;
		private System.ComponentModel.Container components = null;

		public PageSelectChat()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The wizard's Parent is cast to dialogOpen, so this page works only inside that dialog.
		/// </summary>
		private dialogOpen Dialog
		{
			get { return (dialogOpen)this.ParentWizard.Parent; }
		}

		private DataChatExaminer.ColumnVisibleDataTable ChatTypes
		{
			get { return Dialog.Process.chatExaminer.ColumnVisible; }
		}

		/// <summary>
		/// Name of the chat type with this index.
		/// </summary>
		public string GetNameBase(int index)
		{
			return ChatTypes.FindBykey(index).name;
		}

		/// <summary>
		/// Selects the chat type with this index.
		/// </summary>
		public int ChatIndex
		{
			set { listBoxTypes.SelectedIndex = value; }
		}

		public void SetFolderBase(string path)
		{
			textBoxPath.Text = path;
		}

		public override int OnPageEnter(RennoVia.Controls.WizardControl.WizardPageCollection wp)
		{
			if (listBoxTypes.Items.Count == 0)
			{
				// Rows are looked up with FindBykey(i), so the list index is taken as the row key;
				// this holds only while keys run from 0 to Count-1.
				for (int i = 0; i < ChatTypes.Count; i++)
					listBoxTypes.Items.Add(GetNameBase(i));
				if (listBoxTypes.Items.Count > 0)
					listBoxTypes.SelectedIndex = 0;
			}
			// A command-line path is used once: it is cleared here so that entering the page again
			// shows the normal choice, and the wizard jumps straight to the progress page. Type
			// names are compared ignoring case; if none matches, the current selection stays.
			if (Dialog.commandLinePath != "")
			{
				for (int i = 0; i < listBoxTypes.Items.Count; i++)
					if (string.Compare(GetNameBase(i), Dialog.CommandLineChatType, true) == 0)
						listBoxTypes.SelectedIndex = i;
				textBoxPath.Text = Dialog.commandLinePath;
				Dialog.commandLinePath = "";
				Dialog.ChatType = listBoxTypes.SelectedIndex;
				Dialog.ChatBasePath = textBoxPath.Text;
				Dialog.SelectProgressPage();
			}
			return base.OnPageEnter(wp);
		}

		public override int OnButtonNext(CancelEventArgs e)
		{
			// An empty path or no selected type keeps the wizard on this page.
			if (textBoxPath.Text == "" || listBoxTypes.SelectedIndex == -1)
			{
				e.Cancel = true;
				return base.OnButtonNext(e);
			}
			Dialog.ChatType = listBoxTypes.SelectedIndex;
			Dialog.ChatBasePath = textBoxPath.Text;
			return base.OnButtonNext(e);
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
			this.labelType = new System.Windows.Forms.Label();
			this.listBoxTypes = new System.Windows.Forms.ListBox();
			this.labelPath = new System.Windows.Forms.Label();
			this.textBoxPath = new System.Windows.Forms.TextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.buttonAutoSearch = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelType
			// 
			this.labelType.Location = new System.Drawing.Point(16, 8);
			this.labelType.Name = "labelType";
			this.labelType.Size = new System.Drawing.Size(200, 16);
			this.labelType.Text = "Messenger type:";
			// 
			// listBoxTypes
			// 
			this.listBoxTypes.Location = new System.Drawing.Point(16, 28);
			this.listBoxTypes.Name = "listBoxTypes";
			this.listBoxTypes.Size = new System.Drawing.Size(384, 69);
			this.listBoxTypes.TabIndex = 0;
			// 
			// labelPath
			// 
			this.labelPath.Location = new System.Drawing.Point(16, 108);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(200, 16);
			this.labelPath.Text = "Chat database path:";
			// 
			// textBoxPath
			// 
			this.textBoxPath.Location = new System.Drawing.Point(16, 128);
			this.textBoxPath.Name = "textBoxPath";
			this.textBoxPath.Size = new System.Drawing.Size(304, 20);
			this.textBoxPath.TabIndex = 1;
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(325, 127);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonBrowse.TabIndex = 2;
			this.buttonBrowse.Text = "Browse...";
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// buttonAutoSearch
			// 
			this.buttonAutoSearch.Location = new System.Drawing.Point(16, 160);
			this.buttonAutoSearch.Name = "buttonAutoSearch";
			this.buttonAutoSearch.Size = new System.Drawing.Size(120, 23);
			this.buttonAutoSearch.TabIndex = 3;
			this.buttonAutoSearch.Text = "Auto Search...";
			this.buttonAutoSearch.Click += new System.EventHandler(this.buttonAutoSearch_Click);
			// 
			// PageSelectChat
			// 
			this.Controls.Add(this.labelType);
			this.Controls.Add(this.listBoxTypes);
			this.Controls.Add(this.labelPath);
			this.Controls.Add(this.textBoxPath);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.buttonAutoSearch);
			this.Name = "PageSelectChat";
			this.Size = new System.Drawing.Size(417, 192);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Browses for the file or folder of the selected type, starting where the last base of
		/// that type was chosen.
		/// </summary>
		private void buttonBrowse_Click(object sender, System.EventArgs e)
		{
			if (listBoxTypes.SelectedIndex == -1)
				return;
			DataChatExaminer.ColumnVisibleRow chat = ChatTypes.FindBykey(listBoxTypes.SelectedIndex);
			RegistryKey regUser = Application.UserAppDataRegistry;
			// The remembered folder is stored under the type's name plus " FolderPath"; when none
			// is stored, Utility.getAppropriativePath gives the start folder.
			string folder = regUser.GetValue(chat.name + " FolderPath", "") as string;
			if (folder == null || folder == "")
				folder = Utility.getAppropriativePath(chat);

			string path;
			if (chat.folderFlag)
				path = Dialog.ChooseFolderName(chat.name, folder);
			else
			{
				// With extension "*.db", the filter reads "Name (*.db)|*.db|All files (*.*)|*.*";
				// an empty extension gives *.* in both places.
				string extension = chat.fileExtension != "" ? chat.fileExtension : "*.*";
				path = Dialog.ChooseFileName(chat.name + " (" + extension + ")|" + extension + "|All files (*.*)|*.*", folder);
			}
			if (path != null)
			{
				textBoxPath.Text = path;
				// For a file base, the folder that holds the file is saved, so the next Browse
				// opens beside it.
				regUser.SetValue(chat.name + " FolderPath", chat.folderFlag ? path : Path.GetDirectoryName(path));
			}
		}

		private void buttonAutoSearch_Click(object sender, System.EventArgs e)
		{
			// The auto-search form gets the type count and this page so it can name the types and
			// set the path; it is disposed once closed.
			SelectBaseForm selectBase = new SelectBaseForm(ChatTypes.Count, this);
			selectBase.AddDrives();
			selectBase.ShowDialog(this);
			selectBase.Dispose();
		}
	}
}
