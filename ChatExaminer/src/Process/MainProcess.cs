/*
 * Coordinates the main form's views (chat bases, contacts, messages, journal, images) around one
 * shared DataChatExaminer dataset. Loading, deleting and clearing bases run on worker threads,
 * which report progress back to the form through Invoke. Export check states flow between chat,
 * contact and message rows through row-change handlers that stay attached only while an export
 * change is made. Exporting writes a pruned copy of the dataset as XML, optionally turned into
 * HTML. Bookmarks are tree nodes kept in four static lists of hashtables, one table per loaded
 * base, and a table's position is matched against the current base index. Search collects hits and
 * steps through them one at a time.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Xsl;
using ChatExaminer.Business;
using ChatExaminer.UI;
using ChatExaminer.Cache;
using ChatExaminer.Services;
using ChatExaminer.Loader;
using ChatExaminer.ServiceAgents;
using System.Collections.Generic;

namespace ChatExaminer.Process
{
	public class MainProcess
	{
        #region Variable declarations

        /// <summary>
        /// RowFilter fragment that ApplyFilter adds after the chat condition, so the merged view
        /// lists only messages whose export column is true, e.g. "chat=4 AND export=true".
        /// </summary>
        private const string mergeFilter = "export=true";

        /// <summary>
        /// Set by the constructor; chatBase, contactList, messages, journal and images stay null
        /// until setall runs, so nearly every method here needs setall to have been called first.
        /// </summary>
        public formMain mainForm;
		public ChatBases chatBase;
		public ContactList contactList;
		public Messages messages;
        public JournalView journal;
        public ImageListView images;
		public Preferences mainPreferences = new Preferences();

        /// <summary>
        /// The wait dialog is shared by nested callers: deleteWait counts open EnsureWaitIsShown
        /// calls, and the dialog closes only when that count drops back to zero.
        /// ChangeMessageExport calling ChangeContactExport therefore shows a single dialog.
        /// </summary>
        protected Wait wait;
        protected int deleteWait;

		public string			inputParams = "";
        /// <summary>
        /// The one dataset every view binds to; Exporting works on a copy of it, so the live data
        /// is never pruned.
        /// </summary>
        protected DataChatExaminer dsChatExaminer = new DataChatExaminer();
        /// <summary>
        /// Options read by Find, SearchCheck, DetermineSearchingRows and SearchRows; the
        /// constructor fills in defaults.
        /// </summary>
        public SearchProperties SearchMain;

        /// <summary>
        /// Each AddChat appends one Hashtable to each of these lists, and a table's position in its
        /// list is compared with chatBase's current base index. hTList maps a bookmark's child
        /// TreeNode to its BookmarkData; hTListRTF maps the node to a formatted message line for
        /// RTF-view bookmarks. hTListJournal and hTListPictures map the node to content for journal
        /// and picture bookmarks. Because the lists are static, all instances of this class share
        /// them.
        /// </summary>
        private static HashList   hTList = new HashList();
        private static HashList   hTListRTF = new HashList();
        private static HashList   hTListJournal = new HashList();
        private static HashList   hTListPictures = new HashList();
		
		private string			oldSearchText = String.Empty;
		// List of searching and founded contacts/messages
		private ArrayList		searchingContacts = new ArrayList();
		/// <summary>
		/// The found lists are also used as markers: currentFoundedContext holds a reference to one
		/// of them, and SelectNextFounded compares it by reference to tell contacts from messages.
		/// </summary>
		private ArrayList		searchingMessages = new ArrayList();
		private ArrayList		foundedContacts = new ArrayList();
		private ArrayList		foundedMessages = new ArrayList();

		/// <summary>
		/// Backing field for ShowMergedMessages; filterChat is the chat row whose messages
		/// ApplyFilter shows when merged (null for none), and messageFilter is the extra RowFilter
		/// set through MessageFilter.
		/// </summary>
		private bool			MergedMessages = false;
		private DataRow			filterChat = null;
		private string			messageFilter = String.Empty;

        public bool             contactlistclick = false;

        private string          statusInfo;

        /// <summary>
        /// The loader thread that CancelBaseLoad aborts. DeleteChatBase and ClearChatBases start
        /// their threads in local variables of the same name, so only a load can be cancelled.
        /// </summary>
        private Thread          addThread;
        public Configuration    configuration;
    
        #endregion
        
        /// <summary>
        /// Raised by the StatusInfo setter on every assignment.
        /// </summary>
        public event EventHandler StatusBarChangedEvent;

        public MainProcess(formMain main)
		{
			// Any exception is logged and swallowed, so the object can exist with only part of
			// this setup done (for example without configuration loaded).
			try
			{
				mainForm = main;
				// Plugin descriptions are written into the dataset before anything binds to it.
				ServicePlugin.GetPluginsInfo(dsChatExaminer);

				// Progress reports from plugin parsing go straight to the form's ProgressStep.
				ServicePlugin.GuiProgress = mainForm.ProgressStep;

				// this is a default search properties value
				SearchMain = new SearchProperties();
					// The defaults search uin, nickname, text and RTF text, matching
					// case-insensitively and not by whole word, since Case and WholeWord keep
					// their default of false.
					SearchMain.RtfText = SearchMain.Text = SearchMain.Uin = SearchMain.NickName = true;
					SearchMain.History = new ArrayList();
					// Find sets NeedSearch back to false after each search attempt, including the
					// ones that return early.
					SearchMain.NeedSearch = true;

				// Configuration initialization
				configuration = new Configuration(Application.ExecutablePath);
				// Passed by ref, so Load may replace the instance created on the line above.
				Configuration.Load(ref configuration);
			}
			catch (Exception e)
			{
				Log.Write(e, true);
			}
		}


        /// <summary>
        /// Scans every base's table and returns the first BookmarkData stored under the node. Only
        /// child (description) nodes are keys, so a parent (name) node or an unknown node gives
        /// null.
        /// </summary>
        public BookmarkData getBookMark(TreeNode node)
        {
            foreach (Hashtable ht in hTList)
            {
                if (ht.ContainsKey(node))
                    return ht[node] as BookmarkData;
            }
            return null;
        }

        #region Методы
        /// <summary>
        /// Must run once the views exist and before the rest of this class is used: it stores the
        /// views, binds the journal to the dataset and gives the chat base, contact and message
        /// views a back-reference to this object through Process.
        /// </summary>
        public void setall(ChatBases aChatBases, ContactList aContactList, Messages aMessages, JournalView aJournal, ImageListView aImages)
		{
			chatBase = aChatBases;
			contactList = aContactList;
			messages = aMessages;
            journal = aJournal;
            journal.BindTo(dsChatExaminer);
            images = aImages;
            chatBase.Process = contactList.Process = messages.Process = this;
		}

        public DataChatExaminer chatExaminer
        {
            get
            {
                return dsChatExaminer;
            }
        }

        /// <summary>
        /// Attached to Contacts.RowDeleted by DeleteChatBase; each contact row removed with the
        /// chat advances the progress bar, which DeleteChatBase prepared with that chat's contact
        /// count.
        /// </summary>
        private void Row_Deleted(object sender, DataRowChangeEventArgs e)
        {
            mainForm.ProgressStep(-1, -1, IntPtr.Zero);
        }

		#region DataBase Exports synchronization
		/// <summary>
		/// Pushes a chat's new export state down to its contacts while SynchronizeDbExports(true)
		/// is in force. The value 2 (indeterminate) is skipped, so a mixed chat never overwrites
		/// its contacts' individual states. Only contacts whose value differs are written, so
		/// unchanged rows raise no change events. Each contact that changes then fires
		/// ContactRowChanged, which carries the state on to its messages. For example, ticking a
		/// chat sets it to 1, every contact becomes 1, and every message's export becomes true.
		/// </summary>
		private void ChatRowChanged(Object sender, DataChatExaminer.ChatRowChangeEvent e)
		{
			try
			{
				if (	e.Action == DataRowAction.Change &&
						e.Row.export != 2 )
				{
					EnsureWaitIsShown();
					foreach(DataChatExaminer.ContactsRow crow in e.Row.GetChildRows("ChatContact"))
					{
						if (crow.export != e.Row.export)
							crow.export = e.Row.export;
					}
					// Under Mono the contact grid repaints a changed row only while it edits it.
					contactList.Refresh();
					EnsureWaitIsClosed();
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// Pushes a contact's export state down to its messages: 1 makes every message's export
		/// true, and 0 makes it false; 2 (mixed) is skipped. The message grid is unbound first and
		/// rebound afterwards to the same DataSource and DataMember, so it does not react to each
		/// message row as it changes.
		/// </summary>
		private void ContactRowChanged(Object sender, DataChatExaminer.ContactsRowChangeEvent e)
		{
			try
			{
				if (	e.Action == DataRowAction.Change &&
						e.Row.export != 2 )
				{
					object oldMessDataSource = mainForm.userMessages.gridMessages.DataSource;
					string oldMessDataMember = mainForm.userMessages.gridMessages.DataMember;
					
					mainForm.userMessages.gridMessages.DataSource = null;

					EnsureWaitIsShown();
					bool exportFlag = e.Row.export==1;
					foreach(DataChatExaminer.MessageRow mrow in e.Row.GetChildRows("ContactMessage"))
					{
						if (mrow.export != exportFlag)
							mrow.export = exportFlag;
					}
					mainForm.userMessages.gridMessages.SetDataBinding(oldMessDataSource, oldMessDataMember);

					EnsureWaitIsClosed();
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// Attaches (true) or detaches (false) the two handlers that carry export states downward.
		/// Removing works with a new delegate because delegates for the same method and target
		/// compare equal. Callers wrap their edits in a true/false pair. When the pairs nest, each
		/// true adds one more subscription and each false removes one, so the handlers stay
		/// attached until the outermost false.
		/// </summary>
		public void SynchronizeDbExports(bool flag)
		{
			try
			{
				if (flag)
				{
					dsChatExaminer.Chat.ChatRowChanged += new DataChatExaminer.ChatRowChangeEventHandler(this.ChatRowChanged);
					dsChatExaminer.Contacts.ContactsRowChanged += new DataChatExaminer.ContactsRowChangeEventHandler(this.ContactRowChanged);
				}
				else
				{
					dsChatExaminer.Chat.ChatRowChanged -= new DataChatExaminer.ChatRowChangeEventHandler(this.ChatRowChanged);
					dsChatExaminer.Contacts.ContactsRowChanged -= new DataChatExaminer.ContactsRowChangeEventHandler(this.ContactRowChanged);
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
		#endregion

		#region DataBase Adding prevention
		/// <summary>
		/// While on, any contact or message row that gets added is deleted again in its RowChanged
		/// event; deleting a row still in the Added state removes it from its table. AddChatMethod
		/// switches this off around plugin parsing and back on afterwards.
		/// </summary>
		public void PreventAdding(bool flag)
		{
			if (flag)
			{
				dsChatExaminer.Contacts.ContactsRowChanged += new DataChatExaminer.ContactsRowChangeEventHandler(this.PreventContactAdding);
				dsChatExaminer.Message.MessageRowChanged += new DataChatExaminer.MessageRowChangeEventHandler(this.PreventMessageAdding);
			}
			else
			{
				dsChatExaminer.Contacts.ContactsRowChanged -= new DataChatExaminer.ContactsRowChangeEventHandler(this.PreventContactAdding);
				dsChatExaminer.Message.MessageRowChanged -= new DataChatExaminer.MessageRowChangeEventHandler(this.PreventMessageAdding);
			}
		}
		private void PreventContactAdding(Object sender, DataChatExaminer.ContactsRowChangeEvent e)
		{
			if (e.Action == DataRowAction.Add)
				e.Row.Delete();
		}
		private void PreventMessageAdding(Object sender, DataChatExaminer.MessageRowChangeEvent e)
		{
			if (e.Action == DataRowAction.Add)
				e.Row.Delete();
		}
		/// <summary>
		/// Returns the number of rows in the ColumnVisible table, or the count reached so far if
		/// enumeration throws (the error is logged).
		/// </summary>
		public int CountPlugins()
		{	
			int pluginCount = 0;
			try
			{
				foreach(DataChatExaminer.ColumnVisibleRow row in this.chatExaminer.ColumnVisible.Rows)
				{
					pluginCount++;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
			return pluginCount;
		}

		#endregion



#region Input and Output to/from DataBase region
        /// <summary>
        /// Plugin type chosen in LoadBase and read by the worker thread in AddChatMethod.
        /// </summary>
        private int chatType;
		/// <summary>
		/// Body of the loader thread. Parse returns the new chat id, or the id stays -1 when it
		/// throws (the exception is logged). Progress completion is marshalled to the UI thread,
		/// prevention is switched back on, and LoadFinished is then called on this worker thread
		/// with the success flag, so its receiver must marshal any UI work itself. On success the
		/// new base is selected through the chat base control's Invoke; for example, Parse
		/// returning 3 leads to SelectChatBase(3).
		/// </summary>
		private void AddChatMethod()
        {
			PreventAdding(false);
            int id = -1;
            try
            {
                id = ServicePlugin.Parse(chatType, dsChatExaminer);
            }
            catch(Exception ex)
            {
                Log.Write(ex, true);
            }
			
			mainForm.Invoke(new FinishEvent(mainForm.ProgressFinishedCallBack), new object[]{0, IntPtr.Zero}); 
			PreventAdding(true);
            LoadFinished.Invoke(id != -1);
            if(id != -1)
                this.chatBase.Invoke(new SelectChatBaseDelegate(chatBase.SelectChatBase), new object[] {id});   
        }
        LoadFinishEvent LoadFinished;
        /// <summary>
        /// path is only tested against null; the plugin receives just the type and the dataset.
        /// With a null path no thread starts and loadFinished is never called. Otherwise the
        /// progress bar is sized from the plugin's maximum before the worker starts.
        /// </summary>
        public void LoadBase(int type, string path, LoadFinishEvent loadFinished)
        {       
            LoadFinished = loadFinished;
            this.chatType = type;
            if(path != null)
            {
                int progressMaximum = ServicePlugin.GetProgressMax(chatType);
                mainForm.PrepareProgress(progressMaximum);
                addThread = new Thread(new ThreadStart(this.AddChatMethod));
				addThread.Start();
            }
        }
        /// <summary>
        /// Abort stops the loader and Join waits until it has ended, so RejectChanges does not race
        /// the parser. RejectChanges then rolls back every row added since the last AcceptChanges.
        /// Turning contact synchronisation off and on again rebinds the contact list to the
        /// rolled-back data. Reports are disabled if no chat rows remain. Nothing happens when no
        /// load is running.
        /// </summary>
        public void CancelBaseLoad()
        {
            if(addThread != null)
                if(addThread.IsAlive)
                {
                    addThread.Abort();
                    addThread.Join();
                    chatExaminer.RejectChanges();
                   	contactList.Synchronize(false);
				    contactList.Synchronize(true);
    			    mainForm.ProgressCancelled(-1, -1, IntPtr.Zero);
                    if(chatExaminer.Chat.Rows.Count <= 0)
                        mainForm.ReportsEnabled(false);
                }
        }
        
        /// <summary>
        /// Same as the two-argument form with an empty chat type.
        /// </summary>
        public void AddChat(string commandLine)
        {
            AddChat(commandLine, "");
        }
        /// <summary>
        /// A new table is appended to each bookmark list before the open dialog runs, so a base
        /// loaded there has a table at the end. Afterwards, a base count equal to hTList's count
        /// means a base was added. If the last table is not at the current base's index, it is
        /// inserted at that index and removed from the end, for hTList, hTListRTF and
        /// hTListJournal. Otherwise all four appended tables are removed again. For example, with
        /// two bases loaded, the lists grow to three tables; if the dialog adds nothing, the count
        /// stays at 2 and the extra tables go.
        /// </summary>
        public void AddChat(string commandLine, string commandLineChatType)
        {
            hTList.AddHash(new Hashtable());
            hTListRTF.AddHash(new Hashtable());
            hTListJournal.AddHash(new Hashtable());
            hTListPictures.AddHash(new Hashtable());
            dialogOpen optionsDialog= new dialogOpen(this, commandLine, 
                commandLineChatType);
            optionsDialog.ShowDialog(this.mainForm);
            if(chatBase.GetCountBases == hTList.hashCount && chatBase.GetCountBases != 0)
            {
                int indexOfCurrentInBase = chatBase.GetIndexOfCurrentInBase;
                int indexOfCurrentBase = chatBase.GetIndexOfCurrentBase;
                if(hTList.hashCount - 1 != indexOfCurrentInBase)
                {
                    hTList.InsertHash(indexOfCurrentInBase, hTList.GetHash(hTList.hashCount - 1));
                    hTList.RemoveHash(hTList.hashCount - 1);
                    hTListRTF.InsertHash(indexOfCurrentInBase, hTListRTF.GetHash(hTListRTF.hashCount - 1));
                    hTListRTF.RemoveHash(hTListRTF.hashCount - 1);
                    hTListJournal.InsertHash(indexOfCurrentInBase, hTListJournal.GetHash(hTListJournal.hashCount - 1));
                    hTListJournal.RemoveHash(hTListJournal.hashCount - 1);
                }
            }
            else
            {
                hTList.RemoveHash(hTList.hashCount - 1);
                hTListRTF.RemoveHash(hTListRTF.hashCount - 1);
                hTListJournal.RemoveHash(hTListJournal.hashCount - 1);
                hTListPictures.RemoveHash(hTListPictures.hashCount - 1);
            }
            // Base-dependent commands are turned on whenever at least one base is loaded, whether
            // or not this call added it.
            if(chatBase.GetCountBases > 0)
            {
                mainForm.ReportsEnabled(true);
                mainForm.ClearEnabled(true);
                mainForm.PropertiesEnabled(true);
                mainForm.UnloadEnabled(true);
                mainForm.ChangeChecksContactList(true);
            }
			mainForm.EnableSearch();
        }

        /// <summary>
        /// Chat row handed from DeleteChatBase to the worker in DeleteChatBaseMethod.
        /// </summary>
        DataChatExaminer.ChatRow deletedRow;
        /// <summary>
        /// Set true when DeleteChatBase starts and back to false by DeleteChatBaseMethod once the
        /// row is removed.
        /// </summary>
        public bool IsDeleting = false;
        /// <summary>
        /// Body of the delete thread. RemoveChatRow removes the row prepared by DeleteChatBase.
        /// AcceptChanges commits the removal so that a later RejectChanges (as in CancelBaseLoad)
        /// cannot bring it back. Progress completion is marshalled to the UI thread. An exception
        /// is logged and IsDeleting then stays true.
        /// </summary>
        public void DeleteChatBaseMethod() 
        {
            try
            {
                dsChatExaminer.Chat.RemoveChatRow(deletedRow);
                dsChatExaminer.AcceptChanges();
				mainForm.Invoke(mainForm.ProgressFinished, new object[] {0, IntPtr.Zero});
                IsDeleting = false;
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
			mainForm.EnableSearch();
        }

        /// <summary>
        /// Runs on the UI thread up to the point where the worker starts. It disables commands if
        /// this is the last chat, clears the RTF view, removes this base's bookmark nodes from the
        /// tree and drops its tables from hTList and hTListRTF. It then finds the chat row, sizes
        /// the progress bar by the chat's contact count and hooks Row_Deleted before starting
        /// DeleteChatBaseMethod. A current key of -1 means no base is selected and returns at once.
        /// </summary>
        public void DeleteChatBase()
        {
            try
            {
                IsDeleting = true;
                int currentKey = chatBase.GetCurrentKey();
                int indexOfCurrentInBase = chatBase.GetIndexOfCurrentInBase;

                if(currentKey == -1)
                    return;
                if(this.chatExaminer.Chat.Rows.Count <= 1)
                {
                    mainForm.ReportsEnabled(false);
                    mainForm.ClearEnabled(false);
                    mainForm.PropertiesEnabled(false);
                    mainForm.UnloadEnabled(false);
                    mainForm.ChangeChecksContactList(false);
                }
                messages.ClearRtf();
                // Only the table whose index matches the current base is walked; removing each
                // key's parent takes the whole bookmark, name and description nodes, out of the
                // tree.
                foreach(Hashtable ht in hTList)
                {
                    if(hTList.HashIndex(ht) == indexOfCurrentInBase)
                    {
                        IDictionaryEnumerator enumerator = ht.GetEnumerator();
                        while(enumerator.MoveNext())
                        {
                            TreeNode tempNode = (TreeNode)enumerator.Key;
                            if(tempNode.Parent != null)
                                tempNode.Parent.Remove();
                            else
                                tempNode.Remove();
                        }
                    }
                }
            
                 // Removing the table at the base's index keeps the remaining tables aligned with
                 // the bases that stay, as long as the chat base control's indices shift the same
                 // way.
                 hTList.RemoveHash(indexOfCurrentInBase);
                 hTListRTF.RemoveHash(indexOfCurrentInBase);
                mainForm.messageTextBox.Text = "";

                if(chatBase.GetCountBases == 1)
                mainForm.buttonAddBookMark.Enabled = false;

                // The row is fetched by primary key; its contact count sizes the progress bar
                // before the worker removes the chat.
                deletedRow = (DataChatExaminer.ChatRow)dsChatExaminer.Chat.Rows.Find(currentKey);


                mainForm.PrepareProgress(deletedRow.GetChildRows("ChatContact").Length);

                dsChatExaminer.Contacts.RowDeleted += new DataRowChangeEventHandler(Row_Deleted);
                            
                Thread addThread= new Thread(new ThreadStart(this.DeleteChatBaseMethod));
			    addThread.Start();
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
			mainForm.EnableSearch();
		}
        /// <summary>
        /// Body of the clear thread. Message is emptied before Contacts, and Contacts and
        /// ColumnWidth before Chat, following the ContactMessage and ChatContact relations.
        /// ColumnVisible is not cleared, so the rows CountPlugins counts survive. Completion is
        /// reported to the UI thread through Invoke.
        /// </summary>
        public void ClearChatBasesMethod()
        {
            dsChatExaminer.Journal.Clear();
            dsChatExaminer.Images.Clear();
            dsChatExaminer.Message.Clear();
 			dsChatExaminer.Contacts.Clear();
			dsChatExaminer.ColumnWidth.Clear();
            dsChatExaminer.Chat.Clear();
            mainForm.Invoke(mainForm.ProgressFinished, new object[] {0, IntPtr.Zero});
			mainForm.EnableSearch();

        }

		/// <summary>
		/// UI state is reset first on the calling thread: commands are disabled, the hTList and
		/// hTListRTF bookmark tables and the bookmark tree are cleared, and images are emptied.
		/// Only then does a worker empty the dataset, with the progress bar sized by the current
		/// contact count.
		/// </summary>
		public void ClearChatBases()
		{
            mainForm.ReportsEnabled(false);
            mainForm.ClearEnabled(false);
            mainForm.PropertiesEnabled(false);
            mainForm.UnloadEnabled(false);
            hTList.ClearAllHash();
            hTListRTF.ClearAllHash();
            mainForm.bookMarkTreeView.Nodes.Clear();
            mainForm.messageTextBox.Text="";
            mainForm.buttonAddBookMark.Enabled = false;
                    
            mainForm.PrepareProgress(dsChatExaminer.Contacts.Count);
			images.Clear();

            Thread addThread= new Thread(new ThreadStart(this.ClearChatBasesMethod));
            addThread.Start();

			mainForm.EnableSearch();
		}
		#endregion
        

        /// <summary>
        /// The first of the three views that contains focus decides which properties dialog opens;
        /// if none has focus, nothing opens.
        /// </summary>
        public void ShowProperties()
        {
            if(chatBase.ContainsFocus)
            {
                ShowChatBaseProperties();
                return;
            }
            if(contactList.ContainsFocus)
            {
                ShowContactProperties();
                return;
            }
            if(messages.ContainsFocus)
            {
                ShowMessageProperties();
                return ;
            }
        }

        /// <summary>
        /// The owner's contact row is reached by walking the ChatOwner relation upward from the
        /// chat row, so the dialog gets both the owner and the chat.
        /// </summary>
        public void ShowChatBaseProperties()
        {
            int key = chatBase.GetCurrentKey();
            if(key != -1)
            {
                ChatExaminer.Business.DataChatExaminer.ChatRow chatRow = (ChatExaminer.Business.DataChatExaminer.ChatRow)dsChatExaminer.Chat.Rows.Find(chatBase.GetCurrentKey());
                ChatExaminer.Business.DataChatExaminer.ContactsRow contactRow = (ChatExaminer.Business.DataChatExaminer.ContactsRow)chatRow.GetParentRow("ChatOwner");
            
                UserInfoAll userInfoAll = new UserInfoAll(contactRow, chatRow, this.chatBase.GetCurrentBase());
                userInfoAll.ShowDialog();
            }
        }

        public void ShowContactProperties()
        {
            ShowContactProperties(contactList.GetCurrentKey());
        }

        /// <summary>
        /// -1 means no contact is selected and opens nothing.
        /// </summary>
        public void ShowContactProperties(int key)
        {
            if(key != -1)
            {
                ChatExaminer.Business.DataChatExaminer.ContactsRow contactRow = (ChatExaminer.Business.DataChatExaminer.ContactsRow)dsChatExaminer.Contacts.Rows.Find(key);

                UserInfo userInfo = new UserInfo(contactRow);
                userInfo.ShowDialog();
            }
        }
    // Bookmarks region
        public void AddRTFBookMark(string message, Messages mes)
        {
            int indexOfCurrentInBase = chatBase.GetIndexOfCurrentInBase;
            if(chatBase.GetIndexOfCurrentInBase == -1)
            {
                MessageBox.Show(mainForm, "Select one of the loaded bases.");
                return;
            }

            int key = messages.GetCurrentKey();
            if(key != -1)
            {
                ChatExaminer.Business.DataChatExaminer.MessageRow messageRow = (ChatExaminer.Business.DataChatExaminer.MessageRow)dsChatExaminer.Message.Rows.Find(key);
                if(messageRow == null)
                    messageRow = (ChatExaminer.Business.DataChatExaminer.MessageRow)dsChatExaminer.Message.Rows.Find(key);
                ChatExaminer.Business.DataChatExaminer.ContactsRow contactRow = (ChatExaminer.Business.DataChatExaminer.ContactsRow)messageRow.GetParentRow("ContactMessage");
                ChatExaminer.Business.DataChatExaminer.ChatRow chatRow = (ChatExaminer.Business.DataChatExaminer.ChatRow)contactRow.GetParentRow("ChatContact");
                ChatExaminer.Business.DataChatExaminer.ContactsRow ownerRow = (ChatExaminer.Business.DataChatExaminer.ContactsRow)chatRow.GetParentRow("ChatOwner");

                string nickFrom = messageRow.sent ? ownerRow.nickName : contactRow.nickName;
                string nickTo = messageRow.sent ? contactRow.nickName : ownerRow.nickName;
                string textStr = messageRow.text;
                DateTime dateTime = messageRow.time;

                // Text marked as not parsed, or containing an RTF header, is loaded into a
                // throwaway RichTextBox so that its plain text is shown instead of RTF markup.
                if ( textStr == "message is not parsed" || textStr.IndexOf( @"\rtf1", 0, textStr.Length ) != -1 )
                {
                    RichTextBox r = new RichTextBox();
                    r.Rtf = textStr;
                    textStr = r.Text;
                }
                
                BookMark bookMark = new BookMark(this, message, mes, indexOfCurrentInBase, nickFrom,
                            nickTo, textStr, dateTime);
                bookMark.ShowDialog();
            }
        }
        /// <summary>
        /// Builds the line "dd.MM.yyyy  HH:mm:ss From:x To:y:    text", with two spaces after the
        /// date. Single-digit fields are padded and the year is not, so 5 March 2004 09:07:03
        /// becomes "05.03.2004  09:07:03 From:x To:y:    hi". A new name node with one description
        /// node is appended to the tree, and that description node is the key. BookmarkData.Content
        /// keeps the selected text mess, while the formatted line goes into the base's hTListRTF
        /// table. No table entry is made if numberOfInBase matches no table.
        /// </summary>
        public void AddingRTFBookMark(string mess, string name, string description, Messages mes, int numberOfInBase, string contactFrom, string contactTo, DateTime time, string mes_text)
        {
            string strResTime,pattern;
            string strDay = Convert.ToString(time.Day);
            string strMonth = Convert.ToString(time.Month);
            string strYear = Convert.ToString(time.Year);
            string strHour = Convert.ToString(time.Hour);
            string strMin = Convert.ToString(time.Minute);
            string strSec = Convert.ToString(time.Second);

            if(strDay.Length==1)
                strDay = strDay.Insert(0,"0");
            if(strMonth.Length==1)
                strMonth = strMonth.Insert(0,"0");
            if(strHour.Length==1)
                strHour = strHour.Insert(0,"0");
            if(strMin.Length==1)
                strMin = strMin.Insert(0,"0");
            if(strSec.Length==1)
                strSec = strSec.Insert(0,"0");    
        
            strResTime=strDay + "." + strMonth + "." + strYear + "  " + 
                                            strHour + ":" + strMin + ":" + strSec;
            pattern = strResTime + " From:" + contactFrom + " To:"
                                                            + contactTo + ":    " + mes_text;

            TreeNode Pnode = new TreeNode(name);
            TreeNode Node = new TreeNode(description);
            mainForm.bookMarkTreeView.Nodes.Add(Pnode);
            mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes.Add(Node);
            foreach(Hashtable ht in hTList)
            {
                if(hTList.HashIndex(ht) == numberOfInBase)
                {
                    BookmarkData bookmarkdt = new BookmarkData();
                    bookmarkdt.Content = mess;
                    bookmarkdt.Name = name;
                    bookmarkdt.Description = description;
                    ht.Add(mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes[0], bookmarkdt);
                    foreach(Hashtable htRTF in hTListRTF)
                    {
                        if(hTListRTF.HashIndex(htRTF) == numberOfInBase)
                        {
                            htRTF.Add(mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes[0], pattern);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same lookup as AddRTFBookMark, but for a row picked in the message table. The message
        /// key and grid are handed to the BookMark dialog instead of selected text.
        /// </summary>
        public void AddBookMark(Messages message, DataGrid grid)
        {
            if(chatBase.GetIndexOfCurrentInBase == -1)
            {
                MessageBox.Show(mainForm,"Select one of the loaded bases.");
                return;
            }
            int key = messages.GetCurrentKey();
            if(key != -1)
            {
                ChatExaminer.Business.DataChatExaminer.MessageRow messageRow = (ChatExaminer.Business.DataChatExaminer.MessageRow)dsChatExaminer.Message.Rows.Find(key);
                if(messageRow == null)
                    messageRow = (ChatExaminer.Business.DataChatExaminer.MessageRow)dsChatExaminer.Message.Rows.Find(key);
                ChatExaminer.Business.DataChatExaminer.ContactsRow contactRow = (ChatExaminer.Business.DataChatExaminer.ContactsRow)messageRow.GetParentRow("ContactMessage");
                ChatExaminer.Business.DataChatExaminer.ChatRow	chatRow = (ChatExaminer.Business.DataChatExaminer.ChatRow)contactRow.GetParentRow("ChatContact");
                ChatExaminer.Business.DataChatExaminer.ContactsRow ownerRow = (ChatExaminer.Business.DataChatExaminer.ContactsRow)chatRow.GetParentRow("ChatOwner");

                string nickFrom = messageRow.sent ? ownerRow.nickName : contactRow.nickName;
                string nickTo = messageRow.sent ? contactRow.nickName : ownerRow.nickName;
                string textStr = messageRow.text;
                DateTime dateTime = messageRow.time;

                if ( textStr == "message is not parsed" || textStr.IndexOf( @"\rtf1", 0, textStr.Length ) != -1 )
                {
                    RichTextBox r = new RichTextBox();
                    r.Rtf = textStr;
                    textStr = r.Text;
                }

                int indexOfCurrentInBase = chatBase.GetIndexOfCurrentInBase;
                BookMark bookMark = new BookMark(this, message, grid, key, nickFrom,
                            nickTo, textStr, dateTime, indexOfCurrentInBase);
                bookMark.ShowDialog();
            }
        }        
        /// <summary>
        /// Builds the same "dd.MM.yyyy  HH:mm:ss From:x To:y:    text" line as AddingRTFBookMark
        /// but stores it as BookmarkData.Content. GoToSelectedBase and the Selected export later
        /// parse the time and names back out of Content, so the format must stay as it is. The
        /// entry goes only into hTList, which is how GoToSelectedBase tells a table bookmark from
        /// an RTF one.
        /// </summary>
        public void AddingBookMark(string name, string description, Messages form_BookMark, DataGrid mes_Grid, int key, string contactFrom, string contactTo, string text, DateTime time, int numberOfInBase)
        {
            string strResTime, pattern;
            string strDay = Convert.ToString(time.Day);
            string strMonth = Convert.ToString(time.Month);
            string strYear = Convert.ToString(time.Year);
            string strHour = Convert.ToString(time.Hour);
            string strMin = Convert.ToString(time.Minute);
            string strSec = Convert.ToString(time.Second);

            if(strDay.Length==1)
                strDay = strDay.Insert(0,"0");
            if(strMonth.Length==1)
                strMonth = strMonth.Insert(0,"0");
            if(strHour.Length==1)
                strHour = strHour.Insert(0,"0");
            if(strMin.Length==1)
                strMin = strMin.Insert(0,"0");
            if(strSec.Length==1)
                strSec = strSec.Insert(0,"0");
                  

            strResTime=strDay + "." + strMonth + "." + strYear + "  " + 
                strHour + ":" + strMin + ":" + strSec;
            pattern = strResTime+" From:"+contactFrom+" To:"
                                                       +contactTo+":    "+text;

            TreeNode Pnode = new TreeNode(name);
            TreeNode Node = new TreeNode(description);
            mainForm.bookMarkTreeView.Nodes.Add(Pnode);
            mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes.Add(Node);            
            foreach(Hashtable ht in hTList)
            {
                if(hTList.HashIndex(ht) == numberOfInBase)
                {
                    BookmarkData bookmarkdt = new BookmarkData();
                    bookmarkdt.Content = pattern;
                    bookmarkdt.Name = name;
                    bookmarkdt.Description = description;
                    ht.Add(mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes[0], bookmarkdt);
                }
            }
		}

        /// <summary>
        /// Adds a ready-made bookmark under the current base. A journal or picture InfoType also
        /// records the content in the matching list, which later makes GoToSelectedBase open the
        /// journal or thumbnail page for it. Any other InfoType is stored only in hTList and is
        /// treated as a table bookmark.
        /// </summary>
        public void AddBookmark(BookmarkData BookmarkDataToAdd)
        {
            TreeNode nodeBMParent = new TreeNode(BookmarkDataToAdd.Name);
            TreeNode nodeBMChild = new TreeNode(BookmarkDataToAdd.Description);
            mainForm.bookMarkTreeView.Nodes.Add(nodeBMParent);
            mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes.Add(nodeBMChild);            
        
            int indexOfCurrentInBase = chatBase.GetIndexOfCurrentInBase;
            foreach(Hashtable ht in hTList)
            {
                if(hTList.HashIndex(ht) == indexOfCurrentInBase)
                {
                    // Add BookMark to the Leftside tree
                    ht.Add(mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes[0], BookmarkDataToAdd);                    
                    switch((StoredInformationType)BookmarkDataToAdd.InfoType)
                    {
                        case StoredInformationType.JournalInformation:
                            foreach(Hashtable htJournal in hTListJournal)
                            {
                                if(hTListJournal.HashIndex(htJournal) == indexOfCurrentInBase)
                                {
                                    htJournal.Add(mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes[0], BookmarkDataToAdd.Content);
                                }
                            }                            
                        break;
                        case StoredInformationType.PictureInformation:
                            foreach(Hashtable htPicture in hTListPictures)
                            {
                                if(hTListPictures.HashIndex(htPicture) == indexOfCurrentInBase)
                                {
                                    htPicture.Add(mainForm.bookMarkTreeView.Nodes[mainForm.bookMarkTreeView.Nodes.Count-1].Nodes[0], BookmarkDataToAdd.Content );
                                }
                            }
                        break;
                    }
                }
            }
        }

        public void ShowMessageProperties()
        {
            ShowMessageProperties(messages.GetCurrentKey());
        }

        /// <summary>
        /// Both -1 and 0 are treated as no message selected.
        /// </summary>
        public void ShowMessageProperties(int key)
        {
            if(key != -1 && key != 0)
            {
                ChatExaminer.Business.DataChatExaminer.MessageRow messageRow =(ChatExaminer.Business.DataChatExaminer.MessageRow)dsChatExaminer.Message.Rows.Find(key);
                ChatExaminer.Business.DataChatExaminer.ContactsRow contactRow = (ChatExaminer.Business.DataChatExaminer.ContactsRow)messageRow.GetParentRow("ContactMessage");
                ChatExaminer.Business.DataChatExaminer.ChatRow chatRow = (ChatExaminer.Business.DataChatExaminer.ChatRow)contactRow.GetParentRow("ChatContact");
                ChatExaminer.Business.DataChatExaminer.ContactsRow ownerRow = (ChatExaminer.Business.DataChatExaminer.ContactsRow)chatRow.GetParentRow("ChatOwner");

                string  nickFrom = (messageRow.sent)? ownerRow.nickName : contactRow.nickName;
                string  nickTo = (messageRow.sent)? contactRow.nickName : ownerRow.nickName;

                DialogMessage messageInfo = new DialogMessage(nickFrom, nickTo,messageRow);
                messageInfo.ShowDialog();
            }
        }
        /// <summary>
        /// Shows the Content stored for the node in the message text box, or clears the box when no
        /// table holds the node, which is always the case for a name (parent) node.
        /// </summary>
        public void ShowText(Messages mes, TreeNode node)
        {
            bool found = false;
            foreach(Hashtable ht in hTList)
            {
                if(ht.ContainsKey(node))
                {
                    found = true;
                    IDictionaryEnumerator enumerator = ht.GetEnumerator();
                    while(enumerator.MoveNext())
                    {
                        if(enumerator.Key == node)
                        {
                            mainForm.messageTextBox.Text = ((BookmarkData)(enumerator.Value)).Content;
                        }
                    }
                }
            }
            if(!found)
            {
                mainForm.messageTextBox.Text = "";
            }
        }
        /// <summary>
        /// Accepts either node of a bookmark. For a name node, the key is its first child; for a
        /// description node, the key is the node itself. The entry is removed from hTList and
        /// hTListRTF and the name node is taken out of the tree, so the whole bookmark disappears
        /// either way. Only the description-node path clears the text box.
        /// </summary>
        public void DeleteNode(TreeNode node)
        {
            if(node.Parent == null)
            {
                foreach(Hashtable ht in hTList)
                {
                    if(ht.ContainsKey(node.Nodes[0]))
                    {
                        foreach(Hashtable htRTF in hTListRTF)
                        {
                            if(htRTF.ContainsKey(node.Nodes[0]))
                            {
                                htRTF.Remove(node.Nodes[0]);
                            }
                        }
                        ht.Remove(node.Nodes[0]);
                    }
                }    
                node.Remove();
                return;
            }
            foreach(Hashtable ht in hTList)
            {
                if(ht.ContainsKey(node))
                {
                    foreach(Hashtable htRTF in hTListRTF)
                    {
                        if(htRTF.ContainsKey(node))
                        {
                            htRTF.Remove(node);
                        }
                    }
                    ht.Remove(node);            
                }
            }    
            node.Parent.Remove();
            mainForm.messageTextBox.Text = "";
        }

        /// <summary>
        /// Switches to the base whose table holds the node (base 0 if none does), then opens the
        /// bookmark in the matching view. The checks run in order: RTF (node in hTListRTF),
        /// journal, pictures, and otherwise the message table. A table bookmark has its time parsed
        /// back out of Content and its cell selected.
        /// </summary>
        public void GoToSelectedBase(TreeNode node)
        {
            int numberOfBase = 0;
            foreach(Hashtable ht in hTList)
            {
                if(ht.ContainsKey(node))
                {
                    numberOfBase = hTList.HashIndex( ht );
                }
            }
            chatBase.GoToCurrentBase(numberOfBase);
            foreach(Hashtable ht in hTList)
            {
                bool flagRTF = false;
                if(ht.ContainsKey(node))
                {
                    foreach(Hashtable htRTF in hTListRTF)
                    {
                        if(htRTF.ContainsKey(node))
                        {
                            contactList.SetCurrentKey(htRTF, node);
                            flagRTF = true;

                            // RTF bookmarks open the RTF page and select the stored Content, which
                            // for these bookmarks is the originally selected text.
                            messages.tabMessages.SelectedTab = messages.pageRtf;
                            bool flRich = true;
                            IDictionaryEnumerator enumerator = ht.GetEnumerator();
                            while(enumerator.MoveNext() && flRich != false)
                            {
                                if(enumerator.Key == node )
                                {
                                    messages.SelectRTFText(((BookmarkData)(enumerator.Value)).Content);
                                    flRich = false;
                                }
                            }
                        }
                    }

                    bool flagJournal = false;
                    if (!flagRTF)
                    {
                        foreach(Hashtable htJournal in hTListJournal)
                        {
                            if (htJournal.ContainsKey(node))
                            {
                                flagJournal = true;
                                IDictionaryEnumerator enumerator = ht.GetEnumerator();
                                bool flJournal = true;
                                while(enumerator.MoveNext() && flJournal != false)
                                {
                                    if(enumerator.Key == node )
                                    {
                                        journal.GoToContent(((BookmarkData)(enumerator.Value)).Content);
										mainForm.MainTabControl.SelectedTab = mainForm.pageJournal;
                                        flJournal = false;
                                    }
                                }
                            }
                        }
                    }
                    bool flagPictures = false;
                    if (!flagRTF && !flagJournal)
                    {
                        foreach(Hashtable htPictures in hTListPictures)
                        {
                            if (htPictures.ContainsKey(node))
                            {
                                flagPictures = true;
                                IDictionaryEnumerator enumerator = ht.GetEnumerator();
                                bool flPict = true;
                                while(enumerator.MoveNext() && flPict != false)
                                {
                                    if(enumerator.Key == node )
                                    {
                                        images.GoToContent(((BookmarkData)(enumerator.Value)).Content);
                                        mainForm.MainTabControl.SelectedTab = mainForm.pageThumbnails;
                                        flPict = false;
                                    }
                                }
                            }
                        }
                    }

                    if (!flagRTF && !flagJournal && !flagPictures)
                    {
                        // Neither RTF, journal nor picture: a message-table bookmark, whose
                        // Content holds the line built by AddingBookMark.
                        contactList.SetCurrentKey(ht, node);

					    mainForm.MainTabControl.SelectedTab = mainForm.pageMessages;
                        messages.tabMessages.SelectedTab = messages.pageTable;

                        IDictionaryEnumerator enumerator = ht.GetEnumerator();
                        string dayStr = "";
                        // This takes the content of the clicked node's entry in this base's table.
                        while(enumerator.MoveNext())
                        {
                            if(enumerator.Key == node)
                            {
                                dayStr = ((BookmarkData)(enumerator.Value)).Content;
                            }
                        }
                        // Each step cuts the string after the next separator. Tracing "05.03.2004
                        // 09:07:03 From:x To:y:    hi": monthStr starts "03.2004…", yearStr "2004
                        // 09…", and hourStr skips both spaces to start "09:07:03…". minStr starts
                        // "07:03…" and secStr takes "03". The first two (year: four) characters
                        // are then kept and a leading zero dropped, which gives DateTime(2004, 3,
                        // 5, 9, 7, 3).
                        string monthStr = dayStr.Substring(dayStr.IndexOf(".")+1, dayStr.Length - dayStr.IndexOf(".")-1);
                        string yearStr = monthStr.Substring(monthStr.IndexOf(".")+1, monthStr.Length - monthStr.IndexOf(".")-1);
                        string hourStr = yearStr.Substring(yearStr.IndexOf(" ")+2, yearStr.Length - yearStr.IndexOf(" ")-2);
                        string minStr = hourStr.Substring(hourStr.IndexOf(":")+1, hourStr.Length - hourStr.IndexOf(":")-1);
                        string secStr = minStr.Substring(minStr.IndexOf(":")+1, 2);

                        dayStr = dayStr.Substring(0, 2);
                        monthStr = monthStr.Substring(0, 2);
                        yearStr = yearStr.Substring(0, 4);
                        hourStr = hourStr.Substring(0, 2);
                        minStr = minStr.Substring(0, 2);
                        if(dayStr[0] == '0')
                            dayStr = dayStr.Substring(1,1);
                        if(monthStr[0] == '0')
                            monthStr = monthStr.Substring(1,1);
                        if(hourStr[0] == '0')
                            hourStr = hourStr.Substring(1,1);
                        if(minStr[0] == '0')
                            minStr = minStr.Substring(1,1);
                        if(secStr[0] == '0')
                            secStr = secStr.Substring(1,1);

                        // Only the number conversion and DateTime construction are guarded; a bad
                        // value is logged and no cell is selected.
                        try
                        {
                            DateTime dateTime = new DateTime(Convert.ToInt32(yearStr), Convert.ToInt32(monthStr), Convert.ToInt32(dayStr), Convert.ToInt32(hourStr), Convert.ToInt32(minStr), Convert.ToInt32(secStr));
                            messages.ChangeCell(dateTime);
                        }
                        catch (Exception ex)
                        {
                            ChatExaminer.Business.Log.Write(ex);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens the reports dialog modally with this object as its owner.
        /// </summary>
        public void Export()
        {
            ChatExaminer.UI.ReportsComponent.ReportsForm exportForm = new ChatExaminer.UI.ReportsComponent.ReportsForm(this);
            exportForm.ShowDialog();
        }

        /// <summary>
        /// The type is "XML" in any case or anything else (HTML through export.xslt). The mode is "Selected",
        /// "BookMarks" or anything else (everything). An empty file name does nothing.
        /// </summary>
        public void Exporting(string exportFileName, string type, string mode)
        {
            if (exportFileName == String.Empty)
                return;

            bool isXMLExport = String.Compare(type, "XML", true) == 0;

            // Copy brings schema and data, so every deletion below touches only the exported copy.
            DataChatExaminer exportedSet = (DataChatExaminer)chatExaminer.Copy();
            #region Bookmark dataset view

            // Every bookmark of every base becomes one row: parent node text as name, node text as
            // description, and Content as message. Any node removed from the tree since would have
            // no parent here.
            DataTable bookmarkTable = new DataTable("BookMarks");
            bookmarkTable.Columns.Add("NameBookMark");
            bookmarkTable.Columns.Add("DescriptionBookMark");
            bookmarkTable.Columns.Add("MessageBookMark");

            DataRow drw;
            foreach(Hashtable ht in hTList)
            {
                IDictionaryEnumerator enumer = ht.GetEnumerator();
                while(enumer.MoveNext())
                {
                    drw=bookmarkTable.NewRow();
                    TreeNode nodeBookMark = (TreeNode)enumer.Key;
                    drw[0]=nodeBookMark.Parent.Text;
                    drw[1]=nodeBookMark.Text;
                    drw[2]=((BookmarkData)enumer.Value).Content;
                    bookmarkTable.Rows.Add(drw);
                }
            }
            #endregion

            // Bookmarks that match an unexported message are dropped. A match needs the same time
            // and the names as they are stored in the bookmark. A content that does not follow the
            // message pattern (journal, picture or selected text) matches no message and stays.
            if (mode == "Selected")
            {
                #region delete from bookmark whats not exports

                // Each unexported message is checked against every bookmark row whose text has the
                // table-bookmark shape. Time and names are parsed as in GoToSelectedBase: From
                // runs to the first space and To to the first colon. "…From:x To:y:    hi" gives
                // "x" and "y", which must equal the names the message would get.
                foreach (DataChatExaminer.ChatRow ch in exportedSet.Chat)
                {
                    foreach (DataChatExaminer.ContactsRow cont in ch.GetChildRows("ChatContact"))
                    {
                        foreach (DataChatExaminer.MessageRow mes in cont.GetChildRows("ContactMessage"))
                        {
                            if (!mes.export)
                            {
                                DataChatExaminer.ContactsRow owner = (DataChatExaminer.ContactsRow)ch.GetParentRow("ChatOwner");
                                string nicknameTo = (mes.sent) ? cont.nickName : owner.nickName;
                                string nicknameFrom = (mes.sent) ? owner.nickName : cont.nickName;
                                DateTime messTime = mes.time;

                                for (int i = 0; i < bookmarkTable.Rows.Count; ++i)
                                {
                                    DataRow row = bookmarkTable.Rows[i];
                                    string bookMess = (string)row[2];
                                    if (!System.Text.RegularExpressions.Regex.IsMatch(bookMess, @"^\d\d\.\d\d\.\d{4}  \d\d:\d\d:\d\d From:.* To:.*:"))
                                        continue;
                                    string dayStr = bookMess;
                                    string monthStr = dayStr.Substring(dayStr.IndexOf(".") + 1, dayStr.Length - dayStr.IndexOf(".") - 1);
                                    string yearStr = monthStr.Substring(monthStr.IndexOf(".") + 1, monthStr.Length - monthStr.IndexOf(".") - 1);
                                    string hourStr = yearStr.Substring(yearStr.IndexOf(" ") + 2, yearStr.Length - yearStr.IndexOf(" ") - 2);
                                    string minStr = hourStr.Substring(hourStr.IndexOf(":") + 1, hourStr.Length - hourStr.IndexOf(":") - 1);
                                    string secStr = minStr.Substring(minStr.IndexOf(":") + 1, 2);

                                    dayStr = dayStr.Substring(0, 2);
                                    monthStr = monthStr.Substring(0, 2);
                                    yearStr = yearStr.Substring(0, 4);
                                    hourStr = hourStr.Substring(0, 2);
                                    minStr = minStr.Substring(0, 2);
                                    if (dayStr[0] == '0')
                                        dayStr = dayStr.Substring(1, 1);
                                    if (monthStr[0] == '0')
                                        monthStr = monthStr.Substring(1, 1);
                                    if (hourStr[0] == '0')
                                        hourStr = hourStr.Substring(1, 1);
                                    if (minStr[0] == '0')
                                        minStr = minStr.Substring(1, 1);
                                    if (secStr[0] == '0')
                                        secStr = secStr.Substring(1, 1);

                                    DateTime dateTime = new DateTime(Convert.ToInt32(yearStr), Convert.ToInt32(monthStr), Convert.ToInt32(dayStr), Convert.ToInt32(hourStr), Convert.ToInt32(minStr), Convert.ToInt32(secStr));


                                    string bookFrom = bookMess.Substring(bookMess.IndexOf("From:") + 5, bookMess.Length - bookMess.IndexOf("From:") - 5);
                                    string bookTo = bookFrom.Substring(bookFrom.IndexOf("To:") + 3, bookFrom.Length - bookFrom.IndexOf("To:") - 3);
                                    bookFrom = bookFrom.Substring(0, bookFrom.IndexOf(" "));
                                    bookTo = bookTo.Substring(0, bookTo.IndexOf(":"));

                                    if (messTime == dateTime && nicknameFrom == bookFrom && nicknameTo == bookTo)
                                    {
                                        bookmarkTable.Rows[i].Delete();
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion
            }


            if (mode == "Selected")
            {
                #region main delete
                // Chat export 0 drops the chat and its owner contact; 1 keeps everything. 2
                // (mixed) goes down a level: contacts at 0 are dropped, contacts at 1 are kept
                // whole, and contacts at 2 lose only the messages whose export is false.
                foreach (DataChatExaminer.ChatRow chat in exportedSet.Chat)
                {
                    if (chat.export == 0)
                    {
                        if (chat.ContactsRow != null)
                            chat.ContactsRow.Delete();
                        chat.Delete();
                    }

                    else if (chat.export == 2)
                    {
                        foreach (DataChatExaminer.ContactsRow cont in chat.GetChildRows("ChatContact"))
                        {
                            if (cont.export == 0)
                                cont.Delete();
                            else if (cont.export == 2)
                            {
                                foreach (DataChatExaminer.MessageRow mes in cont.GetChildRows("ContactMessage"))
                                {
                                    if (!mes.export)
                                        mes.Delete();
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            // Bookmark-only export removes every chat together with its owner contact row.
            if (mode == "BookMarks")
            {
                #region BookmarkDataSet
                // Bookmark Dataset
                foreach (DataChatExaminer.ChatRow chat in exportedSet.Chat)
                {
                    if (chat.ContactsRow != null)
                        chat.ContactsRow.Delete();

                    chat.Delete();
                }
                #endregion
            }
            // Commits the deletions so that removed rows are gone from the copy before the owner
            // table is built from what remains.
            exportedSet.AcceptChanges();

            // Rename relation
            DataChatExaminer.ContactsDataTable chatOwner = new DataChatExaminer.ContactsDataTable();
            // A separate table named ChatOwner receives a copy of each remaining chat's owner
            // contact. The UinKey constraint is removed from it so that it cannot reject those
            // copies.
            chatOwner.TableName = "ChatOwner";
            chatOwner.Constraints.Remove("UinKey");
            foreach (DataChatExaminer.ChatRow chat in exportedSet.Chat)
            {
                DataChatExaminer.ContactsRow contact = chatOwner.NewContactsRow();
                contact.key = chat.ContactsRow.key;
                contact.uin = chat.ContactsRow.uin;
                contact.nickName = chat.ContactsRow.nickName;
                contact.firstName = chat.ContactsRow.firstName;
                contact.lastName = chat.ContactsRow.lastName;
                contact.email = chat.ContactsRow.email;
                contact.age = chat.ContactsRow.age;
                contact.gender = chat.ContactsRow.gender;
                contact.chat = chat.ContactsRow.chat;
                chatOwner.Rows.Add(contact);
            }
            // The original ChatOwner relation had Contacts as the parent of Chat; it is replaced
            // by one with Chat as the parent of the copied owner rows. With all three relations
            // nested, WriteXml puts the owner and the contacts inside each chat element and the
            // messages inside their contact.
            exportedSet.Tables.Add(chatOwner);
            exportedSet.Relations.Remove("ChatOwner");
            exportedSet.Chat.Constraints.Remove("ChatOwner");
            exportedSet.Relations.Add("ChatOwner", exportedSet.Chat.contactColumn, chatOwner.keyColumn);
            exportedSet.Relations["ChatOwner"].Nested = true;
            exportedSet.Relations["ChatContact"].Nested = true;
            exportedSet.Relations["ContactMessage"].Nested = true;

            // remove the column settings
            exportedSet.Relations.Remove("ChatColumnWidth");
            exportedSet.Relations.Remove("ColumnVisibleChat");
            exportedSet.ColumnWidth.Constraints.Remove("ChatColumnWidth");
            exportedSet.Tables.Remove(exportedSet.ColumnWidth);
            exportedSet.Chat.Constraints.Remove("ColumnVisibleChat");
            exportedSet.Tables.Remove(exportedSet.ColumnVisible);
            exportedSet.Chat.Constraints.Remove("ChatColumnWidthKey");
            exportedSet.Chat.Columns.Remove(exportedSet.Chat.columnWidthColumn);
            exportedSet.Chat.Columns.Remove(exportedSet.Chat.exportColumn);
            exportedSet.Contacts.Columns.Remove(exportedSet.Contacts.exportColumn);
            exportedSet.Message.Columns.Remove(exportedSet.Message.exportColumn);

            // converting rich text to readable form
            foreach (DataChatExaminer.MessageRow mes in exportedSet.Message)
            {
                if (mes.RowState != DataRowState.Deleted)
                {
                    if (mes.richText != String.Empty)
                        mes.richText = mainForm.TransformRichText(mes.richText);

                    try
                    {
                        DataChatExaminer.ContactsRow contact = (DataChatExaminer.ContactsRow)mes.GetParentRows("ContactMessage")[0];
                        DataRow[] rows = exportedSet.Tables["ChatOwner"].Select("key = " + contact.ChatRow.contact);
                        if (mes.sent && rows.Length > 0)
                            contact = (DataChatExaminer.ContactsRow)rows[0];
                        string screenName = (contact.nickName != String.Empty) ? contact.nickName : contact.uin;
                        mes.sender = (!mes.sent && mes.sender != String.Empty) ? mes.sender : screenName;
                    }
                    catch (Exception ex)
                    {
                        ChatExaminer.Business.Log.Write(ex);
                    }
                }
            }

            // delete empty contacts
            DataRow[] contactsEmpty = exportedSet.Contacts.Select("chat = 0");
            foreach (DataRow contactRow in contactsEmpty)
                contactRow.Delete();


            // The bookmark table is added last, and AcceptChanges commits the contact deletions so
            // that they are gone before writing.
            exportedSet.Tables.Add(bookmarkTable);
            exportedSet.AcceptChanges();

            // Save the images on the disk
            string         newDirName = exportFileName.Substring(0, exportFileName.LastIndexOf('.')) + "_files";
            // For convenient truncate
            int lenTrunk = newDirName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
			// For default thumb image
            string stubFileName = "stubForDeleted.jpg";
            string stubFilePath = Application.StartupPath + "\\" + stubFileName;
            FileInfo stubFile = new FileInfo(stubFilePath);

            CacheManager cmg = new CacheManager(newDirName);
            cmg.CacheDirName = newDirName.Substring(newDirName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            cmg.Initialize(newDirName.Substring(0, newDirName.LastIndexOf(Path.DirectorySeparatorChar)));

            const string cacheSubDirName = "TH";
            // If the cache folder cannot be set up or the stub image is missing, no image is
            // copied and no export paths are set on the image rows.
            if (cmg.Initialized && stubFile.Exists)
            {
                stubFile.CopyTo(newDirName + "\\" + stubFileName, true);

                cmg.CreateSubDir(cacheSubDirName);
                String newPath = "";
                String pathFull = "";
                String pathThumb = "";
                // Thumbnails are copied into the TH subfolder; an empty result from AddFile leaves
                // exportThumbPath empty. For incoming images the full file is copied too, and the
                // stub path is used when that copy returns empty. Other images get just their file
                // name as exportFilePath.
                foreach (DataRow image in exportedSet.Images)
                {
                    image.BeginEdit();

                    // Thumbnail section
                    pathFull = image["thumbnailPath"].ToString();
                    pathThumb = cacheSubDirName + "\\" + pathFull.Substring(pathFull.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    newPath = cmg.AddFile(pathThumb, pathFull);
                    image["exportThumbPath"] = newPath == "" ? "" : newPath.Substring(lenTrunk);

                    // Full image section
                    if (image["incoming"].ToString().ToLower() == "true")
                    {
                        newPath = cmg.AddFile(image["fileName"].ToString(), image["fullPath"].ToString());
                        image["exportFilePath"] = newPath == "" ? stubFilePath : newPath.Substring(lenTrunk);
                    }
                    else
                        image["exportFilePath"] = image["fileName"].ToString();

                    image.EndEdit();
                    image.AcceptChanges();
                }
            }

            // dataset write
            try
            {
                // For XML export the extension is replaced by "xml", so "data.txt" gives
                // "data.xml". For HTML the XML is first written to the export file itself, and
                // then the XSLT reads that file and writes its HTML result to the same path.
                string XMLFilePath = (!isXMLExport) ? exportFileName : (exportFileName.Substring(0, exportFileName.LastIndexOf('.') + 1) + "xml");
                FileStream fileStr = new FileStream(XMLFilePath, FileMode.Create);
                exportedSet.WriteXml(fileStr, XmlWriteMode.WriteSchema);
                fileStr.Close();

                if (!isXMLExport)
                {
                    // transformation into HTML with xslt
                    string path = Application.StartupPath + "\\export.xslt";
                    XslTransform XsltTransform = new XslTransform();
                    XsltTransform.Load(path);
                    XsltTransform.Transform(XMLFilePath, exportFileName, null);
                }
            }
            catch (Exception ex)
            {
                ChatExaminer.Business.Log.Write(ex);
            }

        }
        /// <summary>
        /// The CheckState values map onto export as 0 unchecked, 1 checked and 2 indeterminate.
        /// After the contact is set, the chat takes the shared value of all its contacts, or 2 if
        /// any differ. While the handlers are attached, a 0 or 1 on the contact reaches its
        /// messages and a 0 or 1 on the chat reaches its contacts. For example, unchecking one of
        /// three checked contacts leaves the chat at 2. An unknown key does nothing.
        /// </summary>
        public void ChangeContactExport( int Key, CheckState aExport )
		{
			DataChatExaminer.ContactsRow contact = (DataChatExaminer.ContactsRow)dsChatExaminer.Contacts.Rows.Find( Key );
			if ( contact != null )
			{
                EnsureWaitIsShown();
				SynchronizeDbExports(true);

                	contact.export = (int)aExport;
					DataRow[] children = contact.ChatRow.GetChildRows("ChatContact");
                    int newchatState = contact.export;
                    bool differs = false;
					foreach( DataRow crow in children )
					{
						if (((DataChatExaminer.ContactsRow)crow).export!=newchatState)
							differs = true;
					}
                    if (differs)
                        newchatState = 2;
					contact.ChatRow.export = newchatState;
                    chatBase.Refresh();
                    contactList.Refresh();
				SynchronizeDbExports(false);
                EnsureWaitIsClosed();
			}
		}
		/// <summary>
		/// The contact's new state is Checked or Unchecked when all of its messages now share this
		/// message's value, and Indeterminate as soon as one differs. For example, unchecking one
		/// of four checked messages makes the contact and its chat indeterminate; ContactRowChanged
		/// skips 2, so the other messages keep their values. The contact change then runs through
		/// ChangeContactExport, which nests a second wait and handler pair inside this one.
		/// </summary>
		public void ChangeMessageExport( int Key, bool aExport )
		{
			DataChatExaminer.MessageRow message = (DataChatExaminer.MessageRow)dsChatExaminer.Message.Rows.Find( Key );
			if ( message != null )
			{
                EnsureWaitIsShown();
                SynchronizeDbExports(true);
                    message.export = aExport;				

					DataRow[] children = message.GetParentRows("ContactMessage")[0].GetChildRows("ContactMessage");
					CheckState newcontactState = message.export? CheckState.Checked : CheckState.Unchecked;
					foreach( DataRow mrow in children )
					{
						if ( ((DataChatExaminer.MessageRow)mrow).export != (newcontactState==CheckState.Checked) )
						{
							newcontactState = CheckState.Indeterminate;
							break;
						}
					}
					ChangeContactExport(((DataChatExaminer.ContactsRow)message.GetParentRows("ContactMessage")[0]).key, newcontactState);
                SynchronizeDbExports(false);
                EnsureWaitIsClosed();
			}
		}
		
        /// <summary>
        /// Every call must be paired with EnsureWaitIsClosed; the counter goes up on each call, but
        /// only the first call creates and shows the dialog.
        /// </summary>
        protected void EnsureWaitIsShown()
        {
            deleteWait++;
            if(wait == null)
            {
                wait = new Wait();
                wait.Owner = mainForm;
                wait.Show();
                // Mono paints a new window only once its events are handled.
                Application.DoEvents();
                wait.Refresh();
            }
        }
        /// <summary>
        /// Closes the dialog only when the last paired caller has finished.
        /// </summary>
        protected void EnsureWaitIsClosed()
        {
            deleteWait--;
            if(deleteWait == 0)
            {
                wait.Close();
                wait = null;
            }
        }

        /// <summary>
        /// CheckAll is reset before the dialog opens; SearchRows marks found rows for export only
        /// when it is true.
        /// </summary>
        public void Search()
        {
            SearchMain.CheckAll = false;
            Search frmSearch = new Search( this );
            frmSearch.Owner = this.mainForm;
            frmSearch.ShowDialog();
        }

        /// <summary>
        /// Returns the number of contact hits plus message hits. It returns 0 for null or empty
        /// text, or when no field option is on. After a search with hits, the browsing cursor is
        /// moved to the first hit; otherwise the cursor is cleared.
        /// </summary>
        public int Find(string searchText)
        {
            oldSearchText = searchText;
            SearchMain.NeedSearch = false;
            if (searchText == null || searchText == string.Empty)
                return 0;
            if (!(SearchMain.Uin || SearchMain.NickName || SearchMain.Email || SearchMain.FirstName || SearchMain.LastName || SearchMain.Gender || SearchMain.Text || SearchMain.Time || SearchMain.UtfText || SearchMain.RtfText))
                return 0;
			DetermineSearchingRows();
            int found = SearchRows(searchText);
            if (found > 0)
                SetFirstFounded();
            else currentFoundedContext = null;
            return found;
        }

        /// <summary>
        /// Runs SelectNextFounded on the form's UI thread; its result is discarded.
        /// </summary>
        public void InvokeSelectNextFounded()
        {
            mainForm.Invoke(new SelectNextFoundedDelegate(this.SelectNextFounded));
        }

        /// <summary>
        /// Without Case, both strings are lower-cased. WholeWord pads both with spaces: " cat " is
        /// found in " a cat sat " but not in " category " or " a cat. ", because words must be
        /// separated by spaces.
        /// </summary>
        protected bool SearchCheck(string template, string source)
        {
            bool b = false;
			if  (! SearchMain.Case)
			{
				template=template.ToLower();
				source=source.ToLower();
			}
            if (SearchMain.WholeWord)
			{
				template = " "+template+" ";
				source = " "+source+" ";
			}
            if (source.IndexOf(template) != -1)
                b = true;
            return b;
        }

        /// <summary>
        /// CurrentChatBase reads the chat number from the current contact, so with no contact
        /// selected it, like CurrentContact, searches nothing. "chat&gt;0" leaves out contacts that
        /// belong to no chat.
        /// </summary>
        protected void DetermineSearchingRows()
        {
            // Both working lists are rebuilt on every search.
            searchingContacts.Clear();
            searchingMessages.Clear();
            switch (SearchMain.SearchContext)
            {
                case SearchProperties.SearchPropertiesEnum.All:
                    searchingContacts.AddRange(this.dsChatExaminer.Contacts.Select("chat>0"));
                    break;
                case SearchProperties.SearchPropertiesEnum.CurrentChatBase:
                    {
                        DataChatExaminer.ContactsRow current = (DataChatExaminer.ContactsRow)this.dsChatExaminer.Contacts.Rows.Find(this.contactList.GetCurrentKey());
                        if (current != null)
                            searchingContacts.AddRange(this.dsChatExaminer.Contacts.Select("chat=" + current.chat));
                        break;
                    }
                case SearchProperties.SearchPropertiesEnum.CurrentContact:
                    {
                        DataRow rw = this.dsChatExaminer.Contacts.Rows.Find(this.contactList.GetCurrentKey());
                        if (rw != null)
                            searchingContacts.Add(rw);
                        break;
                    }
            }
            // The messages searched are all those of the selected contacts; in CurrentContact mode
            // the contact itself is then dropped, so only its messages are matched there.
            foreach (DataChatExaminer.ContactsRow con in searchingContacts)
                searchingMessages.AddRange(con.GetChildRows("ContactMessage"));
			
			// optimization
			if (SearchMain.SearchContext==SearchProperties.SearchPropertiesEnum.CurrentContact)
                    searchingContacts.Clear();
		}
        /// <summary>
        /// A contact counts at most once: the checks stop at the first matching field, in the order
        /// uin, nickname, email, first name, last name, gender. A message likewise counts once,
        /// matching on its time text, RTF converted to plain text, or UTF-8 text. With CheckAll, a
        /// contact hit sets its chat's displayed state to indeterminate and its own export to 2. A
        /// message hit marks the message, sets its contact to 2 and then sets every chat that has a
        /// contact at 2 to 2.
        /// </summary>
        protected int SearchRows(string searchText)
        {
            int sum=0;
            
            // Search of Contacts
            foundedContacts.Clear();
            foreach (DataChatExaminer.ContactsRow con in searchingContacts)
            {
                bool hit = false;
                if (SearchMain.Uin && SearchCheck(searchText, con.uin))
                    hit = true;
                if (!hit && SearchMain.NickName && SearchCheck(searchText, con.nickName))
                    hit = true;
                if (!hit && SearchMain.Email && SearchCheck(searchText, con.email))
                    hit = true;

                if (!hit && SearchMain.FirstName && SearchCheck(searchText, con.firstName))
                    hit = true;
                if (!hit && SearchMain.LastName && SearchCheck(searchText, con.lastName))
                    hit = true;
                if (!hit && SearchMain.Gender && SearchCheck(searchText, con.gender.ToString()))
                    hit = true;

                if (hit)
                {
                    sum++;
                    foundedContacts.Add(con);
                    if (SearchMain.CheckAll)
					{
						chatBase.SetChatState(con.chat, CheckState.Indeterminate);
						con.export = 2;						
					}
                }
            }

            // Search of Messages
            foundedMessages.Clear();
            foreach (DataChatExaminer.MessageRow mes in searchingMessages)
            {
                bool hit = false;
                if (!hit && SearchMain.Time)
                { 
					if (this.SearchCheck(searchText, mes.time.ToString()))
						hit=true;
                }
                if (!hit && SearchMain.RtfText)
                {
                    if (  (mes.richText != String.Empty) && this.SearchCheck(searchText, mainForm.TransformRichText(mes.richText)))
                        hit = true;
                }                   
                if (!hit && SearchMain.UtfText)
                {
                    if (this.SearchCheck(searchText, mes.utf8Text))
                        hit = true;
                }
                
                if (hit)
                {
                    sum++;
                    foundedMessages.Add(mes);
                    if (SearchMain.CheckAll)
					{
                        DataChatExaminer.ContactsRow cont = (DataChatExaminer.ContactsRow)mes.GetParentRows("ContactMessage")[0];
                        chatBase.SetChatState(cont.chat, CheckState.Indeterminate);
                        cont.export = 2;
                        mes.export = true;

                        foreach (DataChatExaminer.ChatRow chat in this.dsChatExaminer.Chat)
                            foreach (DataRow con in chat.GetChildRows("ChatContact"))
                            {
                                DataChatExaminer.ContactsRow row = (DataChatExaminer.ContactsRow)con;
                                if (row.export == 2)
                                    chat.export = 2;								    
                            }
					}
                }
            }
            return sum;
        }
        /// <summary>
        /// The browsing cursor: the context references foundedContacts, foundedMessages or null,
        /// and the index points into it.
        /// </summary>
        private ArrayList currentFoundedContext;
        private int currentFoundedIndex;
        /// <summary>
        /// Shows the hit under the cursor, then advances: through the contacts first, then through
        /// the messages, and then the cursor is cleared. A call with a cleared cursor resets it to
        /// the first hit and returns false. With two contact hits and one message hit, the calls
        /// show c0, c1 and m0, the fourth returns false, and the fifth shows c0 again.
        /// </summary>
        public bool SelectNextFounded()
        {
            if (currentFoundedContext != null)
            {
                if (currentFoundedContext == foundedContacts && currentFoundedContext.Count > 0)
                {
                    DataChatExaminer.ContactsRow row = currentFoundedContext[currentFoundedIndex] as DataChatExaminer.ContactsRow;
                    this.chatBase.SelectChatBase(row.chat);
                    this.contactList.SelectContact(row.key);
                }
                if (currentFoundedContext == foundedMessages && currentFoundedContext.Count > 0)
                {
                    DataChatExaminer.MessageRow mes = currentFoundedContext[currentFoundedIndex] as DataChatExaminer.MessageRow;
                    DataChatExaminer.ContactsRow cont = (DataChatExaminer.ContactsRow)mes.GetParentRows("ContactMessage")[0];
                    this.chatBase.SelectChatBase(cont.chat);
                    this.contactList.SelectContact(cont.key);

                    // The message view is resynchronised off and on so that it lists the newly
                    // selected contact's messages before the message row is selected.
                    this.messages.Synchronize(false);
                    this.messages.Synchronize(true);
                    this.messages.SelectMessage(mes.key);
                }
            }
            else
            {
                this.SetFirstFounded();
                return false;
            }
            if (currentFoundedIndex < currentFoundedContext.Count - 1)
                ++currentFoundedIndex;
            else
            {
                if((currentFoundedContext == foundedContacts) && (foundedMessages.Count > 0))
                {
                    currentFoundedContext = foundedMessages;
                    currentFoundedIndex = 0;
                }
                else
                    currentFoundedContext = null;
            }
            return true;
        }
        /// <summary>
        /// Contacts are browsed first whenever there are any. This is the only lock taken in this
        /// class.
        /// </summary>
        public void SetFirstFounded()
        {
            lock (this)
            {
                this.currentFoundedContext = (foundedContacts.Count > 0) ? this.foundedContacts : this.foundedMessages;
                this.currentFoundedIndex = 0;
            }
        }
		#region Merging functions
		/// <summary>
		/// The filter is reapplied before the message view refreshes, so the refresh shows the
		/// filtered rows.
		/// </summary>
		public void ContactChanged()
		{
			ApplyFilter();
			messages.RefreshControl();
		}
		public void ChangeContact(int contactKey)
		{
			contactList.SelectContact(contactKey);
		}
		/// <summary>
		/// The contact list switches base first, so the message view and then the form update
		/// against the new base's contacts.
		/// </summary>
		public void ChatBaseChanged(int Index)
		{
			contactList.ChangeChatBase(Index);
			messages.SetControlProperties();
			messages.RefreshControl();
            mainForm.ChatBaseChanged(Index);
		}
		#region Control States functions
		/// <summary>
		/// Stores the chat to merge (null ends merging) and returns the number of rows the new
		/// filter leaves.
		/// </summary>
		protected int SetMergedMessages(DataRow rootItem)
		{
			filterChat = rootItem;
			return ApplyFilter();
		}
		#endregion

		#endregion
		
		#region public methods...
		public bool ShowMergedMessages
		{
			get {return MergedMessages;}
			// Turning merge on stops message synchronisation first, then filters by the current
			// chat. ApplyFilter counts rows only when messages.Synchronized is false. The contact
			// list is hidden and the merged view shown only when at least one message passes the
			// filter. Turning merge off clears the chat filter and restores synchronisation.
			set
			{
				MergedMessages = value;
                if (MergedMessages)
                {
                    messages.synchronizeDB(false);
                    mainForm.ContactListVisible = this.SetMergedMessages(chatBase.Current) <= 0;
					if (mainForm.ContactListVisible == false)
                    messages.ShowMerged( );
                }
                else
                {
                    SetMergedMessages(null);
                    mainForm.ContactListVisible = MergedMessages;
                    messages.synchronizeDB(true);
                }
			}
		}
        public string TransformRichText(string rich)
        {
            return mainForm.TransformRichText(rich);
        }
		/// <summary>
		/// Keeps the form's menu, the contact list's menu and its column visibility in step for the
		/// clicked item.
		/// </summary>
		public void SetContactListColumnVisibility(MenuItem sender)
		{
			mainForm.SynchronizeContactListMenu(sender);
			contactList.SynchronizeMenu(sender);
			contactList.SetColumnVisibility(sender);
		}
		/// <summary>
		/// Same as above for the message view's columns.
		/// </summary>
		public void SetMessagesColumnVisibility(MenuItem sender)
		{
			mainForm.SynchronizeMessagesMenu(sender);
			messages.SynchronizeMenu(sender);
			messages.SetColumnVisibility(sender);
		}
		/// <summary>
		/// Stores the contact and message views' control properties.
		/// </summary>
		public void SaveState() 
		{
			contactList.SaveControlProperties();
			messages.SaveControlProperties();
		}
        public string GetRichText()
        {
            return null;
        }
		/// <summary>
		/// When messages are not synchronized, the filter on the Message table is built from the
		/// merged chat and messageFilter. A chat with key 4 and the filter "sent=true" give "chat=4
		/// AND export=true AND sent=true", and the number of rows it leaves is returned. When they
		/// are synchronized, only messageFilter is applied to the message view's own DataView, and
		/// 0 is returned.
		/// </summary>
		public int ApplyFilter()
		{
			int newCount =0;
			if ( !messages.Synchronized ) // Binding records directly into DataTable
			{
				string flt = String.Empty;
				if (filterChat != null && filterChat is DataChatExaminer.ChatRow)
				{
					flt = "chat="+ ((DataChatExaminer.ChatRow)filterChat).key + " AND "+mergeFilter;
				}

				if (flt != String.Empty && messageFilter != String.Empty)
					flt += " AND ";

				flt += messageFilter;
				this.dsChatExaminer.Message.DefaultView.RowFilter = flt;
				newCount = this.dsChatExaminer.Message.DefaultView.Count;
			}
			else
			{	// If we use output obj.'s data source is contextMessage
				((DataView)messages.contextMessage.List).RowFilter = messageFilter;
			}

			return newCount;
		}
		/// <summary>
		/// Write-only. A null value is ignored and an empty string removes the extra filter; each
		/// accepted value is applied at once and the contact list info is updated.
		/// </summary>
		public string MessageFilter
		{
			set
			{
				if (value != null)
				{
					messageFilter = value;
					ApplyFilter();
					contactList.UpdateInfo();
				}
			}
		}
		public void DisableRemove()
		{
            mainForm.DisableRemove();
        }
        public void EnableRemove()
        {
            mainForm.EnableRemove();
        }
		public void DisableSearch()
		{
            mainForm.DisableSearch();
        }
        public void EnableSearch()
        {
            mainForm.EnableSearch();
        }
        #endregion

        #region status bar event
        /// <summary>
        /// Every assignment raises StatusBarChangedEvent, even when the value is unchanged.
        /// </summary>
        public string StatusInfo
        {
            get
            {
                return this.statusInfo;
            }
            set
            {
                this.statusInfo = value;
                this.OnStatusBarChanged();
            }
        }
        /// <summary>
        /// Raises the event only when something has subscribed.
        /// </summary>
        public void OnStatusBarChanged()
        {
            if(this.StatusBarChangedEvent != null)
                 StatusBarChangedEvent(this, new System.EventArgs());
        }
        #endregion
        
        #region RefreshData
        public void RefreshGrid()
        {
            this.contactList.RefreshGrid();
        }
        public void RefreshGridMessages()
        {
            this.messages.RefreshGrid();
        }
        public void RefreshThumbnails()
        {
            this.images.RefreshView();
        }

        /// <summary>
        /// Refreshes the contact grid, the message grid and the thumbnails, in that order.
        /// </summary>
        public void RefreshGUI()
        {
            this.contactList.RefreshGrid();
            this.messages.RefreshGrid();
            this.images.RefreshView();
        }
        #endregion

        public void IsATop()
        {
            mainForm.IsATop();
        }
    }

}
