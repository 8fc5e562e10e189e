/*
 * Main window of a chat-database viewer. It reads command-line switches, lays out tabbed panes,
 * menus and a toolbar, and hands its child controls to a MainProcess, which loads, filters,
 * searches and exports. Most handlers here only forward clicks to that process; the process in
 * turn calls back the small enable, progress and menu-sync methods. Window and panel sizes are
 * restored from process.configuration at start and written back on close. A P2NClient is connected
 * once during setup. Each time a bookmark is selected, the client is probed before the bookmark
 * menu is enabled, and it carries bookmarks serialized as XML.
 */
namespace ChatExaminer.UI {
	using System;
	using System.IO;
	using System.Data;
	using System.Diagnostics;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Resources;
	using Microsoft.Win32;
	using ChatExaminer.Loader;
	using ChatExaminer.Business;
	using ChatExaminer.Process;
	using P2NCommonLib.ClientServer;
	using System.Text;
	using System.Xml.Serialization;
	using P2Commander.P2Common;
	using P2Commander.P2Common.Bookmark;


	public class formMain : System.Windows.Forms.Form {

		private MenuItem menuItem2;
		private MenuItem menuItem4;
		private MainMenu menuMain;
		private MenuItem menuItem3;
		private MenuItem menuView;
		private MenuItem mainWindow;
		private ToolBar mainToolbar;
		private ToolBarButton removeButton;
		private ImageList mainImagelist;
		private StatusBar statusBar1;
		private MenuItem menuExit;
		private Splitter splitterTop;
		private Splitter splitterMain;
		private Splitter splitterMiddle;
		private ChatBases userChatBases;
		private ContactList userContactList;
		public Messages userMessages;
		private ToolBarButton buttonOpen;
		private MenuItem menuOpen;
		private MenuItem menuRemove;
		private MenuItem menuClear;
		private MenuItem menuProperties;
		private MenuItem menuReports;
		private IContainer components;
		private MenuItem menuChatBases;
		private MenuItem menuContactList;
		private MenuItem menuMessages;
		private ProgressBar progress;
		private MenuItem menuItem1;
		private MenuItem menuUin;
		private MenuItem menuNickName;
		private MenuItem menuMsgs;
		private MenuItem menuEmail;
		private MenuItem menuFirstName;
		private MenuItem menuLastName;
		private MenuItem menuAge;
		private MenuItem menuGender;
		private MenuItem menuTime;
		private MenuItem menuSent;
		private MenuItem menuText;
		private MenuItem menuRichText;
		private MenuItem menuContactListColumns;
		private MenuItem menuMessagesColumns;
		private MenuItem menuFile;
		private MenuItem menuHelp;
		private MenuItem menuAbout;
		private ToolBarButton buttonProperties;
		private SaveFileDialog dialogExport;
		private OpenFileDialog dialogOpenFile;
		private FolderBrowserDialog dialogOpenFolder;
		private MenuItem menuSearch;
		private ToolBarButton buttonSearch;
		private MenuItem menuEdit;
		private RichTextBox richText;
		protected MainProcess process;
		public ProgressEvent ProgressCancelled;
		public ProgressEvent ProgressStep;
		public FinishEvent ProgressFinished;
		private ScrollableControl panelLeft;
		private ScrollableControl panelTop;
		private ScrollableControl panelButton;
		public TabControl MainTabControl;
		public TabPage pageMessages;
		public TabPage pageJournal;
		private JournalView userJournal;
		public TabPage pageBookMarks;
		public TextBox messageTextBox;
		public TreeView bookMarkTreeView;
		private Splitter bookMarkSplitter;
		private ContextMenu menuContextBookMarks;
		private MenuItem menuBookMarksDelete;
		public TabPage pageThumbnails;
		private ImageListView userThumbnails;

		public MessagesProperties ctrlMessageProperties;
		private MenuItem menuMessageProperties;
		private StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.Button buttonApplyFilter;
		private MenuItem menuItemHelp;
		private MenuItem menuP2Commander;
		private MenuItem menuSendBookmark;
		public ToolBarButton buttonAddBookMark;
		/// <summary>
		/// Stays null if the P2NClient constructor throws in CustomInitialize; EnableP2Com checks
		/// for that before using it.
		/// </summary>
		P2NCommonLib.ClientServer.P2NClient p2nClient=null;
		public string commandLinePath="";
		public string CommandLineChatType="";
		/// <summary>
		/// Defaults for the peer address; they apply when no /p2c: switch is given or when parsing
		/// one fails.
		/// </summary>
		string ipaddress="127.0.0.1";
		UInt16 port=20000;

		public formMain(string [] args) {
			commandLinePath = "";
			if (args != null) {
				foreach(string arg in args) {
					if (arg.StartsWith("/p2c:")) {
						try {
							string ipport=arg.Substring(5);
							int indexcolon=ipport.IndexOf(":");
							if (indexcolon!=-1) {
								ipaddress=ipport.Substring(0,indexcolon);
								// A port above 65535 or a non-number makes Parse throw; the catch
								// then restores both values, because ipaddress may already have
								// been overwritten.
								port=System.UInt16.Parse(ipport.Substring(indexcolon+1));
							}
						}
						catch {
							ipaddress="127.0.0.1";
							port=20000;
						}						
					}
					else if(arg.StartsWith("/chattype=")) {
						try {
							// Drops the 10-character "/chattype=" prefix, so "/chattype=icq"
							// yields "icq".
							CommandLineChatType=arg.Substring(10);
						}
						catch {
							CommandLineChatType="";
						}
					}
					else {
						// Every other argument is appended with no separator, so the arguments "a"
						// and "b" give the path "ab".
						commandLinePath += arg;
					}
				}
			}
			
			// ShowDialog blocks until the splash closes, so the main form is built only
			// afterwards.
			Splash showSplash = new Splash();
			 showSplash.SplashInterval = 2000;
			 showSplash.ShowDialog();

			// Must come before InitializeComponent, which passes process into the JournalView,
			// ImageListView and Messages constructors.
			this.process = new MainProcess(this);
			
			InitializeComponent();
			CustomInitialize();
		}

