/*
 * Holds the user's column-width settings. Preferences keeps one hashtable for the contact list
 * grid and one for the messages grid, and the two width classes give a default width for each
 * named column.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace ChatExaminer.Business
{
	[Serializable]
	public class Preferences
	{
		public Hashtable ContactListColumnWidths = new Hashtable();
		public Hashtable MessagesColumnWidths = new Hashtable();
	}


	[Serializable]
	public class ContactListColumnWidths
	{
		public int Uin = 70;
		public int NickName = 75;
		public int Messages = 30;
		public int Email = 128;
		public int FirstName = 65;
		public int LastName = 65;
		public int Age = 30;
		public int Gender = 50;
	}

	[Serializable]
	public class MessagesColumnWidths
	{
		public int Time = 130;
		public int Sent = 35;
		public int Text = 145;
		public int RichText = 150;
		public int Utf8Text = 33;
	}
}
