/*
 * A user control that lists the contacts of the current chat in a data grid, bound to the
 * "Chat.ChatContact" relation of the data set it takes from MainProcess on load. Row clicks,
 * current-cell changes and the context menu send their work to MainProcess, which calls back into
 * the public methods here to rebind, move the current chat or contact, or change column widths.
 * Column widths and visibility for each chat live in rows of the data set. SetControlProperties
 * and RefreshGrid apply them to the column styles, and SaveControlProperties writes them back.
 * Process must be set before the control loads.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using ChatExaminer.Business;
using ChatExaminer.Process;



using RennoVia.Controls.WindowContainer;

namespace ChatExaminer.UI
{
	/// <summary>
	/// Summary description for ContactList.
	/// </summary>
	public class ContactList : System.Windows.Forms.UserControl
	{
		private RennoVia.Controls.WindowContainer.ToolPanel panelContactList;
		private System.Windows.Forms.DataGrid gridContactList;
		private ChatExaminer.Business.DataChatExaminer chatExaminer1;
		private System.Windows.Forms.DataGridTableStyle tsContactList;
		private System.Windows.Forms.DataGridTextBoxColumn csUin;
		private System.Windows.Forms.DataGridTextBoxColumn csNickName;
		private System.Windows.Forms.DataGridTextBoxColumn csEmail;
		private System.Windows.Forms.DataGridTextBoxColumn csFirstName;
		private System.Windows.Forms.DataGridTextBoxColumn csLastName;
		private System.Windows.Forms.DataGridTextBoxColumn csAge;
		private System.Windows.Forms.MenuItem menuProperties;
		private System.Windows.Forms.ContextMenu menuContactList;
		private System.Windows.Forms.DataGridTextBoxColumn csMessages;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuUin;
		private System.Windows.Forms.MenuItem menuNickName;
		private System.Windows.Forms.MenuItem menuMsgs;
		private System.Windows.Forms.MenuItem menuEmail;
		private System.Windows.Forms.MenuItem menuFirstName;
		private System.Windows.Forms.MenuItem menuLastName;
		private System.Windows.Forms.MenuItem menuAge;
		private System.Windows.Forms.MenuItem menuGender;
		private System.Windows.Forms.DataGridTextBoxColumn csGender;
		private CheckBoxColumn csContactExport;
		private ChatExaminer.Process.MainProcess process;
		protected System.EventHandler onClose;
		/// <summary>
		/// Height of the control when it loaded.
		/// </summary>
		public int VisibleHeight;

		/// <summary>
		/// Currency manager for the Chat table, or null when there are no chats, so callers must
		/// check for null before reading Position or Current.
		/// </summary>
		private CurrencyManager context
		{
			get
			{
				if (chatExaminer1.Chat.Count != 0)
					return (CurrencyManager)gridContactList.BindingContext[chatExaminer1, "Chat"];				
				else
					return null;				
			}
		}

		/// <summary>
		/// Currency manager for the contacts of the current chat. Its position is the selected
		/// contact, and its List is the DataView the grid shows.
		/// </summary>
		private CurrencyManager contextContact
		{
			get
			{
				return (CurrencyManager)gridContactList.BindingContext[chatExaminer1, "Chat.ChatContact"];
			}
		}

		public ChatExaminer.Process.MainProcess Process {
			get	{ return process; }
			set	{ process = value; }
		}

		/// <summary>
		/// Handler run when the panel's close button is pressed. It must be set before the panel
		/// can be closed.
		/// </summary>
		public EventHandler OnClose {
			set { onClose = value; }
		}



		///	<summary> 
		///	Required designer variable.
		///	</summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Row of the contact last chosen through SelectContact. UpdateInfo reads it to build the
		/// status text.
		/// </summary>
		public ChatExaminer.Business.DataChatExaminer.ContactsRow SelectedContactsRow = null;

		public ContactList() {
			InitializeComponent();
		}

		///	<summary> 
		///	Clean up any resources being used.
		///	</summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if ( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		

		#region  Component Designer generated code 
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panelContactList = new RennoVia.Controls.WindowContainer.ToolPanel();
            this.gridContactList = new System.Windows.Forms.DataGrid();
            this.menuContactList = new System.Windows.Forms.ContextMenu();
            this.menuProperties = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuUin = new System.Windows.Forms.MenuItem();
            this.menuNickName = new System.Windows.Forms.MenuItem();
            this.menuMsgs = new System.Windows.Forms.MenuItem();
            this.menuEmail = new System.Windows.Forms.MenuItem();
            this.menuFirstName = new System.Windows.Forms.MenuItem();
            this.menuLastName = new System.Windows.Forms.MenuItem();
            this.menuAge = new System.Windows.Forms.MenuItem();
            this.menuGender = new System.Windows.Forms.MenuItem();
            this.chatExaminer1 = new ChatExaminer.Business.DataChatExaminer();
            this.tsContactList = new System.Windows.Forms.DataGridTableStyle();
            this.csContactExport = new ChatExaminer.UI.CheckBoxColumn();
            this.csUin = new System.Windows.Forms.DataGridTextBoxColumn();
            this.csNickName = new System.Windows.Forms.DataGridTextBoxColumn();
            this.csMessages = new System.Windows.Forms.DataGridTextBoxColumn();
            this.csEmail = new System.Windows.Forms.DataGridTextBoxColumn();
            this.csFirstName = new System.Windows.Forms.DataGridTextBoxColumn();
            this.csLastName = new System.Windows.Forms.DataGridTextBoxColumn();
            this.csAge = new System.Windows.Forms.DataGridTextBoxColumn();
            this.csGender = new System.Windows.Forms.DataGridTextBoxColumn();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.gridContactList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chatExaminer1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelContactList
            // 
            this.panelContactList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.panelContactList.CloseButtonBackColor = System.Drawing.SystemColors.Control;
            this.panelContactList.CloseButtonForeColor = System.Drawing.SystemColors.Control;
            this.panelContactList.CloseButtonVisible = true;
            this.panelContactList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelContactList.HeaderBackColor = System.Drawing.SystemColors.Control;
            this.panelContactList.HeaderCaption = "Contact List";
            this.panelContactList.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.panelContactList.Location = new System.Drawing.Point(0, 0);
            this.panelContactList.Name = "panelContactList";
            this.panelContactList.Size = new System.Drawing.Size(464, 224);
            this.panelContactList.TabIndex = 0;
            this.panelContactList.Text = "toolPanel1";
            this.panelContactList.Closing += new RennoVia.Controls.WindowContainer.ClosingEvent(this.onPanelClosing);
            // 
            // gridContactList
            // 
            this.gridContactList.AllowNavigation = false;
            this.gridContactList.AlternatingBackColor = System.Drawing.Color.LightGray;
            this.gridContactList.BackColor = System.Drawing.Color.DarkGray;
            this.gridContactList.BackgroundColor = System.Drawing.Color.DarkGray;
            this.gridContactList.CaptionBackColor = System.Drawing.Color.White;
            this.gridContactList.CaptionFont = new System.Drawing.Font("Verdana", 10F);
            this.gridContactList.CaptionForeColor = System.Drawing.Color.Navy;
            this.gridContactList.CaptionVisible = false;
            this.gridContactList.ContextMenu = this.menuContactList;
            this.gridContactList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridContactList.ForeColor = System.Drawing.Color.Black;
            this.gridContactList.GridLineColor = System.Drawing.Color.Black;
            this.gridContactList.GridLineStyle = System.Windows.Forms.DataGridLineStyle.None;
            this.gridContactList.HeaderBackColor = System.Drawing.Color.Silver;
            this.gridContactList.HeaderForeColor = System.Drawing.Color.Black;
            this.gridContactList.LinkColor = System.Drawing.Color.Navy;
            this.gridContactList.Location = new System.Drawing.Point(0, 0);
            this.gridContactList.Name = "gridContactList";
            this.gridContactList.ParentRowsBackColor = System.Drawing.Color.White;
            this.gridContactList.ParentRowsForeColor = System.Drawing.Color.Black;
            this.gridContactList.ReadOnly = true;
            this.gridContactList.RowHeadersVisible = false;
            this.gridContactList.RowHeaderWidth = 20;
            this.gridContactList.SelectionBackColor = System.Drawing.Color.Navy;
            this.gridContactList.SelectionForeColor = System.Drawing.Color.White;
            this.gridContactList.Size = new System.Drawing.Size(536, 224);
            this.gridContactList.TabIndex = 1;
            this.gridContactList.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.tsContactList});
            this.gridContactList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridContactList_MouseUp);
            this.gridContactList.CurrentCellChanged += new System.EventHandler(this.gridContactList_CurrentCellChanged);
            // 
            // menuContactList
            // 
            this.menuContactList.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuProperties,
            this.menuItem10,
            this.menuUin,
            this.menuNickName,
            this.menuMsgs,
            this.menuEmail,
            this.menuFirstName,
            this.menuLastName,
            this.menuAge,
            this.menuGender});
            // 
            // menuProperties
            // 
            this.menuProperties.DefaultItem = true;
            this.menuProperties.Enabled = false;
            this.menuProperties.Index = 0;
            this.menuProperties.Text = "Properties";
            this.menuProperties.Click += new System.EventHandler(this.menuProperties_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 1;
            this.menuItem10.Text = "-";
            // 
            // menuUin
            // 
            this.menuUin.Checked = true;
            this.menuUin.Enabled = false;
            this.menuUin.Index = 2;
            this.menuUin.Text = "Uin";
            this.menuUin.Click += new System.EventHandler(this.menuColumn_Click);
            // 
            // menuNickName
            // 
            this.menuNickName.Checked = true;
            this.menuNickName.Enabled = false;
            this.menuNickName.Index = 3;
            this.menuNickName.Text = "Nick Name";
            this.menuNickName.Click += new System.EventHandler(this.menuColumn_Click);
            // 
            // menuMsgs
            // 
            this.menuMsgs.Checked = true;
            this.menuMsgs.Enabled = false;
            this.menuMsgs.Index = 4;
            this.menuMsgs.Text = "Messages";
            this.menuMsgs.Click += new System.EventHandler(this.menuColumn_Click);
            // 
            // menuEmail
            // 
            this.menuEmail.Checked = true;
            this.menuEmail.Enabled = false;
            this.menuEmail.Index = 5;
            this.menuEmail.Text = "Email";
            this.menuEmail.Click += new System.EventHandler(this.menuColumn_Click);
            // 
            // menuFirstName
            // 
            this.menuFirstName.Checked = true;
            this.menuFirstName.Enabled = false;
            this.menuFirstName.Index = 6;
            this.menuFirstName.Text = "First Name";
            this.menuFirstName.Click += new System.EventHandler(this.menuColumn_Click);
            // 
            // menuLastName
            // 
            this.menuLastName.Checked = true;
            this.menuLastName.Enabled = false;
            this.menuLastName.Index = 7;
            this.menuLastName.Text = "Last Name";
            this.menuLastName.Click += new System.EventHandler(this.menuColumn_Click);
            // 
            // menuAge
            // 
            this.menuAge.Checked = true;
            this.menuAge.Enabled = false;
            this.menuAge.Index = 8;
            this.menuAge.Text = "Age";
            this.menuAge.Click += new System.EventHandler(this.menuColumn_Click);
            // 
            // menuGender
            // 
            this.menuGender.Checked = true;
            this.menuGender.Enabled = false;
            this.menuGender.Index = 9;
            this.menuGender.Text = "Gender";
            this.menuGender.Click += new System.EventHandler(this.menuColumn_Click);
            // 
            // chatExaminer1
            // 
            this.chatExaminer1.DataSetName = "ChatExaminer";
            this.chatExaminer1.Locale = new System.Globalization.CultureInfo("en-US");
            // 
            // tsContactList
            // 
            this.tsContactList.DataGrid = this.gridContactList;
            this.tsContactList.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.csContactExport,
            this.csUin,
            this.csNickName,
            this.csMessages,
            this.csEmail,
            this.csFirstName,
            this.csLastName,
            this.csAge,
            this.csGender});
            this.tsContactList.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tsContactList.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.tsContactList.MappingName = "Contacts";
            this.tsContactList.RowHeadersVisible = false;
            this.tsContactList.RowHeaderWidth = 20;
            // 
            // csContactExport
            // 
            this.csContactExport.AllowNull = false;
            this.csContactExport.FalseValue = 0;
            this.csContactExport.HeaderText = "Export";
            this.csContactExport.MappingName = "export";
            this.csContactExport.NullValue = 2;
            this.csContactExport.TrueValue = 1;
            this.csContactExport.Width = 67;
            // 
            // csUin
            // 
            this.csUin.Format = "";
            this.csUin.FormatInfo = null;
            this.csUin.HeaderText = "UIN";
            this.csUin.MappingName = "uin";
            this.csUin.NullText = "";
            this.csUin.ReadOnly = true;
            this.csUin.Width = 70;
            // 
            // csNickName
            // 
            this.csNickName.Format = "";
            this.csNickName.FormatInfo = null;
            this.csNickName.HeaderText = "NickName";
            this.csNickName.MappingName = "nickName";
            this.csNickName.NullText = "";
            this.csNickName.ReadOnly = true;
            this.csNickName.Width = 75;
            // 
            // csMessages
            // 
            this.csMessages.Format = "";
            this.csMessages.FormatInfo = null;
            this.csMessages.HeaderText = "Msgs";
            this.csMessages.MappingName = "messages";
            this.csMessages.NullText = "0";
            this.csMessages.ReadOnly = true;
            this.csMessages.Width = 35;
            // 
            // csEmail
            // 
            this.csEmail.Format = "";
            this.csEmail.FormatInfo = null;
            this.csEmail.HeaderText = "Email";
            this.csEmail.MappingName = "email";
            this.csEmail.NullText = "";
            this.csEmail.ReadOnly = true;
            this.csEmail.Width = 122;
            // 
            // csFirstName
            // 
            this.csFirstName.Format = "";
            this.csFirstName.FormatInfo = null;
            this.csFirstName.HeaderText = "First Name";
            this.csFirstName.MappingName = "firstName";
            this.csFirstName.NullText = "";
            this.csFirstName.ReadOnly = true;
            this.csFirstName.Width = 65;
            // 
            // csLastName
            // 
            this.csLastName.Format = "";
            this.csLastName.FormatInfo = null;
            this.csLastName.HeaderText = "Last Name";
            this.csLastName.MappingName = "lastName";
            this.csLastName.NullText = "";
            this.csLastName.ReadOnly = true;
            this.csLastName.Width = 65;
            // 
            // csAge
            // 
            this.csAge.Format = "";
            this.csAge.FormatInfo = null;
            this.csAge.HeaderText = "Age";
            this.csAge.MappingName = "age";
            this.csAge.NullText = "";
            this.csAge.ReadOnly = true;
            this.csAge.Width = 30;
            // 
            // csGender
            // 
            this.csGender.Format = "{0}?\"M\":\"F\"";
            this.csGender.FormatInfo = null;
            this.csGender.HeaderText = "Gender";
            this.csGender.MappingName = "gender";
            this.csGender.NullText = "";
            this.csGender.ReadOnly = true;
            this.csGender.Width = 50;
            // 
            // menuItem9
            // 
            this.menuItem9.Index = -1;
            this.menuItem9.Text = "";
            // 
            // ContactList
            // 
            this.Controls.Add(this.panelContactList);
            this.Name = "ContactList";
            this.Size = new System.Drawing.Size(464, 224);
            this.Load += new System.EventHandler(this.ContactList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridContactList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chatExaminer1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Replaces the designer's data set with the shared one from process, so Process must be
		/// set first. The final Synchronize(false) clears DataSource again, so rows appear only
		/// after a later Synchronize(true).
		/// </summary>
		private void ContactList_Load(object sender, System.EventArgs e)
		{
			VisibleHeight = this.Height;
			chatExaminer1	= process.chatExaminer;
			panelContactList.Controls.Add(gridContactList);
			// Under Mono a relation of an empty table cannot be bound.
			if (chatExaminer1.Chat.Count > 0)
				gridContactList.SetDataBinding(chatExaminer1, "Chat.ChatContact");
			Synchronize(false);
		}

		/// <summary>
		/// Commits the message grid's pending state before the contact changes, highlights the
		/// whole current row, then lets the process load that contact's messages.
		/// </summary>
		private void gridContactList_CurrentCellChanged(object sender, System.EventArgs e)
		{
			process.messages.synchronizeDB(true);
			gridContactList.Select(gridContactList.CurrentCell.RowNumber);
			process.ContactChanged();
		}

		/// <summary>
		/// Closing is always cancelled: the panel stays alive and onClose decides what to hide or
		/// show.
		/// </summary>
		private void onPanelClosing(CancelEventArgs e)
		{
			onClose(this, new EventArgs());
			e.Cancel = true;
		}

		/// <summary>
		/// Reads the "key" column of the current contact row and opens its properties. Nothing
		/// happens when the grid has no current row.
		/// </summary>
		private void menuProperties_Click(object sender, System.EventArgs e)
		{
			if (gridContactList.CurrentRowIndex != -1)
			{
				process.ShowContactProperties((int)((DataRowView)gridContactList.BindingContext[chatExaminer1, "Chat.ChatContact"].Current)["key"]);
			}
		}

		/// <summary>
		/// Column menu items all share this handler. The process decides how to toggle the column,
		/// usually through SetColumnVisibility and SynchronizeMenu.
		/// </summary>
		private void menuColumn_Click(object sender, System.EventArgs e)
		{
			process.SetContactListColumnVisibility((MenuItem)sender);
		}

		private void gridContactList_Click(object sender, System.EventArgs e)
		{
			gridContactList.EndEdit(gridContactList.TableStyles[0].GridColumnStyles[gridContactList.CurrentCell.ColumnNumber], gridContactList.CurrentCell.RowNumber, true);
		}

		/// <summary>
		/// checkbox columns
		/// </summary>
		int oldRow = -1;
		/// <summary>
		/// Handles clicks on the Export checkbox column. Any exception is logged and swallowed, and
		/// contactlistclick is set whether or not the click succeeded.
		/// </summary>
		private void gridContactList_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				process.messages.synchronizeDB(true);
				DataGrid.HitTestInfo hTest = gridContactList.HitTest(e.X, e.Y);
				if ((hTest.Row != -1) && (hTest.Column != -1))
				{
					// The export column is found by its index in the "Contacts" style, so moving
					// it in the designer needs no change here.
					if (hTest.Column == gridContactList.TableStyles["Contacts"].GridColumnStyles.IndexOf(csContactExport))
					{
						// Toggles the export flag of the clicked row: a ticked contact (1) is
						// unticked, an unticked (0) or mixed (2) one is ticked. The row's value is
						// read, since under Mono the cell does not give it as a bool.
						object export = ((DataRowView)contextContact.List[hTest.Row])["export"];
						CheckState cs = (export is int && (int)export == 1) ? CheckState.Unchecked : CheckState.Checked;
						gridContactList.BeginEdit(csContactExport, hTest.Row);
						// The new state is stored through the process under the key of the grid's
						// current row, between BeginEdit and EndEdit so that the cell repaints.
						process.ChangeContactExport((int)((DataRowView)gridContactList.BindingContext[chatExaminer1, "Chat.ChatContact"].Current)["key"],cs);
						gridContactList.EndEdit(csContactExport, hTest.Row, false);	
					}
				}
				// Remembers the last row hit, or -1 when the click missed the rows.
				oldRow = hTest.Row;
			}
			catch (Exception ex)
			{
				Log.Write(ex, false);
			}
			process.contactlistclick = true;
		}


		/// <summary>
		/// Under Mono a refresh does not reach the grid, which lies two panels down.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			gridContactList.Refresh();
		}

		/// <summary>
		/// Makes the chat at Index current, which also switches the contact relation to that chat's
		/// contacts. It then clears the row highlight and reapplies column widths and menu states
		/// through RefreshControl.
		/// </summary>
		public void ChangeChatBase(int Index)
		{
			try
			{
				context.Position = Index;
			}
			catch (IndexOutOfRangeException)
			{
				// Under Mono the contact list of the new chat reports a move before it has a
				// position; its messages follow once it has one. Mono moves a bound grid to the
				// new messages' row before it makes their rows, so the message grid is unbound
				// meanwhile: one that showed no messages has no row to move to.
				if (contextContact.Count > 0)
				{
					DataGrid messages = process.messages.gridMessages;
					object messagesSource = messages.DataSource;
					string messagesMember = messages.DataMember;
					messages.DataSource = null;
					contextContact.Position = 0;
					messages.SetDataBinding(messagesSource, messagesMember);
				}
			}
			// VisibleRowCount is checked first so that UnSelect is not called on an empty grid.
			if (gridContactList.VisibleRowCount>0 && gridContactList.CurrentRowIndex != -1) gridContactList.UnSelect(gridContactList.CurrentRowIndex);
			RefreshControl();
		}

		/// <summary>
		/// Finds the text stored in hash for node, pulls the two nick names out of it, and selects
		/// a contact whose NickName cell matches either one. For example, "From:alice To:bob:   hi"
		/// gives fromNick "alice" (cut at " To:") and toNick "bob" (cut at ":   ").
		/// </summary>
		public void SetCurrentKey(Hashtable hash, TreeNode node)
		{
			string fromNick="",toNick="",content="";
			bool searching = true;
			IDictionaryEnumerator dicEnt = hash.GetEnumerator();
			// Stops at the first entry whose key is the same node object, compared by reference.
			while (dicEnt.MoveNext() && searching != false)
			{
				if (dicEnt.Key == node)
				{
					if (dicEnt.Value is BookmarkData)
					{
						content = ((BookmarkData)dicEnt.Value).Content;
						
					}
					else
					{
						content = (string)dicEnt.Value;

					}
					searching = false;
				}
			}
			//splitting user1 & user2
			fromNick= content.Substring(content.IndexOf("From:")+"From:".Length);
			toNick= fromNick.Substring(fromNick.IndexOf("To:")+"To:".Length);     
			
			fromNick = fromNick.Remove(fromNick.IndexOf(" To:"), fromNick.Length - fromNick.IndexOf(" To:"));
			toNick = toNick.Remove(toNick.IndexOf(":   "), toNick.Length - toNick.IndexOf(":   "));
			// Column 2 is NickName and column 3 is Msgs, in the order set in tsContactList. Every
			// matching row is selected in turn, and the loop stops at the first match with a
			// nonzero message count. If no match has messages, the last match stays selected.
			for (int i = 0; i < contextContact.Count; i++)
			{
				if (((string)gridContactList[i, 2] == fromNick) || ((string)gridContactList[i, 2] == toNick))
				{
					if (gridContactList.CurrentRowIndex != -1)
						gridContactList.UnSelect(gridContactList.CurrentRowIndex);
					contextContact.Position = i;
					process.messages.synchronizeDB(true);
					gridContactList.Select(gridContactList.CurrentCell.RowNumber);
					process.ContactChanged();
					if (((int)gridContactList[i, 3]) != 0)
						break;
				}
			}
			
		}
			
		/// <summary>
		/// Returns the primary key of the current contact, or -1 when no contact is current.
		/// </summary>
		public int GetCurrentKey()
		{
			if (contextContact.Position!=-1)
			{
				return ((DataChatExaminer.ContactsRow)((DataRowView)contextContact.Current).Row).key;
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Reapplies the per-chat layout and updates the context menu. With contacts shown, only
		/// items whose column is checked are enabled. With none, every item is disabled and the
		/// grid's bindings are reset.
		/// </summary>
		public void RefreshControl()
		{
			SetControlProperties();
		    ((DataView)this.contextContact.List).AllowNew = false;
			if (contextContact.Count > 0)
			{
				menuProperties.Enabled = true;
				if (menuUin.Checked) menuUin.Enabled = true;
				if (menuNickName.Checked) menuNickName.Enabled = true;
				if (menuMsgs.Checked) menuMsgs.Enabled = true;
				if (menuEmail.Checked) menuEmail.Enabled = true;
				if (menuFirstName.Checked) menuFirstName.Enabled = true;
				if (menuLastName.Checked) menuLastName.Enabled = true;
				if (menuAge.Checked) menuAge.Enabled = true;
				if (menuGender.Checked) menuGender.Enabled = true;
			}
			else
			{
				menuProperties.Enabled = false;
				menuUin.Enabled = false;
				menuNickName.Enabled = false;
				menuMsgs.Enabled = false;
				menuEmail.Enabled = false;
				menuFirstName.Enabled = false;
				menuLastName.Enabled = false;
				menuAge.Enabled = false;
				menuGender.Enabled = false;
				gridContactList.ResetBindings();
			}			

			gridContactList.Refresh();
		}
		
		/// <summary>
		/// With true, rebinds the grid to the contact relation and logs any binding error. With
		/// false, unbinds the grid completely.
		/// </summary>
		public void Synchronize(bool flag)
		{
			if(flag)
			{
				try
				{
					gridContactList.ResetBindings();
					gridContactList.SetDataBinding(chatExaminer1, "Chat.ChatContact");
					gridContactList.Refresh();
				}
				catch(Exception ex)
				{
					Log.Write(ex, false);
				}
			}
			else
			{
				gridContactList.DataSource = null;
				gridContactList.ResetBindings();
				gridContactList.Refresh();
			}
		}
		
		/// <summary>
		/// The menu text without spaces names the column style by MappingName, for example "First
		/// Name" becomes "FirstName" for "firstName". If the item is checked, the width stored in
		/// preferences is restored. Otherwise the current width is saved there and the column is
		/// hidden with width 0.
		/// </summary>
		public void SetColumnVisibility(MenuItem mitem)
		{

			GridColumnStylesCollection gcs = gridContactList.TableStyles[0].GridColumnStyles;
			string mitemText = mitem.Text.Replace(" ","");//remove spaces for csMessages, csNickName and csFirstName
			int width = 0;
			
			if (mitem.Checked)
				width = (int)process.mainPreferences.MessagesColumnWidths[mitemText]; // from Preference
			else
				process.mainPreferences.MessagesColumnWidths[mitemText] = gcs[mitemText].Width; // save old col width
			// work width
			gcs[mitemText].Width = width;
		}
		
		/// <summary>
		/// Matches by Text rather than by reference, so an item from another menu with the same
		/// caption toggles the matching item here.
		/// </summary>
		public void SynchronizeMenu(MenuItem mitem)
		{
			foreach (MenuItem item in menuContactList.MenuItems)
			{
				if (item.Text == mitem.Text) 
				{
					item.Checked = !item.Checked;
				}
			}
		}
		
		/// <summary>
		/// Loads widths from the chat's single ColumnWidth child row and visibility from its
		/// ColumnVisible parent row. Hidden columns get width 0. Only runs when a chat is current.
		/// </summary>
		protected void SetControlProperties()
		{
            if (context != null && context.Position != -1)
            {
                DataChatExaminer.ChatRow chat = (DataChatExaminer.ChatRow)((DataRowView)context.Current).Row;
                DataChatExaminer.ColumnVisibleRow cv = (DataChatExaminer.ColumnVisibleRow)chat.GetParentRow("ColumnVisibleChat");
                DataChatExaminer.ColumnWidthRow cw = (DataChatExaminer.ColumnWidthRow)chat.GetChildRows("ChatColumnWidth")[0];

                csUin.Width = cw.uin;
                csNickName.Width = cv.nickName ? cw.nickName : 0;
                csEmail.Width = cv.email ? cw.email : 0;
                csFirstName.Width = cv.firstName ? cw.firstName : 0;
                csLastName.Width = cv.lastName ? cw.lastName : 0;
                csAge.Width = cv.age ? cw.age : 0;
                csGender.Width = cv.gender ? cw.gender : 0;
                csMessages.Width = cw.messages;
                csContactExport.Width = cw.contactExport;

                //uin - big column
                if (this.Width - csNickName.Width - csEmail.Width - csFirstName.Width - csLastName.Width - csAge.Width - csGender.Width - csMessages.Width - csContactExport.Width - 25 > 0)
                {
                    csUin.Width = this.Width - csNickName.Width - csEmail.Width - csFirstName.Width - csLastName.Width - csAge.Width - csGender.Width - csMessages.Width - csContactExport.Width - 25;
                }

                // Menu items follow the chat's visibility rules, and a column counts as checked
                // when its stored width is nonzero.
                menuNickName.Enabled = cv.nickName;
                menuEmail.Enabled = cv.email;
                menuFirstName.Enabled = cv.firstName;
                menuLastName.Enabled = cv.lastName;
                menuAge.Enabled = cv.age;
                menuGender.Enabled = cv.gender;
                menuUin.Checked = cw.uin != 0;
                menuNickName.Checked = cw.nickName != 0;
                menuMsgs.Checked = cw.messages != 0;
                menuEmail.Checked = cw.email != 0;
                menuFirstName.Checked = cw.firstName != 0;
                menuLastName.Checked = cw.lastName != 0;
                menuAge.Checked = cw.age != 0;
                menuGender.Checked = cw.gender != 0;
            }
		}
		
		/// <summary>
		/// Copies the current column widths into the chat's ColumnWidth row. It is skipped while
		/// the process is deleting, and widths of hidden columns are left as stored, so their width
		/// 0 is never saved.
		/// </summary>
		public void SaveControlProperties()
		{
			if (!process.IsDeleting)
			{
			    if (context != null && context.Position != -1)
			    {
			        DataChatExaminer.ChatRow chat = (DataChatExaminer.ChatRow) ((DataRowView) context.Current).Row;
			        DataChatExaminer.ColumnVisibleRow cv = (DataChatExaminer.ColumnVisibleRow) chat.GetParentRow("ColumnVisibleChat");
			        DataChatExaminer.ColumnWidthRow cw = (DataChatExaminer.ColumnWidthRow) chat.GetChildRows("ChatColumnWidth")[0];
			        // in main
			        cw.uin = csUin.Width;
			        if (cv.nickName) cw.nickName = csNickName.Width;
			        if (cv.email) cw.email = csEmail.Width;
			        if (cv.firstName) cw.firstName = csFirstName.Width;
			        if (cv.lastName) cw.lastName = csLastName.Width;
			        if (cv.age) cw.age = csAge.Width;
			        if (cv.gender) cw.gender = csGender.Width;
			        cw.messages = csMessages.Width;
			        cw.contactExport = csContactExport.Width;
			    }
			}
		}
		
		/// <summary>
		/// Makes the contact with the given key current and highlighted, then updates the status
		/// line.
		/// </summary>
		public void SelectContact(int key)
		{
			process.DisableRemove();
			process.EnableSearch();
			DataView dv = (DataView)contextContact.List;
			// The default sort orders the view by its primary key, which Find needs to look up
			// key.
			dv.ApplyDefaultSort=true;
			dv.Sort="";
			int newIndex = dv.Find(key);
			dv.ApplyDefaultSort=false;
			this.contextContact.Position=newIndex;
			
			if (gridContactList.CurrentRowIndex!=-1)
				gridContactList.UnSelect(gridContactList.CurrentRowIndex);
			// Highlights the row only when its index is below VisibleRowCount.
			if (gridContactList.VisibleRowCount>newIndex)	
				gridContactList.Select(newIndex);
			
			SelectedContactsRow = chatExaminer1.Contacts.FindBykey(key);
			UpdateInfo();
		}
		
		/// <summary>
		/// Builds status text such as "Contact: bob  Total messages: 12  Messages after filtration:
		/// 5". The total is the contact's stored count, and the filtered count is the number of
		/// rows in the current contact's message relation. A contact with a null count leaves the
		/// status as it was.
		/// </summary>
		public void UpdateInfo()
		{
			if (SelectedContactsRow!=null && !process.ShowMergedMessages)
			{
				try
				{		
					if (!SelectedContactsRow.IsmessagesNull())
					{
						int TotalMessages = SelectedContactsRow.messages;
						int MessageAfterFiltration = ((CurrencyManager)gridContactList.BindingContext[chatExaminer1, "Chat.ChatContact.ContactMessage"]).List.Count;
						process.StatusInfo = "Contact: " + SelectedContactsRow.nickName + "  Total messages: " + TotalMessages.ToString() + "  Messages after filtration: " + MessageAfterFiltration.ToString();
					}
				}
				catch(Exception ex)
				{
					Log.Write(ex, true);
				}				
			}
			else
			{
				process.StatusInfo="";
			}
		}


		/// <summary>
		/// Like SetControlProperties, but the UIN stretch subtracts the stored widths of every
		/// column, hidden ones included. It also writes the result into widthRow.uin, so the
		/// stretched width is kept in the data set. Any error is logged.
		/// </summary>
		public void RefreshGrid()
		{
			try
			{
				if (this.context == null)
					return;

				DataChatExaminer.ChatRow chatRow = (DataChatExaminer.ChatRow)((DataRowView)this.context.Current).Row;
				DataChatExaminer.ColumnWidthRow widthRow = (DataChatExaminer.ColumnWidthRow)chatRow.GetChildRows("ChatColumnWidth")[0];
				DataChatExaminer.ColumnVisibleRow visibleRow = (DataChatExaminer.ColumnVisibleRow)chatRow.GetParentRow("ColumnVisibleChat");

				//uin - big column
				csUin.Width		= widthRow.uin;

				if (this.Width - widthRow.nickName - widthRow.email - widthRow.firstName - widthRow.lastName - widthRow.age -
					widthRow.gender - widthRow.messages - widthRow.contactExport - 25 > 0)
				{
					widthRow.uin = this.Width - widthRow.nickName - widthRow.email - widthRow.firstName - widthRow.lastName - widthRow.age -
						widthRow.gender - widthRow.messages - widthRow.contactExport - 25;
				}

				// csUin is set again because widthRow.uin may have just changed.
				csUin.Width = widthRow.uin;
				csNickName.Width		= visibleRow.nickName?widthRow.nickName:0;
				csEmail.Width			= visibleRow.email?widthRow.email:0;
				csFirstName.Width		= visibleRow.firstName?widthRow.firstName:0;
				csLastName.Width		= visibleRow.lastName?widthRow.lastName:0;
				csAge.Width				= visibleRow.age?widthRow.age:0;
				csGender.Width			= visibleRow.gender?widthRow.gender:0;
				csMessages.Width		= widthRow.messages;
				csContactExport.Width	= widthRow.contactExport;

				gridContactList.Refresh();
			}
			catch (Exception ex)
			{
				Log.Write(ex, false);
			}
		}
	}
}
