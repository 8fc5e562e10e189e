using System;
using ChatExaminer.Business;
using ChatExaminer.Loader;
using ChatExaminer.Process;
using System.Windows.Forms;
using System.Drawing;

namespace ChatExaminer.UI
{
	/// <summary>
	/// The UI to display the Image List
	/// </summary>
	public class ImageListView : ListViewX.ListViewImagePreview
	{
		#region Variables

		//MainProcess being bound to the user interface
		private MainProcess process=null;

		//data obtained from the process
		private DataChatExaminer dataChatExaminer=null;

		//ImageList for thumbnails
		private System.Windows.Forms.ImageList imageListThumbnails;
        private System.Windows.Forms.ContextMenu menuImages;
        private System.Windows.Forms.MenuItem menuItemBookmark;
        private System.Windows.Forms.MenuItem menuItemOpen;

        //tooltip for the listview
		private ToolTip _ToolTip;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the Class
        /// </summary>
        /// <param name="Process">MainProcess which binds the user interface</param>
        public ImageListView(MainProcess Process)
        {
            InitializeComponent();

            _ToolTip = new ToolTip();

            //Process being used
            process = Process;

            //dataset being obtained from the process
            dataChatExaminer = process.chatExaminer;
        }
        #endregion

        #region Windows.Forms Designer generated code

