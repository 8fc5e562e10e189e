/*
 * Wizard that keeps its pages in WizardPages and the selection in WizardPageControl; every change
 * of selection or of a page setting ends in ShowPage, which redraws the header, picture and
 * buttons from the selected page. Next and Back first call the page's handler and step by one
 * index only if the page neither cancels nor changes the selection itself. Cancel calls the page
 * and then raises CancelClick.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RennoVia.Controls.Wizard;

namespace RennoVia.Controls.WizardControl
{
	/// <summary>
	/// Wizard that walks its WizardPages in order. Back, Next and Cancel ask the current page
	/// first; a page that cancels the step stays selected. A header shows the page's titles and
	/// icon; a FullPage page fills the wizard beside WizardPicture instead.
	/// </summary>
	public class WizardControl : UserControl
	{
		/// <summary>
		/// Used by ShowCancelButton: Disable hides Cancel whatever the page says.
		/// </summary>
		public enum Status
		{
			Enable,
			Disable
		}

		private string title = "";
		private string defaultCaptionTitle = "";
		private string defaultSubTitle = "";
		private Status showCancelButton = Status.Enable;
		private WizardPageCollection wizardPages = new WizardPageCollection();

		private Header header;
		private Watermark watermark;
		private Panel panelButtons;
		private Button buttonBack;
		private Button buttonNext;
		private Button buttonCancel;
		private WizardPageControl wizardPageControl;

		public event EventHandler CancelClick;

		public WizardControl()
		{
			InitializeComponent();
			// The handler is attached before any page can be added, so every page also becomes a
			// hidden child of the page panel that fills it. Only children of that panel are shown
			// or hidden when the selection changes.
			wizardPages.Inserted += new RennoVia.Controls.Common.CollectionChange(PageInserted);
			// With no page selected, only Cancel is shown; Back and Next stay hidden until a page
			// is selected.
			ShowPage(null);
		}

		private void InitializeComponent()
		{
			this.wizardPageControl = new WizardPageControl(this);
			this.header = new Header();
			this.watermark = new Watermark();
			this.panelButtons = new Panel();
			this.buttonBack = new Button();
			this.buttonNext = new Button();
			this.buttonCancel = new Button();
			this.panelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// wizardPageControl
			// 
			this.wizardPageControl.Dock = DockStyle.Fill;
			this.wizardPageControl.Name = "wizardPageControl";
			// 
			// header
			// 
			this.header.Dock = DockStyle.Top;
			this.header.Name = "header";
			this.header.Size = new Size(424, 67);
			// 
			// watermark
			// 
			this.watermark.Dock = DockStyle.Left;
			this.watermark.ImageSizeMode = PictureBoxSizeMode.StretchImage;
			this.watermark.Name = "watermark";
			this.watermark.Size = new Size(164, 273);
			// 
			// buttonBack
			// 
			this.buttonBack.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonBack.Location = new Point(176, 12);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new Size(75, 23);
			this.buttonBack.TabIndex = 0;
			this.buttonBack.Click += new EventHandler(this.buttonBack_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonNext.Location = new Point(256, 12);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new Size(75, 23);
			this.buttonNext.TabIndex = 1;
			this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonCancel.Location = new Point(341, 12);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.buttonBack);
			this.panelButtons.Controls.Add(this.buttonNext);
			this.panelButtons.Controls.Add(this.buttonCancel);
			this.panelButtons.Dock = DockStyle.Bottom;
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new Size(424, 47);
			// 
			// WizardControl
			// 
			this.Controls.Add(this.wizardPageControl);
			this.Controls.Add(this.watermark);
			this.Controls.Add(this.header);
			this.Controls.Add(this.panelButtons);
			this.Name = "WizardControl";
			this.Size = new Size(424, 320);
			this.panelButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public string Title
		{
			get { return title; }
			// Each of these setters applies its change at once by calling ShowPage on the current
			// page.
			set { title = value; ShowPage(SelectedPage); }
		}

		public string DefaultCaptionTitle
		{
			get { return defaultCaptionTitle; }
			set { defaultCaptionTitle = value; ShowPage(SelectedPage); }
		}

		public string DefaultSubTitle
		{
			get { return defaultSubTitle; }
			set { defaultSubTitle = value; ShowPage(SelectedPage); }
		}

		public Status ShowCancelButton
		{
			get { return showCancelButton; }
			set { showCancelButton = value; ShowPage(SelectedPage); }
		}

		/// <summary>
		/// The picture is visible only while the selected page is FullPage.
		/// </summary>
		public Image WizardPicture
		{
			get { return watermark.Image; }
			set { watermark.Image = value; }
		}

		public WizardPageCollection WizardPages
		{
			get { return wizardPages; }
		}

		public WizardPageControl WizardPageControl
		{
			get { return wizardPageControl; }
		}

		/// <summary>
		/// The selected page, or null.
		/// </summary>
		public WizardPage SelectedPage
		{
			get { return wizardPageControl.SelectedPage; }
			set { wizardPageControl.SelectedPage = value; }
		}

		/// <summary>
		/// Index of the selected page in WizardPages, -1 for none.
		/// </summary>
		public int SelectedIndex
		{
			get { return wizardPages.IndexOf(SelectedPage); }
			// Any index outside 0 to Count - 1 clears the selection. With 3 pages, both 3 and -1
			// select null.
			set { SelectedPage = value < 0 || value >= wizardPages.Count ? null : wizardPages[value]; }
		}

		private void PageInserted(int index, object value)
		{
			WizardPage page = (WizardPage)value;
			page.Visible = false;
			page.Dock = DockStyle.Fill;
			wizardPageControl.Controls.Add(page);
		}

		/// <summary>
		/// Shows the header, the picture and the buttons as the page sets them.
		/// </summary>
		internal void ShowPage(WizardPage page)
		{
			bool full = page != null && page.FullPage;
			watermark.Visible = full;
			header.Visible = !full;
			// The header title falls back in this order: the page's caption, then
			// DefaultCaptionTitle, then Title. For example, with both captions empty and Title
			// "Setup", the header shows "Setup".
			string caption = page == null || page.CaptionTitle == "" ? defaultCaptionTitle : page.CaptionTitle;
			header.Title = caption == "" ? title : caption;
			header.Subtitle = page == null || page.SubTitle == "" ? defaultSubTitle : page.SubTitle;
			header.Icon = page == null ? null : page.PageIcon;

			buttonBack.Text = page == null ? "< Back" : page.BackTitle;
			buttonNext.Text = page == null ? "Next >" : page.NextTitle;
			buttonCancel.Text = page == null ? "Cancel" : page.CancelTitle;
			buttonBack.Visible = page != null && page.BackVisible;
			buttonNext.Visible = page != null && page.NextVisible;
			buttonCancel.Visible = showCancelButton == Status.Enable && (page == null || page.CancelVisible);
			// SelectedIndex already gives the new page here, because WizardPageControl stores the
			// page before it calls ShowPage. Back is never enabled on the first page.
			buttonBack.Enabled = page != null && page.BackEnabled && SelectedIndex > 0;
			buttonNext.Enabled = page != null && page.NextEnabled;
			buttonCancel.Enabled = page == null || page.CancelEnabled;
		}

		private void buttonNext_Click(object sender, EventArgs e)
		{
			WizardPage page = SelectedPage;
			if (page == null)
				return;
			CancelEventArgs args = new CancelEventArgs();
			page.OnButtonNext(args);
			// The wizard steps only if the page did not cancel, did not select another page
			// itself, and is not the last page; Next on the last page does nothing.
			if (!args.Cancel && SelectedPage == page && SelectedIndex + 1 < wizardPages.Count)
				SelectedIndex = SelectedIndex + 1;
		}

		private void buttonBack_Click(object sender, EventArgs e)
		{
			WizardPage page = SelectedPage;
			if (page == null)
				return;
			CancelEventArgs args = new CancelEventArgs();
			page.OnButtonBack(args);
			if (!args.Cancel && SelectedPage == page && SelectedIndex > 0)
				SelectedIndex = SelectedIndex - 1;
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// The page's Cancel flag is never read, so CancelClick is raised whether or not the
			// page sets it.
			if (SelectedPage != null)
				SelectedPage.OnButtonCancel(new CancelEventArgs());
			if (CancelClick != null)
				CancelClick(this, e);
		}
	}
}
