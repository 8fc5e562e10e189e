using System;

namespace ChatExaminer.Business
{
	/// <summary>
	/// Data of a single bookmark.
	/// </summary>
	public class BookmarkData
	{
		/// <summary>
		/// Zero means no chat base is linked until one is set.
		/// </summary>
		private int chatbasekey = 0;
		private string guid = "";
		private string name = "";
		private string description = "";
		private string content = "";
		/// <summary>
		/// -1 marks a bookmark whose message type has not been set.
		/// </summary>
		private int infotype = -1;

		/// <summary>
		/// Construct the bookmark data
		/// </summary>
		public BookmarkData()
		{
			// Each instance gets a fresh identity; two bookmarks with equal content are still
			// distinct.
			this.guid = System.Guid.NewGuid().ToString();
		}

		public override bool Equals(object obj)
		{
			BookmarkData other = obj as BookmarkData;
			// Equality rests only on the GUID, so edits to name or content never change it.
			return other != null && this.guid.Equals(other.GUID);
		}

		public override int GetHashCode()
		{
			// Matches Equals; since guid is never reassigned, the hash stays stable in hashed
			// collections.
			return this.guid.GetHashCode();
		}

		#region Property

		/// <summary>
		/// Get the unique object identifier
		/// </summary>
		public string GUID
		{
			get { return this.guid; }
		}


		/// <summary>
		/// Gets or sets Content of this Bookmark.
		/// </summary>
		public string Content	
		{
			get	{ return this.content; }		
			set	{ this.content = value; }		
		}

		/// <summary>
		/// Gets or sets ChatBase key linked to this Bookmark.
		/// </summary>
		public int ChatBaseKey	
		{
			get	{ return this.chatbasekey; }		
			set	{ this.chatbasekey = value; }		
		}

		/// <summary>
		/// Gets or sets name of this Bookmark.
		/// </summary>
		public string Name	
		{
			get	{ return this.name; }		
			set	{ this.name = value; }		
		}

		/// <summary>
		/// Gets or sets description of this Bookmark.
		/// </summary>
		public string Description	
		{
			get	{ return this.description; }		
			set	{ this.description = value; }		
		}

		/// <summary>
		/// Gets or sets the message type of this Bookmark.
		/// </summary>
		public int InfoType
		{
			get { return this.infotype; }
			set { this.infotype = value; }
		}
		#endregion

	}
}