		/// <summary>
		/// Needs the controls made by InitializeComponent. The OnClose hooks reuse the View-menu
		/// toggle handlers, so closing a pane from inside also clears its check mark.
		/// </summary>
		public void CustomInitialize(){
			userChatBases.OnClose = new EventHandler(onMenuChatBases);
			ctrlMessageProperties.OnClose = new EventHandler(onMenuMessageProperties);
			userContactList.OnClose = new EventHandler(this.onMenuContactList);
			userMessages.OnClose = new EventHandler(this.onMenuMessages);

			ProgressStep = new ProgressEvent(ProgressStepCallback);
			ProgressFinished = new FinishEvent(ProgressFinishedCallBack);
			ProgressCancelled = new ProgressEvent(ProgressCancelledCallBack);

			// Hidden box that is never added to Controls; TransformRichText uses it to turn RTF
			// into plain text.
			richText = new RichTextBox();
			richText.Visible = false;
			buttonApplyFilter.Enabled=false;

			// Окно неактивно при отсутствии открытых баз.
			this.DisableRemove();
			// Remove, Properties and Search start disabled; EnableRemove and EnableSearch turn
			// them on once a base is loaded.
			this.DisableSearch();

			// Gives the process references to the views it fills and refreshes.
			process.setall(userChatBases,userContactList,userMessages,userJournal,userThumbnails);
		
			process.StatusBarChangedEvent += new EventHandler(process_StatusBarChanged);

			// загрузить размеры окон
			if (process.configuration != null) {
				// Applies the saved sizes only when a configuration object exists; otherwise the
				// designer sizes stay.
				panelLeft.Size=new Size(process.configuration.PanelLeftWidth, panelLeft.Size.Height);
				panelTop.Size=new Size(panelTop.Size.Width, process.configuration.PanelTopHeight);
				this.Width = process.configuration.MainFormWidth;
				this.Height = process.configuration.MainFormHeight;
				this.WindowState = process.configuration.MainFormState;
			}

			// Create the P2Commander bookmark client to interact with an external P2Commander instance
			try {
				Process proc = Process.GetCurrentProcess();
				// The current process id identifies this client to the peer.
				p2nClient = new P2NClient((UInt32)proc.Id);
				p2nClient.Connect(ipaddress,port);
				p2nClient.TimeOut = 1000;
				// Send a test default message to P2Commander
				P2BufferObject sendObject=new P2BufferObject();
				P2BufferObject recvObject=new P2BufferObject();
				// A probe message. Any failure in connecting or probing is only logged, and the
				// form opens without the peer.
				p2nClient.SendAndWaitDefault(sendObject,recvObject);
				sendObject.Dispose();
				recvObject.Dispose();
			}
			catch(Exception ex) {
				Log.Write(ex,true);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Components such as the image list are owned by the container and are released with
			// it.
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds every control, menu and toolbar button and wires their events. The process field
		/// must already be set when this runs.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof (formMain));
			this.MainTabControl = new System.Windows.Forms.TabControl();
			this.pageMessages = new System.Windows.Forms.TabPage();
			this.pageJournal = new System.Windows.Forms.TabPage();
			this.userJournal = new ChatExaminer.UI.JournalView(process);
			this.pageBookMarks = new System.Windows.Forms.TabPage();
			this.messageTextBox = new System.Windows.Forms.TextBox();
			this.bookMarkSplitter = new System.Windows.Forms.Splitter();
			this.bookMarkTreeView = new System.Windows.Forms.TreeView();
			this.menuContextBookMarks = new System.Windows.Forms.ContextMenu();
			this.menuBookMarksDelete = new System.Windows.Forms.MenuItem();
			this.pageThumbnails = new System.Windows.Forms.TabPage();
			this.userThumbnails = new ChatExaminer.UI.ImageListView(process);
			this.panelButton = new System.Windows.Forms.ScrollableControl();
			this.userMessages = new ChatExaminer.UI.Messages(process);
			this.splitterMiddle = new System.Windows.Forms.Splitter();
			this.panelTop = new System.Windows.Forms.ScrollableControl();
			this.buttonApplyFilter = new System.Windows.Forms.Button();
			this.userContactList = new ChatExaminer.UI.ContactList();
			this.ctrlMessageProperties = new ChatExaminer.UI.MessagesProperties();
			this.splitterMain = new System.Windows.Forms.Splitter();
			this.panelLeft = new System.Windows.Forms.ScrollableControl();
			this.userChatBases = new ChatExaminer.UI.ChatBases();
			this.splitterTop = new System.Windows.Forms.Splitter();
			this.menuMain = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuOpen = new System.Windows.Forms.MenuItem();
			this.menuRemove = new System.Windows.Forms.MenuItem();
			this.menuClear = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuProperties = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuReports = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuSearch = new System.Windows.Forms.MenuItem();
			this.menuView = new System.Windows.Forms.MenuItem();
			this.mainWindow = new System.Windows.Forms.MenuItem();
			this.menuChatBases = new System.Windows.Forms.MenuItem();
			this.menuMessageProperties = new System.Windows.Forms.MenuItem();
			this.menuContactList = new System.Windows.Forms.MenuItem();
			this.menuMessages = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuContactListColumns = new System.Windows.Forms.MenuItem();
			this.menuUin = new System.Windows.Forms.MenuItem();
			this.menuNickName = new System.Windows.Forms.MenuItem();
			this.menuMsgs = new System.Windows.Forms.MenuItem();
			this.menuEmail = new System.Windows.Forms.MenuItem();
			this.menuFirstName = new System.Windows.Forms.MenuItem();
			this.menuLastName = new System.Windows.Forms.MenuItem();
			this.menuAge = new System.Windows.Forms.MenuItem();
			this.menuGender = new System.Windows.Forms.MenuItem();
			this.menuMessagesColumns = new System.Windows.Forms.MenuItem();
			this.menuTime = new System.Windows.Forms.MenuItem();
			this.menuSent = new System.Windows.Forms.MenuItem();
			this.menuText = new System.Windows.Forms.MenuItem();
			this.menuRichText = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.menuItemHelp = new System.Windows.Forms.MenuItem();
			this.menuP2Commander = new System.Windows.Forms.MenuItem();
			this.menuSendBookmark = new System.Windows.Forms.MenuItem();
			this.mainToolbar = new System.Windows.Forms.ToolBar();
			this.buttonOpen = new System.Windows.Forms.ToolBarButton();
			this.removeButton = new System.Windows.Forms.ToolBarButton();
			this.buttonProperties = new System.Windows.Forms.ToolBarButton();
			this.buttonSearch = new System.Windows.Forms.ToolBarButton();
			this.buttonAddBookMark = new System.Windows.Forms.ToolBarButton();
			this.mainImagelist = new System.Windows.Forms.ImageList(this.components);
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.progress = new System.Windows.Forms.ProgressBar();
			this.dialogExport = new System.Windows.Forms.SaveFileDialog();
			this.dialogOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.dialogOpenFolder = new System.Windows.Forms.FolderBrowserDialog();
			this.MainTabControl.SuspendLayout();
			this.pageMessages.SuspendLayout();
			this.pageJournal.SuspendLayout();
			this.pageBookMarks.SuspendLayout();
			this.pageThumbnails.SuspendLayout();
			this.panelButton.SuspendLayout();
			this.panelTop.SuspendLayout();
			this.panelLeft.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// pageMessages
			// 
			this.pageMessages.Location = new System.Drawing.Point(4, 22);
			this.pageMessages.Name = "pageMessages";
			this.pageMessages.Size = new System.Drawing.Size(256, 174);
			this.pageMessages.TabIndex = 0;
			this.pageMessages.Text = "Messages";
			this.pageMessages.Controls.Add(this.panelButton);
			this.pageMessages.Controls.Add(this.splitterMiddle);
			this.pageMessages.Controls.Add(this.panelTop);
			this.pageMessages.Controls.Add(this.splitterMain);
			this.pageMessages.Controls.Add(this.panelLeft);
			this.pageMessages.Controls.Add(this.splitterTop);
			// 
			// pageJournal
			// 
			this.userJournal.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pageJournal.Controls.Add(this.userJournal);
			this.pageJournal.Location = new System.Drawing.Point(4, 22);
			this.pageJournal.Name = "pageJournal";
			this.pageJournal.Size = new System.Drawing.Size(256, 174);
			this.pageJournal.TabIndex = 1;
			this.pageJournal.Text = "Journal";
			// 
			// pageBookMarks
			// 
			this.pageBookMarks.Controls.Add(this.messageTextBox);
			this.pageBookMarks.Controls.Add(this.bookMarkSplitter);
			this.pageBookMarks.Controls.Add(this.bookMarkTreeView);
			this.pageBookMarks.Location = new System.Drawing.Point(4, 22);
			this.pageBookMarks.Name = "pageBookMarks";
			this.pageBookMarks.Size = new System.Drawing.Size(528, 206);
			this.pageBookMarks.TabIndex = 2;
			this.pageBookMarks.Text = "BookMarks";
			// 
			// messageTextBox
			// 
			this.messageTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageTextBox.Location = new System.Drawing.Point(0, 116);
			this.messageTextBox.Multiline = true;
			this.messageTextBox.Name = "messageTextBox";
			this.messageTextBox.Size = new System.Drawing.Size(528, 90);
			this.messageTextBox.TabIndex = 2;
			this.messageTextBox.Text = "";
			// 
			// bookMarkSplitter
			// 
			this.bookMarkSplitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.bookMarkSplitter.Location = new System.Drawing.Point(0, 112);
			this.bookMarkSplitter.Name = "bookMarkSplitter";
			this.bookMarkSplitter.Size = new System.Drawing.Size(528, 4);
			this.bookMarkSplitter.TabIndex = 1;
			this.bookMarkSplitter.TabStop = false;
			// 
			// bookMarkTreeView
			// 
			this.bookMarkTreeView.ContextMenu = this.menuContextBookMarks;
			this.bookMarkTreeView.Dock = System.Windows.Forms.DockStyle.Top;
			this.bookMarkTreeView.ImageIndex = -1;
			this.bookMarkTreeView.Location = new System.Drawing.Point(0, 0);
			this.bookMarkTreeView.Name = "bookMarkTreeView";
			this.bookMarkTreeView.SelectedImageIndex = -1;
			this.bookMarkTreeView.Size = new System.Drawing.Size(528, 112);
			this.bookMarkTreeView.TabIndex = 0;
			this.bookMarkTreeView.DoubleClick += new System.EventHandler(this.bookMarkTreeView_DoubleClick);
			this.bookMarkTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.bookMarkTreeView_AfterSelect);
			// 
			// menuContextBookMarks
			// 
			this.menuContextBookMarks.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.menuBookMarksDelete});
			// 
			// menuBookMarksDelete
			// 
			this.menuBookMarksDelete.Index = 0;
			this.menuBookMarksDelete.Text = "Delete";
			this.menuBookMarksDelete.Click += new System.EventHandler(this.menuBookMarksDelete_Click);
			// 
			// pageThumbnails
			// 
			this.pageThumbnails.Location = new System.Drawing.Point(4, 22);
			this.pageThumbnails.Name = "pageThumbnails";
			this.pageThumbnails.Size = new System.Drawing.Size(256, 174);
			this.pageThumbnails.TabIndex = 3;
			this.pageThumbnails.Text = "Thumbnails";
			this.pageThumbnails.Controls.Add(this.userThumbnails);
			// 
			// MainTabControl
			// 
			this.MainTabControl.Controls.Add(this.pageMessages);
			this.MainTabControl.Controls.Add(this.pageJournal);
			this.MainTabControl.Controls.Add(this.pageBookMarks);
			this.MainTabControl.Controls.Add(this.pageThumbnails);
			this.MainTabControl.Location = new System.Drawing.Point(88, 80);
			this.MainTabControl.Name = "MainTabControl";
			this.MainTabControl.SelectedIndex = 0;
			this.MainTabControl.Size = new System.Drawing.Size(264, 200);
			this.MainTabControl.TabIndex = 14;
			this.MainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// panelButton
			// 
			this.panelButton.Controls.Add(this.userMessages);
			this.panelButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelButton.Location = new System.Drawing.Point(258, 243);
			this.panelButton.Name = "panelButton";
			this.panelButton.Size = new System.Drawing.Size(534, 272);
			this.panelButton.TabIndex = 13;
			this.panelButton.Text = "scrollableControl3";
			// 
			// userMessages
			// 
			this.userMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.userMessages.Location = new System.Drawing.Point(0, 0);
			this.userMessages.Name = "userMessages";
			this.userMessages.Process = null;
			this.userMessages.Size = new System.Drawing.Size(534, 272);
			this.userMessages.TabIndex = 0;
			// 
			// splitterMiddle
			// 
			this.splitterMiddle.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterMiddle.Location = new System.Drawing.Point(258, 239);
			this.splitterMiddle.Name = "splitterMiddle";
			this.splitterMiddle.Size = new System.Drawing.Size(534, 4);
			this.splitterMiddle.TabIndex = 12;
			this.splitterMiddle.TabStop = false;
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.buttonApplyFilter);
			this.panelTop.Controls.Add(this.userContactList);
			this.panelTop.Controls.Add(this.ctrlMessageProperties);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(258, 4);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(534, 235);
			this.panelTop.TabIndex = 11;
			this.panelTop.Text = "scrollableControl2";
			// 
			// buttonApplyFilter
			// 
			this.buttonApplyFilter.Location = new System.Drawing.Point(224, 96);
			this.buttonApplyFilter.Name = "buttonApplyFilter";
			this.buttonApplyFilter.TabIndex = 2;
			this.buttonApplyFilter.Text = "Apply Filter";
			this.buttonApplyFilter.Click += new System.EventHandler(this.buttonApplyFilter_Click);
			// 
			// userContactList
			// 
			this.userContactList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.userContactList.Location = new System.Drawing.Point(0, 136);
			this.userContactList.Name = "userContactList";
			this.userContactList.Process = null;
			this.userContactList.Size = new System.Drawing.Size(534, 99);
			this.userContactList.TabIndex = 0;
			// 
			// ctrlMessageProperties
			// 
			this.ctrlMessageProperties.Direction = MessagesDirectionEnum.InOut;
			this.ctrlMessageProperties.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctrlMessageProperties.Location = new System.Drawing.Point(0, 0);
			this.ctrlMessageProperties.Name = "ctrlMessageProperties";
			this.ctrlMessageProperties.Period = MessagesPeriodEnum.Week;
			this.ctrlMessageProperties.Size = new System.Drawing.Size(534, 136);
			this.ctrlMessageProperties.TabIndex = 1;
			this.ctrlMessageProperties.FilterChanged += new System.EventHandler(this.ctrlMessageProperties_FilterChanged);
			// 
			// splitterMain
			// 
			this.splitterMain.Location = new System.Drawing.Point(255, 4);
			this.splitterMain.Name = "splitterMain";
			this.splitterMain.Size = new System.Drawing.Size(3, 511);
			this.splitterMain.TabIndex = 10;
			this.splitterMain.TabStop = false;
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.userChatBases);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 4);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(255, 511);
			this.panelLeft.TabIndex = 9;
			this.panelLeft.Text = "scrollableControl1";
			// 
			// userChatBases
			// 
			this.userChatBases.Dock = System.Windows.Forms.DockStyle.Fill;
			this.userChatBases.Location = new System.Drawing.Point(0, 0);
			this.userChatBases.Name = "userChatBases";
			this.userChatBases.Process = null;
			this.userChatBases.Size = new System.Drawing.Size(255, 511);
			this.userChatBases.TabIndex = 0;
			// 
			// splitterTop
			// 
			this.splitterTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterTop.Enabled = false;
			this.splitterTop.Location = new System.Drawing.Point(0, 0);
			this.splitterTop.Name = "splitterTop";
			this.splitterTop.Size = new System.Drawing.Size(792, 4);
			this.splitterTop.TabIndex = 7;
			this.splitterTop.TabStop = false;
			// 
			// menuMain
			// 
			this.menuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuFile,
																					 this.menuEdit,
																					 this.menuView,
																					 this.menuHelp,
																					 this.menuP2Commander});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuOpen,
																					 this.menuRemove,
																					 this.menuClear,
																					 this.menuItem2,
																					 this.menuProperties,
																					 this.menuItem4,
																					 this.menuReports,
																					 this.menuItem3,
																					 this.menuExit});
			this.menuFile.Text = "&File";
			// 
			// menuOpen
			// 
			this.menuOpen.Index = 0;
			this.menuOpen.Text = "&Open ...";
			this.menuOpen.Click += new System.EventHandler(this.onMenuMainOpen);
			// 
			// menuRemove
			// 
			this.menuRemove.Index = 1;
			this.menuRemove.Text = "&Unload";
			this.menuRemove.Click += new System.EventHandler(this.onMenuRemove);
			// 
			// menuClear
			// 
			this.menuClear.Index = 2;
			this.menuClear.Text = "&Clear";
			this.menuClear.Click += new System.EventHandler(this.menuClear_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.Text = "-";
			// 
			// menuProperties
			// 
			this.menuProperties.Index = 4;
			this.menuProperties.Text = "Properties";
			this.menuProperties.Click += new System.EventHandler(this.onMenuProperties);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 5;
			this.menuItem4.Text = "-";
			// 
			// menuReports
			// 
			this.menuReports.Enabled = false;
			this.menuReports.Index = 6;
			this.menuReports.Text = "Reports ...";
			this.menuReports.Click += new System.EventHandler(this.menuReports_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 7;
			this.menuItem3.Text = "-";
			// 
			// menuExit
			// 
			this.menuExit.Index = 8;
			this.menuExit.Text = "E&xit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.Index = 1;
			this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuSearch});
			this.menuEdit.Text = "&Edit";
			// 
			// menuSearch
			// 
			this.menuSearch.Index = 0;
			this.menuSearch.Text = "&Search";
			this.menuSearch.Click += new System.EventHandler(this.onMenuSearch);
			// 
			// menuView
			// 
			this.menuView.Index = 2;
			this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.mainWindow,
																					 this.menuItem1,
																					 this.menuContactListColumns,
																					 this.menuMessagesColumns});
			this.menuView.Text = "&View";
			// 
			// mainWindow
			// 
			this.mainWindow.Index = 0;
			this.mainWindow.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuChatBases,
																					   this.menuMessageProperties,
																					   this.menuContactList,
																					   this.menuMessages});
			this.mainWindow.Text = "&Window";
			// 
			// menuChatBases
			// 
			this.menuChatBases.Checked = true;
			this.menuChatBases.Index = 0;
			this.menuChatBases.Text = "Chat Databases";
			this.menuChatBases.Click += new System.EventHandler(this.onMenuChatBases);
			// 
			// menuMessageProperties
			// 
			this.menuMessageProperties.Checked = true;
			this.menuMessageProperties.Index = 1;
			this.menuMessageProperties.Text = "Messages Filter";
			this.menuMessageProperties.Click += new System.EventHandler(this.onMenuMessageProperties);
			// 
			// menuContactList
			// 
			this.menuContactList.Checked = true;
			this.menuContactList.Index = 2;
			this.menuContactList.Text = "Contact List";
			this.menuContactList.Click += new System.EventHandler(this.onMenuContactList);
			// 
			// menuMessages
			// 
			this.menuMessages.Checked = true;
			this.menuMessages.Index = 3;
			this.menuMessages.Text = "Messages";
			this.menuMessages.Click += new System.EventHandler(this.onMenuMessages);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// menuContactListColumns
			// 
			this.menuContactListColumns.Index = 2;
			this.menuContactListColumns.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									this.menuUin,
																									this.menuNickName,
																									this.menuMsgs,
																									this.menuEmail,
																									this.menuFirstName,
																									this.menuLastName,
																									this.menuAge,
																									this.menuGender});
			this.menuContactListColumns.Text = "Contact List";
			// 
			// menuUin
			// 
			this.menuUin.Checked = true;
			this.menuUin.Enabled = false;
			this.menuUin.Index = 0;
			this.menuUin.Text = "Uin";
			this.menuUin.Click += new System.EventHandler(this.menuViewContactList_Click);
			// 
			// menuNickName
			// 
			this.menuNickName.Checked = true;
			this.menuNickName.Enabled = false;
			this.menuNickName.Index = 1;
			this.menuNickName.Text = "Nick Name";
			this.menuNickName.Click += new System.EventHandler(this.menuViewContactList_Click);
			// 
			// menuMsgs
			// 
			this.menuMsgs.Checked = true;
			this.menuMsgs.Enabled = false;
			this.menuMsgs.Index = 2;
			this.menuMsgs.Text = "Messages";
			this.menuMsgs.Click += new System.EventHandler(this.menuViewContactList_Click);
			// 
			// menuEmail
			// 
			this.menuEmail.Checked = true;
			this.menuEmail.Enabled = false;
			this.menuEmail.Index = 3;
			this.menuEmail.Text = "Email";
			this.menuEmail.Click += new System.EventHandler(this.menuViewContactList_Click);
			// 
			// menuFirstName
			// 
			this.menuFirstName.Checked = true;
			this.menuFirstName.Enabled = false;
			this.menuFirstName.Index = 4;
			this.menuFirstName.Text = "First Name";
			this.menuFirstName.Click += new System.EventHandler(this.menuViewContactList_Click);
			// 
			// menuLastName
			// 
			this.menuLastName.Checked = true;
			this.menuLastName.Enabled = false;
			this.menuLastName.Index = 5;
			this.menuLastName.Text = "Last Name";
			this.menuLastName.Click += new System.EventHandler(this.menuViewContactList_Click);
			// 
			// menuAge
			// 
			this.menuAge.Checked = true;
			this.menuAge.Enabled = false;
			this.menuAge.Index = 6;
			this.menuAge.Text = "Age";
			this.menuAge.Click += new System.EventHandler(this.menuViewContactList_Click);
			// 
			// menuGender
			// 
			this.menuGender.Checked = true;
			this.menuGender.Enabled = false;
			this.menuGender.Index = 7;
			this.menuGender.Text = "Gender";
			this.menuGender.Click += new System.EventHandler(this.menuViewContactList_Click);
			// 
			// menuMessagesColumns
			// 
			this.menuMessagesColumns.Index = 3;
			this.menuMessagesColumns.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.menuTime,
																								 this.menuSent,
																								 this.menuText,
																								 this.menuRichText});
			this.menuMessagesColumns.Text = "Messages";
			// 
			// menuTime
			// 
			this.menuTime.Checked = true;
			this.menuTime.Enabled = false;
			this.menuTime.Index = 0;
			this.menuTime.Text = "Time";
			this.menuTime.Click += new System.EventHandler(this.menuViewMessages_Click);
			// 
			// menuSent
			// 
			this.menuSent.Checked = true;
			this.menuSent.Enabled = false;
			this.menuSent.Index = 1;
			this.menuSent.Text = "Sent";
			this.menuSent.Click += new System.EventHandler(this.menuViewMessages_Click);
			// 
			// menuText
			// 
			this.menuText.Checked = true;
			this.menuText.Enabled = false;
			this.menuText.Index = 2;
			this.menuText.Text = "Text";
			this.menuText.Click += new System.EventHandler(this.menuViewMessages_Click);
			// 
			// menuRichText
			// 
			this.menuRichText.Checked = true;
			this.menuRichText.Enabled = false;
			this.menuRichText.Index = 3;
			this.menuRichText.Text = "Rich Text";
			this.menuRichText.Click += new System.EventHandler(this.menuViewMessages_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 3;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuAbout,
																					  this.menuItemHelp});
			this.menuHelp.Text = "&Help";
			// 
			// menuAbout
			// 
			this.menuAbout.Index = 0;
			this.menuAbout.Text = "&About Chat Examiner...";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// menuItemHelp
			// 
			this.menuItemHelp.Index = 1;
			this.menuItemHelp.Text = "&Chat Examiner Help...";
			this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
			// 
			// menuP2Commander
			// 
			this.menuP2Commander.Index = 4;
			this.menuP2Commander.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuSendBookmark});
			this.menuP2Commander.Text = "P2Commander";
			// 
			// menuSendBookmark
			// 
			this.menuSendBookmark.Index = 0;
			this.menuSendBookmark.Text = "Send bookmark";
			this.menuSendBookmark.Click += new System.EventHandler(this.menuSendBookmark_Click);
			// 
			// mainToolbar
			// 
			this.mainToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.mainToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						   this.buttonOpen,
																						   this.removeButton,
																						   this.buttonProperties,
																						   this.buttonSearch,
																						   this.buttonAddBookMark});
			this.mainToolbar.ButtonSize = new System.Drawing.Size(25, 25);
			this.mainToolbar.DropDownArrows = true;
			this.mainToolbar.ImageList = this.mainImagelist;
			this.mainToolbar.Location = new System.Drawing.Point(0, 0);
			this.mainToolbar.Name = "mainToolbar";
			this.mainToolbar.ShowToolTips = true;
			this.mainToolbar.Size = new System.Drawing.Size(792, 28);
			this.mainToolbar.TabIndex = 2;
			this.mainToolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.mainToolbar_ButtonClick);
			// 
			// buttonOpen
			// 
			this.buttonOpen.ImageIndex = 0;
			this.buttonOpen.ToolTipText = "Open chat database wizard";
			// 
			// removeButton
			// 
			this.removeButton.ImageIndex = 1;
			this.removeButton.ToolTipText = "Unload chat database";
			// 
			// buttonProperties
			// 
			this.buttonProperties.ImageIndex = 2;
			this.buttonProperties.ToolTipText = "Properties";
			// 
			// buttonSearch
			// 
			this.buttonSearch.ImageIndex = 3;
			this.buttonSearch.ToolTipText = "Find";
			// 
			// buttonAddBookMark
			// 
			this.buttonAddBookMark.Enabled = false;
			this.buttonAddBookMark.ImageIndex = 4;
			this.buttonAddBookMark.ToolTipText = "Add Bookmark";
			// 
			// mainImagelist
			// 
			this.mainImagelist.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.mainImagelist.ImageSize = new System.Drawing.Size(16, 16);
			this.mainImagelist.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mainImagelist.ImageStream")));
			this.mainImagelist.TransparentColor = System.Drawing.Color.Red;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 543);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel1});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(792, 22);
			this.statusBar1.TabIndex = 8;
			this.statusBar1.Text = "statusMain";
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel1.Width = 776;
			// 
			// progress
			// 
			this.progress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.progress.Location = new System.Drawing.Point(615, 545);
			this.progress.Name = "progress";
			this.progress.Size = new System.Drawing.Size(160, 19);
			this.progress.Step = 1;
			this.progress.TabIndex = 15;
			// 
			// AutoScaleBaseSize
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(792, 565);
			this.Controls.Add(this.progress);
			this.Controls.Add(this.MainTabControl);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.mainToolbar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.Menu = this.menuMain;
			this.MinimumSize = new System.Drawing.Size(400, 370);
			this.Name = "formMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Zenvador\'s Chat Examiner";
			this.Resize += new System.EventHandler(this.formMain_Resize);
			this.Load += new System.EventHandler(this.formMain_Load);
			this.Closed += new System.EventHandler(this.formMain_Closed);
			this.MainTabControl.ResumeLayout(false);
			this.pageMessages.ResumeLayout(false);
			this.pageJournal.ResumeLayout(false);
			this.pageBookMarks.ResumeLayout(false);
			this.pageThumbnails.ResumeLayout(false);
			this.panelButton.ResumeLayout(false);
			this.panelTop.ResumeLayout(false);
			this.panelLeft.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Runs on a single-threaded apartment, as Windows Forms dialogs and the clipboard need.
		/// </summary>
		[STAThread]
		static void Main(string [] args) {
			// An exception left unhandled by an event handler is logged and the program goes on,
			// as on Windows after Continue; Mono would end the program.
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
			// With no arguments, null is passed and the constructor skips switch parsing;
			// otherwise the array is parsed.
			if (args.Length == 0) {
				try {
					Application.Run(new formMain(null));
				} catch(Exception e) {
					Log.Write(e,true);
				}
			}

			else {
				try {
					Application.Run(new formMain(args));
				} catch(Exception e) {
					Log.Write(e,true);
				}
			}
		}

		/// <summary>
		/// Logs the exception and lets the message loop continue.
		/// </summary>
		private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) {
			Log.Write(e.Exception, false);
		}

		/// <summary>
		/// Shows the bookmark's text, then probes the peer so the send-bookmark menu reflects
		/// whether it still answers.
		/// </summary>
		private void bookMarkTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
			process.ShowText(process.messages, bookMarkTreeView.SelectedNode);
			this.process.mainForm.EnableP2Com(true);
		}

		private void menuBookMarksDelete_Click(object sender, System.EventArgs e) {
			if (bookMarkTreeView.SelectedNode != null) {
				process.DeleteNode(bookMarkTreeView.SelectedNode);
			}
		}

		private void bookMarkTreeView_DoubleClick(object sender, System.EventArgs e) {
			if (bookMarkTreeView.SelectedNode == null) {
				return;
			}
			// A node with exactly one child is replaced by that child, so GoToSelectedBase gets
			// the child node. Setting SelectedNode also raises AfterSelect, which shows the
			// child's text.
			if (bookMarkTreeView.SelectedNode.Nodes.Count==1) {
				bookMarkTreeView.SelectedNode=bookMarkTreeView.SelectedNode.Nodes[0];
			}
			process.GoToSelectedBase(bookMarkTreeView.SelectedNode);
		}
		/// <summary>
		/// Load runs after the constructor, so these fixed sizes replace the ones restored from
		/// configuration.
		/// </summary>
		private void formMain_Load(object sender, System.EventArgs e) {
			
			this.Width = 800;
			this.Height = 620;
			this.Show();
			menuReports.Enabled=false;
			menuClear.Enabled=false;
			menuP2Commander.Enabled=false;

			// we are loading a database from the command line. do not show a dialog box.
			// the manner in which we load from the command line should not change.
			// Under Mono the form's handle is complete only once Load has returned, and the load
			// thread's Invoke calls need it, so the dialog opens right after Load.
			this.BeginInvoke(new MethodInvoker(delegate { this.process.AddChat(this.commandLinePath, this.CommandLineChatType); }));
		}

			
		/// <summary>
		/// Opening through the menu or toolbar enables Reports regardless of the result of AddChat.
		/// </summary>
		private void onMenuMainOpen(object sender, System.EventArgs e) {
			process.AddChat(commandLinePath);
			menuReports.Enabled=true;
		}

		private void onMenuRemove(object sender, System.EventArgs e) {
			process.DeleteChatBase();
		}

		/// <summary>
		/// Compares the clicked button by reference and reuses the menu handlers. The bookmark
		/// button goes straight to the messages view.
		/// </summary>
		private void mainToolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
			if (e.Button == buttonOpen)
				onMenuMainOpen(this,e);
			if (e.Button == removeButton)
				onMenuRemove(this, e);
			if (e.Button == buttonProperties)
				onMenuProperties(this, e);
			if (e.Button==buttonSearch)
				onMenuSearch(this,e);
			if (e.Button==buttonAddBookMark)
				process.messages.AddingBookMark();
		}

		private void onMenuChatBases(object sender, System.EventArgs e) {
			// Chained assignment: the inverted check state becomes the visibility of both the left
			// panel and its splitter.
			panelLeft.Visible = splitterMain.Visible = menuChatBases.Checked = !menuChatBases.Checked;
		}

		//сбросить размер в Top-панельке
		private void ResizeTopPanel() {
			// The top panel is sized to the visible children's heights. For example, if only the
			// filter is shown and its VisibleHeight is 136, the panel becomes 136 high; with both
			// hidden it is 0.
			panelTop.Height = 
				(userContactList.Visible ? userContactList.VisibleHeight : 0) +
				(ctrlMessageProperties.Visible ? ctrlMessageProperties.VisibleHeight : 0);
		}

		private void onMenuMessageProperties(object sender, System.EventArgs e) {
			// The Apply Filter button follows the filter's visibility. splitterMiddle is shared
			// with the contact-list and messages toggles, so the last toggle decides its
			// visibility.
			ctrlMessageProperties.Visible = splitterMiddle.Visible =
				menuMessageProperties.Checked = !menuMessageProperties.Checked;
			buttonApplyFilter.Visible=ctrlMessageProperties.Visible;
			ResizeTopPanel();
		}

		private void onMenuContactList(object sender, System.EventArgs e) {
			userContactList.Visible = splitterMiddle.Visible =
				menuContactList.Checked = !menuContactList.Checked;
			ResizeTopPanel();
		}


		private void onMenuMessages(object sender, System.EventArgs e) {
			panelButton.Visible = splitterMiddle.Visible =
				menuMessages.Checked = !menuMessages.Checked;
		}

		/// <summary>
		/// The clicked item is passed on, and the process decides whether that column is shown.
		/// </summary>
		private void menuViewContactList_Click(object sender, System.EventArgs e) {
			process.SetContactListColumnVisibility((MenuItem) sender);
		}


		private void menuClear_Click(object sender, System.EventArgs e) {
			process.ClearChatBases();
		}
			
		private void menuAbout_Click(object sender, System.EventArgs e) {
			About about = new About();
			about.ShowDialog(this);
		}

		private void onMenuProperties(object sender, System.EventArgs e) {
			process.ShowProperties();
		}

		private void menuExit_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		private void onMenuSearch(object sender, System.EventArgs e) {
			process.Search();
		}

		private void menuViewMessages_Click(object sender, System.EventArgs e) {
			process.SetMessagesColumnVisibility((MenuItem) sender);
		}

		private void menuReports_Click(object sender, System.EventArgs e) {
			process.Export();
		}

		public void SetProgressMaximum(int Max) {
			progress.Maximum = Max;
		}

		public void ResetProgress() {
			progress.Value = 0;
		}

		/// <summary>
		/// Maximum is set before Value, because a Value above the current Maximum throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void ProgressStepCallback(int Max, int Curr, IntPtr Description) {
			progress.Maximum = Max;
			progress.Value = Curr;
		}

		/// <summary>
		/// Re-enables what PrepareProgress disabled and rebinds the views that it detached.
		/// </summary>
		public void ProgressFinishedCallBack(int ErrCode, IntPtr Description) {
			progress.Value = 0;
			
			this.mainToolbar.Enabled = menuFile.Enabled = menuEdit.Enabled = menuView.Enabled = this.userChatBases.Enabled = true;
			userChatBases.fillTreeBases();
			// The messages are bound first: under Mono their list then follows a move of the
			// contact list before the contact grid reports the move and binds them again.
			userMessages.synchronizeDB(true);
			userContactList.Synchronize(true);
			userContactList.RefreshControl();
			userMessages.SetControlProperties();
			userJournal.synchronizeDB(true,process.chatBase.GetCurrentKey());
			if (progress.Value > 0) progress.Value = progress.Maximum;  
		}

		public void ProgressCancelledCallBack(int Max, int Curr, IntPtr Description) {
			progress.Value = 0;
			this.mainToolbar.Enabled = menuFile.Enabled = menuEdit.Enabled = menuView.Enabled = this.userChatBases.Enabled = true;
		}

		/// <summary>
		/// Detaches the views from the data before a long operation and locks the menus. Refresh
		/// repaints at once, so the disabled state shows before work starts.
		/// </summary>
		public void PrepareProgress(int Max) {
			userMessages.synchronizeDB(false);
			userContactList.Synchronize(false);
			userJournal.synchronizeDB(false,process.chatBase.GetCurrentKey());
			this.mainToolbar.Enabled = menuFile.Enabled = menuEdit.Enabled = menuView.Enabled = false;
			this.Refresh();
			progress.Maximum = Max;
		}

		/// <summary>
		/// Toggles the item whose Text matches. Only this submenu is searched, so its "Messages"
		/// item is not confused with the Messages pane item in the Window menu.
		/// </summary>
		public void SynchronizeContactListMenu(MenuItem mitem) {
			foreach(MenuItem item in menuContactListColumns.MenuItems) {
				if (item.Text == mitem.Text) item.Checked = !item.Checked;
			}
		}
		public void SynchronizeMessagesMenu(MenuItem mitem) {
			foreach(MenuItem item in menuMessagesColumns.MenuItems) {
				if (item.Text == mitem.Text) item.Checked = !item.Checked;
			}
		}

		/// <summary>
		/// Reads the current Chat row through the contact list's CurrencyManager and uses that
		/// row's ColumnVisibleRow flags. Those flags enable only the columns a base type can hold;
		/// Uin, NickName, Msgs, Time, Sent and Text are left as they are.
		/// </summary>
		public void ChatBaseChanged(int Index) {

			EnableRemove();

			CurrencyManager cm = (CurrencyManager)userContactList.BindingContext[process.chatExaminer, "Chat"];
			DataChatExaminer.ColumnVisibleRow columnVisible = ((DataChatExaminer.ChatRow)((DataRowView)cm.Current).Row).ColumnVisibleRow;
			
			menuEmail.Enabled = columnVisible.email;   
			menuFirstName.Enabled =  columnVisible.firstName;
			menuLastName.Enabled = columnVisible.lastName;
			menuAge.Enabled = columnVisible.age; 
			menuGender.Enabled = columnVisible.gender;
			menuRichText.Enabled = columnVisible.richText;
			// The base's name goes to the status bar through StatusBarChangedEvent.
			process.StatusInfo=columnVisible.name;
			process.RefreshGUI();
			process.RefreshThumbnails();
		}

		public string ChooseFileName(string filter) {
			// A new dialog is made on each call. Null means the user cancelled.
			this.dialogOpenFile = new OpenFileDialog();
			this.dialogOpenFile.Filter = filter;
			this.dialogOpenFile.Multiselect = false;
			if (dialogOpenFile.ShowDialog(this) == DialogResult.OK) {
				return dialogOpenFile.FileName;
			} else {
				return null;
			}
		}

		public string ChooseFolderName(string chatName) {
			this.dialogOpenFolder = new FolderBrowserDialog();
			this.dialogOpenFolder.ShowNewFolderButton = false;
			// For chatName "X" the description reads "Select X Chat Base Folder". Null is returned
			// on cancel.
			this.dialogOpenFolder.Description = "Select " + chatName + " Chat Base Folder";
			if (dialogOpenFolder.ShowDialog(this) == DialogResult.OK) {
				return dialogOpenFolder.SelectedPath;
			} else {
				return null;
			}
		}

		public string TransformRichText(string rich) {
			// The search and report threads call this too; the hidden box is used on the form's thread.
			if (InvokeRequired)
				return (string)Invoke(new Func<string, string>(TransformRichText), rich);
			// Text that is not valid RTF makes the Rtf setter throw, and the input is then
			// returned unchanged.
			try {
				this.richText.Rtf = rich;
			} catch(Exception) {
				return rich;
			}
			return this.richText.Text;
		}

		private void ctrlMessageProperties_FilterChanged(object sender, System.EventArgs e) {
			// Editing the filter only enables Apply; the filter takes effect when
			// buttonApplyFilter_Click copies it.
			buttonApplyFilter.Enabled=true;

		}

		public bool ContactListVisible {
			get {
				return this.userContactList.Visible;
			}
			set {
				// Toggles only when the value differs, and goes through the menu handler so the
				// check mark stays in step. That handler ignores its arguments, so nulls are fine.
				if (value != this.userContactList.Visible) onMenuContactList(null,null);
			}
		}

		/// <summary>
		/// Unload and Properties are enabled or disabled together, on both the menu and the
		/// toolbar.
		/// </summary>
		public void DisableRemove() {
			menuRemove.Enabled = false;
			removeButton.Enabled = false;
			menuProperties.Enabled = false;
			buttonProperties.Enabled = false;
		}

		public void EnableRemove() {
			menuRemove.Enabled = true;
			removeButton.Enabled = true;
			menuProperties.Enabled = true;
			buttonProperties.Enabled = true;
		}

		public void EnableSearch() {
			// Search stays off while no bases are loaded.
			if(process.chatBase.GetCountBases != 0) {
				menuSearch.Enabled = true;
				buttonSearch.Enabled = true;
			} else
				this.DisableSearch();
		}

		public void DisableSearch() {
			menuSearch.Enabled = false;
			buttonSearch.Enabled = false;
		}

		private void process_StatusBarChanged(object obj, System.EventArgs e) {
			statusBarPanel1.Text=process.StatusInfo;
		}

		private void formMain_Closed(object sender, System.EventArgs e) {
			try {
				process.configuration.PanelLeftWidth=panelLeft.Size.Width;
				int heightTop=panelTop.Size.Height;
				// The saved top height is raised to at least 235, the designer height of panelTop.
				// A pane shrunk by hiding its children therefore reopens at full height.
				if (235 > heightTop) {
					heightTop=235;
				}
				process.configuration.PanelTopHeight=heightTop;
				process.configuration.MainFormWidth = this.Width;
				process.configuration.MainFormHeight = this.Height;
				process.configuration.MainFormState = this.WindowState;
		
				process.configuration.Save();	

				// When any plugin is present, an empty "<name> FolderPath" value is written for
				// each base-type row under the user's application registry key.
				if(process.CountPlugins() > 0) {
					RegistryKey regUser=Application.UserAppDataRegistry;
					// cleanup the registry.
					foreach (DataChatExaminer.ColumnVisibleRow row in process.chatExaminer.ColumnVisible.Rows) {
						regUser.SetValue(row.name+" FolderPath","");
					}
				}
			}
			catch(Exception ex) {
				// Any failure while saving is logged, and the close goes on.
				Log.Write(ex,true);
			}		
		}


		private void buttonApplyFilter_Click(object sender, System.EventArgs e) {
			// Copies the edited filter into the process, disables Apply until the next edit, and
			// redraws the messages.
			process.MessageFilter = ctrlMessageProperties.FilterString;
			buttonApplyFilter.Enabled=false;
			process.messages.RefreshControl();
		}

		private void formMain_Resize(object sender, System.EventArgs e) {
			process.RefreshGUI();
		}

		public bool ApplyFilterButtonEnable { 
			get { return buttonApplyFilter.Enabled;}
			set { buttonApplyFilter.Enabled=value;}
		}

		public void IsATop() {
			// Unlike the toggle handler, this always shows the contact list and checks its menu
			// item.
			userContactList.Visible = splitterMiddle.Visible = true;
			menuContactList.Checked = true;
			ResizeTopPanel();
		}

		public void ReportsEnabled(bool enabling) {
			menuReports.Enabled = enabling;
		}

		public void ClearEnabled(bool enabling) {
			menuClear.Enabled = enabling;
		}

		public void PropertiesEnabled(bool enabling) {
			menuProperties.Enabled = enabling;
		}

		public void UnloadEnabled(bool enabling) {
			menuRemove.Enabled = enabling;
		}

		/// <summary>
		/// Sets Checked and Enabled to the same value on all twelve column items, covering both the
		/// contact-list and the messages submenus.
		/// </summary>
		public void ChangeChecksContactList(bool enabling) {
			menuUin.Checked=enabling;		// уин
			menuUin.Enabled=enabling;	
			menuNickName.Checked=enabling;	// ник
			menuNickName.Enabled=enabling;
			menuMsgs.Checked=enabling;		// количество сообщений
			menuMsgs.Enabled=enabling;
			menuEmail.Checked=enabling;		// е-мейл
			menuEmail.Enabled=enabling;
			menuFirstName.Checked=enabling;	// имя
			menuFirstName.Enabled=enabling;
			menuLastName.Checked=enabling;	// фамилия
			menuLastName.Enabled=enabling;
			menuAge.Checked=enabling;		// возраст
			menuAge.Enabled=enabling;
			menuGender.Checked=enabling;	// пол
			menuGender.Enabled=enabling;
			menuTime.Checked=enabling;		// время чата
			menuTime.Enabled=enabling;
			menuSent.Checked=enabling;		// получено-отправлено
			menuSent.Enabled=enabling;
			menuText.Checked=enabling;		// чат
			menuText.Enabled=enabling;
			menuRichText.Checked=enabling;	// попробовать найти отформатированный текст 
			menuRichText.Enabled=enabling;
		}

		private void menuItemHelp_Click(object sender, System.EventArgs e) {
			// The help file is looked up in a Help folder next to the executable.
			Help.ShowHelp(this,Path.GetDirectoryName(Application.ExecutablePath)+"\\Help\\pce.chm");
		}

		private void menuSendBookmark_Click(object sender, System.EventArgs e) {
			// Get the selected node.

			TreeNode node = null;
			// When a root node is selected, its first child is sent instead.
			if(this.bookMarkTreeView.SelectedNode.Parent == null) { 
				// selected node is root node, it has no parent
				node = this.bookMarkTreeView.SelectedNode.FirstNode;
			} else {
				node = this.bookMarkTreeView.SelectedNode;
			}

			BookmarkData treeNodeBookmark = process.getBookMark(node);

			// Create the bookmark to send to P2Commander
			TextBookmark bookmark = new TextBookmark(treeNodeBookmark.Name,treeNodeBookmark.Description,treeNodeBookmark.Content,"");
			bookmark.ApplicationName = "Zenvador's Chat Examiner";
			bookmark.ID = treeNodeBookmark.GUID;
			bookmark.InputParams = process.inputParams;

			// Serialize the bookmark object into the P2BufferObject
			MemoryStream memstream = new MemoryStream();
			XmlSerializer serializer = new XmlSerializer(typeof(TextBookmark));
			// XmlSerializer writes UTF-8 into the stream.
			serializer.Serialize(memstream,bookmark);

			string postxml = Encoding.UTF8.GetString(memstream.ToArray());
			// The XML text is re-encoded as UTF-16 little-endian, so "A" becomes the bytes 0x41
			// 0x00.
			byte [] unicodeXml = Encoding.Unicode.GetBytes(postxml);

			// send an external bookmark to P2Commander			
			P2BufferObject sendObject = new P2BufferObject();
			sendObject.ObjectType = CallBackType.ExternalBookMark;
			sendObject.ObjectBuffer = unicodeXml;

			P2BufferObject recvObject = new P2BufferObject();
			this.p2nClient.SendAndWaitDefault(sendObject,recvObject);
			recvObject.Dispose();
		}

		public void EnableP2Com(bool enabling) {
			// Sends the same probe as setup. If there is no client or no connection, the menu is
			// left as it was.
			if(this.p2nClient != null && this.p2nClient.IsConnected) {
				// Send a test default message to P2Commander
				P2BufferObject sendObject = new P2BufferObject();
				P2BufferObject recvObject = new P2BufferObject();
				bool availability = this.p2nClient.SendAndWaitDefault(sendObject,recvObject);
				sendObject.Dispose();
				recvObject.Dispose();
				// The menu turns on only if the caller asks for it and the peer answered.
				this.menuP2Commander.Enabled = enabling && availability;
			}
		}
	}
}
