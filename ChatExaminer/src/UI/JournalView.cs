using System;
using ChatExaminer.Business;
using ChatExaminer.Loader;
using ChatExaminer.Process;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace ChatExaminer.UI
{
	/// <summary>
	/// Summary description for JournalView.
	/// </summary>
	public class JournalView : ScrollableControl
	{
		//main process for user binding
		MainProcess process;

		/// <summary>
		/// Stays null until BindTo is called; synchronizeDB with flag true before that throws
		/// NullReferenceException.
		/// </summary>
		DataChatExaminer dataChatExaminer=null;

        private System.Windows.Forms.ContextMenu menuJournal;
        private System.Windows.Forms.MenuItem menuBookMarks;
        private System.Windows.Forms.ListView listviewJournal;
        private System.Windows.Forms.ColumnHeader columnHeaderTime;
        private System.Windows.Forms.ColumnHeader columnHeaderCaption;
        private System.Windows.Forms.ColumnHeader columnHeaderDescription;

        public JournalView(MainProcess Process) : base()
		{
            InitializeComponent();
            //process being used
			process = Process;
		}

        #region Windows.Forms Designer generated code

        //main container
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.menuJournal = new System.Windows.Forms.ContextMenu();
            this.menuBookMarks = new System.Windows.Forms.MenuItem();
            this.listviewJournal = new System.Windows.Forms.ListView();
            this.columnHeaderTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCaption = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // menuJournal
            // 
            this.menuJournal.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                        this.menuBookMarks});
            this.menuJournal.Popup += new System.EventHandler(this.menuJournal_Popup);
            // 
            // menuBookMarks
            // 
            this.menuBookMarks.Enabled = false;
            this.menuBookMarks.Index = 0;
            this.menuBookMarks.Text = "Add To Bookmarks";
            this.menuBookMarks.Click += new System.EventHandler(this.menuBookMarks_Click);
            // 
            // listViewJournal
            // 
            this.listviewJournal.BackColor = System.Drawing.SystemColors.Window;
            this.listviewJournal.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                              this.columnHeaderTime,
                                                                                              this.columnHeaderCaption,
                                                                                              this.columnHeaderDescription});
            this.listviewJournal.ContextMenu = this.menuJournal;
            this.listviewJournal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listviewJournal.FullRowSelect = true;
            this.listviewJournal.GridLines = true;
            this.listviewJournal.HideSelection = false;
            this.listviewJournal.Location = new System.Drawing.Point(0, 0);
            this.listviewJournal.MultiSelect = false;
            this.listviewJournal.Name = "listviewJournal";
            this.listviewJournal.Size = new System.Drawing.Size(1232, 749);
            this.listviewJournal.TabIndex = 0;
            this.listviewJournal.View = System.Windows.Forms.View.Details;
            this.listviewJournal.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listviewJournal_ColumnClick);
            // 
            // columnHeaderTime
            // 
            this.columnHeaderTime.Text = "Time";
            this.columnHeaderTime.Width = 130;
            // 
            // columnHeaderCaption
            // 
            this.columnHeaderCaption.Text = "Caption";
            this.columnHeaderCaption.Width = 230;
            // 
            // columnHeaderDescription
            // 
            this.columnHeaderDescription.Text = "Description";
            this.columnHeaderDescription.Width = 230;
            // 
            // JournalView
            // 
            this.Controls.Add(this.listviewJournal);
            this.Size = new System.Drawing.Size(1232, 749);
            this.ResumeLayout(false);
		}
		#endregion
		#endregion

		//property to access process being used
		public MainProcess Process
		{
			get{return this.process;}
			set{this.process=value;}
		}

        #region Repaint status and properties bar
        /// <summary>
        /// Fills the view with the journal records of a chat
        /// </summary>
        /// <param name="flag">whether the records are to be shown</param>
        /// <param name="chatId">chat whose records are shown</param>
        public void synchronizeDB(bool flag , int chatId)
        {
            // Cleared first in every case, so flag false leaves the view empty.
            listviewJournal.Items.Clear(); 
            if(flag)
            {
            // For chatId 5 the filter is "chat = 5"; the rows are shown unsorted until a column
            // header is clicked.
            DataRow[] journals= dataChatExaminer.Journal.Select("chat = " + chatId.ToString());
            foreach (DataRow row in journals)
            {
                ListViewItem lvi = new ListViewItem(row["time"].ToString());
                    lvi.SubItems.Add(row["caption"].ToString());
                    lvi.SubItems.Add(row["description"].ToString());
                lvi.Tag = row["chat"];
                listviewJournal.Items.Add(lvi);
            }
        }
        }

        /// <summary>
        /// Binds the user interface to the dataset
        /// </summary>
        /// <param name="ds">ds being bound to the user interface</param>
		public void BindTo(DataChatExaminer ds)
		{
			dataChatExaminer=ds;
		}
        #endregion

        /// <summary>
        /// Enables the bookmark command only when an item is selected
        /// </summary>
        private void menuJournal_Popup(object sender, EventArgs e)
        {
            menuBookMarks.Enabled = (listviewJournal.SelectedItems.Count != 0);
        }

        /// <summary>
        /// Returns the item's description built from its time, caption and description
        /// </summary>
        /// <param name="item">item being processed</param>
        /// <returns>description of the item</returns>
        public string GetItemDescription(ListViewItem item)
        {
            // The format must stay stable because bookmarks store this text and GoToContent
            // matches it exactly. An empty caption or description adds no line, so time "t",
            // caption "" and description "d" gives "Journal record:t", a newline, then "d".
            string s = "Journal record:" + item.SubItems[0].Text + Environment.NewLine;
            string t = item.SubItems[1].Text;
            s += (t.Length > 0) ? (t + Environment.NewLine) : "";
            t = item.SubItems[2].Text;
            s += (t.Length > 0) ? (t) : "";
            return s;
        }

		/// <summary>
		/// Gets the number of the item with a given description
		/// </summary>
		public int GetItemNumberByDescription(string Description)
		{
			int ItemsCount = listviewJournal.Items.Count;
			int n=-1;
			// The first match wins, so later items with the same text are never found.
			for(int i=0;(n==-1)&(i<ItemsCount);i++)
			{
				if(Description==GetItemDescription(listviewJournal.Items[i]))
					n=i;
			}
			return n;
		}

		/// <summary>
		/// Selects item with given description
		/// </summary>
		public void GoToContent(string JournalContent)
		{
            int n = GetItemNumberByDescription(JournalContent);
            // HideSelection is false, so the selection stays visible even while another control
            // has focus.
            if (n != -1)
			{
				listviewJournal.Items[n].Selected=true;
			}
		}

        /// <summary>
        /// Opens the bookmark dialog for the currently selected item
        /// </summary>
        private void menuBookMarks_Click(object sender, EventArgs e)
        {
            if (listviewJournal.SelectedItems.Count > 0)
            {
                BookmarkData bookmarkData = new BookmarkData();
                bookmarkData.ChatBaseKey = process.chatBase.GetIndexOfCurrentBase;
                bookmarkData.InfoType = (int)StoredInformationType.JournalInformation;
                bookmarkData.Content = GetItemDescription(listviewJournal.SelectedItems[0]);
                BookMark bookMark = new BookMark(process, bookmarkData);
                bookMark.ShowDialog();
                bookMark.Dispose();
            }
        }

        /// <summary>
        /// Sorts the view by the given column
        /// </summary>
        private void listviewJournal_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // One direction is shared by all columns: if Time is sorted ascending, clicking
            // Caption next sorts it descending.
            listviewJournal.Sorting = ((listviewJournal.Sorting == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending);
            // Only column 0 (Time) is compared as a date; the other columns are compared as text.
            // Assigning the sorter re-sorts the items at once.
            listviewJournal.ListViewItemSorter = new ListViewItemComparer(e.Column, listviewJournal.Sorting, e.Column == 0); 
        }
    }
}
