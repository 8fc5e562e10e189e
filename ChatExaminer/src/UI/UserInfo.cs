/*
 * Contact properties dialog that adds one field per contact column: identity, name, e-mail, age,
 * gender and message count.
 */
using System;
using ChatExaminer.Business;

namespace ChatExaminer.UI
{
	/// <summary>
	/// The details of a contact.
	/// </summary>
	public class UserInfo : InfoForm
	{
		public UserInfo(DataChatExaminer.ContactsRow contact)
		{
			Text = "Contact Properties";
			AddField("UIN", contact.uin);
			AddField("Nick name", contact.nickName);
			AddField("First name", contact.firstName);
			AddField("Last name", contact.lastName);
			AddField("E-mail", contact.email);
			// Null checks come first because a typed row throws when a null column is read. A
			// missing age shows blank and missing messages show 0.
			AddField("Age", contact.IsageNull() ? "" : contact.age.ToString());
			AddField("Gender", contact.gender);
			AddField("Messages", contact.IsmessagesNull() ? "0" : contact.messages.ToString());
		}
	}
}
