using System;
using ChatExaminer.Business;

namespace ChatExaminer.UI
{
	/// <summary>
	/// The details of a chat base and of its owner, if it has one.
	/// </summary>
	public class UserInfoAll : InfoForm
	{
		public UserInfoAll(DataChatExaminer.ContactsRow owner, DataChatExaminer.ChatRow chat, string typeName)
		{
			Text = "Chat Base Properties";
			AddField("Path", chat.name);
			AddField("Type", typeName);
			AddField("MD5", chat.md5);
			if (owner != null)
			{
				AddField("Owner UIN", owner.uin);
				AddField("Owner nick name", owner.nickName);
				AddField("Owner first name", owner.firstName);
				AddField("Owner last name", owner.lastName);
				AddField("Owner e-mail", owner.email);
				AddField("Owner age", owner.IsageNull() ? "" : owner.age.ToString());
				AddField("Owner gender", owner.gender);
			}
		}
	}
}
