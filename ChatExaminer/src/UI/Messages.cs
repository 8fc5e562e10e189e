/*
 * Shows the messages of the selected chat contact on two tabs: a read-only data grid, and a
 * rich-text transcript built from the same message view. Messages_Load swaps in the process's
 * shared dataset. synchronizeDB then binds the grid to the Chat, ChatContact, ContactMessage
 * relation path or unbinds it, while ShowMerged binds it to the whole Message table instead. Grid
 * events pass bookmarks, export toggles, tooltips and properties to MainProcess. DrawRtf and the
 * colour toolbar rebuild the transcript, using two static colour lists that stay index-aligned
 * with the names in the colour combo box.
 */
namespace ChatExaminer.UI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;
	using RennoVia.Controls.WindowContainer;

	using ChatExaminer.Business;
	using ChatExaminer.Process;

	/// <summary>
	/// Keeps this control out of the designer toolbox, so it is only created in code with a
	/// MainProcess.
	/// </summary>
	[DesignTimeVisible(false)]
	public class Messages : System.Windows.Forms.UserControl
	{
		#region Fields and Properties

		/// <summary>
		/// Text colour per participant, stored by combo-box index. Because it is static, every
		/// instance of this control shares it, and DrawRtf clears it on each full redraw.
		/// </summary>
		private static ColorList fontColorList = new ColorList();
		/// <summary>
		/// Highlight (background) colour per participant, kept at the same index as fontColorList
		/// and the combo-box items.
		/// </summary>
		private static ColorList styleColorList = new ColorList();

		private DataChatExaminer dataChatExaminer1;
		private System.ComponentModel.IContainer components;
		private RennoVia.Controls.WindowContainer.ToolPanel panelMessages;
		private System.Windows.Forms.ContextMenu menuMessages;
		private System.Windows.Forms.MenuItem menuBookMarks;
		private System.Windows.Forms.MenuItem menuProperties;
		private System.Windows.Forms.MenuItem menuTime;
		private System.Windows.Forms.MenuItem menuSent;
		private System.Windows.Forms.MenuItem menuText;
		private System.Windows.Forms.MenuItem menuRichText;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.ToolTip ttMessage;
		private System.Windows.Forms.DataGridTableStyle tsMessages;
		private System.Windows.Forms.DataGridTextBoxColumn csContact;
		private RichTextColumn csRichText;
		private System.Windows.Forms.DataGridTextBoxColumn csTime;
		private CheckBoxColumn csExport;
		private SentTextColumn csSent;
		/// <summary>
		/// The owning process. Messages_Load reads its dataset, and most handlers call back into it
		/// or into its main form.
		/// </summary>
		private MainProcess process = null;
		public System.Windows.Forms.TabControl tabMessages;
		public System.Windows.Forms.TabPage pageTable;
		public System.Windows.Forms.TabPage	pageRtf;
		public System.Windows.Forms.DataGrid gridMessages;
		private System.Windows.Forms.RichTextBox rtfMessages;
		private System.Windows.Forms.DataGridTextBoxColumn csText;
		private System.Windows.Forms.Label changeColorLabel;
		private System.Windows.Forms.ComboBox changeColorComboBox;
		/// <summary>
		/// Raised by onPanelClosing instead of letting the panel close itself, so the owner decides
		/// what closing means.
		/// </summary>
		protected System.EventHandler onClose;
		private System.Windows.Forms.ColorDialog changeColorDialog;
		private System.Windows.Forms.ToolBar changeColorToolBar;
		private System.Windows.Forms.ToolBarButton textButton;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ToolBarButton highlightButton;
		private System.Windows.Forms.ContextMenu contextMenuRTF;
		private System.Windows.Forms.MenuItem menuItemRTFBookMark;

		/// <summary>
		/// Grid row that received the last mouse-up on a valid cell.
		/// </summary>
		private	int oldRow = -1;
		/// <summary>
		/// DrawRtf uses these three values as a cache key. A redraw is skipped while the view, its
		/// RowFilter and its Sort all match what was last drawn.
		/// </summary>
		private System.Data.DataView rtfMessageView = null;
		private string oldFilter = string.Empty;
		private string oldSorting = string.Empty;
		/// <summary>
		/// True while the grid is bound to the contact-message relation path; false when it is
		/// unbound or showing the merged Message table.
		/// </summary>
		private bool synchronized;

		public MainProcess Process
		{
			get{ return process; }
			set	{process = value; }
		}

		public System.EventHandler OnClose
		{
			set	{ onClose = value; }
		}

		/// <summary>
		/// Currency manager for the Chat table. It yields null when the Chat table has no rows, so
		/// callers must check for null before reading Position or Current.
		/// </summary>
		private CurrencyManager context
		{
			get
			{ 
				// Returning early here avoids asking the binding context for a manager over an
				// empty table.
				if (dataChatExaminer1.Chat.Count == 0)
				{
					return null;
				}

				return (CurrencyManager)gridMessages.BindingContext[dataChatExaminer1, "Chat"]; 
			}
		}

		/// <summary>
		/// Manager for the messages of the current contact of the current chat, reached through the
		/// nested relation path. Its List is a DataView that several methods cast and adjust.
		/// </summary>
		public CurrencyManager contextMessage
		{
			get
			{
				return (CurrencyManager)gridMessages.BindingContext[dataChatExaminer1, "Chat.ChatContact.ContactMessage"]; 
			}
		}

		/// <summary>
		/// Manager for the contacts of the current chat. Its Current row names the other party when
		/// the grid is synchronized.
		/// </summary>
		private CurrencyManager  contextContact
		{
			get{ return (CurrencyManager)gridMessages.BindingContext[dataChatExaminer1, "Chat.ChatContact"];}
		}
		#endregion

		/// <summary>
		/// The designer builds the child controls first; the process is then stored so the Load
		/// handler can take its dataset.
		/// </summary>
		public Messages(MainProcess Process)
		{
			InitializeComponent();
			process = Process;
		}

		/// <summary>
		/// Disposes the designer container and with it the tooltip and image list created against
		/// it.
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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Messages));
			this.panelMessages = new RennoVia.Controls.WindowContainer.ToolPanel();
			this.menuMessages = new System.Windows.Forms.ContextMenu();
			this.menuBookMarks = new System.Windows.Forms.MenuItem();
			this.menuProperties = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuTime = new System.Windows.Forms.MenuItem();
			this.menuSent = new System.Windows.Forms.MenuItem();
			this.menuText = new System.Windows.Forms.MenuItem();
			this.menuRichText = new System.Windows.Forms.MenuItem();
			this.dataChatExaminer1 = new ChatExaminer.Business.DataChatExaminer();
			this.tsMessages = new System.Windows.Forms.DataGridTableStyle();
			this.gridMessages = new System.Windows.Forms.DataGrid();
			this.csExport = new ChatExaminer.UI.CheckBoxColumn();
			this.csTime = new System.Windows.Forms.DataGridTextBoxColumn();
			this.csSent = new ChatExaminer.UI.SentTextColumn();
			this.csText = new System.Windows.Forms.DataGridTextBoxColumn();
			this.csRichText = new ChatExaminer.UI.RichTextColumn();
			this.csContact = new System.Windows.Forms.DataGridTextBoxColumn();
			this.ttMessage = new System.Windows.Forms.ToolTip(this.components);
			this.tabMessages = new System.Windows.Forms.TabControl();
			this.pageTable = new System.Windows.Forms.TabPage();
			this.pageRtf = new System.Windows.Forms.TabPage();
			this.changeColorToolBar = new System.Windows.Forms.ToolBar();
			this.textButton = new System.Windows.Forms.ToolBarButton();
			this.highlightButton = new System.Windows.Forms.ToolBarButton();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.changeColorComboBox = new System.Windows.Forms.ComboBox();
			this.changeColorLabel = new System.Windows.Forms.Label();
			this.rtfMessages = new System.Windows.Forms.RichTextBox();
			this.contextMenuRTF = new System.Windows.Forms.ContextMenu();
			this.menuItemRTFBookMark = new System.Windows.Forms.MenuItem();
			this.changeColorDialog = new System.Windows.Forms.ColorDialog();
			((System.ComponentModel.ISupportInitialize)(this.dataChatExaminer1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridMessages)).BeginInit();
			this.tabMessages.SuspendLayout();
			this.pageTable.SuspendLayout();
			this.pageRtf.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelMessages
			// 
			this.panelMessages.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.panelMessages.CloseButtonBackColor = System.Drawing.SystemColors.Control;
			this.panelMessages.CloseButtonForeColor = System.Drawing.SystemColors.Control;
			this.panelMessages.CloseButtonVisible = true;
			this.panelMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMessages.HeaderBackColor = System.Drawing.SystemColors.Control;
			this.panelMessages.HeaderCaption = "Messages";
			this.panelMessages.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.panelMessages.Location = new System.Drawing.Point(0, 0);
			this.panelMessages.Name = "panelMessages";
			this.panelMessages.Size = new System.Drawing.Size(534, 252);
			this.panelMessages.TabIndex = 0;
			this.panelMessages.Text = "toolPanel1";
			this.panelMessages.Closing += new RennoVia.Controls.WindowContainer.ClosingEvent(this.onPanelClosing);
			// 
			// menuMessages
			// 
			this.menuMessages.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuBookMarks,
																						 this.menuProperties,
																						 this.menuItem6,
																						 this.menuTime,
																						 this.menuSent,
																						 this.menuText,
																						 this.menuRichText});
			this.menuMessages.Popup += new System.EventHandler(this.menuMessages_Popup);
			// 
			// menuBookMarks
			// 
			this.menuBookMarks.Enabled = false;
			this.menuBookMarks.Index = 0;
			this.menuBookMarks.Text = "Add To Bookmarks";
			this.menuBookMarks.Click += new System.EventHandler(this.menuBookMarks_Click);
			// 
			// menuProperties
			// 
			this.menuProperties.DefaultItem = true;
			this.menuProperties.Enabled = false;
			this.menuProperties.Index = 1;
			this.menuProperties.Text = "Properties";
			this.menuProperties.Click += new System.EventHandler(this.menuProperties_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 2;
			this.menuItem6.Text = "-";
			// 
			// menuTime
			// 
			this.menuTime.Checked = true;
			this.menuTime.Enabled = false;
			this.menuTime.Index = 3;
			this.menuTime.Text = "Time";
			this.menuTime.Click += new System.EventHandler(this.menuColumn_Click);
			// 
			// menuSent
			// 
			this.menuSent.Checked = true;
			this.menuSent.Enabled = false;
			this.menuSent.Index = 4;
			this.menuSent.Text = "Sent";
			this.menuSent.Click += new System.EventHandler(this.menuColumn_Click);
			// 
			// menuText
			// 
			this.menuText.Checked = true;
			this.menuText.Enabled = false;
			this.menuText.Index = 5;
			this.menuText.Text = "Text";
			this.menuText.Click += new System.EventHandler(this.menuColumn_Click);
			// 
			// menuRichText
			// 
			this.menuRichText.Checked = true;
			this.menuRichText.Enabled = false;
			this.menuRichText.Index = 6;
			this.menuRichText.Text = "Rich Text";
			this.menuRichText.Click += new System.EventHandler(this.menuColumn_Click);
			// 
			// dataChatExaminer1
			// 
			this.dataChatExaminer1.DataSetName = "DataChatExaminer";
			this.dataChatExaminer1.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// tsMessages
			// 
			this.tsMessages.DataGrid = this.gridMessages;
			this.tsMessages.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
																										  this.csExport,
																										  this.csTime,
																										  this.csSent,
																										  this.csText,
																										  this.csRichText});
			this.tsMessages.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.tsMessages.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.tsMessages.MappingName = "Message";
			this.tsMessages.PreferredColumnWidth = 100;
			this.tsMessages.PreferredRowHeight = 30;
			this.tsMessages.RowHeaderWidth = 20;
			// 
			// gridMessages
			// 
			this.gridMessages.BackgroundColor = System.Drawing.Color.DarkGray;
			this.gridMessages.CaptionVisible = false;
			this.gridMessages.ContextMenu = this.menuMessages;
			this.gridMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridMessages.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.gridMessages.Location = new System.Drawing.Point(0, 0);
			this.gridMessages.Name = "gridMessages";
			this.gridMessages.ReadOnly = true;
			this.gridMessages.RowHeaderWidth = 20;
			this.gridMessages.Size = new System.Drawing.Size(528, 206);
			this.gridMessages.TabIndex = 1;
			this.gridMessages.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																									 this.tsMessages});
			this.gridMessages.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridMessages_MouseUp);
			this.gridMessages.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridMessages_OnMouseDown);
			this.gridMessages.CurrentCellChanged += new System.EventHandler(this.gridMessages_CurrentCellChanged);
			this.gridMessages.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridMessages_MouseMove);
			// 
			// csExport
			// 
			this.csExport.AllowNull = false;
			this.csExport.FalseValue = false;
			this.csExport.HeaderText = "Export";
			this.csExport.MappingName = "export";
			this.csExport.NullText = "";
			this.csExport.NullValue = "False";
			this.csExport.TrueValue = true;
			this.csExport.Width = 50;
			// 
			// csTime
			// 
			this.csTime.Format = "G";
			this.csTime.FormatInfo = null;
			this.csTime.HeaderText = "Time";
			this.csTime.MappingName = "time";
			this.csTime.NullText = "";
			this.csTime.ReadOnly = true;
			this.csTime.Width = 130;
			// 
			// csSent
			// 
			this.csSent.Format = "";
			this.csSent.FormatInfo = null;
			this.csSent.HeaderText = "Sent";
			this.csSent.MappingName = "sent";
			this.csSent.NullText = "";
			this.csSent.Width = 70;
			// 
			// csText
			// 
			this.csText.Format = "";
			this.csText.FormatInfo = null;
			this.csText.HeaderText = "Text";
			this.csText.MappingName = "text";
			this.csText.ReadOnly = true;
			this.csText.Width = 75;
			// 
			// csRichText
			// 
			this.csRichText.HeaderText = "Text";
			this.csRichText.MappingName = "richText";
			this.csRichText.NullText = "";
			this.csRichText.ReadOnly = true;
			this.csRichText.Width = 247;
			// 
			// csContact
			// 
			this.csContact.Format = "";
			this.csContact.FormatInfo = null;
			this.csContact.MappingName = "contact";
			this.csContact.ReadOnly = true;
			this.csContact.Width = 75;
			// 
			// tabMessages
			// 
			this.tabMessages.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.tabMessages.Controls.Add(this.pageTable);
			this.tabMessages.Controls.Add(this.pageRtf);
			this.tabMessages.Location = new System.Drawing.Point(0, 16);
			this.tabMessages.Name = "tabMessages";
			this.tabMessages.SelectedIndex = 0;
			this.tabMessages.Size = new System.Drawing.Size(536, 232);
			this.tabMessages.TabIndex = 2;
			this.tabMessages.Resize += new System.EventHandler(this.tabMessages_Resize);
			this.tabMessages.SelectedIndexChanged += new System.EventHandler(this.tabMessages_SelectedIndexChanged);
			// 
			// pageTable
			// 
			this.pageTable.Controls.Add(this.gridMessages);
			this.pageTable.Location = new System.Drawing.Point(4, 22);
			this.pageTable.Name = "pageTable";
			this.pageTable.Size = new System.Drawing.Size(528, 206);
			this.pageTable.TabIndex = 0;
			this.pageTable.Text = "Table";
			// 
			// pageRtf
			// 
			this.pageRtf.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.changeColorToolBar,
																				   this.changeColorComboBox,
																				   this.changeColorLabel,
																				   this.rtfMessages});
			this.pageRtf.Location = new System.Drawing.Point(4, 22);
			this.pageRtf.Name = "pageRtf";
			this.pageRtf.Size = new System.Drawing.Size(528, 206);
			this.pageRtf.TabIndex = 1;
			this.pageRtf.Text = "Rich Text";
			// 
			// changeColorToolBar
			// 
			this.changeColorToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.changeColorToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																								  this.textButton,
																								  this.highlightButton});
			this.changeColorToolBar.ButtonSize = new System.Drawing.Size(17, 17);
			this.changeColorToolBar.Dock = System.Windows.Forms.DockStyle.None;
			this.changeColorToolBar.DropDownArrows = true;
			this.changeColorToolBar.ImageList = this.imageList;
			this.changeColorToolBar.Location = new System.Drawing.Point(224, 144);
			this.changeColorToolBar.Name = "changeColorToolBar";
			this.changeColorToolBar.ShowToolTips = true;
			this.changeColorToolBar.Size = new System.Drawing.Size(48, 23);
			this.changeColorToolBar.TabIndex = 3;
			this.changeColorToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.changeColorToolBar_ButtonClick);
			// 
			// textButton
			// 
			this.textButton.ImageIndex = 0;
			this.textButton.ToolTipText = "Font Color";
			// 
			// highlightButton
			// 
			this.highlightButton.ImageIndex = 1;
			this.highlightButton.ToolTipText = "Allocation Color";
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// changeColorComboBox
			// 
			this.changeColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.changeColorComboBox.Location = new System.Drawing.Point(88, 144);
			this.changeColorComboBox.Name = "changeColorComboBox";
			this.changeColorComboBox.Size = new System.Drawing.Size(136, 21);
			this.changeColorComboBox.TabIndex = 2;
			// 
			// changeColorLabel
			// 
			this.changeColorLabel.Location = new System.Drawing.Point(8, 152);
			this.changeColorLabel.Name = "changeColorLabel";
			this.changeColorLabel.Size = new System.Drawing.Size(80, 16);
			this.changeColorLabel.TabIndex = 1;
			this.changeColorLabel.Text = "Change color:";
			// 
			// rtfMessages
			// 
			this.rtfMessages.ContextMenu = this.contextMenuRTF;
			this.rtfMessages.Dock = System.Windows.Forms.DockStyle.Top;
			this.rtfMessages.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.rtfMessages.Location = new System.Drawing.Point(0, 0);
			this.rtfMessages.Name = "rtfMessages";
			this.rtfMessages.ReadOnly = true;
			this.rtfMessages.Size = new System.Drawing.Size(528, 136);
			this.rtfMessages.TabIndex = 0;
			this.rtfMessages.Text = "";
			this.rtfMessages.MouseUp += new System.Windows.Forms.MouseEventHandler(this.rtfMessages_MouseUp);
			// 
			// contextMenuRTF
			// 
			this.contextMenuRTF.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.menuItemRTFBookMark});
			// 
			// menuItemRTFBookMark
			// 
			this.menuItemRTFBookMark.Index = 0;
			this.menuItemRTFBookMark.Text = "BookMark";
			this.menuItemRTFBookMark.Click += new System.EventHandler(this.menuItemRTFBookMark_Click);
			// 
			// Messages
			// 
			this.Controls.Add(this.tabMessages);
			this.Controls.Add(this.panelMessages);
			this.Name = "Messages";
			this.Size = new System.Drawing.Size(534, 252);
			this.Load += new System.EventHandler(this.Messages_Load);
			((System.ComponentModel.ISupportInitialize)(this.dataChatExaminer1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridMessages)).EndInit();
			this.tabMessages.ResumeLayout(false);
			this.pageTable.ResumeLayout(false);
			this.pageRtf.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Runs once when the control loads, so Process must already be set by then.
		/// </summary>
		private void Messages_Load(object sender, System.EventArgs e)
		{
			// Clears any tooltip set on the control itself; grid tooltips are set per cell in
			// gridMessages_MouseMove.
			ttMessage.SetToolTip(this,string.Empty);
			// Replaces the designer's empty dataset with the process's shared one, so every
			// binding path below resolves against the live data.
			this.dataChatExaminer1 = process.chatExaminer;
			// Starts unbound; the grid receives rows only after a later synchronizeDB(true) or
			// ShowMerged.
			Synchronize(false);
		}

		/// <summary>
		/// On a right click, moves the current row to the row under the cursor and selects it, so
		/// the context menu acts on the clicked row. Any exception raised by the hit test or the
		/// row change is dropped.
		/// </summary>
		private void gridMessages_OnMouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				if(e.Button == MouseButtons.Right)
				{
					DataGrid.HitTestInfo hit = gridMessages.HitTest(e.X,e.Y);
					// Only when the clicked row differs is the old row unselected; the row is then
					// selected in both cases.
					if (gridMessages.CurrentRowIndex != hit.Row)
					{
						gridMessages.UnSelect(gridMessages.CurrentRowIndex);
						gridMessages.CurrentRowIndex = hit.Row;
					}

					gridMessages.Select(gridMessages.CurrentRowIndex);
				}
			}
			catch(Exception)
			{
				
			}
		}

		/// <summary>
		/// Each change of the current cell enables the main form's bookmark button and highlights
		/// the whole row. RefreshControl then redraws the transcript when the rich-text tab is
		/// showing.
		/// </summary>
		private void gridMessages_CurrentCellChanged(object sender, System.EventArgs e)
		{
			process.mainForm.buttonAddBookMark.Enabled = true;
			gridMessages.Select(gridMessages.CurrentCell.RowNumber);
			this.RefreshControl();
		}

		/// <summary>
		/// Forwards the panel's close request to the onClose handler and then cancels it, so the
		/// panel is never closed by its own button.
		/// </summary>
		private void onPanelClosing(System.ComponentModel.CancelEventArgs e)
		{
			onClose(this,new EventArgs());
			e.Cancel = true;
		}

		/// <summary>
		/// Opens the properties of the message under the grid's current position, read from its key
		/// column. Failures are logged rather than shown.
		/// </summary>
		private void menuProperties_Click(object sender, System.EventArgs e)
		{
			if(gridMessages.CurrentRowIndex != -1)
			{
				try
				{
					process.ShowMessageProperties((int)((DataRowView)this.gridMessages.BindingContext[dataChatExaminer1, "Chat.ChatContact.ContactMessage"].Current)["key"]);
				}
				catch(System.Exception ex)
				{
					Log.Write(ex,false);
				}
			}
		}
		
		/// <summary>
		/// Context-menu route to bookmarking; AddingBookMark is the public route for the same call.
		/// </summary>
		private void menuBookMarks_Click(object sender, System.EventArgs e)
		{
			if(gridMessages.CurrentRowIndex != -1)
			{
				process.AddBookMark(this,this.gridMessages);
			}
		}

		public void AddingBookMark()
		{
			if(gridMessages.CurrentRowIndex != -1)
			{
				process.AddBookMark(this,this.gridMessages);
			}
		}

		/// <summary>
		/// All four column menu items share this handler. The process decides visibility and calls
		/// back into SetColumnVisibility and SynchronizeMenu.
		/// </summary>
		private void menuColumn_Click(object sender, System.EventArgs e)
		{
			process.SetMessagesColumnVisibility((MenuItem)sender);
		}

		/// <summary>
		/// Highlights the first grid row whenever the grid shows at least one row.
		/// </summary>
		private void ContactPositionChanged(object sender, System.EventArgs e)
		{
			if(gridMessages.VisibleRowCount > 0)
			{
				gridMessages.Select(0);
			}
		}

		/// <summary>
		/// A mouse-up on a valid cell of the Export column toggles that message's export flag. Any
		/// valid cell is recorded in oldRow.
		/// </summary>
		private void gridMessages_MouseUp(object sender, MouseEventArgs e)
		{
			DataGrid.HitTestInfo hit = gridMessages.HitTest(e.X,e.Y);
			if(hit.Row != -1 && hit.Column != -1)
			{
				// The column is found by the index of csExport in the Message table style, so
				// reordering the styles still works.
				if(hit.Column == gridMessages.TableStyles["Message"].GridColumnStyles.IndexOf(this.csExport))
				{
					// Toggle export
					bool newExport = false;
					// A value that is not a bool, such as a null cell, leaves newExport false, so
					// the first click on such a cell stores false.
					if(gridMessages[hit.Row,hit.Column] is bool)
						newExport = !(bool)gridMessages[hit.Row,hit.Column];

					// BeginEdit and EndEdit bracket the change, and EndEdit with false commits
					// instead of aborting. The message key is taken from the row at hit.Row in the
					// list behind the grid's current DataSource and DataMember.
					gridMessages.BeginEdit(csExport,hit.Row);
					process.ChangeMessageExport(((DataChatExaminer.MessageRow)((DataRowView)((CurrencyManager)this.BindingContext[gridMessages.DataSource, gridMessages.DataMember]).List[hit.Row]).Row).key,newExport);
					gridMessages.EndEdit(csExport,hit.Row,false);
				}			 

				oldRow = hit.Row;
			}
		}

		/// <summary>
		/// Shows the full text of a Text or Rich Text cell as a tooltip while the mouse is over it,
		/// and hides the tooltip anywhere else.
		/// </summary>
		private void gridMessages_MouseMove(object sender, MouseEventArgs e)
		{			 
			// Under Mono a relation of an empty table cannot be bound.
			if (dataChatExaminer1.Chat.Count == 0)
				return;
			// The grid can show a new-row placeholder, so hit.Row is also checked against the
			// message list count to exclude it.
			DataGrid.HitTestInfo hit = gridMessages.HitTest(e.X,e.Y);

			((DataView)this.contextMessage.List).AllowNew = false;
			if(hit.Row != -1 && hit.Column != -1 && hit.Row < this.contextMessage.List.Count)
			{
				if(hit.Column == gridMessages.TableStyles["Message"].GridColumnStyles.IndexOf(this.csText) ||
					hit.Column == gridMessages.TableStyles["Message"].GridColumnStyles.IndexOf(this.csRichText))
				{
					if(gridMessages[hit.Row, hit.Column] != null && gridMessages[hit.Row,hit.Column].ToString() != String.Empty)
					{
						string text = gridMessages[hit.Row,hit.Column].ToString();

						if(hit.Column == gridMessages.TableStyles["Message"].GridColumnStyles.IndexOf(this.csRichText))
						{
							// Rich-text cells hold markup, so the process turns it into display
							// text before it becomes the tooltip.
							text = process.TransformRichText(text);
						}

						// The tooltip is switched off before new text is set only when the text
						// differs, so hovering within one cell keeps the tooltip open.
						if(ttMessage.GetToolTip(gridMessages) != text)
						{
							ttMessage.Active = false;
							ttMessage.SetToolTip(gridMessages, text);
						}
						ttMessage.Active = true;
						return;
					}
				}
			}
			// Reached for headers, empty cells, other columns or rows past the list.
			ttMessage.Active = false;
		}

		/// <summary>
		/// Reports the binding state recorded by synchronizeDB.
		/// </summary>
		public bool Synchronized
		{
			get{ return synchronized;}
		}

		/// <summary>
		/// Sets synchronization between the datagrid and the database.
		/// </summary>
		public void synchronizeDB(bool flag)
		{
			// Any binding failure is logged and not rethrown, which can leave synchronized set
			// while the grid is unbound.
			try
			{
				// The assignment is intentional: it stores flag into synchronized and then
				// branches on it. Passing false unbinds the grid by clearing its data source.
				if(synchronized = flag)
				{
					// Binding through the nested path makes the grid follow the current chat and
					// current contact.
					this.gridMessages.SetDataBinding(dataChatExaminer1, "Chat.ChatContact.ContactMessage");
					((DataView)this.contextContact.List).ListChanged += new ListChangedEventHandler(this.MessageListChanged);
					// Removing before adding keeps a repeated bind from attaching
					// ContactCurrentChanged twice.
					this.contextContact.CurrentChanged -= new EventHandler(this.ContactCurrentChanged);
					this.contextContact.CurrentChanged += new EventHandler(this.ContactCurrentChanged);

					// Enable synchronized menus
					if(this.contextMessage.Count > 0)
					{
						menuProperties.Enabled = true;
						menuBookMarks.Enabled = true;
						if(menuText.Checked)
							menuText.Enabled = true;
						if(menuRichText.Checked)
							menuRichText.Enabled = true;
						if(menuSent.Checked)
							menuSent.Enabled = true;
						if(menuTime.Checked)
							menuTime.Enabled = true;
					}
					else
					{
						menuProperties.Enabled = false;
						menuBookMarks.Enabled = false;

						menuText.Enabled = false;
						menuRichText.Enabled = false;
						menuSent.Enabled = false;
						menuTime.Enabled = false;
					}

				}
				else
				{
					// Clearing the data source unbinds the grid; the menus keep their last enabled
					// state.
					gridMessages.DataSource = null;
				}
			}
			catch(Exception ex)
			{
				Log.Write(ex,false);
			}

		}

		/// <summary>
		/// Unbinding first and then binding again forces the grid to rebuild against the current
		/// chat and contact.
		/// </summary>
		public void Synchronize()
		{
			synchronizeDB(false);
			synchronizeDB(true);
		}

		public void Synchronize(bool flag)
		{
			synchronizeDB(flag);
		}

		/// <summary>
		/// Returns the key of the current message, or -1 when the message manager has no position.
		/// </summary>
		public int GetCurrentKey()
		{
			if(this.contextMessage.Position != -1)
			{
				return ((DataChatExaminer.MessageRow)((DataRowView)this.contextMessage.Current).Row).key;
			}
			else 
				return -1;
		}

		/// <summary>
		/// Switching off AllowNew removes the grid's empty new-row line. The transcript is redrawn
		/// only while the rich-text tab, index 1, is selected.
		/// </summary>
		public void RefreshControl()
		{
			((DataView)this.contextMessage.List).AllowNew = false;
			if(tabMessages.SelectedIndex == 1)
				DrawRtf();
		}

		/// <summary>
		/// Hides or restores one grid column by width. The key is the menu text with spaces
		/// removed, so "Rich Text" becomes "RichText".
		/// </summary>
		public void SetColumnVisibility(MenuItem mitem)
		{
			GridColumnStylesCollection styles = gridMessages.TableStyles[0].GridColumnStyles;

			string ColumnName = mitem.Text.Replace(" ","");

			int width = 0;
			// A checked item restores the width saved in the preferences. Otherwise the current
			// width is saved there first and the column collapses to width 0.
			if(mitem.Checked)
			{
				width = (int)process.mainPreferences.MessagesColumnWidths[ColumnName];
			}
			else
			{		
				process.mainPreferences.MessagesColumnWidths[ColumnName] = styles[ColumnName].Width;
			}
		    styles[ColumnName].Width = width;
		}

		/// <summary>
		/// Toggles the check mark of every item in this control's menu whose text equals the given
		/// item's text, mirroring a menu item owned elsewhere.
		/// </summary>
		public void SynchronizeMenu(MenuItem mitem)
		{
			foreach(MenuItem g in menuMessages.MenuItems)
			{
				if(g.Text == mitem.Text)
				{
					g.Checked = !g.Checked;
				}
			}
		}

		/// <summary>
		/// Applies the current chat's stored column widths and rich-text visibility to the grid and
		/// menus. It does nothing when there is no chat or no current position.
		/// </summary>
		public void SetControlProperties()
		{
			if(context != null && context.Position != -1)
			{
		    	DataChatExaminer.ChatRow chatRow = (DataChatExaminer.ChatRow)((DataRowView)context.Current).Row;

		    	DataChatExaminer.ColumnVisibleRow visibleRow = (DataChatExaminer.ColumnVisibleRow)chatRow.GetParentRow("ColumnVisibleChat");
		    	// Reads the first ColumnWidth child row of the chat, so each chat needs at least
		    	// one.
		    	DataChatExaminer.ColumnWidthRow widthRow = (DataChatExaminer.ColumnWidthRow)chatRow.GetChildRows("ChatColumnWidth")[0];
                
				csText.Width = widthRow.text;
				csTime.Width = widthRow.time;
				// A chat whose rich text is not visible gets width 0, and its Rich Text menu item
				// is disabled.
				csRichText.Width = visibleRow.richText ? widthRow.richText : 0;
				csExport.Width = widthRow.messagesExport;

				menuRichText.Enabled = visibleRow.richText;
				menuRichText.Checked = widthRow.richText != 0;

				menuTime.Checked = widthRow.time != 0;
			}
		}

		/// <summary>
		/// Writes the grid's current column widths back into the chat's width row, and skips this
		/// while the process is deleting.
		/// </summary>
		public void SaveControlProperties()
		{
			if(!process.IsDeleting)
			{
				if(context != null && context.Position != -1)
				{
					DataChatExaminer.ChatRow chatRow = (DataChatExaminer.ChatRow)((DataRowView)context.Current).Row;

					DataChatExaminer.ColumnVisibleRow visibleRow = (DataChatExaminer.ColumnVisibleRow)chatRow.GetParentRow("ColumnVisibleChat");
					DataChatExaminer.ColumnWidthRow widthRow = (DataChatExaminer.ColumnWidthRow)chatRow.GetChildRows("ChatColumnWidth")[0];

					widthRow.text = csText.Width;
					widthRow.time = csTime.Width;

					if(visibleRow.richText)
						widthRow.richText = csRichText.Width;

					widthRow.messagesExport = csExport.Width;

					// If our control is too big resize its width so it will ocupy all control space
					if(this.Width - widthRow.time - widthRow.messagesExport - csSent.Width - 50 > 0)
					{
						if(widthRow.text != 0)
							widthRow.text = this.Width - widthRow.time - widthRow.messagesExport - csSent.Width - 50;

						if(visibleRow.richText)
							widthRow.richText = this.Width - widthRow.time - widthRow.messagesExport - csSent.Width - 50;

						if(visibleRow.utf8Text)
							widthRow.utf8Text = this.Width - widthRow.time - widthRow.messagesExport - csSent.Width - 50;
					}
				}
			}
		}

		/// <summary>
		/// Stretches the text columns to the control's width as SaveControlProperties does, applies
		/// them, and repaints the grid. Errors are logged.
		/// </summary>
		public void RefreshGrid()
		{
			try
			{
				// An empty Chat table gives a null manager, so there is nothing to size.
				if(context == null)
				{
					return;
				}

              DataChatExaminer.ChatRow chatRow = (DataChatExaminer.ChatRow)((DataRowView)context.Current).Row;
              DataChatExaminer.ColumnVisibleRow visibleRow = (DataChatExaminer.ColumnVisibleRow)chatRow.GetParentRow("ColumnVisibleChat");
              DataChatExaminer.ColumnWidthRow widthRow = (DataChatExaminer.ColumnWidthRow)chatRow.GetChildRows("ChatColumnWidth")[0];

              // If our control is too big resize its width so it will ocupy all control space
              if(this.Width - widthRow.time - widthRow.messagesExport - csSent.Width - 50 > 0)
              {
                 if(widthRow.text != 0)
                    widthRow.text = this.Width - widthRow.time - widthRow.messagesExport - csSent.Width - 50;

                 if(visibleRow.richText)
                    widthRow.richText = this.Width - widthRow.time - widthRow.messagesExport - csSent.Width - 50;

                 if(visibleRow.utf8Text)
                    widthRow.utf8Text = this.Width - widthRow.time - widthRow.messagesExport - csSent.Width - 50;
              }

              // Only the two text widths are pushed back to the grid; time and export keep their
              // column widths.
              this.csRichText.Width = widthRow.richText;
              this.csText.Width = widthRow.text;

			  this.gridMessages.Refresh();
			}
			catch(System.Exception ex)
			{
				Log.Write(ex,false);
			}
		}

		/// <summary>
		/// Finds a message by key in the current message view and makes it the current, selected
		/// grid row.
		/// </summary>
		public void SelectMessage(int key)
		{
			DataView view = (DataView)contextMessage.List;
			// With Sort empty and ApplyDefaultSort on, the view sorts by the table's primary key,
			// which Find searches. The default sort is switched off again afterwards.
			view.ApplyDefaultSort = true;
			view.Sort = "";
			// Find yields -1 when no row has the key, and that value is then used as the position
			// and row to select.
			int i = view.Find(key);
			view.ApplyDefaultSort = false;

			this.contextMessage.Position = i;
			gridMessages.Select(i);
		}

		/// <summary>
		/// Keeps the message view from offering a new row after the contact list changes.
		/// </summary>
		private void MessageListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
		{
			((DataView)this.contextMessage.List).AllowNew = false;
		}

		/// <summary>
		/// Under Mono the grid is moved to a new contact's first message before it makes the rows
		/// of those messages, so a grid that shows none is unbound until the contact list's
		/// CurrentCellChanged binds it again.
		/// </summary>
		private void ContactCurrentChanged(object sender, System.EventArgs e)
		{
			// Both conditions are needed: the grid is unbound only while it is synchronized and
			// shows no rows.
			if(synchronized && gridMessages.VisibleRowCount == 0)
				gridMessages.DataSource = null;
		}

		/// <summary>
		/// Builds the transcript from the bound message view or, when unbound, from the whole
		/// Message table's default view. Names alternate by sent and received messages, and each
		/// new name gets default colours.
		/// </summary>
		protected void DrawRtf()
		{		 
			DataView view = this.synchronized ? (DataView)this.contextMessage.List : dataChatExaminer1.Message.DefaultView;

			// Returns without redrawing when the view object, its filter and its sort all equal
			// the last drawn ones.
			if(this.rtfMessageView != null && this.rtfMessageView == view && 
				this.oldFilter == view.RowFilter && this.oldSorting == view.Sort)
			{ 
				return;
			}
			else
			{
				this.rtfMessageView = view;
				this.oldFilter = view.RowFilter;
				this.oldSorting = view.Sort;

				// Each full redraw clears both colour lists and the combo, so all names and
				// colours are rebuilt from the messages in view.
				if(fontColorList.colorCount != 0) 
					fontColorList.ClearAllColor();
				if(styleColorList.colorCount != 0)
					styleColorList.ClearAllColor();
				this.changeColorComboBox.Items.Clear();

				rtfMessages.Text = string.Empty;
				// Without a current chat the transcript stays empty.
				if(context == null || context.Position == -1)
				{ 
					return;
				}

				// DRAW RTF MESSAGES
				DataChatExaminer.ContactsRow contactRow = ((DataChatExaminer.ChatRow)((DataRowView)context.Current).Row).ContactsRow;
				// A contact with an empty nickname is shown by its uin. This name labels sent
				// messages.
				string text = contactRow.nickName != string.Empty ? contactRow.nickName : contactRow.uin;

				// if synchronized get the contact sender
				DataChatExaminer.ContactsRow nextRow = null;    
				string name = null;

				// When synchronized, received messages default to the current contact's name
				// unless the message carries its own sender.
				if(synchronized)
				{			 
					nextRow = (DataChatExaminer.ContactsRow)((DataRowView)contextContact.Current).Row;
					name = nextRow.nickName != string.Empty ? nextRow.nickName : nextRow.uin;
				}

				RtfBuilder builder = new RtfBuilder();

				foreach(DataRowView dr in rtfMessageView)
				{
					DataChatExaminer.MessageRow mr = (DataChatExaminer.MessageRow)dr.Row;
					// See the row selected to get the message 
					if(mr.sent)
					{
						// Add or remove colors to our "changeColorComboBox" and colorlist depending on the actual row

						bool exists = false;

						// Each participant name is added once, and its default colours are
						// appended at the same moment. The combo index of a name is therefore also
						// its index in fontColorList and styleColorList.
						for(int i = 0; i < changeColorComboBox.Items.Count; i++)
						{
							// For example, a sent message followed by one from a new sender gives
							// combo items [own name, sender], text colours [Red, Blue] and
							// highlights [White, White].
							if((string)changeColorComboBox.Items[i] == text)
							{
								exists = true;
							}
						}

						if(!exists)
						{
							changeColorComboBox.Items.Add(text);
							fontColorList.AddColor(Color.Red);
							styleColorList.AddColor(Color.White);
						}

						builder.Append(text,Color.Red);
						builder.Append("  ",Color.Black);
						builder.Append(mr.time.ToString(),Color.Red);
						builder.Append(" : ",Color.Red);
					}
					else
					{
						if(mr.sender != string.Empty)
						{
							name = mr.sender;
						}
						else if(!synchronized)
						{
							// Unbound, a received message without a sender is named after its own
							// parent contact through the ContactMessage relation.
							nextRow = (DataChatExaminer.ContactsRow)mr.GetParentRows("ContactMessage")[0];
							name = nextRow.nickName != string.Empty ? nextRow.nickName : nextRow.uin;
						}			
		
						// For received message, decide its color depending on contact names
						bool exists = false;

						for(int i = 0; i < changeColorComboBox.Items.Count; i++)
						{
							if((string)changeColorComboBox.Items[i] == name)
							{
								exists = true;    
							}
						}
						if(!exists)
						{
							changeColorComboBox.Items.Add(name);
							fontColorList.AddColor(Color.Blue);
							styleColorList.AddColor(Color.White);
						}

						builder.Append(name,Color.Blue);
						builder.Append("  ",Color.Black);
						builder.Append(mr.time.ToString(),Color.Blue);
						builder.Append(" : ",Color.Blue);
					}
					string mssg = mr.text;
					// Message text holding the rtf1 control word is parsed by a temporary
					// RichTextBox, and only its plain text is kept.
					if (mssg.IndexOf(@"\rtf1",0,mssg.Length) != -1)
					{
						RichTextBox rtb = new RichTextBox();
						rtb.Rtf = mssg;
						mssg = rtb.Text;
					} 
					builder.AppendLine(mssg, Color.Black);
				}
				// Flush is called before the Rtf property is read.
				builder.Flush();

				this.rtfMessages.Rtf = builder.Rtf;
			}
		}

		/// <summary>
		/// The bookmark button is enabled only on the table tab. Tab index 2 with a selected
		/// bookmark node enables the main form's second command set, and any other case disables
		/// it.
		/// </summary>
		private void tabMessages_SelectedIndexChanged(object sender, EventArgs e)
		{	
			process.mainForm.buttonAddBookMark.Enabled = (tabMessages.SelectedIndex == 0);

			if(tabMessages.SelectedIndex == 2 && process.mainForm.bookMarkTreeView.SelectedNode != null)
			{
				process.mainForm.EnableP2Com(true);
			}
			else
			{
				process.mainForm.EnableP2Com(false);
			}

			RefreshControl();
		}
 
		/// <summary>
		/// Unbinds the relation path and binds the grid to the whole Message table. Because
		/// synchronized is now false, DrawRtf also draws every message.
		/// </summary>
		public void ShowMerged()
		{
			synchronizeDB(false);
			dataChatExaminer1.Message.DefaultView.AllowNew = false;
			gridMessages.SetDataBinding(dataChatExaminer1.Message.DefaultView, "");
			RefreshControl();
		}

		/// <summary>
		/// Clears only the transcript text; the colour lists and combo keep their items.
		/// </summary>
		public void ClearRtf()
		{
			rtfMessages.Text = string.Empty;
		}

		/// <summary>
		/// Moves the current row to the message whose time equals the given one. Column 1 is read
		/// because csTime is the second column style, after Export.
		/// </summary>
		public void ChangeCell(DateTime time)
		{	
			DataView view = (DataView)contextMessage.List;
			
			// The view is put in default key order first, so row i of the grid follows that order.
			view.ApplyDefaultSort = true;
			view.Sort = "";
			for(int i = 0; i < view.Count; i ++)
			{
				if((DateTime)gridMessages[i,1] == time)
				{
					// Every match moves the position, so with equal times the last match wins.
					this.contextMessage.Position = i;
					gridMessages.Select(i);
				}
			}
		}

		#region Change Color Control
		/// <summary>
		/// Keeps the colour controls under the transcript as the tabs resize. With a tab height of
		/// 232, the transcript is 182 high, the label sits at y 191, and the combo and toolbar sit
		/// at y 182.
		/// </summary>
		private void tabMessages_Resize(object sender, System.EventArgs e)
		{
			rtfMessages.Size = new System.Drawing.Size(rtfMessages.Size.Width, tabMessages.Size.Height-50);
			changeColorLabel.Location = new Point(8,tabMessages.Size.Height-25-16);
			changeColorComboBox.Location = new Point (88,tabMessages.Size.Height-30-20);
			changeColorToolBar.Location = new Point(224,tabMessages.Size.Height-30-20);
		}

		/// <summary>
		/// Recolours one participant's name, time and separator in the transcript. The Font Color
		/// button changes text colour and the highlight button changes background, and both need a
		/// name in the combo.
		/// </summary>
		private void changeColorToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// CHANGE FONT COLOR
			if(e.Button == textButton && changeColorComboBox.Text != "")
			{
				// Show the Color dialog to change the color
				this.changeColorDialog.ShowDialog(this);

				// RTF Color
				Color currentColor = this.changeColorDialog.Color;

				// The chosen name is compared against the sent-message name and the sender names
				// while drawing.
				string selectedContact = this.changeColorComboBox.Text;

				gridMessages.Select(0);

				// Get the view reference
				DataView view = this.synchronized ? (DataView)this.contextMessage.List : dataChatExaminer1.Message.DefaultView;

				// Save the view, filter and sort for future references
				this.rtfMessageView = view;
				// DrawRtf compares against these values, so later redraws of an unchanged view
				// keep the recoloured transcript instead of resetting to the default colours.
				this.oldFilter = view.RowFilter;
				this.oldSorting = view.Sort;

				rtfMessages.Text = string.Empty;
				// With no current chat the transcript is left empty after being cleared.
				if(context == null || context.Position == -1)
				{ 
					return;
				}
				// DRAW RTF MESSAGES
				DataChatExaminer.ContactsRow contactRow = ((DataChatExaminer.ChatRow)((DataRowView)context.Current).Row).ContactsRow;
				string text = contactRow.nickName != string.Empty ? contactRow.nickName : contactRow.uin;

				// if synchronized get the contact sender
				DataChatExaminer.ContactsRow nextRow = null;    
				string name = null;
				if(synchronized)
				{			 
					nextRow = (DataChatExaminer.ContactsRow)((DataRowView)contextContact.Current).Row;
					name = nextRow.nickName != string.Empty ? nextRow.nickName : nextRow.uin;
				}

				// Instead of doing one ColorList use two, one for backgrounds and the other for fonts.
				Color [] fontColors = new Color[changeColorComboBox.Items.Count + 1];
				// Both arrays have one slot per combo name plus one extra slot.
				Color [] styleColors = new Color[changeColorComboBox.Items.Count + 1];
				for(int i = 0; i < changeColorComboBox.Items.Count; i++)
				{
					// The picked colour replaces only the slot at the chosen contact's combo
					// index. Every other slot keeps its colour from fontColorList and styleColorList, so the
					// arrays line up with the combo items one to one.
					if(i != changeColorComboBox.Items.IndexOf(selectedContact))
					{
						// For example, with combo items [X, Y] and green picked for Y, fontColors
						// becomes [Red, Green, Black] and styleColors becomes [White, White,
						// White].
						fontColors[i] = fontColorList.GetColor(i);
						styleColors[i] = styleColorList.GetColor(i);
					}
					else
					{
						fontColors[i] = currentColor;
						styleColors[i] = styleColorList.GetColor(i);
					}
				}				 

				// The last color is for active colors used for contact recognition
				fontColors[changeColorComboBox.Items.Count] = Color.Black;
				// The builder receives both colour tables before any text is appended.
				styleColors[changeColorComboBox.Items.Count] = Color.White;

				// Change the chosen contact color
				RtfBuilder builder = new RtfBuilder(fontColors,styleColors);

				// Draw the text
				foreach(DataRowView dr in rtfMessageView)
				{	 
					DataChatExaminer.MessageRow mr = (DataChatExaminer.MessageRow)dr.Row;
					// See the row selected to get the message 
					if(mr.sent)
					{
						// Add or remove colors to our "changeColorComboBox" and colorlist depending on the actual row

						if(text == selectedContact)
						{
							// The sent-message name is matched against the chosen contact, and the
							// picked colour is used with the stored highlight at that name's
							// index.
							builder.Append(text, currentColor, styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
							// Remove then insert at the same index swaps in the new text colour
							// while keeping fontColorList aligned with the combo items. The next redraw
							// in this handler reads the swapped colour from that slot.
							fontColorList.RemoveColor(this.changeColorComboBox.Items.IndexOf(text));
							fontColorList.InsertColor(this.changeColorComboBox.Items.IndexOf(text), currentColor);
							builder.Append("  ",Color.Black);
							builder.Append(mr.time.ToString(), currentColor, styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
							builder.Append(" : ", currentColor, styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
						}
						else
						{
							// Names not chosen keep the colours stored for their combo index.
							builder.Append(text, fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
							builder.Append("  ",Color.Black);
							builder.Append(mr.time.ToString(), fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
							builder.Append(" : ",fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
						}
					}
					else
					{
						// The name of a received message is resolved in the same way as in
						// DrawRtf.
						if(mr.sender != string.Empty)
						{
							name = mr.sender;
						}
						else if(!synchronized)
						{
							nextRow = (DataChatExaminer.ContactsRow)mr.GetParentRows("ContactMessage")[0];
							name = nextRow.nickName != string.Empty ? nextRow.nickName : nextRow.uin;
						}			

						// A received message from the chosen contact gets the picked text colour,
						// and the stored colour is swapped in place as for sent messages.
						if(selectedContact == name)
						{
							// Change color
							builder.Append(name, currentColor, styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
							fontColorList.RemoveColor(this.changeColorComboBox.Items.IndexOf(name));
							fontColorList.InsertColor(this.changeColorComboBox.Items.IndexOf(name), currentColor);
							builder.Append("  ",Color.Black);
							builder.Append(mr.time.ToString(), currentColor, styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
							builder.Append(" : ", currentColor, styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
						}
						else
						{
							builder.Append(name, fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
							builder.Append("  ",Color.Black);
							builder.Append(mr.time.ToString(), fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
							builder.Append(" : ", fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
						}
					}					 
					string mssg = mr.text;
					// Embedded RTF is flattened to plain text before it is appended, as in
					// DrawRtf.
					if (mssg.IndexOf(@"\rtf1",0,mssg.Length) != -1)
					{
						RichTextBox rtb = new RichTextBox();
						rtb.Rtf = mssg;
						mssg = rtb.Text;
					} 
					builder.AppendLine(mssg, Color.Black);
				}
				// The finished RTF replaces the transcript in one assignment.
				builder.Flush();
				this.rtfMessages.Rtf = builder.Rtf;
			}
				// CHANGE HIGHLIGHT COLOR
			else if(e.Button == highlightButton && changeColorComboBox.Text != "")
			{
				// Show the Color dialog to change the color
				this.changeColorDialog.ShowDialog(this);

				// RTF Color
				Color currentColor = this.changeColorDialog.Color;

				// The highlight branch repeats the text-colour steps, but the picked colour goes
				// into styleColorList and the background slot.
				string selectedContact = this.changeColorComboBox.Text;

				// Selecting the first grid row happens before the view is read, as in the
				// text-colour branch.
				gridMessages.Select(0);

				// Get the view reference
				DataView view = this.synchronized ? (DataView)this.contextMessage.List : dataChatExaminer1.Message.DefaultView;

				// Save the view, filter and sort for future references
				this.rtfMessageView = view;
				// Saving the view, filter and sort stops DrawRtf from overwriting the new
				// highlight on the next unchanged redraw.
				this.oldFilter = view.RowFilter;
				this.oldSorting = view.Sort;

				rtfMessages.Text = string.Empty;
				// Without a current chat the cleared transcript stays empty.
				if(context == null || context.Position == -1)
				{ 
					return;
				}
				// DRAW RTF MESSAGES
				DataChatExaminer.ContactsRow contactRow = ((DataChatExaminer.ChatRow)((DataRowView)context.Current).Row).ContactsRow;
				string text = contactRow.nickName != string.Empty ? contactRow.nickName : contactRow.uin;

				// if synchronized get the contact sender
				DataChatExaminer.ContactsRow nextRow = null;    
				string name = null;
				if(synchronized)
				{			 
					nextRow = (DataChatExaminer.ContactsRow)((DataRowView)contextContact.Current).Row;
					name = nextRow.nickName != string.Empty ? nextRow.nickName : nextRow.uin;
				}

				// Instead of doing one ColorList use two, one for backgrounds and the other for fonts.
				Color [] fontColors = new Color[changeColorComboBox.Items.Count + 1];
				Color [] styleColors = new Color[changeColorComboBox.Items.Count + 1];   
				// Only the chosen contact's background slot takes the picked colour; all text
				// colours are copied unchanged.
				for(int i = 0; i < changeColorComboBox.Items.Count; i++)
				{
					if(i != changeColorComboBox.Items.IndexOf(selectedContact))
					{
						fontColors[i] = fontColorList.GetColor(i);
						styleColors[i] = styleColorList.GetColor(i);
					}
					else
					{
						fontColors[i] = fontColorList.GetColor(i);
						// For example, with combo items [X, Y] and yellow picked for X,
						// styleColors becomes [Yellow, White, White].
						styleColors[i] = currentColor;
					}
				}
				// The last color is for active colors used for contact recognition
				fontColors[changeColorComboBox.Items.Count] = Color.Black;
				// The extra slot again holds black text on a white background.
				styleColors[changeColorComboBox.Items.Count] = Color.White;

				// Change the chosen contact color
				RtfBuilder builder = new RtfBuilder(fontColors,styleColors);

				// Draw the text
				foreach(DataRowView dr in rtfMessageView)
				{	 
					DataChatExaminer.MessageRow mr = (DataChatExaminer.MessageRow)dr.Row;
					// See the row selected to get the message 
					if(mr.sent)
					{
						// Add or remove colors to our "changeColorComboBox" and colorlist depending on the actual row

						if(text == selectedContact)
						{
							// The chosen sent-message name keeps its stored text colour and gets
							// the picked background.
							builder.Append(text, fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), currentColor);
							// Remove then insert at the same index swaps in the new highlight
							// colour while keeping styleColorList aligned with the combo items. It
							// has the same alignment rule as the text colour list.
							styleColorList.RemoveColor(this.changeColorComboBox.Items.IndexOf(text));
							styleColorList.InsertColor(this.changeColorComboBox.Items.IndexOf(text), currentColor);
							builder.Append("  ",Color.Black);
							builder.Append(mr.time.ToString(),fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), currentColor);
							builder.Append(" : ",fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), currentColor);
						}
						else
						{
							builder.Append(text, fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
							builder.Append("  ",Color.Black);
							builder.Append(mr.time.ToString(), fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
							builder.Append(" : ",fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(text)));
						}
					}
					else
					{
						if(mr.sender != string.Empty)
						{
							name = mr.sender;
						}
						else if(!synchronized)
						{
							nextRow = (DataChatExaminer.ContactsRow)mr.GetParentRows("ContactMessage")[0];
							name = nextRow.nickName != string.Empty ? nextRow.nickName : nextRow.uin;
						}			 

						// A received message from the chosen contact gets the picked background,
						// and styleColorList is updated at its combo index.
						if(selectedContact == name)
						{
							// Change color
							builder.Append(name, fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), currentColor);
							// Remove and insert at one index keep the list length equal to the
							// combo item count.
							styleColorList.RemoveColor(this.changeColorComboBox.Items.IndexOf(name));
							styleColorList.InsertColor(this.changeColorComboBox.Items.IndexOf(name), currentColor);
							builder.Append("  ",Color.Black);
							builder.Append(mr.time.ToString(), fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), currentColor);
							builder.Append(" : ", fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), currentColor);
						}
						else
						{
							builder.Append(name, fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
							builder.Append("  ",Color.Black);
							builder.Append(mr.time.ToString(), fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
							builder.Append(" : ", fontColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)), styleColorList.GetColor(this.changeColorComboBox.Items.IndexOf(name)));
						}
					} 
					// Message bodies are appended in black without a participant colour in both
					// branches.
					string mssg = mr.text;
					if (mssg.IndexOf(@"\rtf1",0,mssg.Length) != -1)
					{
						RichTextBox rtb = new RichTextBox();
						rtb.Rtf = mssg;
						mssg = rtb.Text;
					} 
					builder.AppendLine(mssg, Color.Black);
				}
				// Flush is called before the Rtf property is read, as in DrawRtf.
				builder.Flush();
				this.rtfMessages.Rtf = builder.Rtf;
			}
		}
		#endregion

		#region BookMark RTF Messages Control
		/// <summary>
		/// Bookmarks the text selected in the transcript through the process, passing this control
		/// so the bookmark can select the text again later.
		/// </summary>
		private void menuItemRTFBookMark_Click(object sender, System.EventArgs e)
		{
			string selectedText = this.rtfMessages.SelectedText;
			if(selectedText != "")
			{
				process.AddRTFBookMark(selectedText, this);
			}
		}

		/// <summary>
		/// Selects the first occurrence of the text in the transcript. When it is absent, IndexOf
		/// gives -1, and the catch drops any exception Select raises.
		/// </summary>
		public void SelectRTFText(string text)
		{
			try
			{
				string controlText = rtfMessages.Text;
				rtfMessages.Select(controlText.IndexOf(text),text.Length);
			}
			catch{}
		}
		#endregion

		/// <summary>
		/// Popup handler with an empty body; it changes nothing when the menu opens.
		/// </summary>
		private void menuMessages_Popup(object sender, System.EventArgs e)
		{}

		/// <summary>
		/// Bookmarking from the transcript is enabled only while the selection holds non-whitespace
		/// text, for both the main form button and the context menu item.
		/// </summary>
		private void rtfMessages_MouseUp(object sender, MouseEventArgs e)
		{
			// The main form button is updated only when a process is set; the context menu item is
			// updated in every case.
			if (process != null)
				process.mainForm.buttonAddBookMark.Enabled = (this.rtfMessages.SelectedText.Trim().Length > 0);

            this.menuItemRTFBookMark.Enabled = (this.rtfMessages.SelectedText.Trim().Length > 0);
		}
	}
}
