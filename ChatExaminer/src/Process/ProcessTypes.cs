using System;
using System.Collections;

namespace ChatExaminer.Process
{
	// Told whether a chat base was loaded
	public delegate void LoadFinishEvent(bool success);
	public delegate void SelectChatBaseDelegate(int key);
	public delegate bool SelectNextFoundedDelegate();

	/// <summary>
	/// What Edit > Search looks in and how: the fields searched, case, whole word, the context,
	/// and the texts searched before.
	/// </summary>
	public class SearchProperties
	{
		public enum SearchPropertiesEnum
		{
			All,
			CurrentChatBase,
			CurrentContact,
			CurrentChat
		}

		public bool Uin;
		public bool NickName;
		public bool Email;
		public bool FirstName;
		public bool LastName;
		public bool Gender;
		public bool Text;
		public bool RtfText;
		public bool UtfText;
		public bool Time;
		public bool Case;
		public bool WholeWord;
		public bool NeedSearch;
		public bool CheckAll;
		public ArrayList History;
		public SearchPropertiesEnum SearchContext;
	}
}
