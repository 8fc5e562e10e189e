using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using ChatExaminer.Business;

namespace ChatExaminer.DataAdapters
{
	public class ChatBasesAdapter
	{
		/// <summary>
		/// Hashes only the rows added since the last AcceptChanges, after removing the tables and
		/// columns that should not affect the hash.
		/// </summary>
		public static string GetMD5(ChatExaminer.Business.DataChatExaminer dsChatExaminer)
		{   
			string hash="";
			try
			{
				
				ChatExaminer.Business.DataChatExaminer _ds =(ChatExaminer.Business.DataChatExaminer)dsChatExaminer.GetChanges(DataRowState.Added);
				// Side effect: this commits all pending changes in the caller's dataset, so the
				// same rows are not hashed again.
				dsChatExaminer.AcceptChanges();
				_ds.EnforceConstraints = false;

				//Relations
				_ds.Relations.Clear();

				// Constraints and relations must be removed before their tables and columns,
				// because a referenced column or table cannot be removed.
				_ds.Chat.Constraints.Remove("ChatOwner");

				//Contacts

				_ds.Contacts.Constraints.Clear();

				//ColumnWidth
				_ds.ColumnWidth.Constraints.Remove("ChatColumnWidth");
				_ds.Tables.Remove(_ds.ColumnWidth);

				//Chat
				_ds.Chat.Constraints.Remove("ColumnVisibleChat");

				//Journal
				_ds.Tables["Journal"].Constraints.Remove("ChatJournal");
				
				//Images
				_ds.Tables["Images"].Constraints.Remove("ChatImages");

				_ds.Tables.Remove(_ds.Chat);
				_ds.Tables.Remove(_ds.ColumnVisible);

				//Contacts.Key
				_ds.Contacts.Columns.Remove(_ds.Contacts.keyColumn);

				//Contacts.Export
				_ds.Contacts.Columns.Remove(_ds.Contacts.exportColumn);

				//Message
				_ds.Message.Constraints.Remove("ContactMessage");
				//Contacts.Chat
				_ds.Contacts.Columns.Remove(_ds.Contacts.chatColumn);
				_ds.Message.Constraints.Clear();


				_ds.Contacts.Columns.Remove(_ds.Contacts.messagesColumn);
				//Message.Key
				_ds.Message.Columns.Remove(_ds.Message.keyColumn);

				//Message.Export
				_ds.Message.Columns.Remove(_ds.Message.exportColumn);

				//Message.Chat
				_ds.Message.Columns.Remove(_ds.Message.chatColumn);

				_ds.Tables.Remove(_ds.Message);
				
				// Transform data to binary representation
				MemoryStream ms=new MemoryStream();
				// The schema is left out, so only the remaining data determines the hash.
				_ds.WriteXml(ms,XmlWriteMode.IgnoreSchema);
				ms.Position=0;
				// Compute MD5 for input data
				MD5 md5 = MD5.Create();
				byte [] buffer = md5.ComputeHash(ms);
				string ss;
				for (int i=0; i<buffer.Length; i++)
				{
					ss=Convert.ToString(buffer[i],16);
					if (ss.Length==1) ss="0"+ss;
					hash=hash+ss;
				}
				hash=hash.ToUpper();				
			}
			catch(Exception Ex)
			{
				hash="NO HASH";
				Log.Write(Ex, false);
			}
			return hash;
		}

	}
}
