using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RennoVia.Controls.Wizard
{
	/// <summary>
	/// Description résumée de WizardControl.
	/// </summary>
	public class WizardControl : System.Windows.Forms.UserControl
	{
		#region Private Properties
		/// <summary>
		/// Symbolic page names, not list indexes; -1 means not set, and Activate throws while
		/// either of these two is still -1.
		/// </summary>
		private int	wellcomePage = -1;
		private int	finishPage = -1;
		/// <summary>
		/// selectedPage is a symbolic name used as the hashtable key, while selectedIndex is the
		/// position in pages; navigation keeps both pointing at the same page.
		/// </summary>
		private int	selectedPage;
		private int	selectedIndex;

		private WizardPageCollection pages = new WizardPageCollection();
		/// <summary>
		/// Maps symbolic name to page, so lookups by name do not depend on the order pages were
		/// added.
		/// </summary>
		private System.Collections.Hashtable hashtablePages = new System.Collections.Hashtable();
		#endregion

		#region Public Properties
		/// <summary>
		/// Indicate as the wellcome page with the symbolic name
		/// </summary>
		public int WelcomePage
		{
			get	{ return wellcomePage; }
			set	{ wellcomePage = value; }
		}

		/// <summary>
		/// Indicate as the finish page with the symbolic name
		/// </summary>
		public int FinishPage
		{
			get { return finishPage; }
			set { finishPage = value; }
		}

		/// <summary>
		/// Indicate  or get the actual selected page
		/// </summary>
		public int SelectedPage
		{
			get { return selectedPage; }
			set { selectedPage = value; }
		}

		/// <summary>
		/// Null when no page is registered under selectedPage, and callers dereference it directly,
		/// so it must only be used after Activate has selected a valid page.
		/// </summary>
		private IWizardPage CurrentPage
		{
			get { return hashtablePages[selectedPage] as IWizardPage; }
		}

		/// <summary>
		/// Get the collection of WizardPages
		/// </summary>
		public WizardPageCollection Pages
		{
			get { return pages; }
			set { pages = value; }
		}
		#endregion

		private ButtonControl buttonControl;
		private System.Windows.Forms.Panel panelPage;
		public event EventHandler Finish;
		public event EventHandler Begin;
		public event EventHandler ChangePage;
		public event EventHandler Cancel;

		public WizardControl()
		{
			InitializeComponent();
		}

		private void InitializeComponent() 
		{
			this.buttonControl = new ButtonControl();
			this.panelPage = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// buttonControl
			// 
			this.buttonControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonControl.EnableBack = false;
			this.buttonControl.EnableCancel = false;
			this.buttonControl.EnableFinish = false;
			this.buttonControl.EnableNext = false;
			this.buttonControl.Location = new System.Drawing.Point(0, 314);
			this.buttonControl.Name = "buttonControl";
			this.buttonControl.Size = new System.Drawing.Size(490, 47);
			this.buttonControl.TabIndex = 0;
			this.buttonControl.VisibleBack = true;
			this.buttonControl.VisibleCancel = true;
			this.buttonControl.VisibleFinish = true;
			this.buttonControl.VisibleNext = true;
			this.buttonControl.NextClick +=new System.EventHandler(this.buttonControl_NextClick);
			this.buttonControl.BackClick +=new System.EventHandler(this.buttonControl_BackClick);
			this.buttonControl.FinishClick +=new System.EventHandler(this.buttonControl_FinishClick);
			this.buttonControl.CancelClick +=new System.EventHandler(this.buttonControl_CancelClick);
			// 
			// panelPage
			// 
			this.panelPage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelPage.Location = new System.Drawing.Point(0, 0);
			this.panelPage.Name = "panelPage";
			this.panelPage.Size = new System.Drawing.Size(490, 314);
			this.panelPage.TabIndex = 1;
			// 
			// WizardControl
			// 
			this.Controls.Add(panelPage);
			this.Controls.Add(this.buttonControl);
			this.Name = "WizardControl";
			this.Size = new System.Drawing.Size(490, 361);
			this.Enter += new System.EventHandler(this.WizardControl_Enter);
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// Fire the Begin event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnBegin(EventArgs args)
		{
			if ( Begin!=null )
				Begin(this, args);
		}

		/// <summary>
		/// Fire the Cancel event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnCancel(EventArgs args)
		{
			// The current page gets its leave notification before the wizard-level Cancel event is
			// raised.
			CurrentPage.OnLeavePage(args);
			
			if ( Cancel!=null )
				Cancel(this, args);
		}

		/// <summary>
		/// Fire the Finish event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnFinish(EventArgs args)
		{
			CurrentPage.OnLeavePage(args);

			if ( Finish!=null )
				Finish(this, args);
		}

		/// <summary>
		/// Fire the ChangePage event
		/// </summary>
		/// <param name="args">EventArgs</param>
		/// <param name="page">Symbolic name of the page</param>
		public virtual void OnChangePage(EventArgs args, int page)
		{			
			if ( ChangePage!=null )
				ChangePage(this, args);
		}
		
		/// <summary>
		/// When the wizard is activate
		/// </summary>
		public void Activate()
		{
			// Both ends must be set before the first page is shown, because ShowSelectedPage
			// compares against them to decide which buttons appear.
			if ( finishPage==-1 )
				throw new FinishPageNotIndicate("FinishPage property is not indicate");

			if ( wellcomePage==-1 )
				throw new WellcomePageNotIndicate("WellcomePage property is not indicate");
			
			selectedPage = wellcomePage;
			// The index is derived from the welcome page's position in pages, so Next by order
			// starts from wherever that page was added, not necessarily index 0.
			selectedIndex = pages.IndexOf(hashtablePages[wellcomePage] as IWizardPage);
			ShowSelectedPage();
			// Only the enter notification is raised here; no leave is sent because no page was
			// current before activation.
			PageChanged();
		}

		/// <summary>
		/// Add a page to the control
		/// </summary>
		/// <param name="symbolicName">The symbolic name</param>
		/// <param name="WizardPage">IWizardPage interface</param>
		public void AddPage(int symbolicName, IWizardPage WizardPage)
		{	
			// A duplicate name throws before the page is added anywhere.
			if ( PageNameExist(symbolicName) )
				throw new TwoPagesIsIdentical("Two WizardPages is indicate");

			panelPage.Controls.Add(WizardPage as Control);
			pages.Add(WizardPage);		
			WizardPage.SymbolicName = symbolicName;
			WizardPage.VisibleWizardPage = false;
			WizardPage.Wizard = this;
			
			hashtablePages[symbolicName] = WizardPage;
		}

		/// <summary>
		/// Remove a page from Collection
		/// </summary>
		/// <param name="symbolicName"></param>
		/// <returns></returns>
		public bool RemovePage(int symbolicName)
		{
			// The page leaves the ordered list, the panel and the name lookup, so the name can be
			// added again.
			IWizardPage page = hashtablePages[symbolicName] as IWizardPage;
			pages.Remove(page);
			panelPage.Controls.Remove(page as Control);
			hashtablePages.Remove(symbolicName);
			return true;
		}

		/// <summary>
		/// Remove all pages from Collection
		/// </summary>
		/// <returns></returns>
		public bool RemovePages()
		{
			panelPage.Controls.Clear();
			Pages.Clear();
			hashtablePages.Clear();
			return true;
		}

		/// <summary>
		/// Change the actual WizardPage by another
		/// </summary>
		/// <param name="symbolicName">Symbolic name of the page to change</param>
		public bool ChangeWizardPage(int symbolicName)
		{
			
			// With no pages registered nothing happens, yet the method still returns true.
			if ( 0 != hashtablePages.Count )
			{
				// Leave is raised on the old page before selectedPage changes; moving this after
				// the assignment would notify the new page instead.
				PageChanging();	
				// A name with no page gives IndexOf(null), so selectedIndex becomes -1.
				selectedIndex	= pages.IndexOf((IWizardPage)hashtablePages[symbolicName]);
				selectedPage = symbolicName;
				OnChangePage(new EventArgs(), symbolicName);			
				ShowSelectedPage();
				PageChanged();
			}
			return true;
		}

		/// <summary>
		/// Choose to enable or not a button
		/// </summary>
		public void EnableButton(WizardButtons button, bool enable)
		{	
			switch (button)
			{
				case WizardButtons.Next:
					buttonControl.EnableNext	= enable;
					break;

				case WizardButtons.Back:
					buttonControl.EnableBack	= enable;
					break;

				case WizardButtons.Cancel:
					buttonControl.EnableCancel	= enable;
					break;

				case WizardButtons.Finish:
					buttonControl.EnableFinish	= enable;
					break;
			}
		}		

		/// <summary>
		/// Choose to show or not a button
		/// </summary>
		/// <param name="button"></param>
		/// <param name="show"></param>
		public void ShowButton(WizardButtons button, bool show)
		{			
			switch ( button )
			{
				case WizardButtons.Next:
					buttonControl.VisibleNext	= show;
					break;

				case WizardButtons.Back:
					buttonControl.VisibleBack	= show;
					break;

				case WizardButtons.Cancel:
					buttonControl.VisibleCancel	= show;
					break;

				case WizardButtons.Finish:
					buttonControl.VisibleFinish	= show;
					break;
			}
		}

		/// <summary>
		/// Control Next
		/// </summary>
		protected void NextClick() 
		{ 
		}

		/// <summary>
		/// Control Back
		/// </summary>
		protected void BackClick() 
		{ 
		}

		/// <summary>
		/// control Cancel
		/// </summary>
		protected void CancelClick() 
		{ 
		}

		/// <summary>
		/// Control Finish
		/// </summary>
		protected void FinishClick() 
		{ 
		}

		/// <summary>
		/// NextClick event of ButtonControl
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonControl_NextClick(object sender, EventArgs e)
		{
			// The page decides first; if it returns -1 the wizard falls back to the next page by
			// list order.
			IWizardPage page =  hashtablePages[selectedPage] as IWizardPage;	
			int pageNext = -1;
			page.OnNext( new EventArgs(), ref pageNext);
			
			if ( pageNext==-1 )
			{
				// selectedIndex is advanced here, before ChangeWizardPage recomputes it from the
				// chosen name.
				selectedIndex++;

				try
				{
					// The indexer returns null past the end, so the failure surfaces here as a
					// null dereference and is rethrown as PageIndicateNotCorrectly.
					pageNext = pages[selectedIndex].SymbolicName;
				}
				catch
				{
					throw new PageIndicateNotCorrectly("The page is indicate not correctly");
				}
			}
			
			ChangeWizardPage(pageNext);
		}

		private void buttonControl_BackClick(object sender, EventArgs e)
		{
			IWizardPage page =  hashtablePages[selectedPage] as IWizardPage;				
			int pageBack = -1;
			page.OnBack(new EventArgs(), ref pageBack);

			if ( pageBack==-1 )
			{
				// No range guard here: from index 0 the indexer returns null and the SymbolicName
				// access throws a NullReferenceException.
				selectedIndex--;			
				pageBack = pages[selectedIndex].SymbolicName;
			}
			
			ChangeWizardPage(pageBack);	
		}

		/// <summary>
		/// CancelClick event of ButtonControl 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonControl_CancelClick(object sender, EventArgs e)
		{
			// The page's own Cancel fires first, then OnCancel raises the page's leave
			// notification and the wizard's Cancel.
			CurrentPage.OnCancel(e);
			OnCancel(e);
		}

		/// <summary>
		/// FinishClick event of ButtonControl 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonControl_FinishClick(object sender, EventArgs e)
		{
			OnFinish(e);
		}
		
		#region Private Methods
		/// <summary>
		/// Test if a name exist in the collection of pages
		/// </summary>
		/// <param name="symbolicName"></param>
		/// <returns></returns>
		private bool PageNameExist(int symbolicName)
		{
			if ( 0 != hashtablePages.Count )
			{			
				// A linear scan of the keys; hashtablePages.ContainsKey would give the same
				// answer.
				foreach ( int s in hashtablePages.Keys)
					if ( s.Equals(symbolicName) )
						return true;
			}

			return false;
		}

		/// <summary>
		/// Fire the Leave event, StateChanging fonction on WizardPage
		/// </summary>
		private void PageChanging()
		{			   			
			CurrentPage.OnLeavePage( new EventArgs() );				 		
		}

		/// <summary>
		/// Fire the Enter event, StateChanged fonction on WizardPage
		/// </summary>
		private void PageChanged()
		{
			CurrentPage.OnEnterPage( new EventArgs() );
		}

		/// <summary>
		/// Show the selected page
		/// </summary>
		private void ShowSelectedPage()
		{
			// Back is disabled only on the welcome page; any other page, including one reached by
			// a jump, enables it.
			if ( !selectedPage.Equals(wellcomePage) )
				buttonControl.EnableBack = true;
			else
				buttonControl.EnableBack = false;
			
			// On the finish page Finish replaces Next and Cancel is disabled; on every other page
			// it is the reverse.
			if ( !selectedPage.Equals(finishPage) )
			{
				buttonControl.VisibleNext	= true;
				buttonControl.EnableNext	= true;
				buttonControl.VisibleFinish = false;
				buttonControl.EnableFinish	= false;
				buttonControl.EnableCancel	= true;
			}
			else
			{
				buttonControl.EnableNext	= false;
				buttonControl.VisibleNext	= false;
				buttonControl.VisibleFinish	= true;
				buttonControl.EnableFinish	= true;
				buttonControl.EnableCancel	= false;
			}

			// Every page is hidden first so exactly one stays visible; an unknown selectedPage
			// leaves all of them hidden.
			foreach ( IWizardPage page in Pages )
				page.VisibleWizardPage = false;

			if ( 0 != Pages.Count )
			{
				IWizardPage page = hashtablePages[SelectedPage] as IWizardPage;
				if ( null!=page ) 
					page.VisibleWizardPage = true;			
			}
		}
		#endregion

		/// <summary>
		/// Begin is raised on every Enter of the control, so it can fire more than once.
		/// </summary>
		private void WizardControl_Enter(object sender, EventArgs e)
		{
			OnBegin(e);
		}
	}

	public class FinishPageNotIndicate : System.Exception
	{
		public FinishPageNotIndicate() : base()
		{
		}

		public FinishPageNotIndicate(string message) : base (message)
		{

		}

		public FinishPageNotIndicate(string message, Exception innerException) : base (message, innerException)
		{
		}

		public FinishPageNotIndicate(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
		}
	}
	public class WellcomePageNotIndicate : System.Exception
	{
		public WellcomePageNotIndicate() : base()
		{
		}

		public WellcomePageNotIndicate(string message) : base (message)
		{

		}

		public WellcomePageNotIndicate(string message, Exception innerException) : base (message, innerException)
		{
		}

		public WellcomePageNotIndicate(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
		}
	}

	public class PageIndicateNotCorrectly : System.Exception
	{
		public PageIndicateNotCorrectly() : base()
		{
		}

		public PageIndicateNotCorrectly(string message) : base (message)
		{

		}

		public PageIndicateNotCorrectly(string message, Exception innerException) : base (message, innerException)
		{
		}

		public PageIndicateNotCorrectly(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
		}
	}


	public class TwoPagesIsIdentical : System.Exception
	{
		public TwoPagesIsIdentical() : base()
		{
		}

		public TwoPagesIsIdentical(string message) : base (message)
		{

		}

		public TwoPagesIsIdentical(string message, Exception innerException) : base (message, innerException)
		{
		}

		public TwoPagesIsIdentical(System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
		}
	}
}
