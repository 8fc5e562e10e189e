/*
 * Drives the reports form's wizard through five pages indexed 0 to 4, the way the reports form
 * does. The test follows Next and Back, a Next handler that skips a page, a Cancel that leaves the
 * page in place, and Finish. It records every EnterPage so the order of visits can be checked. It
 * then swaps the page at index 2 and shows a watermark symbol on the completion page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RennoVia.Controls.Wizard;
using Xunit;

namespace ChatExaminer.Tests
{
	public class ReportWizardTests
	{
		[Fact]
		public void NextBackRedirectCancelAndFinishAsReportsFormDrivesIt()
		{
			WizardControl wizard = new WizardControl();
			CompletionPage start = new CompletionPage();
			InteriorPage scheme = new InteriorPage();
			InteriorPage mode = new InteriorPage();
			InteriorPage target = new InteriorPage();
			CompletionPage finish = new CompletionPage();
			List<string> entered = new List<string>();
			start.EnterPage += delegate { entered.Add("start"); };
			scheme.EnterPage += delegate { entered.Add("scheme"); };
			mode.EnterPage += delegate { entered.Add("mode"); };
			target.EnterPage += delegate { entered.Add("target"); };
			finish.EnterPage += delegate { entered.Add("finish"); };
			int cancels = 0, finishes = 0;
			wizard.Cancel += delegate { cancels++; };
			wizard.Finish += delegate { finishes++; };

			// Pages are added under their indices, which the wizard reports in SelectedPage; 0 is
			// the welcome page and 4 the finish page.
			wizard.AddPage(0, start);
			wizard.AddPage(1, scheme);
			wizard.AddPage(2, mode);
			wizard.AddPage(3, target);
			wizard.AddPage(4, finish);
			wizard.WelcomePage = 0;
			wizard.FinishPage = 4;
			// Activate shows the welcome page, which raises its EnterPage.
			wizard.Activate();
			Assert.Equal(0, wizard.SelectedPage);
			Assert.True(start.Visible);

			UiHelper.Click(wizard, "buttonNext");
			Assert.Equal(1, wizard.SelectedPage);
			Assert.True(scheme.Visible);
			Assert.False(start.Visible);
			UiHelper.Click(wizard, "buttonBack");
			Assert.Equal(0, wizard.SelectedPage);
			UiHelper.Click(wizard, "buttonNext");

			// the scheme page sends Next past the mode page
			scheme.Next += delegate { scheme.NextPage = 3; };
			// The Next handler sets NextPage to 3 before the move, so index 2 is skipped and never
			// entered.
			UiHelper.Click(wizard, "buttonNext");
			Assert.Equal(3, wizard.SelectedPage);
			Assert.True(target.Visible);

			// Cancel raises the event once and leaves the target page selected.
			UiHelper.Click(wizard, "buttonCancel");
			Assert.Equal(1, cancels);
			Assert.Equal(3, wizard.SelectedPage);

			UiHelper.Click(wizard, "buttonNext");
			Assert.Equal(4, wizard.SelectedPage);
			// On the finish page Next is hidden or disabled, so only Finish can end the wizard.
			Assert.False(UiHelper.Find(wizard, "buttonNext").Visible && UiHelper.Find(wizard, "buttonNext").Enabled);
			UiHelper.Click(wizard, "buttonFinish");
			Assert.Equal(1, finishes);
			// The mode page never appears in the record, and going back to start enters it again.
			Assert.Equal(new[] { "start", "scheme", "start", "scheme", "target", "finish" }, entered);

			// a removed page's name can be given to another page
			wizard.RemovePage(2);
			wizard.AddPage(2, new InteriorPage());

			// a watermark symbol is shown
			finish.WatermarkSymbol = new System.Drawing.Bitmap(16, 16);
			// The page is hosted in a shown form so that the symbol's visibility can be checked.
			using (UiHelper.Show(finish))
				Assert.True(UiHelper.Find(finish, "pictureBoxSymbol").Visible);
		}
	}
}
