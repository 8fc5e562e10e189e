using System;
using System.Drawing;
using System.Windows.Forms;

namespace RennoVia.Controls.Wizard
{
	/// <summary>
	/// A wizard page without header, and can overloadable events
	/// </summary>
	public class CustomPage : UserControl, IWizardPage
	{
		#region Private Properties
		private int	symbolicName;			
		/// <summary>
		/// -1 means no explicit target, so the wizard falls back to list order; any other value
		/// must be a registered symbolic name.
		/// </summary>
		private int nextPage = -1;
		private int backPage = -1;
		private WizardControl wizard;
		#endregion

		#region Constructor
		public CustomPage()
		{	
			// Starts hidden so that only the page chosen by ShowSelectedPage is shown once it is
			// hosted.
			this.Visible = false;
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
		/// Put visible or hide the page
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
			// Handlers run before NextPage is read, so a Next handler may set NextPage to redirect
			// this step.
			if ( Next != null )
				Next(this, args);			

			pageNext = NextPage;
		}
	
		/// <summary>
		/// Fire the Back event
		/// </summary>
		/// <param name="args"></param>
		public virtual void OnBack(EventArgs args, ref int pageBack)
		{

			if ( Back != null )
				Back(this, args);			

			// Same order as OnNext: a Back handler can change BackPage before it is returned.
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

		#region Initialize Code
		/// <summary>
		/// Never called from the constructor, so this name and size are not applied.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// CustomPage
			// 
			this.Name = "CustomPage";
			this.Size = new System.Drawing.Size(490, 314);
		}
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
