/*
 * Tests the automatic base search: it builds a temporary tree with one log under one folder and
 * three copied files under another, checks both base types in SelectBaseForm, and runs
 * TryOpenFiles on the tree's root. The found list must hold one row per base. The paths kept by
 * buttonSave must be listed again by every new SelectBaseForm on the same page while they exist,
 * and a deleted folder drops out of the next listing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ChatExaminer.UI;
using ChatExaminer.UI.OpenWizard;
using Xunit;

namespace ChatExaminer.Tests
{
	public class AutoSearchTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramFixture program;

		public AutoSearchTests(ProgramFixture program)
		{
			this.program = program;
		}

		/// <summary>
		/// Joins each row's type name and path and sorts the result, so the assertions do not
		/// depend on the order in which the search added rows.
		/// </summary>
		static string[] Rows(ListView list)
		{
			string[] rows = new string[list.Items.Count];
			for (int i = 0; i < rows.Length; i++)
				rows[i] = list.Items[i].SubItems[0].Text + " " + list.Items[i].SubItems[1].Text;
			Array.Sort(rows);
			return rows;
		}

		[Fact]
		public void SearchListsOneRowPerBaseAndSavedPathsComeBackWhileTheyExist()
		{
			// paths saved by an earlier run are not this run's
			string saves = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Application.UserAppDataPath)), "SavesAutoSearch");
			if (Directory.Exists(saves))
				Directory.Delete(saves, true);
			// A GUID-named root under the temp folder keeps repeated runs apart. It is deleted at
			// the end only when every assertion has passed, so a failure leaves it behind.
			string root = Path.Combine(Path.GetTempPath(), "ce-search-" + Guid.NewGuid().ToString("N"));
			string miranda = Path.Combine(root, "a", "Miranda.log");
			string skype = Path.Combine(root, "b", "Skype");
			Directory.CreateDirectory(Path.GetDirectoryName(miranda));
			Directory.CreateDirectory(skype);
			File.Copy(Path.Combine(ChatLogLoadTests.Samples, "Miranda.log"), miranda);
			// The folder base also gets readme.txt, yet the search must still list that folder as
			// a single row rather than one row per file.
			foreach (string name in new[] { "frank.log", "grace.log", "readme.txt" })
				File.Copy(Path.Combine(ChatLogLoadTests.Samples, "Skype", name), Path.Combine(skype, name));

			dialogOpen dialog = new dialogOpen(program.Process, "");
			PageSelectChat page = (PageSelectChat)UiHelper.Find(dialog, "pageSelectChat");
			SelectBaseForm form = new SelectBaseForm(2, page);
			CheckedListBox types = program.Field<CheckedListBox>(form, "checkedListBoxBase");
			// The list order is asserted first because SetItemChecked works by index, and both
			// types are then checked so the search looks for both.
			Assert.Equal(new object[] { "Miranda", "Skype" }, new object[] { types.Items[0], types.Items[1] });
			types.SetItemChecked(0, true);
			types.SetItemChecked(1, true);

			form.TryOpenFiles(root);
			ListView found = program.Field<ListView>(form, "listViewPaths");
			Assert.Equal(new[] { "Miranda " + miranda, "Skype " + skype }, Rows(found));

			UiHelper.Click(form, "buttonSave");
			// A new form on the same page reads the saved paths back without running the search
			// again, so this checks saving and loading on their own.
			Assert.Equal(new[] { "Miranda " + miranda, "Skype " + skype }, Rows(program.Field<ListView>(new SelectBaseForm(2, page), "listViewPaths")));

			// a saved base that is gone is not listed again
			Directory.Delete(skype, true);
			Assert.Equal(new[] { "Miranda " + miranda }, Rows(program.Field<ListView>(new SelectBaseForm(2, page), "listViewPaths")));
			dialog.Dispose();
			Directory.Delete(root, true);
		}
	}
}
