// Stand-in for the peer application's bookmark class P2Commander.P2Common.Bookmark.TextBookmark:
// what ChatExaminer sends to the peer, serialized with XmlSerializer.
using System;

namespace P2Commander.P2Common.Bookmark
{
	[Serializable]
	public class TextBookmark
	{
		public TextBookmark()
		{
		}

		public TextBookmark(string name, string description, string content, string source)
		{
			Name = name;
			Description = description;
			Content = content;
			Source = source;
		}

		public string Name { get; set; }
		public string Description { get; set; }
		public string Content { get; set; }
		public string Source { get; set; }
		public string ApplicationName { get; set; }
		public string ID { get; set; }
		public string InputParams { get; set; }
	}
}
