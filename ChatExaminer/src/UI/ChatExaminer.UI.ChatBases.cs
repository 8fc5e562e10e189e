/*
 * Shows the loaded chat bases as a three-level checkbox tree (display columns, the chat bases
 * under them, and each chat's contacts) and passes selection, export and menu actions on to a
 * MainProcess. Process must be assigned before the control loads, because Load builds the tree
 * from the process's chatExaminer dataset and every selection handler switches the process's
 * current chat base or contact. CheckBoxNode and its two leaf subclasses keep check states
 * consistent up and down the tree and write changes to the rows' export field, reaching the
 * process through the ChatBases control that hosts the tree. ChatTree turns scroll messages into
 * an event that repaints the control, CheckBoxColumn adjusts a grid checkbox column under Mono,
 * and ColorList is a small ordered list of colors.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using RennoVia.Controls.WindowContainer;
using static ChatExaminer.Business.DataChatExaminer;
using ChatExaminer.Process;

namespace ChatExaminer.UI
{
	public class ChatBases : UserControl
	{
		private ToolPanel panelChatBases;
		/// <summary>
		/// Created by the designer but only added to panelChatBases in Load; the leaf nodes find
		/// this control by walking up from the tree through its parents.
		/// </summary>
		private ChatTree treeChatBases;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenu menuChatBases;
		private System.Windows.Forms.MenuItem menuUnload;
		private System.Windows.Forms.MenuItem menuProperties;
		private System.Windows.Forms.ImageList ilCheckBoxes;

		/// <summary>
		/// Dereferenced without checks by fillTreeBases and the selection and menu handlers, so it
		/// must be set before Load.
		/// </summary>
		MainProcess process;
		public MainProcess Process
		{
			get{return process;}
			set{process=value;}
		}

		private System.Windows.Forms.ImageList imageListPictures;

        /// <summary>
        /// Called directly when the panel's close button is used, so a handler must be supplied
        /// through OnClose before then.
        /// </summary>
        protected EventHandler onClose; 
		public EventHandler OnClose
		{ 
			set{onClose=value;}
		}

		public ChatBases()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Replaces the ilCheckBoxes list set in InitializeComponent, so the nodes' image
			// indexes 0, 1 and 2 refer to imageListPictures.
			treeChatBases.ImageList = imageListPictures;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
				components.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChatBases));
			this.panelChatBases = new RennoVia.Controls.WindowContainer.ToolPanel();
			this.treeChatBases = new ChatTree();
			this.menuChatBases = new System.Windows.Forms.ContextMenu();
			this.menuUnload = new System.Windows.Forms.MenuItem();
			this.menuProperties = new System.Windows.Forms.MenuItem();
			this.ilCheckBoxes = new System.Windows.Forms.ImageList(this.components);
			this.imageListPictures = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// panelChatBases
			// 
			this.panelChatBases.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.panelChatBases.CloseButtonBackColor = System.Drawing.SystemColors.Control;
			this.panelChatBases.CloseButtonForeColor = System.Drawing.SystemColors.Control;
			this.panelChatBases.CloseButtonVisible = true;
			this.panelChatBases.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelChatBases.HeaderBackColor = System.Drawing.SystemColors.Control;
			this.panelChatBases.HeaderCaption = "Chat Bases";
			this.panelChatBases.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.panelChatBases.Location = new System.Drawing.Point(0, 0);
			this.panelChatBases.Name = "panelChatBases";
			this.panelChatBases.Size = new System.Drawing.Size(168, 416);
			this.panelChatBases.TabIndex = 0;
			this.panelChatBases.Text = "toolPanel1";
			this.panelChatBases.Closing += new RennoVia.Controls.WindowContainer.ClosingEvent(this.onPanelClosing);
			// 
			// treeChatBases
			// 
			this.treeChatBases.BackColor = System.Drawing.SystemColors.Window;
			this.treeChatBases.ContextMenu = this.menuChatBases;
			this.treeChatBases.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeChatBases.HideSelection = false;
			this.treeChatBases.ImageList = this.ilCheckBoxes;
			this.treeChatBases.Location = new System.Drawing.Point(0, 0);
			this.treeChatBases.Name = "treeChatBases";
			this.treeChatBases.Size = new System.Drawing.Size(168, 396);
			this.treeChatBases.TabIndex = 1;
			this.treeChatBases.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeChatBases_AfterExpand);
			this.treeChatBases.SizeChanged += new System.EventHandler(this.treeChatBases_SizeChanged);
			this.treeChatBases.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeChatBases_AfterCollapse);
			this.treeChatBases.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeChatBases_AfterSelect);
			this.treeChatBases.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeChatBases_BeforeSelect);
			this.treeChatBases.VScroll += new System.Windows.Forms.ScrollEventHandler(this.treeChatBases_VScroll);
			// 
			// menuChatBases
			// 
			this.menuChatBases.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuUnload,
																						   this.menuProperties});
			// 
			// menuUnload
			// 
			this.menuUnload.Index = 0;
			this.menuUnload.Text = "Unload";
			this.menuUnload.Click += new System.EventHandler(this.menuUnload_Click);
			// 
			// menuProperties
			// 
			this.menuProperties.DefaultItem = true;
			this.menuProperties.Index = 1;
			this.menuProperties.Text = "Properties";
			this.menuProperties.Click += new System.EventHandler(this.menuProperties_Click);
			// 
			// ilCheckBoxes
			// 
			this.ilCheckBoxes.ImageSize = new System.Drawing.Size(16, 16);
			this.ilCheckBoxes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilCheckBoxes.ImageStream")));
			this.ilCheckBoxes.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageListPictures
			// 
			this.imageListPictures.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListPictures.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListPictures.ImageStream")));
			this.imageListPictures.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ChatBases
			// 
			this.Controls.Add(this.panelChatBases);
			this.Name = "ChatBases";
			this.Size = new System.Drawing.Size(168, 416);
			this.Load += new System.EventHandler(this.ChatBases_Load);
			this.Enter += new System.EventHandler(this.ChatBases_Enter);
			this.ResumeLayout(false);

		}
		#endregion

		private void ChatBases_Load(object sender, System.EventArgs e)
		{
			// The tree must sit in the panel before filling, because BindToTreeView climbs the
			// tree's Parent chain to reach this control and its Process.
			panelChatBases.Controls.Add(treeChatBases);
			fillTreeBases();
		}

		private void treeChatBases_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Unload and Properties apply only to a chat base, so both items are hidden for
			// columns and contacts.
			menuUnload.Visible=menuProperties.Visible= e.Node is ChatBaseLeaf;
		
			if (e.Node is ChatBaseLeaf)
			{
				//synchronize export information for previous chat base
				process.journal.synchronizeDB(true, GetCurrentKey());

				// Passes Key, the position assigned during fillTreeBases, not the dataset key held
				// in Value.
				process.ChatBaseChanged(((ChatBaseLeaf)e.Node).Key);
				
				process.ShowMergedMessages=true;
				// Records that a chat base was just selected, so that the next contact selection
				// can reapply the message filter.
				updatesearch = true;
			}
			else if (e.Node is ContactLeaf)
			{
				//synchronize export information for previous chat base
				if (treeChatBases.SelectedNode.Parent != null && (treeChatBases.SelectedNode.Parent is ChatBaseLeaf))
				{
					// At AfterSelect the selected node is already e.Node, so its parent is the
					// chat base that holds this contact.
					int curkey=((ChatBaseLeaf)treeChatBases.SelectedNode.Parent).Value;
					process.journal.synchronizeDB(true, curkey);
				}

				process.ShowMergedMessages=false;
				// fillTreeBases places contacts only under ChatBaseLeaf nodes, which makes this
				// cast hold for any tree it built.
				process.ChatBaseChanged(((ChatBaseLeaf)e.Node.Parent).Key);
				process.ChangeContact(((ContactLeaf)e.Node).Value);
				
				
				// The filter is reapplied only when returning to the same contact from its chat
				// base: selecting contact 7 stores 7 and clears the flag, then selecting a chat
				// base sets the flag, and selecting contact 7 again matches both conditions.
				if ((updatesearch) &&(((ContactLeaf)e.Node).Value == previousValue))
				{
					process.MessageFilter = process.mainForm.ctrlMessageProperties.FilterString;
					process.messages.RefreshControl();
				}

				if (process.contactlistclick)
				{
					process.mainForm.ApplyFilterButtonEnable = true;
					process.contactlistclick = false;
				}

				
				previousValue = ((ContactLeaf)e.Node).Value;
				
				updatesearch = false;
			}
			else
			{
				// Column nodes have no export data of their own, so synchronisation runs with -1,
				// the same key GetCurrentKey gives when no chat base is selected.
				process.journal.synchronizeDB(true, -1);
				process.DisableRemove();

				process.EnableSearch();
				process.mainForm.buttonAddBookMark.Enabled = false;
			}

			// IsATop is true with no selection, or for a node that has both a parent and children,
			// which in this tree is a chat base with contacts.
			if (IsATop())
			{
				process.IsATop();
			}
		}

		private void treeChatBases_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Runs before the selection moves, so the process saves the state that belongs to the
			// node being left.
			process.SaveState();
		}

		private void menuUnload_Click(object sender, System.EventArgs e)
		{
			process.DeleteChatBase();
		}

		private void onPanelClosing(System.ComponentModel.CancelEventArgs e)
		{
			onClose(this,new System.EventArgs());
			// The panel is never actually closed here; the owner's handler decides what happens to
			// the control.
			e.Cancel=true;
		}

		private void menuProperties_Click(object sender, System.EventArgs e)
		{
			process.ShowChatBaseProperties();
		}

		private void treeChatBases_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Expanding or collapsing changes which nodes are visible, so Refresh recomputes the
			// check states and repaints.
			Refresh();
		}

		private void treeChatBases_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			Refresh();
		}

		public void fillTreeBases()
		{
			// Any exception ends the fill silently and leaves whatever nodes had been added so
			// far.
			try
			{
				this.SuspendLayout();

				treeChatBases.Controls.Clear();

				treeChatBases.Nodes.Clear();

				// One root per ColumnVisible row, so root positions follow the row order.
				foreach(ColumnVisibleRow column in process.chatExaminer.ColumnVisible.Rows)
				{
					CheckBoxNode columnNode = new CheckBoxNode(column.name, 0);
					treeChatBases.Nodes.Add(columnNode);
				}

				int index = 0;
				foreach (ChatRow chat in process.chatExaminer.Chat)
				{
					ContactsRow contactRow = (ContactsRow)chat.GetParentRow(process.chatExaminer.Relations["ChatOwner"]);
					if(contactRow != null)
					{
						String nickName = contactRow.nickName;
						// index numbers only the chats that have an owner row, in the order they
						// appear: the first such chat gets Key 0, the next gets 1, and so on.
						ChatBaseLeaf chatBase = new ChatBaseLeaf(nickName, index++, chat.key, 1);
						// chat.type is used as a position among the roots, so it must lie within
						// the number of ColumnVisible rows.
						treeChatBases.Nodes[chat.type].Nodes.Add(chatBase);
						// Binding must come after Add, because it needs TreeView to look up the
						// row and its export flag.
						chatBase.BindToTreeView();
                                                       foreach (DataRow childRow in chat.GetChildRows("ChatContact"))
						{
							
							ContactsRow contact = (ContactsRow) childRow;
							nickName = contact.nickName;
							// A contact whose nickname differs from its uin is labelled with both,
							// for example "Bob (12345)".
							if(contact.nickName != contact.uin)
								nickName = nickName+" ("+contact.uin+")";
							ContactLeaf contactLeaf= new ContactLeaf(nickName, contact.key, 2);
							chatBase.Nodes.Add(contactLeaf);
							contactLeaf.BindToTreeView();
						}
					}
				}

				// Empty roots are gathered first and removed afterwards, because removing them
				// inside the foreach would change the collection being enumerated.
				ArrayList emptyBases = new ArrayList();

				foreach(CheckBoxNode treeNode in treeChatBases.Nodes)
				{
					if(treeNode.Nodes.Count == 0)
						emptyBases.Add(treeNode);
					else
						treeNode.BindToTreeView();
				}

				foreach(CheckBoxNode treeNode in emptyBases)
					treeChatBases.Nodes.Remove(treeNode);

				// Expanding every remaining root shows all chat bases at once.
				foreach(TreeNode treeNode in treeChatBases.Nodes)
					treeNode.Expand();

				Refresh();
				this.ResumeLayout();
			}
			catch(Exception)
			{
			}
		}

		public void SetChatState(int Key, CheckState state)
		{
			// Mark All calls this from the search thread; the tree is set on its own thread.
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(delegate { SetChatState(Key, state); }));
				return;
			}
			foreach(CheckBoxNode columnNode in treeChatBases.Nodes)
			{
				foreach(ChatBaseLeaf chatNode in columnNode.Nodes)
				{
					// Matches on Value, the dataset key of the chat, not on the position Key.
					if(chatNode.Value == Key)
					{
						chatNode.NodeCheckState = state;
						// Refreshing the column node recomputes its combined state from its
						// children.
						columnNode.Refresh();
					}
				}
			}	
		}

		public void SelectChatBase(int Key)
		{
			foreach(CheckBoxNode columnNode in treeChatBases.Nodes)
			{
										foreach(ChatBaseLeaf chatNode in columnNode.Nodes)
				{
					if(chatNode.Value == Key)
					{
						// Assigning SelectedNode raises BeforeSelect and AfterSelect, which save
						// state and switch the chat base, so this is skipped when the node is
						// already selected.
						if (treeChatBases.SelectedNode != chatNode)
						{
							treeChatBases.SelectedNode = chatNode;
						}
					}
				}
			}
		}
		public void SelectChatBase(int Key, int Contact)
		{
			ChatBaseLeaf chatBaseNode=null;
			foreach(CheckBoxNode columnNode in treeChatBases.Nodes)
			{
						foreach(ChatBaseLeaf chatNode in columnNode.Nodes)
				{
					// If several nodes share the key, the last one found is used.
					if(chatNode.Value == Key)
						chatBaseNode = chatNode;
				}
			}

			if (chatBaseNode!=null)
			{
				foreach(ContactLeaf contactNode in chatBaseNode.Nodes)
				{
					if(contactNode.Value == Contact)
					{
						if (treeChatBases.SelectedNode != contactNode)
						{
							treeChatBases.SelectedNode = contactNode;
						}
					}
				}
			}
		}

		public int GetCurrentKey()
		{
			// Columns and contacts yield -1.
			if (!(treeChatBases.SelectedNode is ChatBaseLeaf))
				return -1;

			return ((ChatBaseLeaf)treeChatBases.SelectedNode).Value;
		}

		public String GetCurrentBase()
		{
            
			try
			{
				// For a contact this is the chat base's text, and for a chat base it is the
				// column's; with a root or nothing selected the exception is caught and "" is
				// returned.
				return treeChatBases.SelectedNode.Parent.Text;				
			}
			catch
			{
			}
			return "";
		}

		public DataRow Current
		{
			get
			{
				DataRow curRow = null;
				try
				{
					if(treeChatBases.SelectedNode is ChatBaseLeaf)
						curRow = ((ChatBaseLeaf)treeChatBases.SelectedNode).chatRow;

					if(treeChatBases.SelectedNode is ContactLeaf)
						curRow = ((ContactLeaf)treeChatBases.SelectedNode).contactRow;
				}
				catch
				{
				}
				return curRow;
			}
		}


		/// <summary>
		/// Gives the selection's position in one flat list of chat bases across all columns, or -1
		/// for a root. With columns holding 3 and 2 bases, the second base in the second column
		/// gives 3 + 1 = 4, and any contact under it gives the same result through its parent.
		/// </summary>
		public int GetIndexOfCurrentInBase
		{
			get
			{
				int res = -1;
				try
				{
					if (treeChatBases.SelectedNode.Parent != null)
					{
						res = 0;
						if (treeChatBases.SelectedNode.Parent.Parent == null)
						{
							for(int i=0; i<treeChatBases.SelectedNode.Parent.Index; i++)
							{
								res += treeChatBases.Nodes[i].Nodes.Count;
							}

							res += treeChatBases.SelectedNode.Index;
						}
						else
						{
							for(int i=0; i<treeChatBases.SelectedNode.Parent.Parent.Index; i++)
							{
								res += treeChatBases.Nodes[i].Nodes.Count;
							}

							res += treeChatBases.SelectedNode.Parent.Index;
						}

					}
				}
				catch
				{
				}
				return res;
			}
		}

		public int GetIndexOfCurrentBase
		{
			get
			{
				// Requires a selected node that has a parent; with a root or nothing selected this
				// throws.
				return treeChatBases.SelectedNode.Parent.Index;			
			}
		}
		public int GetCountBases
		{
			get
			{
				int count = 0;
				// Totals the chat bases, counting only the second tree level.
				for(int i=0; i<treeChatBases.Nodes.Count; i++)
				{
					count += treeChatBases.Nodes[i].Nodes.Count;
				}
				return count;
			}
		}
		public void GoToCurrentBase(int numBase)
		{
			// Inverse of GetIndexOfCurrentInBase, so numBase must be below GetCountBases. With
			// counts 3 and 2, numBase 4 passes column 0 (3 is not greater than 4), then reaches 5
			// in column 1 and gives item 4 − 3 = 1.
			int numColumn=0, numItem = 0, count = 0, i=0;
			bool looking = true;
			while (looking)
			{
				count += treeChatBases.Nodes[i].Nodes.Count;
				if (count > numBase)
				{
					numColumn = i;
					numItem = numBase - (count-treeChatBases.Nodes[i].Nodes.Count);
					looking = false;
				}
				++i;
			}
			treeChatBases.SelectedNode = treeChatBases.Nodes[numColumn].Nodes[numItem];
			
			if (treeChatBases.SelectedNode is ChatBaseLeaf)
			{
				// Mirrors the chat base branch of AfterSelect so the process switches bases and
				// shows merged messages.
				process.ChatBaseChanged(((ChatBaseLeaf)treeChatBases.SelectedNode).Key);
				process.ShowMergedMessages = true;
				updatesearch = true;
			}
		}

	    public void RefreshControl()
	    {
		    fillTreeBases();
	    }

	    public  override void Refresh() 
        { 
            base.Refresh();

			// After the control repaints, each column recomputes its check states from its rows
			// down through its contacts.
			foreach(CheckBoxNode column in treeChatBases.Nodes)
                        {
                                column.Refresh();
                        }
        } 

		private void treeChatBases_VScroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			Refresh();
		}

		private void treeChatBases_SizeChanged(object sender, System.EventArgs e)
		{
			Refresh();
		}

        private void ChatBases_Enter(object sender, System.EventArgs e)
        {
			// Entering the control replays the current selection so the process matches the tree
			// again.
			treeChatBases_AfterSelect(treeChatBases, new TreeViewEventArgs(treeChatBases.SelectedNode));
        }
        /// <summary>
        /// Shared by AfterSelect and GoToCurrentBase to decide when a contact selection reapplies
        /// the filter; previousValue holds the last contact's dataset key.
        /// </summary>
        private bool updatesearch = false;
        private int previousValue;
		public bool IsATop()
		{
			if (treeChatBases.SelectedNode != null)
			{
				if ((treeChatBases.SelectedNode.Parent != null)&&(treeChatBases.SelectedNode.Nodes.Count != 0))
					return true;
				else
					return false;
			}
			else
				return true;
		}

	}

	/// <summary>
	/// A tree view that also raises VScroll on scroll messages, which ChatBases uses to repaint the
	/// check states.
	/// </summary>
	public class ChatTree:RennoVia.Controls.TalnelorTreeView.TalnelorTreeView
	{
		public event System.Windows.Forms.ScrollEventHandler VScroll;
		/// <summary>
		/// Win32 window messages for horizontal and vertical scrolling.
		/// </summary>
		private const Int32 WM_HSCROLL = 0x114;
		private const Int32 WM_VSCROLL = 0x115;

		private System.ComponentModel.IContainer components = null;

		public ChatTree()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChatTree));
			this.imageListPlusMinus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListPlusMinus.ImageStream")));
			this.imageListCheckBox.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListCheckBox.ImageStream")));
		}
		#endregion

		protected override void WndProc(ref System.Windows.Forms.Message m) 
		{
			try 
			{
				if (m.Msg == WM_VSCROLL) 
				{
					// Both scroll directions raise the same event with fixed arguments, before the
					// base control handles the message.
					VScroll(this, new ScrollEventArgs(ScrollEventType.First, 0));
				}
				if (m.Msg == WM_HSCROLL) 
				{
					VScroll(this, new ScrollEventArgs(ScrollEventType.First, 0));
				}
				// Any exception, including one from the base handling, is caught and ignored.
				base.WndProc(ref m);
			}
			catch 
			{
			}
		}
	}
	/// <summary>
	/// A tree node whose check state is kept in step with its children and its parent.
	/// </summary>
	public class CheckBoxNode:RennoVia.Controls.TalnelorTreeView.TalnelorTreeNode
	{
		protected event EventHandler OnCheckChange;

		/// <summary>
		/// A click toggles between Checked and Unchecked, and an Indeterminate node becomes
		/// Checked; the change then cascades through OnCheckedChange.
		/// </summary>
		protected override void OnCheck()
		{
			if (this.nodeCheckState == System.Windows.Forms.CheckState.Checked)
				this.nodeCheckState = System.Windows.Forms.CheckState.Unchecked;
			else
				this.nodeCheckState = System.Windows.Forms.CheckState.Checked;
			
			if (OnCheckChange != null)
				OnCheckChange(this, null);

			TreeView.Refresh();
		}
		public System.Windows.Forms.CheckState NodeCheckState
		{
			get{return nodeCheckState;}
			set
			{
				// Assignment raises no event, so setting the state in code never cascades; only
				// OnCheck and the explicit calls in OnCheckedChange do.
				if (nodeCheckState != value)
				{
					nodeCheckState = value;
				}
			}
		}


		public CheckBoxNode(String Name, int imageIndex): base(Name, imageIndex, imageIndex)
		{
            
			this.nodeCheckState = System.Windows.Forms.CheckState.Unchecked;
			OnCheckChange+=new EventHandler(OnCheckedChange);
		}

		public virtual void BindToTreeView()
		{
		}
            
        public virtual void Refresh()
		{
			// Works bottom-up: each child is refreshed first, then this node takes their shared
			// state, or Indeterminate when they differ, so children Checked and Unchecked give
			// Indeterminate. A node without children keeps its own state.
			if (this.Nodes.Count > 0)
			{
				((CheckBoxNode)this.Nodes[0]).Refresh();
				System.Windows.Forms.CheckState commonCheckState = ((CheckBoxNode)this.Nodes[0]).NodeCheckState;
				bool mixed = false;
			foreach (CheckBoxNode node in this.Nodes)
				{
					node.Refresh();
					if (node.NodeCheckState != commonCheckState)
						mixed = true;
				}
				if (mixed) commonCheckState = CheckState.Indeterminate;
				this.NodeCheckState = commonCheckState;
			}

			// Only a root repaints the tree, which stops every level of the recursion from
			// repainting it.
			if (this.Parent == null)
				TreeView.Refresh();
		}

		protected virtual void OnCheckedChange(object sender, EventArgs e)
		{
			// For a child node, the parent's state is recomputed from its siblings, and the node's
			// state is then pushed down to its children and grandchildren.
			CheckBoxNode parent = (CheckBoxNode)this.Parent;
			if (parent != null)
			{
				System.Windows.Forms.CheckState commonCheckState = ((CheckBoxNode)parent.Nodes[0]).NodeCheckState;
				bool mixed = false;
				foreach (CheckBoxNode node in parent.Nodes)
				{
					if (node.NodeCheckState != commonCheckState)
					{
						mixed = true;
						break;
					}                    
				}
				if (mixed)
				{
					parent.NodeCheckState = CheckState.Indeterminate;
					parent.Refresh();
				}
				else
					parent.NodeCheckState = commonCheckState;

				foreach (CheckBoxNode child in this.Nodes)
				{
					child.NodeCheckState = this.CheckStatus;
					foreach (CheckBoxNode grandchild in child.Nodes)
						grandchild.NodeCheckState = this.CheckStatus;
				}
			}
			else
			{
				// A root passes its state to each child and runs each child's handler, which lets
				// chat base leaves write their export flag.
				System.Windows.Forms.CheckState cs = this.CheckStatus;
				foreach (CheckBoxNode node in this.Nodes)
				{
					node.NodeCheckState = cs;
					node.OnCheckedChange(node, null);
				}
			}
		}
	}

	/// <summary>
	/// A chat base node bound to its ChatRow; Key is its position from fillTreeBases and Value is
	/// the row's key.
	/// </summary>
	public class ChatBaseLeaf:CheckBoxNode
	{
		
		public ChatRow chatRow;
		protected int key;
		protected int dsKey;

		public int Key
		{
			get{return key;}
		}
		public int Value
		{
			get{return dsKey;}
		}
		public ChatBaseLeaf(String aText, int aKey, int aValue, int imageIndex): base(aText, imageIndex)
		{
			this.key=aKey;
			this.dsKey=aValue;
		}

		public override void BindToTreeView()
		{
			base.BindToTreeView();

			chatRow=(ChatRow)((ChatBases)((TreeView.Parent).Parent).Parent).Process.chatExaminer.Chat.Rows.Find(dsKey);
			// export holds 0, 1 or 2, shown as Unchecked, Checked or Indeterminate.
			this.NodeCheckState= (chatRow.export==2?CheckState.Indeterminate:(CheckState)(chatRow.export));
		}
		
		protected override void OnCheckedChange(object sender, EventArgs e)
		{
			// Writes only when the flag has changed, and brackets the write with
			// SynchronizeDbExports(true) and SynchronizeDbExports(false).
			if (chatRow.export!=(int)NodeCheckState)
			{
				
				((ChatBases)((TreeView.Parent).Parent).Parent).Process.SynchronizeDbExports(true);
				chatRow.export=(int)NodeCheckState;
				((ChatBases)((TreeView.Parent).Parent).Parent).Process.SynchronizeDbExports(false);
			}

			base.OnCheckedChange(sender, e);
		}
        
		public override void Refresh()
		{
			// Deleted or detached rows are skipped, because reading a deleted row's fields throws.
			if (chatRow != null)
				if ((chatRow.RowState!=DataRowState.Deleted)&&(chatRow.RowState!=DataRowState.Detached))
				    this.NodeCheckState=(chatRow.export==2?CheckState.Indeterminate:(CheckState)(chatRow.export));
			base.Refresh ();
		}
	}

	/// <summary>
	/// A contact node bound to its ContactsRow; only Value, the contact's key, is set by the
	/// constructor.
	/// </summary>
	public class ContactLeaf:CheckBoxNode
	{
		
		public ContactsRow contactRow;
		protected int key;
		protected int dsKey;

		public int Key
		{
			get{return key;}
		}
		public int Value
		{
			get{return dsKey;}
		}
		public ContactLeaf(String aText, int aValue, int imageIndex): base(aText, imageIndex)
		{
			this.dsKey=aValue;
		}

		public override void BindToTreeView()
		{
			base.BindToTreeView();

			contactRow=(ContactsRow)
				((ChatBases)((TreeView.Parent).Parent).Parent).Process.chatExaminer.Contacts.Rows.Find(dsKey);
			// The contact's export value is cast straight to a check state.
			this.NodeCheckState=(CheckState)(contactRow.export);
		}

		protected override void OnCheckedChange(object sender, EventArgs e)
		{
			// Unlike a chat base, the contact's export change goes through the process rather than
			// being written to the row here.
			if (contactRow.export!=(int)NodeCheckState)
			{
				((ChatBases)((TreeView.Parent).Parent).Parent).Process.ChangeContactExport(contactRow.key, NodeCheckState);
			}

			base.OnCheckedChange(sender, e);
		}

		public override void Refresh()
		{
			if (contactRow != null)
				if ((contactRow.RowState!=DataRowState.Deleted)&&(contactRow.RowState!=DataRowState.Detached))
					this.NodeCheckState=(CheckState)(contactRow.export);
			base.Refresh ();
		}
	}

	/// <summary>
	/// A grid boolean column that never writes values back and adjusts painting when running under
	/// Mono.
	/// </summary>
	public class CheckBoxColumn:DataGridBoolColumn
	{
		/// <summary>
		/// Evaluated once; Mono is detected by the presence of its Mono.Runtime type.
		/// </summary>
		static readonly bool mono = Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// Empty, so edits in the grid never reach the underlying row.
		/// </summary>
		protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
		{
		}
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly)
		{
			base.Edit(source, rowNum, bounds, readOnly);
		}
		/// <summary>
		/// Mono's column paints the row it edits from a copy of the value taken when the edit
		/// began (row 0 before any edit), so flags set by the export cascade did not show. Its
		/// edits are never written back, so under Mono the edit is dropped and the row's value
		/// is painted.
		/// </summary>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			if (mono)
				Abort(rowNum);
			base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
		}
		/// <summary>
		/// Mono's column gives every value that is not a bool as FalseValue, so the contacts'
		/// export (0, 1, 2) always showed unticked. Under Mono the row's value is given as it is,
		/// and its painting compares it with TrueValue and NullValue.
		/// </summary>
		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			if (!mono)
				return base.GetColumnValueAtRow(source, rowNum);
			object value = PropertyDescriptor.GetValue(source.List[rowNum]);
			// DBNull is turned into NullValue, so painting treats it as the null state.
			return value == DBNull.Value ? NullValue : value;
		}
	}

	/// <summary>
	/// An ordered list of Color values backed by an ArrayList, enumerable in insertion order.
	/// </summary>
	public class ColorList : IEnumerable
	{
			ArrayList colorList;
			public ColorList()
			{
				colorList = new ArrayList();
			}
			public void AddColor(Color color)
			{
				colorList.Add(color);
			}
			/// <summary>
			/// Removes by position, not by color; an index out of range throws.
			/// </summary>
			public void RemoveColor(int colorToRemove)
			{
				colorList.RemoveAt(colorToRemove);
			}
			public int colorCount
			{
				get
				{
					return colorList.Count;
				}
			}
			/// <summary>
			/// Gives -1 when the color is not in the list.
			/// </summary>
			public int colorIndex(Color color)
			{
				return colorList.IndexOf(color);
			}
			public void InsertColor(int index, Color color)
			{
				colorList.Insert(index, color);
			}
			public Color GetColor(int index)
			{
				// Throws for an index outside the list, and the cast fails if a non-Color value
				// were present.
				return (Color)colorList[index];
			}
			public void ClearAllColor()
			{
				colorList.Clear();
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return colorList.GetEnumerator();
			}
		
	}
}
