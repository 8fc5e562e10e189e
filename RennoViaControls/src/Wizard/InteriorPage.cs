using System;
using System.Drawing;
using System.Windows.Forms;

namespace RennoVia.Controls.Wizard
{
	/// <summary>
	/// Each page in a are a interiorpage, and can overloadable events
	/// </summary>
	public class InteriorPage : UserControl, IWizardPage
	{
		#region Private Properties
		private Header header;
		private int	symbolicName;			
		/// <summary>
		/// -1 defers to list order in the wizard; a value that is not registered leaves every page
		/// hidden on navigation.
		/// </summary>
		private int nextPage = -1;
		private int backPage = -1;
		private WizardControl wizard;
		#endregion

		#region Constructor
		public InteriorPage()
		{	
			// The header is built before the page is hidden, so it docks at the top for all
			// derived pages.
			InitializeComponent();			
			this.Visible = false;
		}
		#endregion

		#region Initialize Code
		private void InitializeComponent()
		{
			this.header = new Header();
			this.SuspendLayout();
			// 
			// header
			// 
			this.header.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.header.Dock = System.Windows.Forms.DockStyle.Top;
			this.header.Icon = null;
			this.header.Location = new System.Drawing.Point(0, 0);
			this.header.Name = "header";
			this.header.Size = new System.Drawing.Size(490, 67);
			this.header.Subtitle = "";
			this.header.TabIndex = 0;
			this.header.Title = "";
			// 
			// InteriorPage
			// 
			this.Controls.Add(this.header);
			this.Name = "InteriorPage";
			this.Size = new System.Drawing.Size(490, 314);
			this.ResumeLayout(false);
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Push the symbolic name of next page
		/// </summary>
		public int NextPage
		{
			get { return nextPage; }
			set { nextPage = value; }
		}

		/// <summary>
		/// Push the symbolic name of back page
		/// </summary>
		public int BackPage
		{
			get { return backPage; }
			set { backPage = value; }
		}

		#region IWizardPage implementation

		/// <summary>
		/// Push the symbolic name of the page
		/// </summary>
		public int SymbolicName
		{
			get { return symbolicName; }
			set { symbolicName = value; }
		}

		/// <summary>
		/// Put visible or hide interior page
		/// </summary>
		public bool VisibleWizardPage
		{
			get { return this.Visible; }
			set { base.Visible = value; }
		}

		/// <summary>
		/// Access or set a WizardControl
		/// </summary>
		public WizardControl Wizard
		{
			get	{ return wizard; }
			set { wizard = value; }
		}

		/// <summary>
		/// Get or set background color of the header
		/// </summary>
		public Color Color
		{
			// Changes only the header band, not the page background.
			get { return header.BackColor; }
			set { header.BackColor = value; }
		}

		/// <summary>
		///	Get or set a the icon on top/right of the header controle
		/// </summary>
		public Image Icon
		{
			get { return header.Icon; }
			set { header.Icon = value; }
		}

		/// <summary>
		/// Get or Set title text of the header control
		/// </summary>
		public string Title
		{
			get { return header.Title; }
			set { header.Title = value; }
		}

		/// <summary>
		/// Get or Set subtitle text of the header control
		/// </summary>
		public string Subtitle
		{
			get { return header.Subtitle; }
			set { header.Subtitle = value; }
		}	

		/// <summary>
		/// Fire the EnterPage Event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnEnterPage(EventArgs args)
		{
			if ( EnterPage != null )
				EnterPage(this, args);
		}

		/// <summary>
		/// Fire the LeavePage Event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnLeavePage(EventArgs args)
		{
			if ( LeavePage != null)
				LeavePage(this, args);			
		}

		/// <summary>
		/// Fire the Next event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnNext(EventArgs args, ref int pageNext)
		{
			// Handlers run first and may change NextPage, which is read afterward into pageNext.
			if ( Next != null )
				Next(this, args);			

			pageNext = nextPage;
		}
	
		/// <summary>
		/// Fire the Back event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnBack(EventArgs args, ref int pageBack)
		{

			if ( Back != null )
				Back(this, args);			

			// Returns the field as a handler may have left it; -1 lets the wizard step back by
			// order.
			pageBack = backPage;
		}

		/// <summary>
		/// Fire the Cancel event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnCancel(EventArgs args)
		{

			if ( Cancel != null )
				Cancel(this, args);			
		}
		#endregion
		#endregion

		#region Events
		public event EventHandler	EnterPage;
		public event EventHandler	LeavePage;
		public event EventHandler	Cancel;
		public event EventHandler	Next;
		public event EventHandler	Back;
		#endregion
	}
}