        //main container
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            this.imageListThumbnails = new System.Windows.Forms.ImageList(components);
            // 
            // ImageListView
            //
            this.MultiSelect = false;
            this.menuImages = new System.Windows.Forms.ContextMenu();
            this.menuItemBookmark = new System.Windows.Forms.MenuItem();
            this.menuItemOpen = new System.Windows.Forms.MenuItem();
            this.ContextMenu = this.menuImages;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ImageListView_KeyDown);
            // 
            // imageListThumbnails
            // 
            this.imageListThumbnails.ImageSize = new System.Drawing.Size(100, 100);
            this.imageListThumbnails.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.imageListThumbnails.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // menuItemBookmark
            //
            this.menuItemBookmark.Enabled = false;
            this.menuItemBookmark.Index = 0;
            this.menuItemBookmark.Text = "Add To Bookmarks";
            this.menuItemBookmark.Click += new System.EventHandler(this.menuItemBookmark_Click);
            // 
            // menuItemOpen
            // 
            this.menuItemOpen.Enabled = false;
            this.menuItemOpen.Index = 0;
            this.menuItemOpen.Text = "Open";
            this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
            // 
            // menuImages
            // 
            this.menuImages.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {
                                                        this.menuItemBookmark,
                                                        this.menuItemOpen});
            this.menuImages.Popup += new System.EventHandler(this.menuImages_Popup);
            // 
            // listView1
            // 
            this.LargeImageList = this.imageListThumbnails;
            this.View = System.Windows.Forms.View.LargeIcon;
            this.LabelEdit = true;
            this.AllowColumnReorder = true;
            this.CheckBoxes = false;
            this.GridLines = true;
            this.Sorting = System.Windows.Forms.SortOrder.None;
            this.Name = "ImageListView";
            this.Size = new System.Drawing.Size(520, 432);
            this.Dock = System.Windows.Forms.DockStyle.Fill;
        }
		#endregion

		#endregion


        #region Repaint status and properties bar
        /// <summary>
        /// Refreshes data for the View
        /// </summary>
        public void RefreshView()
        {
            try
            {
                //clear the listview
                this.Clear();
                
                //clear the image list
                this.imageListThumbnails.Dispose();
                // The new list is owned by components, so it is disposed together with the
                // control.
                this.imageListThumbnails = new System.Windows.Forms.ImageList(components);

                this.imageListThumbnails.ImageSize = new System.Drawing.Size(100, 100);
                this.imageListThumbnails.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
                this.imageListThumbnails.TransparentColor = System.Drawing.Color.Transparent;
                // Once its handle exists, the list copies each image as it is added, so every
                // loaded thumbnail can be disposed at once.
                IntPtr listHandle = this.imageListThumbnails.Handle;

                //Insert images
                if (dataChatExaminer != null)
                {
                    // Assigned again because the previous list was disposed above and the view
                    // must point at the new one before images are added.
                    this.LargeImageList = this.imageListThumbnails;
                    ListViewItem listViewItem = null;
                    for (int i = 0; i < dataChatExaminer.Images.Count; i++)
                    {
                        // A thumbnail that fails to load ends the loop; items added before it
                        // stay, and the error is logged below.
                        System.Drawing.Image img = System.Drawing.Image.FromFile(dataChatExaminer.Images[i].thumbnailPath);
                        this.imageListThumbnails.Images.Add(img);
                        img.Dispose();
                        // The image index i matches because image i is added just before item i.
                        listViewItem = new ListViewItem(dataChatExaminer.Images[i].fileName, i);
                        // Subitem order is relied on elsewhere: 0 file name, 1 full path, 2 time,
                        // 3 incoming, 4 sender, 5 recipient.
                        listViewItem.SubItems.Add(dataChatExaminer.Images[i].fullPath);
                        listViewItem.SubItems.Add(dataChatExaminer.Images[i].time.ToString());
                        listViewItem.SubItems.Add(dataChatExaminer.Images[i].incoming.ToString());
                        listViewItem.SubItems.Add(dataChatExaminer.Images[i].senderUID);
                        listViewItem.SubItems.Add(dataChatExaminer.Images[i].recipientUID);
                        this.Items.Add(listViewItem);
                    }
                }
                //redraw gui
                this.RedrawAll();
            }
            catch (Exception e)
            {
                Log.Write(e, true);
            }
        }

        /// <summary>
        /// Property for MainProcess
        /// </summary>
        public MainProcess Process
        {
            get
            {
                return this.process;
            }
            set
            {
                this.process = value;
            }
        }

        /// <summary>
        /// Process records from the listview display to the description
        /// </summary>
        protected string GetItemDescription(ListViewItem li)
        {
            // This text is stored as bookmark content and later matched exactly by
            // GetItemNumberByDescription, so changing its format stops older bookmarks from being
            // found.
            string str = li.SubItems[2].Text + Environment.NewLine;
            str += "Picture:" + Environment.NewLine;
            // Subitem 3 holds bool.ToString(), which is "True" or "False", hence the lowercase
            // comparison.
            bool incoming = (li.SubItems[3].Text.ToLower() == "true");

            if (incoming)
                str += li.SubItems[1].Text + Environment.NewLine + "is recieved from:" + Environment.NewLine + li.SubItems[4].Text;
            else
                str += li.SubItems[0].Text + Environment.NewLine + "is sent to:" + Environment.NewLine + li.SubItems[5].Text;

            return str;
        }

        /// <summary>
        /// Gets the item description
        /// </summary>
        public string GetItemDescription(int number)
        {
            return GetItemDescription(this.Items[number]);
        }

        /// <summary>
        /// Gets item with given description
        /// </summary>
        public ListViewItem GetItemByDescription(string Description)
        {

            int n = GetItemNumberByDescription(Description);
            if (n == -1) return null;

            return this.Items[n];
        }

        /// <summary>
        /// Gets the item number with given description
        /// </summary>
        public int GetItemNumberByDescription(string Description)
        {
            // Returns the first item whose description matches, or -1 if none does; with duplicate
            // descriptions later items are never found.
            int ItemsCount = this.Items.Count;
            int n = -1;
            for (int i = 0; (n == -1) & (i < ItemsCount); i++)
            {
                if (Description == GetItemDescription(i))
                    n = i;
            }
            return n;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Overrides the OnMouseMove event
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            //call base control's event
            base.OnMouseMove(e);

            //the item under mouse pointer
            ListViewItem li = this.GetItemAt(e.X, e.Y);

            //a tooltip is to be displayed only if the mouse is on an item otherwise not
            if (li != null)
            {
                // The tooltip belongs to the whole control, so its text is replaced on every
                // move over an item.
                _ToolTip.Active = true;
                _ToolTip.SetToolTip(this, GetItemDescription(li));
            }
            else
            {
                _ToolTip.Active = false;
            }
        }

        /// <summary>
        /// Locate content 
        /// </summary>
        public void GoToContent(string Content)
        {
            int n = GetItemNumberByDescription(Content);
            if (n != -1)
            {
                // Clears the previous selection before selecting the match.
                ListView.SelectedListViewItemCollection selected = this.SelectedItems;
                if (selected != null)
                {
                    foreach (ListViewItem li in selected)
                    {
                        li.Selected = false;
                    }
                }
                this.Items[n].Selected = true;
            }
        }

        /// <summary>
        /// Opens the received picture for viewing
        /// </summary>
        private void menuItemOpen_Click(object sender, EventArgs e)
        {
            ShowCurrentPicture();
        }

        /// <summary>
        /// Bookmarks the currently selected picture
        /// </summary>
        private void menuItemBookmark_Click(object sender, EventArgs e)
        {
            if (this.SelectedItems.Count > 0)
            {
                BookmarkData bookmarkData = new BookmarkData();
                // Content is the item description, so GoToContent can find the same picture again.
                bookmarkData.ChatBaseKey = process.chatBase.GetIndexOfCurrentBase;
                bookmarkData.InfoType = (int)StoredInformationType.PictureInformation;
                bookmarkData.Content = GetItemDescription(this.SelectedItems[0]);
                BookMark bookMark = new BookMark(process, bookmarkData);
                bookMark.ShowDialog();
            }
        }


        /// <summary>
        /// Catches the mouse down event and selects the item under the mouse pointer
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A right click also lands here, so the item under the pointer is selected before the
            // context menu pops up. Clicking empty space leaves nothing selected, which disables
            // both menu items.
            if (this.SelectedItems != null)
            {
                foreach (ListViewItem selected in this.SelectedItems)
                    selected.Selected = false;
            }
            ListViewItem li = this.GetItemAt(e.X, e.Y);

            if (li != null)
            {
                li.Selected = true;
            }
        }

        /// <summary>
        /// show current selected image on double click
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            ShowCurrentPicture();
        }

        /// <summary>
        /// Makes menu item's availability depends on the availability of a seslected picture
        /// </summary>
        private void menuImages_Popup(object sender, EventArgs e)
        {
            menuItemBookmark.Enabled = (this.SelectedItems.Count > 0);
            // The && stops SelectedItems[0] from being read when nothing is selected. Open is
            // enabled only for incoming pictures.
            menuItemOpen.Enabled = menuItemBookmark.Enabled && (this.SelectedItems[0].SubItems[3].Text.ToLower() == "true");
        }

        /// <summary>
        /// provides shortcut to show current image
        /// </summary>
        private void ImageListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Space opens the picture, like a double click.
            if (this.SelectedItems.Count > 0)
                if ((e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.Space))
                    ShowCurrentPicture();
        }
        #endregion

        /// <summary>
        /// Opens the currently selected picture with its associated program
        /// </summary>
        private void ShowCurrentPicture()
        {
            try
            {
                if (this.SelectedItems.Count > 0)
                {
                    // Subitem 1 is the full path, and the file opens in its associated program.
                    // Failures such as a missing file or no associated program are silently
                    // ignored.
                    System.Diagnostics.Process.Start(this.SelectedItems[0].SubItems[1].Text);
                }
            }
            catch (Exception )
            {
            }
        }
    }
}
