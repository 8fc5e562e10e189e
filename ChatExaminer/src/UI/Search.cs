/*
 * A search dialog that shows and edits the search settings held in the shared MainProcess's
 * SearchMain object, and runs the search on a worker thread. Each option control writes its new
 * state into SearchMain and sets NeedSearch, so the next search picks up the change. Find starts
 * SearchingThread, which calls Process.Find and then hands the result count back to the UI thread
 * to enable First, Next and Mark All. A static Active flag marks an open dialog, and Stop or
 * closing the dialog aborts the worker.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using ChatExaminer.Process;

namespace ChatExaminer.UI
{
	public class Search : Form
	{
		private Label label1;
		private ComboBox cbxFind;
		private CheckBox cbxUin;
		private CheckBox cbxGender;
		private CheckBox cbxLastName;
		private CheckBox cbxFirstName;
		private CheckBox cbxEmail;
		private CheckBox cbxNickName;
		private CheckBox cbxTime;
		private CheckBox cbxRtfText;
		private CheckBox cbxUtfText;
		private RadioButton rbtAll;
		private RadioButton rbtChatBase;
		private RadioButton rbtContact;
		private Button btnNext;
		private Button btnFirst;
		private Button btnCheckAll;
		private Button btnClose;
		private Button btnFind;
		private GroupBox grpContacts;
		private GroupBox grpMessages;
		private GroupBox grpContext;
		private CheckBox cbxCase;
		private CheckBox cbxWholeWord;
		private GroupBox grpOptions;
		protected MainProcess Process;
		/// <summary>
		/// Static, so it is shared by every Search instance: set on Load and cleared on close, so a
		/// second dialog that loads while one is open closes itself.
		/// </summary>
		protected static bool Active = false;
		private Button btnStop;
		/// <summary>
		/// Worker running SearchingThread; null until the first Find and tested with IsAlive before
		/// it is reused or aborted.
		/// </summary>
		Thread thread;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;

		public Search( MainProcess process )
		{
			InitializeComponent();
			
			// No search is running yet, so there is nothing to stop.
			btnStop.Enabled = false;

			Process = process;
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
			this.label1 = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.cbxFind = new System.Windows.Forms.ComboBox();
			this.grpContacts = new System.Windows.Forms.GroupBox();
			this.cbxGender = new System.Windows.Forms.CheckBox();
			this.cbxLastName = new System.Windows.Forms.CheckBox();
			this.cbxFirstName = new System.Windows.Forms.CheckBox();
			this.cbxEmail = new System.Windows.Forms.CheckBox();
			this.cbxNickName = new System.Windows.Forms.CheckBox();
			this.cbxUin = new System.Windows.Forms.CheckBox();
			this.cbxTime = new System.Windows.Forms.CheckBox();
			this.cbxRtfText = new System.Windows.Forms.CheckBox();
			this.cbxUtfText = new System.Windows.Forms.CheckBox();
			this.grpMessages = new System.Windows.Forms.GroupBox();
			this.rbtAll = new System.Windows.Forms.RadioButton();
			this.grpContext = new System.Windows.Forms.GroupBox();
			this.rbtContact = new System.Windows.Forms.RadioButton();
			this.rbtChatBase = new System.Windows.Forms.RadioButton();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnFirst = new System.Windows.Forms.Button();
			this.btnCheckAll = new System.Windows.Forms.Button();
			this.btnFind = new System.Windows.Forms.Button();
			this.cbxCase = new System.Windows.Forms.CheckBox();
			this.cbxWholeWord = new System.Windows.Forms.CheckBox();
			this.grpOptions = new System.Windows.Forms.GroupBox();
			this.btnStop = new System.Windows.Forms.Button();
			this.grpContacts.SuspendLayout();
			this.grpMessages.SuspendLayout();
			this.grpContext.SuspendLayout();
			this.grpOptions.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(32, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Find:";
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(392, 208);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 21;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// cbxFind
			// 
			this.cbxFind.Location = new System.Drawing.Point(72, 16);
			this.cbxFind.Name = "cbxFind";
			this.cbxFind.Size = new System.Drawing.Size(304, 21);
			this.cbxFind.TabIndex = 0;
			// 
			// grpContacts
			// 
			this.grpContacts.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.cbxGender,
																					  this.cbxLastName,
																					  this.cbxFirstName,
																					  this.cbxEmail,
																					  this.cbxNickName,
																					  this.cbxUin});
			this.grpContacts.Location = new System.Drawing.Point(184, 120);
			this.grpContacts.Name = "grpContacts";
			this.grpContacts.Size = new System.Drawing.Size(192, 112);
			this.grpContacts.TabIndex = 5;
			this.grpContacts.TabStop = false;
			this.grpContacts.Text = "Look in Contacts";
			// 
			// cbxGender
			// 
			this.cbxGender.Location = new System.Drawing.Point(104, 80);
			this.cbxGender.Name = "cbxGender";
			this.cbxGender.Size = new System.Drawing.Size(80, 24);
			this.cbxGender.TabIndex = 16;
			this.cbxGender.Text = "Gender";
			this.cbxGender.CheckedChanged += new System.EventHandler(this.cbxGender_CheckedChanged);
			// 
			// cbxLastName
			// 
			this.cbxLastName.Location = new System.Drawing.Point(104, 48);
			this.cbxLastName.Name = "cbxLastName";
			this.cbxLastName.Size = new System.Drawing.Size(80, 24);
			this.cbxLastName.TabIndex = 15;
			this.cbxLastName.Text = "Last Name";
			this.cbxLastName.CheckedChanged += new System.EventHandler(this.cbxLastName_CheckedChanged);
			// 
			// cbxFirstName
			// 
			this.cbxFirstName.Location = new System.Drawing.Point(104, 16);
			this.cbxFirstName.Name = "cbxFirstName";
			this.cbxFirstName.Size = new System.Drawing.Size(80, 24);
			this.cbxFirstName.TabIndex = 14;
			this.cbxFirstName.Text = "First Name";
			this.cbxFirstName.CheckedChanged += new System.EventHandler(this.cbxFirstName_CheckedChanged);
			// 
			// cbxEmail
			// 
			this.cbxEmail.Location = new System.Drawing.Point(16, 80);
			this.cbxEmail.Name = "cbxEmail";
			this.cbxEmail.Size = new System.Drawing.Size(80, 24);
			this.cbxEmail.TabIndex = 13;
			this.cbxEmail.Text = "Email";
			this.cbxEmail.CheckedChanged += new System.EventHandler(this.cbxEmail_CheckedChanged);
			// 
			// cbxNickName
			// 
			this.cbxNickName.Location = new System.Drawing.Point(16, 48);
			this.cbxNickName.Name = "cbxNickName";
			this.cbxNickName.Size = new System.Drawing.Size(80, 24);
			this.cbxNickName.TabIndex = 12;
			this.cbxNickName.Text = "Nick Name";
			this.cbxNickName.CheckedChanged += new System.EventHandler(this.cbxNickName_CheckedChanged);
			// 
			// cbxUin
			// 
			this.cbxUin.Location = new System.Drawing.Point(16, 16);
			this.cbxUin.Name = "cbxUin";
			this.cbxUin.Size = new System.Drawing.Size(80, 24);
			this.cbxUin.TabIndex = 11;
			this.cbxUin.Text = "Uin";
			this.cbxUin.CheckedChanged += new System.EventHandler(this.cbxUin_CheckedChanged);
			// 
			// cbxTime
			// 
			this.cbxTime.Location = new System.Drawing.Point(104, 12);
			this.cbxTime.Name = "cbxTime";
			this.cbxTime.Size = new System.Drawing.Size(72, 24);
			this.cbxTime.TabIndex = 8;
			this.cbxTime.Text = "Time";
			this.cbxTime.CheckedChanged += new System.EventHandler(this.cbxTime_CheckedChanged);
			// 
			// cbxRtfText
			// 
			this.cbxRtfText.Location = new System.Drawing.Point(16, 12);
			this.cbxRtfText.Name = "cbxRtfText";
			this.cbxRtfText.Size = new System.Drawing.Size(80, 24);
			this.cbxRtfText.TabIndex = 9;
			this.cbxRtfText.Text = "Text";
			this.cbxRtfText.CheckedChanged += new System.EventHandler(this.cbxRtfText_CheckedChanged);
			// 
			// cbxUtfText
			// 
			this.cbxUtfText.Location = new System.Drawing.Point(16, 36);
			this.cbxUtfText.Name = "cbxUtfText";
			this.cbxUtfText.Size = new System.Drawing.Size(72, 24);
			this.cbxUtfText.TabIndex = 10;
			this.cbxUtfText.Text = "UTF Text";
			this.cbxUtfText.CheckedChanged += new System.EventHandler(this.cbxUtfText_CheckedChanged);
			// 
			// grpMessages
			// 
			this.grpMessages.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.cbxTime,
																					  this.cbxRtfText,
																					  this.cbxUtfText});
			this.grpMessages.Location = new System.Drawing.Point(184, 48);
			this.grpMessages.Name = "grpMessages";
			this.grpMessages.Size = new System.Drawing.Size(192, 64);
			this.grpMessages.TabIndex = 10;
			this.grpMessages.TabStop = false;
			this.grpMessages.Text = "Look in Messages";
			// 
			// rbtAll
			// 
			this.rbtAll.Checked = true;
			this.rbtAll.Location = new System.Drawing.Point(16, 12);
			this.rbtAll.Name = "rbtAll";
			this.rbtAll.Size = new System.Drawing.Size(120, 24);
			this.rbtAll.TabIndex = 3;
			this.rbtAll.TabStop = true;
			this.rbtAll.Text = "All";
			this.rbtAll.CheckedChanged += new System.EventHandler(this.rbtAll_CheckedChanged);
			// 
			// grpContext
			// 
			this.grpContext.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.rbtContact,
																					 this.rbtAll,
																					 this.rbtChatBase});
			this.grpContext.Location = new System.Drawing.Point(16, 120);
			this.grpContext.Name = "grpContext";
			this.grpContext.Size = new System.Drawing.Size(160, 112);
			this.grpContext.TabIndex = 12;
			this.grpContext.TabStop = false;
			this.grpContext.Text = "Look in";
			// 
			// rbtContact
			// 
			this.rbtContact.Location = new System.Drawing.Point(16, 84);
			this.rbtContact.Name = "rbtContact";
			this.rbtContact.Size = new System.Drawing.Size(120, 24);
			this.rbtContact.TabIndex = 6;
			this.rbtContact.Text = "Current Contact";
			this.rbtContact.CheckedChanged += new System.EventHandler(this.rbtContact_CheckedChanged);
			// 
			// rbtChatBase
			// 
			this.rbtChatBase.Location = new System.Drawing.Point(16, 48);
			this.rbtChatBase.Name = "rbtChatBase";
			this.rbtChatBase.Size = new System.Drawing.Size(138, 24);
			this.rbtChatBase.TabIndex = 5;
			this.rbtChatBase.Text = "Current Chat Database";
			this.rbtChatBase.CheckedChanged += new System.EventHandler(this.rbtChatBase_CheckedChanged);
			// 
			// btnNext
			// 
			this.btnNext.Enabled = false;
			this.btnNext.Location = new System.Drawing.Point(392, 128);
			this.btnNext.Name = "btnNext";
			this.btnNext.TabIndex = 19;
			this.btnNext.Text = "Next";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnFirst
			// 
			this.btnFirst.Enabled = false;
			this.btnFirst.Location = new System.Drawing.Point(392, 96);
			this.btnFirst.Name = "btnFirst";
			this.btnFirst.TabIndex = 18;
			this.btnFirst.Text = "First";
			this.btnFirst.Click += new System.EventHandler(this.btnFirst_Click);
			// 
			// btnCheckAll
			// 
			this.btnCheckAll.Enabled = false;
			this.btnCheckAll.Location = new System.Drawing.Point(392, 160);
			this.btnCheckAll.Name = "btnCheckAll";
			this.btnCheckAll.TabIndex = 20;
			this.btnCheckAll.Text = "Mark All";
			this.btnCheckAll.Click += new System.EventHandler(this.btnCheckAll_Click);
			// 
			// btnFind
			// 
			this.btnFind.Location = new System.Drawing.Point(392, 16);
			this.btnFind.Name = "btnFind";
			this.btnFind.TabIndex = 17;
			this.btnFind.Text = "Find";
			this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
			// 
			// cbxCase
			// 
			this.cbxCase.Location = new System.Drawing.Point(16, 12);
			this.cbxCase.Name = "cbxCase";
			this.cbxCase.Size = new System.Drawing.Size(120, 24);
			this.cbxCase.TabIndex = 1;
			this.cbxCase.Text = "Match Case";
			this.cbxCase.CheckedChanged += new System.EventHandler(this.cbxCase_CheckedChanged);
			// 
			// cbxWholeWord
			// 
			this.cbxWholeWord.Location = new System.Drawing.Point(16, 36);
			this.cbxWholeWord.Name = "cbxWholeWord";
			this.cbxWholeWord.Size = new System.Drawing.Size(120, 24);
			this.cbxWholeWord.TabIndex = 2;
			this.cbxWholeWord.Text = "Match Whole Word";
			this.cbxWholeWord.CheckedChanged += new System.EventHandler(this.cbWholeWord_CheckedChanged);
			// 
			// grpOptions
			// 
			this.grpOptions.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.cbxCase,
																					 this.cbxWholeWord});
			this.grpOptions.Location = new System.Drawing.Point(16, 48);
			this.grpOptions.Name = "grpOptions";
			this.grpOptions.Size = new System.Drawing.Size(160, 64);
			this.grpOptions.TabIndex = 20;
			this.grpOptions.TabStop = false;
			this.grpOptions.Text = "Options";
			// 
			// btnStop
			// 
			this.btnStop.Location = new System.Drawing.Point(392, 48);
			this.btnStop.Name = "btnStop";
			this.btnStop.TabIndex = 22;
			this.btnStop.Text = "Stop";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// Search
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(482, 248);
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.grpOptions);
			this.Controls.Add(this.btnFind);
			this.Controls.Add(this.btnCheckAll);
			this.Controls.Add(this.btnFirst);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.grpContext);
			this.Controls.Add(this.grpMessages);
			this.Controls.Add(this.grpContacts);
			this.Controls.Add(this.cbxFind);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Search";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Search";
			this.Load += new System.EventHandler(this.Search_Load);
			this.Closed += new System.EventHandler(this.Search_Closed);
			this.grpContacts.ResumeLayout(false);
			this.grpMessages.ResumeLayout(false);
			this.grpContext.ResumeLayout(false);
			this.grpOptions.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		private void btnFind_Click(object sender, EventArgs e)
		{
			// Only non-empty text that is not already in the history is added, so the drop-down
			// list never gets duplicates.
			if( cbxFind.Text != "" && Process.SearchMain.History.IndexOf( cbxFind.Text) < 0 )
			{
				Process.SearchMain.History.Add( cbxFind.Text );
				cbxFind.Items.Add( cbxFind.Text );
			}

			// Navigation stays disabled while the search runs; SearchingThread turns it back on
			// with the result.
			btnFind.Enabled = false;
			btnStop.Enabled = true;
			btnFirst.Enabled = false;
			btnNext.Enabled = false;
			btnCheckAll.Enabled = false;

			// A new worker starts only when none is running; otherwise the running one is aborted
			// and no new search begins.
			if( thread == null || !thread.IsAlive )
			{
				thread = new Thread( new ThreadStart(SearchingThread) );
				thread.Start();
			}
			else
			{
				thread.Abort();
				thread = null;
			}			
		}

		/// <summary>
		/// Runs off the UI thread, so it reads the query and updates the controls through Invoke,
		/// with Process.Find doing the work in between.
		/// </summary>
		private void SearchingThread()
		{
			// The dialog's controls are read and set on its own thread.
			int found = Process.Find( (string)Invoke( new Func<string>( delegate { return cbxFind.Text; } ) ) );
			Invoke( new MethodInvoker( delegate
			{
				// Example: found = 0 leaves First, Next and Mark All disabled; found = 3 enables
				// them and sets the title to "3 Items Found".
				btnFirst.Enabled = btnNext.Enabled = btnCheckAll.Enabled = found > 0;
				Process.InvokeSelectNextFounded();
				this.Text = found.ToString() + " Items Found";
				btnFind.Enabled = true;
				btnStop.Enabled = false;
			} ) );
		}

		private void btnFirst_Click(object sender, EventArgs e)
		{
			// Resets the result position before selecting, so First shows the earliest match.
			Process.SetFirstFounded();
			Process.SelectNextFounded();
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			// A false return means no further match; on Yes a second call is made, which the
			// prompt describes as starting again from the beginning.
			if( !Process.SelectNextFounded() )
				if( MessageBox.Show( this, "The search has reached the end of the database. Would you like to start at the beginning?", "Zenvador's Chat Examiner", MessageBoxButtons.YesNo ) == DialogResult.Yes )
					Process.SelectNextFounded();
		}

		private void btnCheckAll_Click(object sender, EventArgs e)
		{
			// Sets the flag and then reuses the whole Find path, so Mark All runs a full search
			// with CheckAll on.
			Process.SearchMain.CheckAll = true;
			btnFind_Click( sender, e );
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
			Active = false;
		}

		private void Search_Load(object sender, EventArgs e)
		{
			// Another Search dialog is already open, so this one closes.
			if( Active ) 
				Close();

			Active = true;

			// Any exception while copying settings is swallowed, so the dialog still opens with
			// its designer defaults.
			try
			{
				SetControls();
			}
			catch	
			{
			}
		}

		/// <summary>
		/// Copies SearchMain into the controls; each control whose state changes fires its handler,
		/// which writes the same value back and sets NeedSearch.
		/// </summary>
		public void SetControls()
		{
			cbxFind.Items.Clear();
			cbxFind.Items.AddRange( Process.SearchMain.History.ToArray() );

			cbxCase.Checked = Process.SearchMain.Case;
			cbxWholeWord.Checked = Process.SearchMain.WholeWord;

			cbxUin.Checked = Process.SearchMain.Uin;
			cbxGender.Checked = Process.SearchMain.Gender;
			cbxLastName.Checked = Process.SearchMain.LastName;
			cbxFirstName.Checked = Process.SearchMain.FirstName;
			cbxEmail.Checked = Process.SearchMain.Email;
			cbxNickName.Checked = Process.SearchMain.NickName;

			cbxTime.Checked = Process.SearchMain.Time;
			cbxRtfText.Checked = Process.SearchMain.RtfText;
			cbxUtfText.Checked = Process.SearchMain.UtfText;

			// Only one radio button is set here; a context other than these three leaves the radio
			// buttons as they were.
			switch( Process.SearchMain.SearchContext )
			{
				case SearchProperties.SearchPropertiesEnum.All:
					rbtAll.Checked = true;
					break;
				case SearchProperties.SearchPropertiesEnum.CurrentChatBase:
					rbtChatBase.Checked = true;
					break;
				case SearchProperties.SearchPropertiesEnum.CurrentContact:
					rbtContact.Checked = true;
					break;
			}
		}

		private void cbxCase_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.Case = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;
		}

		private void cbWholeWord_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.WholeWord = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;
		}

		private void rbtAll_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.SearchContext = SearchProperties.SearchPropertiesEnum.All;
			Process.SearchMain.NeedSearch = true;
		}

		private void rbtChat_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.SearchContext = SearchProperties.SearchPropertiesEnum.CurrentChat;
			Process.SearchMain.NeedSearch = true;
		}

		private void rbtChatBase_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.SearchContext = SearchProperties.SearchPropertiesEnum.CurrentChatBase;
			Process.SearchMain.NeedSearch = true;
		}

		private void rbtContact_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.SearchContext = SearchProperties.SearchPropertiesEnum.CurrentContact;
			// While Current Contact is checked, the contact-field options are disabled; unchecking
			// it fires this handler again and enables them.
			grpContacts.Enabled = !((RadioButton)sender).Checked;
			Process.SearchMain.NeedSearch = true;
		}

		private void cbxText_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.Text = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxRtfText_CheckedChanged(object sender, EventArgs e)
		{
			// The message-text option drives both Text and RtfText at once.
			Process.SearchMain.Text = Process.SearchMain.RtfText = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxTime_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.Time = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxUtfText_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.UtfText = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxUin_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.Uin = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxNickName_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.NickName = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxEmail_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.Email = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxFirstName_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.FirstName = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxLastName_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.LastName = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void cbxGender_CheckedChanged(object sender, EventArgs e)
		{
			Process.SearchMain.Gender = ((CheckBox)sender).Checked;
			Process.SearchMain.NeedSearch = true;			
		}

		private void btnStop_Click(object sender, EventArgs e)
		{
			if( thread != null && thread.IsAlive )
			{
				// Join waits for the aborted worker to end before Find is enabled again, so two
				// searches cannot overlap.
				thread.Abort();
				thread.Join();
			}

			btnStop.Enabled = false;
			btnFind.Enabled = true;
		}

		private void Search_Closed(object sender, EventArgs e)
		{
			// Clears the flag and stops any running worker, so no search keeps going after the
			// dialog is gone.
			Active = false;
			
			if( thread != null && thread.IsAlive )
			{
				thread.Abort();
				thread.Join();
			}
		}
	}
}
