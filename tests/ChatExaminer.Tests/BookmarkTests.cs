/*
 * Tests bookmarks on the shared fixture's process and form. The sample log is opened once per
 * class when no chat is loaded, and two messages are picked by their text. Message, RTF and
 * journal bookmarks are added, and each becomes the first child of a new root node in
 * bookMarkTreeView. The tests then read a node's bookmark back, show its content, delete nodes,
 * jump to the marked message, and send a selected bookmark to a local P2NServer, checking the XML
 * that arrives.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ChatExaminer.Business;
using ChatExaminer.UI;
using P2NCommonLib.ClientServer;
using Xunit;

namespace ChatExaminer.Tests
{
	public class BookmarkTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramFixture program;
		readonly DataChatExaminer data;
		readonly DataChatExaminer.MessageRow first, second;

		public BookmarkTests(ProgramFixture program)
		{
			this.program = program;
			data = program.Process.chatExaminer;
			// xUnit shares one ProgramFixture among this class's tests, so the log is opened only
			// when no chat is loaded yet. The LIKE filters pick the first message that starts with
			// the given text.
			if (data.Chat.Count == 0)
				Assert.True(program.Open(Path.Combine(ChatLogLoadTests.Samples, "Miranda.log"), "Miranda"));
			first = (DataChatExaminer.MessageRow)data.Message.Select("text LIKE 'Hello Bob*'")[0];
			second = (DataChatExaminer.MessageRow)data.Message.Select("text LIKE 'Fine*'")[0];
		}

		/// <summary>
		/// Adds a bookmark on the message, with name + " description" as its description, and
		/// returns the first child of the last root node. The assertions treat that node as the new
		/// bookmark, with its parent carrying the name.
		/// </summary>
		TreeNode Mark(DataChatExaminer.MessageRow message, string name)
		{
			program.Process.AddingBookMark(name, name + " description", program.Process.messages, program.Form.userMessages.gridMessages,
				message.key, "Alice", "Bob", message.text, message.time, program.Process.chatBase.GetIndexOfCurrentInBase);
			TreeNodeCollection roots = program.Form.bookMarkTreeView.Nodes;
			return roots[roots.Count - 1].Nodes[0];
		}

		[Fact]
		public void BookmarksGetTheirNodesAndContent()
		{
			TreeNode message = Mark(first, "message");
			Assert.Equal("message", message.Parent.Text);
			Assert.Equal("message description", message.Text);
			// The expected string shows the layout of a message bookmark's content: time, sender,
			// receiver, then the message text.
			Assert.Equal("01.01.2010  10:00:00 From:Alice To:Bob:    Hello Bob, how are you?", program.Process.getBookMark(message).Content);

			// An RTF bookmark keeps the passed fragment, here "how are you", as its content
			// instead of the formatted message line.
			program.Process.AddingRTFBookMark("how are you", "rtf", "rtf description", program.Process.messages,
				program.Process.chatBase.GetIndexOfCurrentInBase, "Alice", "Bob", first.time, first.text);
			TreeNode rtf = program.Form.bookMarkTreeView.Nodes[program.Form.bookMarkTreeView.Nodes.Count - 1].Nodes[0];
			Assert.Equal("how are you", program.Process.getBookMark(rtf).Content);

			BookmarkData journal = new BookmarkData();
			journal.Name = "journal";
			journal.Description = "journal description";
			journal.Content = "Login";
			// InfoType holds the integer value of JournalInformation. AddBookmark gets the object
			// itself, and getBookMark must return that very instance.
			journal.InfoType = (int)ChatExaminer.Loader.StoredInformationType.JournalInformation;
			program.Process.AddBookmark(journal);
			TreeNode entry = program.Form.bookMarkTreeView.Nodes[program.Form.bookMarkTreeView.Nodes.Count - 1].Nodes[0];
			Assert.Same(journal, program.Process.getBookMark(entry));

			// Showing a bookmark writes its stored content into messageTextBox.
			program.Process.ShowText(program.Process.messages, message);
			Assert.Equal(program.Process.getBookMark(message).Content, program.Form.messageTextBox.Text);

			// Deleting the child node removes its whole root node, so the root count drops by one
			// and the node no longer resolves to a bookmark.
			int count = program.Form.bookMarkTreeView.Nodes.Count;
			program.Process.DeleteNode(message);
			Assert.Equal(count - 1, program.Form.bookMarkTreeView.Nodes.Count);
			Assert.Null(program.Process.getBookMark(message));
			// the bookmark lists are shared by the process's windows: the report tests want
			// only bookmarks on messages
			program.Process.DeleteNode(rtf);
			program.Process.DeleteNode(entry);
		}

		[Fact]
		public void GoingToABookmarkSelectsItsMessage()
		{
			// a double-click on the tree with no node selected goes nowhere
			program.Form.bookMarkTreeView.SelectedNode = null;
			// OnDoubleClick is protected, so it is called through reflection. With SelectedNode
			// null it only has to return without throwing.
			typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(program.Form.bookMarkTreeView, new object[] { EventArgs.Empty });

			TreeNode one = Mark(first, "one");
			TreeNode two = Mark(second, "two");
			// Two bookmarks are used so that the second jump must really move the selection.
			// DoEvents lets queued UI work finish before GetCurrentKey is read.
			program.Process.GoToSelectedBase(one);
			Application.DoEvents();
			Assert.Equal(first.key, program.Process.messages.GetCurrentKey());
			program.Process.GoToSelectedBase(two);
			Application.DoEvents();
			Assert.Equal(second.key, program.Process.messages.GetCurrentKey());
		}

		[Fact]
		public void SelectedBookmarkIsSentToThePeer()
		{
			string received = null;
			// The server listens on the loopback address. Its default callback keeps only
			// ExternalBookMark packets and decodes their buffer as UTF-16 text.
			using (P2NServer peer = new P2NServer("127.0.0.1", 20000))
			{
				peer.ServerDefaultCallBack = delegate(P2NServer s, uint pid, P2BufferObject inobj, P2BufferObject outobj)
				{
					if (inobj.ObjectType == CallBackType.ExternalBookMark)
						received = Encoding.Unicode.GetString(inobj.ObjectBuffer);
				};
				Assert.True(peer.Start());
				// A second ProgramFixture is built only after the server has started. Its tree
				// holds just this one bookmark, so Nodes[0].Nodes[0] is that bookmark's node.
				using (ProgramFixture withPeer = new ProgramFixture())
				{
					Assert.True(withPeer.Open(Path.Combine(ChatLogLoadTests.Samples, "Miranda.log"), "Miranda"));
					DataChatExaminer.MessageRow hello = (DataChatExaminer.MessageRow)withPeer.Process.chatExaminer.Message.Select("text LIKE 'Hello Bob*'")[0];
					// a description long enough that the serializer's buffer outgrows what it holds
					string description = "to the peer " + new string('x', 5000);
					withPeer.Process.AddingBookMark("sent", description, withPeer.Process.messages, withPeer.Form.userMessages.gridMessages,
						hello.key, "Alice", "Bob", hello.text, hello.time, withPeer.Process.chatBase.GetIndexOfCurrentInBase);
					withPeer.Form.bookMarkTreeView.SelectedNode = withPeer.Form.bookMarkTreeView.Nodes[0].Nodes[0];
					// Once a bookmark node is selected, the menuP2Commander menu must be enabled
					// before menuSendBookmark is clicked.
					Assert.True(withPeer.Field<MenuItem>(withPeer.Form, "menuP2Commander").Enabled);

					MenuItem send = withPeer.Field<MenuItem>(withPeer.Form, "menuSendBookmark");
					send.PerformClick();
					Assert.Contains("<Name>sent</Name>", received);
					Assert.Contains("<Description>" + description + "</Description>", received);
					// An ordinal EndsWith on the closing tag checks that the XML arrived whole
					// after the 5000-character description.
					Assert.EndsWith("</TextBookmark>", received, StringComparison.Ordinal);
				}
			}
		}
	}
}
