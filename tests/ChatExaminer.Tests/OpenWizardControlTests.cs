/*
 * Drives the open dialog's WizardControl with three pages that log their entry and their cancel,
 * the way the dialog walks them. The test checks the page order on Next and Back, and that the
 * watermark shows only with the full welcome page. It also checks a page that cancels Next to stay
 * put with a new caption, and that button state set on the shown page reaches the wizard's buttons
 * at once. The log fixes the order in which enter, cancel and CancelClick happen.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RennoVia.Controls.WizardControl;
using Xunit;

namespace ChatExaminer.Tests
{
	public class OpenWizardControlTests
	{
		/// <summary>
		/// A page that logs each entry and each cancel; with StayOnNext it renames Next to "Finish"
		/// and cancels the move before the base handler runs.
		/// </summary>
		class Page : WizardPage
		{
			public List<string> Log;
			public bool StayOnNext;
			public override int OnPageEnter(WizardPageCollection pages)
			{
				Log.Add("enter " + Name);
				return base.OnPageEnter(pages);
			}
			public override int OnButtonNext(CancelEventArgs e)
			{
				if (StayOnNext)
				{
					NextTitle = "Finish";
					e.Cancel = true;
				}
				return base.OnButtonNext(e);
			}
			public override void OnButtonCancel(CancelEventArgs e)
			{
				Log.Add("cancel " + Name);
			}
		}

		[Fact]
		public void PagesWalkAsTheOpenDialogDrivesThem()
		{
			List<string> log = new List<string>();
			WizardControl wizard = new WizardControl();
			// Only the welcome page is a full page, and the watermark is expected only while it
			// shows.
			Page welcome = new Page { Name = "welcome", Log = log, FullPage = true };
			Page select = new Page { Name = "select", Log = log };
			Page progress = new Page { Name = "progress", Log = log, StayOnNext = true };
			wizard.WizardPages.AddRange(new WizardPage[] { welcome, select, progress });
			wizard.CancelClick += delegate { log.Add("CancelClick"); };
			welcome.ParentWizard = wizard;
			select.ParentWizard = wizard;
			progress.ParentWizard = wizard;
			Assert.Empty(log);

			using (Form form = UiHelper.Show(wizard))
			{
				// Selecting the first page enters it, which is the first log entry.
				wizard.WizardPageControl.SelectedPage = welcome;
				Assert.True(welcome.Visible);
				Assert.True(UiHelper.Find(wizard, "watermark").Visible);
				UiHelper.Click(wizard, "buttonNext");
				Assert.Same(select, wizard.SelectedPage);
				Assert.True(select.Visible);
				Assert.False(welcome.Visible);
				Assert.False(UiHelper.Find(wizard, "watermark").Visible);
				UiHelper.Click(wizard, "buttonBack");
				Assert.Same(welcome, wizard.SelectedPage);
				UiHelper.Click(wizard, "buttonNext");
				UiHelper.Click(wizard, "buttonNext");
				// Index 2 is the progress page.
				Assert.Equal(2, wizard.SelectedIndex);

				// the progress page cancels Next: it stays, is not entered again, shows its new caption
				UiHelper.Click(wizard, "buttonNext");
				Assert.Same(progress, wizard.SelectedPage);
				Button next = (Button)UiHelper.Find(wizard, "buttonNext");
				Assert.Equal("Finish", next.Text);

				// button state set on the shown page shows at once
				progress.NextEnabled = false;
				progress.BackVisible = false;
				progress.CancelTitle = "Stop";
				Assert.False(next.Enabled);
				Assert.False(UiHelper.Find(wizard, "buttonBack").Visible);
				Assert.Equal("Stop", UiHelper.Find(wizard, "buttonCancel").Text);

				UiHelper.Click(wizard, "buttonCancel");
				// Back enters the welcome page again, the cancelled Next adds no entry, and the
				// page's own cancel handler runs before the wizard's CancelClick event.
				Assert.Equal(new[] { "enter welcome", "enter select", "enter welcome", "enter select",
					"enter progress", "cancel progress", "CancelClick" }, log);

				// Index -1 leaves no page selected.
				wizard.SelectedIndex = -1;
				Assert.Null(wizard.SelectedPage);
			}
		}
	}
}
