/*
 * Exports the shared window's bases as XML and HTML reports and checks what each export mode
 * keeps. Each XML report is read back into a DataSet, and its tables are counted. The setup opens
 * the Miranda and Skype samples once per window. It then marks Carol as a whole and one of Bob's
 * messages, and bookmarks that message. Later test instances reuse the same marks. Every test
 * instance writes into its own new temporary folder.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ChatExaminer.Business;
using Xunit;

namespace ChatExaminer.Tests
{
	public class ReportTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramFixture program;
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh folder named from a
		/// new Guid.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "ce-report-" + Guid.NewGuid().ToString("N"));
		DataChatExaminer data;

		public ReportTests(ProgramFixture program)
		{
			this.program = program;
			Directory.CreateDirectory(folder);
			// The fixture's window is shared, so the bases and marks are set up only when no base
			// is open yet.
			if (program.Process.chatExaminer.Chat.Count == 0)
			{
				Assert.True(program.Open(Path.Combine(ChatLogLoadTests.Samples, "Miranda.log"), "Miranda"));
				Assert.True(program.Open(Path.Combine(ChatLogLoadTests.Samples, "Skype"), "Skype"));
				data = program.Process.chatExaminer;
				// Carol as a whole and one of Bob's messages are marked; a bookmark on Bob's message
				DataChatExaminer.ContactsRow carol = (DataChatExaminer.ContactsRow)data.Contacts.Select("uin = '3003'")[0];
				program.Process.ChangeContactExport(carol.key, CheckState.Checked);
				DataChatExaminer.MessageRow hello = (DataChatExaminer.MessageRow)data.Message.Select("text LIKE 'Hello Bob*'")[0];
				program.Process.ChangeMessageExport(hello.key, true);
				program.Process.AddingBookMark("mark", "first", program.Process.messages, program.Form.userMessages.gridMessages,
					hello.key, "Alice", "Bob", hello.text, hello.time, program.Process.chatBase.GetIndexOfCurrentInBase);
			}
		}

		DataSet Export(string mode)
		{
			string target = Path.Combine(folder, mode + ".xml");
			// The arguments are the target file, the format and the mode (All, Selected or
			// BookMarks).
			program.Process.Exporting(target, "Xml", mode);
			Assert.True(File.Exists(target));
			DataSet written = new DataSet();
			written.ReadXml(target);
			return written;
		}

		static int Count(DataSet set, string table)
		{
			// A table with no rows writes no XML elements, so it is missing after ReadXml and
			// counts as 0.
			return set.Tables.Contains(table) ? set.Tables[table].Rows.Count : 0;
		}

		// the bookmark lists are shared by every window of the process, so other tests' bookmarks may be there too
		static int Marks(DataSet set)
		{
			return set.Tables.Contains("BookMarks") ? set.Tables["BookMarks"].Select("NameBookMark = 'mark'").Length : 0;
		}

		[Fact]
		public void EachModeKeepsWhatItShould()
		{
			DataSet all = Export("All");
			// All keeps both bases: 5 contacts and 8 messages over the two.
			Assert.Equal(2, Count(all, "Chat"));
			Assert.Equal(5, Count(all, "Contacts"));
			Assert.Equal(8, Count(all, "Message"));
			Assert.Equal(1, Marks(all));

			DataSet selected = Export("Selected");
			// Selected keeps the one base with marks; Bob is there through his one marked message
			// and Carol because she is checked as a whole.
			Assert.Equal(1, Count(selected, "Chat"));
			Assert.Equal(new[] { "2002", "3003" }, new[] { (string)selected.Tables["Contacts"].Rows[0]["uin"], (string)selected.Tables["Contacts"].Rows[1]["uin"] });
			Assert.Equal(3, Count(selected, "Message"));
			Assert.Equal(1, Marks(selected));

			DataSet bookmarks = Export("BookMarks");
			// The BookMarks mode writes the bookmarks without any chat or message rows.
			Assert.Equal(0, Count(bookmarks, "Chat"));
			Assert.Equal(0, Count(bookmarks, "Message"));
			Assert.Equal(1, Marks(bookmarks));
		}

		[Fact]
		public void SelectedReportKeepsAJournalBookmark()
		{
			BookmarkData journal = new BookmarkData();
			journal.Name = "journal";
			journal.Description = "entry";
			journal.Content = "Journal record:01.01.2010 9:00:00" + Environment.NewLine + "Alice signed in";
			// Marked as journal information, so the bookmark refers to a journal record and not to
			// a message.
			journal.InfoType = (int)ChatExaminer.Loader.StoredInformationType.JournalInformation;
			program.Process.AddBookmark(journal);
			TreeNodeCollection roots = program.Form.bookMarkTreeView.Nodes;
			// The new bookmark is taken as the first child of the last root node; the finally
			// block deletes it so later exports do not see it.
			TreeNode entry = roots[roots.Count - 1].Nodes[0];
			try
			{
				DataSet selected = Export("Selected");
				Assert.Single(selected.Tables["BookMarks"].Select("NameBookMark = 'journal'"));
				Assert.Equal(1, Marks(selected));
			}
			finally
			{
				program.Process.DeleteNode(entry);
			}
		}

		[Fact]
		public void HtmlReportShowsTheBasesAndCopiesThePictures()
		{
			string target = Path.Combine(folder, "report.html");
			// a viewer holds the received picture open for reading
			DataChatExaminer.ImagesRow received = (DataChatExaminer.ImagesRow)program.Process.chatExaminer.Images.Select("incoming = true")[0];
			// The picture stays open with FileShare.Read during the export, so the report must
			// still copy it.
			using (new FileStream(received.fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				program.Process.Exporting(target, "Html", "All");
			string html = File.ReadAllText(target);
			Assert.Contains("<h2>Chat base", html);
			Assert.Contains("Hello Bob, how are you?", html);
			Assert.Contains("Alice signed in", html);
			string files = Path.Combine(folder, "report_files");
			// the received picture is copied; the sent one keeps its name
			Assert.Equal(1, Directory.GetFiles(files, "*.png").Length);
			Assert.Equal(2, Directory.GetFiles(Path.Combine(files, "TH"), "*.png").Length);
			Assert.Contains("src=\"report_files" + Path.DirectorySeparatorChar + "TH", html.Replace('\\', Path.DirectorySeparatorChar));
		}
	}
}
