/*
 * Hosts a three-page wizard for opening a chat database: a welcome page, a page for picking the
 * messenger type and path, and a progress page. The constructor picks the starting page from the
 * command-line path, so a supplied path skips the welcome page. ChooseFileName and
 * ChooseFolderName show file or folder pickers owned by this form and return the chosen path, or
 * null when the user cancels. SelectProgressPage jumps to the last page and calls its
 * AutomaticLoad. Process, ChatType and ChatBasePath are public fields exposed to other code.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RennoVia.Controls.WizardControl;
using ChatExaminer.Process;
using ChatExaminer.UI.OpenWizard;

namespace ChatExaminer.UI
{
	public class dialogOpen : System.Windows.Forms.Form
	{
		private RennoVia.Controls.WizardControl.WizardControl wizard;
		private ChatExaminer.UI.OpenWizard.PageWelcome pageWelcome;
		private System.Windows.Forms.OpenFileDialog dialogOpenFile;
		private System.Windows.Forms.FolderBrowserDialog dialogOpenFolder;
		private ChatExaminer.UI.OpenWizard.PageSelectChat pageSelectChat;
		private ChatExaminer.UI.OpenWizard.PageProgress pageProgress;
		public ChatExaminer.Process.MainProcess Process;
		public int ChatType;
		public string ChatBasePath;

		/// <summary>
		/// Chains to the three-argument constructor with an empty chat type.
		/// </summary>
		public dialogOpen(MainProcess process, string commandLine)
			: this(process, commandLine, "")
		{
		
		}
		private System.ComponentModel.Container components = null;
		public string commandLinePath = "";
		public string CommandLineChatType = "";
        public dialogOpen(MainProcess process, string commandLine, string commandLineChatType)
		{
			CommandLineChatType = commandLineChatType;
			this.commandLinePath = commandLine;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Process = process;
			// This must run after InitializeComponent, because wizard and the pages are null
			// before it. An empty path opens on the welcome page, and any other value goes
			// straight to chat selection.
			if(commandLinePath == "")
			{
				wizard.WizardPageControl.SelectedPage = pageWelcome;
			}
			else
			{
				wizard.WizardPageControl.SelectedPage = pageSelectChat;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(dialogOpen));
			this.wizard = new RennoVia.Controls.WizardControl.WizardControl();
			this.pageWelcome = new ChatExaminer.UI.OpenWizard.PageWelcome();
			this.pageSelectChat = new ChatExaminer.UI.OpenWizard.PageSelectChat();
			this.pageProgress = new ChatExaminer.UI.OpenWizard.PageProgress();
			this.dialogOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.dialogOpenFolder = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// wizard
			// 
			this.wizard.DefaultCaptionTitle = "";
			this.wizard.DefaultSubTitle = "";
			this.wizard.Location = new System.Drawing.Point(0, 0);
			this.wizard.Name = "wizard";
			this.wizard.SelectedIndex = -1;
			this.wizard.SelectedPage = null;
			this.wizard.ShowCancelButton = RennoVia.Controls.WizardControl.WizardControl.Status.Enable;
			this.wizard.Size = new System.Drawing.Size(424, 320);
			this.wizard.TabIndex = 0;
			this.wizard.Title = "Opening a Chat Database";
			this.wizard.WizardPages.AddRange(new RennoVia.Controls.WizardControl.WizardPage[] {
																								   this.pageWelcome,
																								   this.pageSelectChat,
																								   this.pageProgress});
			this.wizard.WizardPicture = ((System.Drawing.Image)(resources.GetObject("wizard.WizardPicture")));
			this.wizard.CancelClick += new System.EventHandler(this.wizard_CancelClick);
			// 
			// pageWelcome
			// 
			this.pageWelcome.BackEnabled = false;
			this.pageWelcome.BackTitle = "< Back";
			this.pageWelcome.BackVisible = false;
			this.pageWelcome.CancelTitle = "Cancel";
			this.pageWelcome.CaptionTitle = "";
			this.pageWelcome.FullPage = true;
			this.pageWelcome.Location = new System.Drawing.Point(0, 0);
			this.pageWelcome.Name = "pageWelcome";
			this.pageWelcome.NextTitle = "Next >";
			this.pageWelcome.PageIcon = null;
			this.pageWelcome.ParentWizard = this.wizard;
			this.pageWelcome.Size = new System.Drawing.Size(488, 286);
			this.pageWelcome.SubTitle = "";
			this.pageWelcome.TabIndex = 0;
			// 
			// pageSelectChat
			// 
			this.pageSelectChat.BackTitle = "< Back";
			this.pageSelectChat.CancelTitle = "Cancel";
			this.pageSelectChat.CaptionTitle = "";
			this.pageSelectChat.FullPage = false;
			this.pageSelectChat.Location = new System.Drawing.Point(0, 0);
			this.pageSelectChat.Name = "pageSelectChat";
			this.pageSelectChat.NextTitle = "Next >";
			this.pageSelectChat.PageIcon = null;
			this.pageSelectChat.ParentWizard = this.wizard;
			this.pageSelectChat.Size = new System.Drawing.Size(488, 286);
			this.pageSelectChat.SubTitle = "Select messenger type and the chat database path";
			this.pageSelectChat.TabIndex = 0;
			// 
			// pageProgress
			// 
			this.pageProgress.BackTitle = "< Back";
			this.pageProgress.CancelTitle = "Cancel";
			this.pageProgress.CaptionTitle = "";
			this.pageProgress.FullPage = false;
			this.pageProgress.Location = new System.Drawing.Point(0, 0);
			this.pageProgress.Name = "pageProgress";
			this.pageProgress.NextTitle = "Load";
			this.pageProgress.PageIcon = null;
			this.pageProgress.ParentWizard = this.wizard;
			this.pageProgress.Size = new System.Drawing.Size(488, 286);
			this.pageProgress.SubTitle = "Preparing to read data from the chat database";
			this.pageProgress.TabIndex = 0;
			// 
			// dialogOpen
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(426, 322);
			this.ControlBox = false;
			this.Controls.Add(this.wizard);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "dialogOpen";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Wizard";
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Cancel closes the whole form from any page.
		/// </summary>
		private void wizard_CancelClick(object sender, System.EventArgs e)
		{
			this.Close();
		}

		public string ChooseFileName(string filter, string chatFolder)
		{
			// A new dialog is built on each call, replacing the designer-created one. A null
			// chatFolder keeps the default initial directory.
			dialogOpenFile = new OpenFileDialog();
			dialogOpenFile.Filter = filter;
			dialogOpenFile.Title = "Open Chat database";
			if(chatFolder != null)
			{
				dialogOpenFile.InitialDirectory = chatFolder;
			}
			dialogOpenFile.Multiselect = false;
			// Returns null when the user cancels, so callers must check for null.
			if(dialogOpenFile.ShowDialog(this) == DialogResult.OK)
			{
				return dialogOpenFile.FileName;
			}
			return null;
		}

        public string ChooseFolderName(string chatName, string chatFolder)
        {
            dialogOpenFolder = new FolderBrowserDialog();
            dialogOpenFolder.ShowNewFolderButton = false;
            dialogOpenFolder.Description = "Select " + chatName + " Chat database Folder";
            if (chatFolder != null)
            {
                dialogOpenFolder.SelectedPath = chatFolder;
                // For example, a chatFolder of C:\Chats adds that path on its own line under the
                // description, and the picker also starts there.
                dialogOpenFolder.Description += "\nDefault directory for the database is:\n" + dialogOpenFolder.SelectedPath;
            }
            if (dialogOpenFolder.ShowDialog(this) == DialogResult.OK)
            {
                return dialogOpenFolder.SelectedPath;
            }
            return null;
        }
        
		public void SelectProgressPage()
		{
			// The page is switched before AutomaticLoad is called, so the progress page is already
			// showing while it runs.
			wizard.WizardPageControl.SelectedPage = pageProgress;
			pageProgress.AutomaticLoad();
		}
	}
}
