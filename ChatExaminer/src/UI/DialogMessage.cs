/*
 * Fills the shared properties list with sender, recipient, time in the culture's general date/time
 * pattern, direction from the sent flag, and the text.
 */
using System;
using ChatExaminer.Business;

namespace ChatExaminer.UI
{
	/// <summary>
	/// The details of a message.
	/// </summary>
	public class DialogMessage : InfoForm
	{
		public DialogMessage(string from, string to, DataChatExaminer.MessageRow message)
		{
			Text = "Message Properties";
			AddField("From", from);
			AddField("To", to);
			AddField("Time", message.time.ToString("G"));
			AddField("Direction", message.sent ? "Sent" : "Received");
			AddField("Text", message.text);
		}
	}
}
