/*
 * Runs the shared main window through opening bases, viewing contacts and messages, unloading one
 * base, clearing all bases, and a failed load. It then checks the data tables, grids, tree and
 * menus after each step. The class fixture keeps one window for every test in the class, so the
 * constructor first empties whatever an earlier test left open. Open presses the wizard's buttons
 * from a timer while AddChat blocks. Unload and clear finish in the background, so the tests pump
 * messages with WaitFor before they assert.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ChatExaminer.Business;
using Xunit;

namespace ChatExaminer.Tests
{
	public class OpenViewUnloadTests : IClassFixture<ProgramFixture>
	{
		/// <summary>
		/// One window shared by every test of this class, so bases, selections and tabs left by one
		/// test are seen by the next.
		/// </summary>
		readonly ProgramFixture program;
		static readonly string Miranda = Path.Combine(ChatLogLoadTests.Samples, "Miranda.log");
		static readonly string Skype = Path.Combine(ChatLogLoadTests.Samples, "Skype");

		public OpenViewUnloadTests(ProgramFixture program)
		{
			this.program = program;
			if (program.Process.chatExaminer.Chat.Count > 0)
			{
				// Clearing does not finish at once: the wait pumps messages until no contact is
				// left and the form is enabled again, so each test starts from an empty window it
				// can use.
				program.Process.ClearChatBases();
				program.WaitFor(() => program.Process.chatExaminer.Contacts.Count == 0 && program.Form.Enabled);
			}
		}

		/// <summary>
		/// DataGrid has no row count, so the count comes from the binding manager for the grid's
		/// DataSource and DataMember pair; an unbound grid counts as 0.
		/// </summary>
		int Rows(DataGrid grid)
		{
			if (grid.DataSource == null)
				return 0;
			return grid.BindingContext[grid.DataSource, grid.DataMember].Count;
		}

		[Fact]
		public void OpenedBaseFillsTheTreeContactListAndMessages()
		{
			Assert.True(program.Open(Miranda, "Miranda"));
			Assert.Equal(1, program.Process.chatBase.GetCountBases);
			// -1 is the key reported when no base is selected, as FailedLoadSelectsNoBase checks.
			Assert.NotEqual(-1, program.Process.chatBase.GetCurrentKey());

			DataGrid contacts = program.Field<DataGrid>(program.Process.contactList, "gridContactList");
			// The Miranda sample lists three contacts.
			Assert.Equal(3, Rows(contacts));
			// Bob is found by his uin, 2002; selecting him should show two messages, two journal
			// entries and two images.
			DataChatExaminer.ContactsRow bob = program.Process.chatExaminer.Contacts.Select("uin = '2002'")[0] as DataChatExaminer.ContactsRow;
			program.Process.ChangeContact(bob.key);
			contacts.CurrentRowIndex = 0;
			// DoEvents lets the grid's position change reach the message view before the rows are
			// counted.
			Application.DoEvents();
			Assert.Equal(2, Rows(program.Form.userMessages.gridMessages));
			Assert.Equal(2, program.Field<ListView>(program.Process.journal, "listviewJournal").Items.Count);
			Assert.Equal(2, program.Process.images.Items.Count);
		}

		[Fact]
		public void ContactWithMessagesAfterOneWithoutShowsThem()
		{
			// Zed is the owner, Wendy (999) has no message lines, and Yara (777) has two, the last
			// being "Great".
			string log = Path.Combine(Path.GetTempPath(), "no-messages.log");
			File.WriteAllText(log, "#CHATLOG Miranda\nowner\t555\tZed\t\t\t\t0\t0\ncontact\t999\tWendy\t\t\t\t0\t0\n"
				+ "contact\t777\tYara\t\t\t\t0\t0\nmessage\t777\t1\t1500000000\tMorning\nmessage\t777\t0\t1500000100\tGreat\n");
			// a program whose first base this is
			using (ProgramFixture first = new ProgramFixture())
			{
				Assert.True(first.Open(log, "Miranda"));
				DataGrid contacts = first.Field<DataGrid>(first.Process.contactList, "gridContactList");
				DataGrid messages = first.Form.userMessages.gridMessages;
				// By the assertions, row 0 is Wendy and row 1 is Yara; the moves go from a contact
				// with messages to one without and back, with DoEvents after each so the binding
				// events run.
				contacts.CurrentRowIndex = 1;
				Application.DoEvents();
				contacts.CurrentRowIndex = 0;
				Application.DoEvents();
				Assert.Equal(0, Rows(messages));
				contacts.CurrentRowIndex = 1;
				Application.DoEvents();
				Assert.Equal(2, Rows(messages));
				// Cell row 1, column 3 holds the text of the second message.
				Assert.Equal("Great", messages[1, 3]);

				// the same through ChangeContact, as from the tree's contact leaf or a search hit
				first.Process.ChangeContact(((DataChatExaminer.ContactsRow)first.Process.chatExaminer.Contacts.Select("uin = '999'")[0]).key);
				Assert.Equal(0, Rows(messages));
				first.Process.ChangeContact(((DataChatExaminer.ContactsRow)first.Process.chatExaminer.Contacts.Select("uin = '777'")[0]).key);
				Assert.Equal(2, Rows(messages));
				Assert.Equal("Great", messages[1, 3]);
			}
		}

		[Fact]
		public void FilePropertiesAfterAClickOnTheTreeShowsTheBase()
		{
			Assert.True(program.Open(Miranda, "Miranda"));
			TreeView tree = program.Field<TreeView>(program.Process.chatBase, "treeChatBases");
			// The mouse goes down near the right end of the selected node, halfway down its
			// height, so the click lands on the node itself.
			System.Drawing.Rectangle node = tree.SelectedNode.Bounds;
			UiHelper.MouseDown(tree, node.Right - 2, node.Y + node.Height / 2);
			bool shown = false;
			// PerformClick shows the properties dialog modally and does not return until it
			// closes; this WinForms timer still ticks inside that modal loop, finds the
			// UserInfoAll form, records it and closes it.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form is ChatExaminer.UI.UserInfoAll)
					{
						shown = true;
						form.Close();
						return;
					}
			};
			timer.Start();
			program.Field<MenuItem>(program.Form, "menuProperties").PerformClick();
			// If the dialog never showed, shown stays false and the assertion fails.
			timer.Stop();
			Assert.True(shown);
		}

		[Fact]
		public void RtfTabShowsBackslashesAndBracesAndHoveringKeepsTheTextMenu()
		{
			string log = Path.Combine(Path.GetTempPath(), "rtf-characters.log");
			// In the file the message reads C:\\temp {x}, with two backslashes and braces; the RTF
			// tab is expected to show C:\temp {x}.
			File.WriteAllText(log, "#CHATLOG Miranda\nowner\t1\tMe\t\t\t\t0\t0\ncontact\t2\tYou\t\t\t\t0\t0\n"
				+ "message\t2\t0\t1262340000\tC:\\\\temp {x}\n");
			Assert.True(program.Open(log, "Miranda"));
			program.Process.ChangeContact(((DataChatExaminer.ContactsRow)program.Process.chatExaminer.Contacts.Select("uin = '2'")[0]).key);
			Application.DoEvents();
			ChatExaminer.UI.Messages messages = program.Form.userMessages;
			DataGrid grid = messages.gridMessages;
			// the mouse rests on the message's rich text cell
			System.Drawing.Rectangle cell = grid.GetCellBounds(0, 4);
			// OnMouseMove is protected, so reflection calls it with a point 5 pixels inside the
			// rich text cell, at row 0, column 4.
			typeof(Control).GetMethod("OnMouseMove", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.None, 0, cell.X + 5, cell.Y + 5, 0) });
			// Hovering over that cell must leave the plain text menu item checked.
			Assert.True(program.Field<MenuItem>(messages, "menuText").Checked);

			// Tab 1 is the RTF view; the finally block puts tab 0 back because the window is
			// shared with later tests.
			messages.tabMessages.SelectedIndex = 1;
			try
			{
				messages.RefreshControl();
				Assert.Contains(@"C:\temp {x}", program.Field<RichTextBox>(messages, "rtfMessages").Text);
			}
			finally
			{
				messages.tabMessages.SelectedIndex = 0;
			}
		}

		[Fact]
		public void UnloadKeepsTheOtherBaseAndTheMenus()
		{
			Assert.True(program.Open(Miranda, "Miranda"));
			Assert.True(program.Open(Skype, "Skype"));
			DataChatExaminer data = program.Process.chatExaminer;
			Assert.Equal(2, program.Process.chatBase.GetCountBases);
			// In the Chat table, type 1 marks the Skype base and type 0 marks the Miranda one.
			int skypeKey = ((DataChatExaminer.ChatRow)data.Chat.Select("type = 1")[0]).key;
			int mirandaKey = ((DataChatExaminer.ChatRow)data.Chat.Select("type = 0")[0]).key;

			program.Process.chatBase.SelectChatBase(mirandaKey);
			// DeleteChatBase removes the selected base in the background; IsDeleting stays true
			// until it is done.
			program.Process.DeleteChatBase();
			program.WaitFor(() => !program.Process.IsDeleting);

			// Only the Skype base's rows remain: its 2 contacts and 3 messages, and none tagged
			// with the Miranda key.
			Assert.Equal(1, data.Chat.Count);
			Assert.NotNull(data.Chat.FindBykey(skypeKey));
			Assert.Empty(data.Contacts.Select("chat = " + mirandaKey));
			Assert.Empty(data.Message.Select("chat = " + mirandaKey));
			Assert.Equal(2, data.Contacts.Select("chat = " + skypeKey).Length);
			Assert.Equal(3, data.Message.Select("chat = " + skypeKey).Length);
			Assert.Equal(1, program.Process.chatBase.GetCountBases);
			// Both menus must stay enabled after the unload.
			Assert.True(program.Field<MenuItem>(program.Form, "menuFile").Enabled);
			Assert.True(program.Field<MenuItem>(program.Form, "menuRemove").Enabled);

			// a base opened after the unload is selected and shows its contacts and their
			// messages (Dave has one), and so does the base left behind (Grace has one)
			Assert.True(program.Open(Miranda, "Miranda"));
			// The newly opened Miranda base has a new key and becomes the current one.
			Assert.Equal(((DataChatExaminer.ChatRow)data.Chat.Select("type = 0")[0]).key, program.Process.chatBase.GetCurrentKey());
			DataGrid contacts = program.Field<DataGrid>(program.Process.contactList, "gridContactList");
			Assert.Equal(3, Rows(contacts));
			contacts.CurrentRowIndex = 2;
			Application.DoEvents();
			Assert.Equal(1, Rows(program.Form.userMessages.gridMessages));
			// Selecting the Skype base switches the contact grid to its two contacts.
			program.Process.chatBase.SelectChatBase(skypeKey);
			Assert.Equal(2, Rows(contacts));
			contacts.CurrentRowIndex = 1;
			Application.DoEvents();
			Assert.Equal(1, Rows(program.Form.userMessages.gridMessages));
		}

		[Fact]
		public void ClearEmptiesEveryTable()
		{
			Assert.True(program.Open(Miranda, "Miranda"));
			Assert.True(program.Open(Skype, "Skype"));
			program.Process.ClearChatBases();
			program.WaitFor(() => program.Process.chatExaminer.Chat.Count == 0);
			DataChatExaminer data = program.Process.chatExaminer;
			// Every table is checked, including the journal, images and column widths.
			foreach (System.Data.DataTable table in new System.Data.DataTable[] { data.Chat, data.Contacts, data.Message, data.Journal, data.Images, data.ColumnWidth })
				Assert.Empty(table.Rows);
			Assert.Equal(0, program.Process.chatBase.GetCountBases);
		}

		[Fact]
		public void FailedLoadSelectsNoBase()
		{
			// A text file from the Skype folder, opened as a Miranda log, fails to load, so Open
			// presses Cancel and returns false.
			Assert.False(program.Open(Path.Combine(Skype, "readme.txt"), "Miranda"));
			Assert.Equal(0, program.Process.chatBase.GetCountBases);
			Assert.Equal(-1, program.Process.chatBase.GetCurrentKey());
			Assert.Empty(program.Process.chatExaminer.Chat.Rows);
		}
	}
}
