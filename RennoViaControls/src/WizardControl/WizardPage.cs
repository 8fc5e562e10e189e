using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RennoVia.Controls.WizardControl
{
	/// <summary>
	/// A page of WizardControl. Its button captions, state and visibility, titles and icon are what
	/// the wizard shows while the page is selected; a change shows at once.
	/// </summary>
	public class WizardPage : UserControl
	{
		private bool backEnabled = true, backVisible = true;
		private bool nextEnabled = true, nextVisible = true;
		private bool cancelEnabled = true, cancelVisible = true;
		private bool fullPage;
		private string backTitle = "< Back", nextTitle = "Next >", cancelTitle = "Cancel";
		private string captionTitle = "", subTitle = "";
		private Image pageIcon;
		private WizardControl parentWizard;

		public bool BackEnabled { get { return backEnabled; } set { backEnabled = value; Changed(); } }
		public bool BackVisible { get { return backVisible; } set { backVisible = value; Changed(); } }
		public bool NextEnabled { get { return nextEnabled; } set { nextEnabled = value; Changed(); } }
		public bool NextVisible { get { return nextVisible; } set { nextVisible = value; Changed(); } }
		public bool CancelEnabled { get { return cancelEnabled; } set { cancelEnabled = value; Changed(); } }
		public bool CancelVisible { get { return cancelVisible; } set { cancelVisible = value; Changed(); } }
		public bool FullPage { get { return fullPage; } set { fullPage = value; Changed(); } }
		public string BackTitle { get { return backTitle; } set { backTitle = value; Changed(); } }
		public string NextTitle { get { return nextTitle; } set { nextTitle = value; Changed(); } }
		public string CancelTitle { get { return cancelTitle; } set { cancelTitle = value; Changed(); } }
		public string CaptionTitle { get { return captionTitle; } set { captionTitle = value; Changed(); } }
		public string SubTitle { get { return subTitle; } set { subTitle = value; Changed(); } }
		public Image PageIcon { get { return pageIcon; } set { pageIcon = value; Changed(); } }

		public WizardControl ParentWizard
		{
			get { return parentWizard; }
			set { parentWizard = value; }
		}

		private void Changed()
		{
			if (parentWizard != null && parentWizard.SelectedPage == this)
				parentWizard.ShowPage(this);
		}

		/// <summary>
		/// Called each time the page is selected. The value is not used by the wizard.
		/// </summary>
		public virtual int OnPageEnter(WizardPageCollection pages)
		{
			return 0;
		}

		/// <summary>
		/// Called on Next; setting e.Cancel keeps the wizard on this page.
		/// </summary>
		public virtual int OnButtonNext(CancelEventArgs e)
		{
			return 0;
		}

		/// <summary>
		/// Called on Back; setting e.Cancel keeps the wizard on this page.
		/// </summary>
		public virtual int OnButtonBack(CancelEventArgs e)
		{
			return 0;
		}

		/// <summary>
		/// Called on Cancel, before the wizard raises CancelClick.
		/// </summary>
		public virtual void OnButtonCancel(CancelEventArgs e)
		{
		}
	}

	/// <summary>
	/// The pages of a WizardControl, in the order Next walks them.
	/// </summary>
	public class WizardPageCollection : RennoVia.Controls.Common.CollectionWithEvents
	{
		public void Add(WizardPage page)
		{
			List.Add(page);
		}

		public void AddRange(WizardPage[] pages)
		{
			foreach (WizardPage page in pages)
				Add(page);
		}

		public int IndexOf(WizardPage page)
		{
			return List.IndexOf(page);
		}

		public WizardPage this[int index]
		{
			get { return (WizardPage)List[index]; }
		}
	}

	/// <summary>
	/// Holds the selected page of its wizard: selecting a page shows it, hides the others and
	/// enters it.
	/// </summary>
	public class WizardPageControl : Panel
	{
		private WizardControl wizard;
		private WizardPage selectedPage;

		internal WizardPageControl(WizardControl wizard)
		{
			this.wizard = wizard;
		}

		public WizardPage SelectedPage
		{
			get { return selectedPage; }
			set
			{
				selectedPage = value;
				foreach (Control page in Controls)
					page.Visible = page == value;
				wizard.ShowPage(value);
				if (value != null)
					value.OnPageEnter(wizard.WizardPages);
			}
		}
	}
}
