/*
 * Tests the export marks, message filter and search of the process, on a shared form with both
 * sample bases loaded. Marks set on a contact cascade to its messages. Contact and chat marks are
 * summed from their children into CheckState numbers: 0 unchecked, 1 checked, 2 partly checked.
 * The merged message view, the contact grid's export cell and the MessagesProperties filter are
 * driven as a user would. Find counts hits in the chosen context, and SelectNextFounded walks them
 * in a cycle. Each test unmarks what it marked, because the fixture and its data are shared by the
 * class.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ChatExaminer.Business;
using ChatExaminer.Process;
using ChatExaminer.UI;
using Xunit;

namespace ChatExaminer.Tests
{
	public class MarkFilterSearchTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramFixture program;
		readonly DataChatExaminer data;

		public MarkFilterSearchTests(ProgramFixture program)
		{
			this.program = program;
			data = program.Process.chatExaminer;
			if (data.Chat.Count == 0)
			{
				Assert.True(program.Open(Path.Combine(ChatLogLoadTests.Samples, "Miranda.log"), "Miranda"));
				Assert.True(program.Open(Path.Combine(ChatLogLoadTests.Samples, "Skype"), "Skype"));
			}
		}

		/// <summary>
		/// Looks a contact up by uin through a DataTable.Select filter and takes the first match.
		/// An uin with no match makes the [0] index throw.
		/// </summary>
		DataChatExaminer.ContactsRow Contact(string uin)
		{
			return (DataChatExaminer.ContactsRow)data.Contacts.Select("uin = '" + uin + "'")[0];
		}

		[Fact]
		public void MarksCascadeDownAndSumUpThreeWays()
		{
			DataChatExaminer.ContactsRow bob = Contact("2002"), carol = Contact("3003"), dave = Contact("4004");
			program.Process.ChangeContactExport(bob.key, CheckState.Checked);
			foreach (DataChatExaminer.MessageRow m in bob.GetChildRows("ContactMessage"))
				Assert.True(m.export);
			// With only bob checked, the chat is partly marked, so its export is Indeterminate =
			// 2.
			Assert.Equal(2, bob.ChatRow.export);

			DataChatExaminer.MessageRow[] carols = (DataChatExaminer.MessageRow[])carol.GetChildRows("ContactMessage");
			// Marking one of carol's two messages makes the contact Indeterminate, and marking the
			// other makes it Checked.
			program.Process.ChangeMessageExport(carols[0].key, true);
			Assert.Equal((int)CheckState.Indeterminate, carol.export);
			// the contact grid's export cell gives the three states as they are
			program.Process.chatBase.SelectChatBase(carol.chat);
			// The grid's rows are read through its CurrencyManager, so each shown row's export
			// number, 0, 1 or 2, must equal the cell's value.
			DataGrid grid = program.Field<DataGrid>(program.Process.contactList, "gridContactList");
			CurrencyManager contacts = (CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember];
			for (int row = 0; row < contacts.Count; row++)
			{
				DataChatExaminer.ContactsRow shown = (DataChatExaminer.ContactsRow)((System.Data.DataRowView)contacts.List[row]).Row;
				Assert.Equal((object)shown.export, grid[row, 0]);
			}
			program.Process.ChangeMessageExport(carols[1].key, true);
			Assert.Equal((int)CheckState.Checked, carol.export);

			// With bob, carol and dave all checked, every contact of the chat is marked, and the
			// chat becomes Checked = 1.
			program.Process.ChangeContactExport(dave.key, CheckState.Checked);
			Assert.Equal(1, bob.ChatRow.export);
			program.Process.ChangeContactExport(bob.key, CheckState.Unchecked);
			foreach (DataChatExaminer.MessageRow m in bob.GetChildRows("ContactMessage"))
				Assert.False(m.export);
			Assert.Equal(2, bob.ChatRow.export);
			program.Process.ChangeContactExport(carol.key, CheckState.Unchecked);
			program.Process.ChangeContactExport(dave.key, CheckState.Unchecked);
			// With all three unchecked, the chat sum returns to 0 and no marks are left for the
			// other tests.
			Assert.Equal(0, bob.ChatRow.export);
		}

		[Fact]
		public void AClickOnTheExportCellOfTheMergedViewMarksThatMessage()
		{
			DataChatExaminer.ContactsRow bob = Contact("2002"), carol = Contact("3003");
			program.Process.ChangeContactExport(bob.key, CheckState.Checked);
			program.Process.ChangeContactExport(carol.key, CheckState.Checked);
			program.Process.chatBase.SelectChatBase(bob.chat);
			program.Process.ChangeContact(bob.key);
			// The merged view shows the marked contacts' messages together. DoEvents lets the grid
			// rebind before the cell bounds of row 2 are read.
			program.Process.ShowMergedMessages = true;
			Application.DoEvents();
			DataGrid grid = program.Form.userMessages.gridMessages;
			DataChatExaminer.MessageRow clicked = (DataChatExaminer.MessageRow)((System.Data.DataRowView)((CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember]).List[2]).Row;
			System.Drawing.Rectangle cell = grid.GetCellBounds(2, 0);
			MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
			// The protected mouse handlers are invoked at the centre of row 2's export cell, as a
			// click would.
			typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, new object[] { click });
			typeof(Control).GetMethod("OnMouseUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, new object[] { click });
			try
			{
				Assert.False(clicked.export);
				// Only the clicked message is unmarked, so three of the two contacts' four
				// messages stay marked.
				Assert.Equal(3, data.Message.Select("export = true AND (contact = '2002' OR contact = '3003')").Length);
			}
			finally
			{
				// The cleanup sits in finally so a failed assertion still turns the merged view
				// off and unmarks the contacts.
				program.Process.ShowMergedMessages = false;
				program.Process.ChangeContactExport(bob.key, CheckState.Unchecked);
				program.Process.ChangeContactExport(carol.key, CheckState.Unchecked);
			}
		}

		[Fact]
		public void FilterKeepsTheMessagesOfItsDirectionAndDate()
		{
			DataChatExaminer.ContactsRow bob = Contact("2002");
			program.Process.chatBase.SelectChatBase(bob.chat);
			program.Process.ChangeContact(bob.key);
			MessagesProperties filter = program.Field<MessagesProperties>(program.Form, "ctrlMessageProperties");
			filter.Direction = MessagesDirectionEnum.Out;
			// FilterString is read from the control and handed to MessageFilter. The counts come
			// from contextMessage, and with Out only one of bob's two messages remains.
			program.Process.MessageFilter = filter.FilterString;
			Assert.Equal(1, program.Process.messages.contextMessage.Count);

			filter.Direction = MessagesDirectionEnum.InOut;
			// The Date period with January 1, 2010 keeps both messages of that day, the next day
			// keeps none, and All keeps both again.
			filter.Period = MessagesPeriodEnum.Date;
			DateTimePicker date = program.Field<DateTimePicker>(filter, "dtpDate");
			date.Value = new DateTime(2010, 1, 1);
			program.Process.MessageFilter = filter.FilterString;
			Assert.Equal(2, program.Process.messages.contextMessage.Count);
			date.Value = new DateTime(2010, 1, 2);
			program.Process.MessageFilter = filter.FilterString;
			Assert.Equal(0, program.Process.messages.contextMessage.Count);

			filter.Period = MessagesPeriodEnum.All;
			program.Process.MessageFilter = filter.FilterString;
			Assert.Equal(2, program.Process.messages.contextMessage.Count);
		}

		[Fact]
		public void FindCountsTheHitsOfItsContextAndNextWalksThem()
		{
			SearchProperties search = program.Process.SearchMain;
			// The search covers message texts, uins and nicknames, is case-insensitive, and is not
			// limited to whole words.
			search.SearchContext = SearchProperties.SearchPropertiesEnum.All;
			search.Text = true;
			search.Uin = search.NickName = true;
			search.Case = search.WholeWord = false;
			// "you" is in three message texts, one of them received from Carol
			Assert.Equal(3, program.Process.Find("you"));
			search.Case = true;
			Assert.Equal(0, program.Process.Find("YOU"));
			search.Case = false;
			search.WholeWord = true;
			// With WholeWord on, "Bob," is still found once.
			Assert.Equal(1, program.Process.Find("Bob,"));
			search.WholeWord = false;

			// the Skype contacts' uins; Next visits each hit once, then starts again
			int found = program.Process.Find("live:");
			// found sets how many further SelectNextFounded calls the walk below makes.
			Assert.True(found >= 2);
			Assert.True(program.Process.SelectNextFounded());
			int firstKey = program.Process.contactList.GetCurrentKey();
			for (int i = 1; i < found; i++)
				Assert.True(program.Process.SelectNextFounded());
			Assert.NotEqual(firstKey, program.Process.contactList.GetCurrentKey());
			// After the last hit, SelectNextFounded returns false once, then starts over at the
			// first hit.
			Assert.False(program.Process.SelectNextFounded());
			Assert.True(program.Process.SelectNextFounded());
			Assert.Equal(firstKey, program.Process.contactList.GetCurrentKey());

			// only the current base: the Miranda base has no Skype uin
			DataChatExaminer.ContactsRow bob = Contact("2002");
			program.Process.chatBase.SelectChatBase(bob.chat);
			search.SearchContext = SearchProperties.SearchPropertiesEnum.CurrentChatBase;
			// CurrentChatBase limits the search to the selected base.
			Assert.Equal(0, program.Process.Find("live:"));
			Assert.Equal(3, program.Process.Find("you"));
			// only the current contact: two of Bob's messages
			program.Process.ChangeContact(bob.key);
			search.SearchContext = SearchProperties.SearchPropertiesEnum.CurrentContact;
			Assert.Equal(2, program.Process.Find("you"));

			// Mark All from the dialog: its search thread touches no control of another thread
			Search dialog = new Search(program.Process);
			dialog.Show();
			UiHelper.Find(dialog, "cbxFind").Text = "you";
			// With CheckForIllegalCrossThreadCalls on, a control touched from the search thread
			// throws. The loop pumps messages for up to 500 × 10 ms until the title reports two
			// hits.
			Control.CheckForIllegalCrossThreadCalls = true;
			try
			{
				UiHelper.Click(dialog, "btnCheckAll");
				for (int i = 0; i < 500 && dialog.Text != "2 Items Found"; i++)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
			}
			finally
			{
				// The check is switched off again in finally, and the dialog closed, so later
				// tests run as before even on failure.
				Control.CheckForIllegalCrossThreadCalls = false;
				dialog.Close();
			}
			Assert.Equal("2 Items Found", dialog.Text);
			// The marks that Mark All set show up in bob's export. They are cleared afterwards so
			// the shared data stays unmarked.
			Assert.Equal(2, bob.export);
			program.Process.ChangeContactExport(bob.key, CheckState.Unchecked);
		}
	}
}
