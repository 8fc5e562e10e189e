/*
 * Tests the plugin loaders directly on the sample logs, without a form. NewDataSet registers the
 * plugins' types in a fresh DataChatExaminer. Load opens a path for a type, returns -1 when the
 * progress maximum is 0, and otherwise parses into the data set and returns the new chat key. The
 * tests compare the tables from the single-file sample (type 0) and the folder sample (type 1)
 * with their known content. They also check the MD5 column and the cache folder, and feed non-log
 * files, an owner-only log and a log with trailing control characters.
 */
using System;
using System.IO;
using System.Linq;
using ChatExaminer.Business;
using ChatExaminer.Cache;
using ChatExaminer.ServiceAgents;
using Xunit;

namespace ChatExaminer.Tests
{
	/// <summary>
	/// Loads chat logs through ServicePlugin and the Ldr stand-in as MainProcess does.
	/// </summary>
	public class ChatLogLoadTests
	{
		/// <summary>
		/// Walks five levels up from the test binaries' folder to examples/ChatLogs. Other test
		/// classes use this path too, so moving the output folder means changing the number of
		/// "..".
		/// </summary>
		public static readonly string Samples = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
			"..", "..", "..", "..", "..", "examples", "ChatLogs"));

		static DataChatExaminer NewDataSet()
		{
			DataChatExaminer ds = new DataChatExaminer();
			// GuiProgress gets an empty delegate so progress reports go nowhere. GetPluginsInfo
			// then adds one ColumnVisible row per plugin type, two here.
			ServicePlugin.GuiProgress = delegate { };
			ServicePlugin.GetPluginsInfo(ds);
			return ds;
		}

		static int Load(DataChatExaminer ds, int type, string path)
		{
			ServicePlugin.OpenChatBase(type, path);
			// A maximum of 0 means the path was rejected for this type, so Parse is never called
			// for it. Parse itself can also return -1, as the owner-only test shows.
			if (ServicePlugin.GetProgressMax(type) == 0)
				return -1;
			return ServicePlugin.Parse(type, ds);
		}

		[Fact]
		public void PluginsReportTheirTypes()
		{
			DataChatExaminer ds = NewDataSet();
			// Index 0 is the single-file type with *.log files and nicknames, and index 1 is the
			// folder type. Load and OpenChatBase take these same indexes.
			Assert.Equal(2, ds.ColumnVisible.Count);
			Assert.Equal("Miranda", ds.ColumnVisible[0].name);
			Assert.False(ds.ColumnVisible[0].folderFlag);
			Assert.Equal("*.log", ds.ColumnVisible[0].fileExtension);
			Assert.True(ds.ColumnVisible[0].nickName);
			Assert.False(ds.ColumnVisible[0].utf8Text);
			Assert.Equal("Skype", ds.ColumnVisible[1].name);
			Assert.True(ds.ColumnVisible[1].folderFlag);
		}

		[Fact]
		public void MirandaSampleLoadsOwnerContactsMessagesJournalAndPictures()
		{
			DataChatExaminer ds = NewDataSet();
			int key = Load(ds, 0, Path.Combine(Samples, "Miranda.log"));
			Assert.NotEqual(-1, key);
			DataChatExaminer.ChatRow chat = ds.Chat.FindBykey(key);
			Assert.Equal(0, chat.type);

			// The owner row is reached through chat.contact and carries chat 0. The base's other
			// contacts carry the chat key, which is why the owner is absent from the filtered list
			// below.
			DataChatExaminer.ContactsRow owner = ds.Contacts.FindBykey(chat.contact);
			Assert.Equal("1001", owner.uin);
			Assert.Equal(0, owner.chat);
			Assert.Equal("Female", owner.gender);

			DataChatExaminer.ContactsRow[] contacts = ds.Contacts.Rows.Cast<DataChatExaminer.ContactsRow>().Where(c => c.chat == key).ToArray();
			Assert.Equal(new[] { "2002", "3003", "4004" }, contacts.Select(c => c.uin));
			Assert.Equal("Male", contacts[0].gender);
			Assert.Equal("", contacts[2].gender);
			// messages holds a per-contact count: the first contact has two of the sample's five
			// messages.
			Assert.Equal(2, contacts[0].messages);

			DataChatExaminer.MessageRow[] messages = ds.Message.Rows.Cast<DataChatExaminer.MessageRow>().Where(m => m.chat == key).ToArray();
			Assert.Equal(5, messages.Length);
			Assert.True(messages[0].sent);
			Assert.False(messages[1].sent);
			Assert.Equal(new DateTime(2010, 1, 1, 10, 0, 0), messages[0].time);
			// Multi-line text keeps its newline. The third message keeps its RTF source in
			// richText next to the plain text, which has spaces around it that Trim removes.
			Assert.Equal("Fine, thanks!\nAnd you?", messages[1].text);
			Assert.Equal("Meeting at noon", messages[2].text.Trim());
			Assert.StartsWith("{\\rtf", messages[2].richText);

			DataChatExaminer.JournalRow[] journal = ds.Journal.Rows.Cast<DataChatExaminer.JournalRow>().Where(j => j.chat == key).ToArray();
			Assert.Equal(new[] { "Login", "Status" }, journal.Select(j => j.caption));
			Assert.Equal("Alice signed in", journal[0].description);
			Assert.Equal(new DateTime(2010, 1, 1, 10, 0, 0), journal[0].time);

			DataChatExaminer.ImagesRow[] images = ds.Images.Rows.Cast<DataChatExaminer.ImagesRow>().Where(i => i.chat == key).ToArray();
			Assert.Equal(2, images.Length);
			Assert.Equal("picture1.png", images[0].fileName);
			Assert.False(images[0].incoming);
			Assert.True(images[1].incoming);
			Assert.Equal("3003", images[1].senderUID);
			Assert.True(File.Exists(images[0].fullPath));
			// Pictures are written out to fullPath. The bytes must match the sample picture, and
			// size must equal the written file's length.
			Assert.Equal(File.ReadAllBytes(Path.Combine(Samples, "picture1.png")), File.ReadAllBytes(images[0].fullPath));
			Assert.Equal(images[0].size, new FileInfo(images[0].fullPath).Length);

			// 32 characters is the length of an MD5 hash written as hex.
			Assert.Equal(32, chat.md5.Length);
		}

		[Fact]
		public void SkypeFolderWithTwoLogsLoadsAsOneBase()
		{
			DataChatExaminer ds = NewDataSet();
			int key = Load(ds, 1, Path.Combine(Samples, "Skype"));
			Assert.NotEqual(-1, key);
			// The folder's two logs give a single chat row, one contact per log, three messages
			// and one journal entry.
			Assert.Single(ds.Chat);
			Assert.Equal(new[] { "live:frank", "live:grace" }, ds.Contacts.Rows.Cast<DataChatExaminer.ContactsRow>().Where(c => c.chat == key).Select(c => c.uin));
			Assert.Equal(3, ds.Message.Count);
			Assert.Single(ds.Journal);
			// one owner row for the base
			Assert.Single(ds.Contacts.Rows.Cast<DataChatExaminer.ContactsRow>().Where(c => c.chat == 0));

			// the hash of a base depends on its content only
			string md5 = ds.Chat.FindBykey(key).md5;
			Assert.Equal(32, md5.Length);
			// A fresh data set loads the base again, yet the hash must match, so it depends on the
			// base's content alone.
			DataChatExaminer again = NewDataSet();
			int key2 = Load(again, 1, Path.Combine(Samples, "Skype"));
			Assert.Equal(md5, again.Chat.FindBykey(key2).md5);
		}

		[Fact]
		public void TrailingControlCodesAreCutAndAHeldFileIsHashed()
		{
			string log = Path.Combine(Path.GetTempPath(), "control-codes.log");
			// The two messages end in U+0001 and U+0002, and the parser must cut these from the
			// text.
			File.WriteAllText(log, "#CHATLOG Miranda\nowner\t1\tMe\t\t\t\t0\t0\ncontact\t2\tYou\t\t\t\t0\t0\n"
				+ "message\t2\t0\t1262340000\tHi\u0001\nmessage\t2\t1\t1262340060\tOk\u0002\n");
			DataChatExaminer ds = NewDataSet();
			// a viewer holds the log open for reading
			using (new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// Loading and hashing must both succeed while another reader holds the file with
				// FileShare.Read.
				Load(ds, 0, log);
				Assert.Equal(32, Utility.GetMD5(log).Length);
			}
			Assert.Equal(new[] { "Hi", "Ok" }, ds.Message.Rows.Cast<DataChatExaminer.MessageRow>().Select(m => m.text));
		}

		[Fact]
		public void CacheKeepsItsFilesInItsFolderAlsoAfterClearing()
		{
			// A GUID-named root keeps this test's cache apart, and its files go under the Cache
			// subfolder.
			string root = Path.Combine(Path.GetTempPath(), "ce-cache-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			CacheManager cache = new CacheManager();
			cache.Root = root;
			string first = cache.AddFile("a.png", new byte[] { 1, 2, 3 }, 3);
			// Replace turns backslashes into the platform separator, so the comparison holds where
			// the separator is '/'.
			Assert.Equal(Path.Combine(root, "Cache", "a.png"), first.Replace('\\', Path.DirectorySeparatorChar));
			cache.ClearCache();
			Assert.False(File.Exists(first));
			// After ClearCache the folder still takes new files: clearing removes the files but
			// leaves the folder usable.
			Assert.True(File.Exists(cache.AddFile("b.png", new byte[] { 4 }, 1)));
		}

		[Fact]
		public void WhatIsNoChatLogGivesNothingAndAnOwnerOnlyLogIsRolledBack()
		{
			DataChatExaminer ds = NewDataSet();
			// Each rejection shows as a progress maximum of 0, which Load turns into -1.
			ServicePlugin.OpenChatBase(0, Path.Combine(Samples, "Skype", "readme.txt"));
			Assert.Equal(0, ServicePlugin.GetProgressMax(0));
			// a Skype log is no Miranda base, and a file is no Skype base
			ServicePlugin.OpenChatBase(0, Path.Combine(Samples, "Skype", "frank.log"));
			Assert.Equal(0, ServicePlugin.GetProgressMax(0));
			ServicePlugin.OpenChatBase(1, Path.Combine(Samples, "Miranda.log"));
			Assert.Equal(0, ServicePlugin.GetProgressMax(1));

			string ownerOnly = Path.Combine(Path.GetTempPath(), "owner-only.log");
			File.WriteAllText(ownerOnly, "#CHATLOG Miranda\nowner\t1\tMe\t\t\t\t0\t0\n");
			// A log with only an owner line gives a maximum of 1, so parsing starts. Parse must
			// then return -1 and leave Chat, Contacts and ColumnWidth empty.
			ServicePlugin.OpenChatBase(0, ownerOnly);
			Assert.Equal(1, ServicePlugin.GetProgressMax(0));
			Assert.Equal(-1, ServicePlugin.Parse(0, ds));
			Assert.Empty(ds.Chat);
			Assert.Empty(ds.Contacts);
			Assert.Empty(ds.ColumnWidth);
		}
	}
}
