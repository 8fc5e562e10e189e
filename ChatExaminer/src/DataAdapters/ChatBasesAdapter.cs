/*
 * Computes an MD5 fingerprint of the rows newly added to a DataChatExaminer dataset. GetMD5 copies
 * the added rows, accepts the changes on the source, and strips the copy by dropping relations,
 * constraints, several tables and some Contacts and Message columns. It then writes what remains
 * as XML without a schema and hashes those bytes into an uppercase hex string.
 */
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
		public static string GetMD5(ChatExaminer.Business.DataChatExaminer dsChatExaminer)
		{   
			string hash="";
			try
			{
				
				// GetChanges returns null when no rows are pending as added; the null copy then
				// throws below and the result is NO HASH.
				ChatExaminer.Business.DataChatExaminer addedRows =(ChatExaminer.Business.DataChatExaminer)dsChatExaminer.GetChanges(DataRowState.Added);
				// After this the source has no pending additions, so a second call on the same
				// dataset yields NO HASH unless new rows are added in between.
				dsChatExaminer.AcceptChanges();
				addedRows.EnforceConstraints = false;

				//Relations
				addedRows.Relations.Clear();

				// Constraints and relations are removed before the tables and columns they refer
				// to, because a DataSet refuses to remove a table or column that one still uses.
				addedRows.Chat.Constraints.Remove("ChatOwner");

				//Contacts

				addedRows.Contacts.Constraints.Clear();

				//ColumnWidth
				addedRows.ColumnWidth.Constraints.Remove("ChatColumnWidth");
				addedRows.Tables.Remove(addedRows.ColumnWidth);

				//Chat
				addedRows.Chat.Constraints.Remove("ColumnVisibleChat");

				//Journal
				addedRows.Tables["Journal"].Constraints.Remove("ChatJournal");
				
				//Images
				addedRows.Tables["Images"].Constraints.Remove("ChatImages");

				addedRows.Tables.Remove(addedRows.Chat);
				addedRows.Tables.Remove(addedRows.ColumnVisible);

				//Contacts.Key
				addedRows.Contacts.Columns.Remove(addedRows.Contacts.keyColumn);

				//Contacts.Export
				addedRows.Contacts.Columns.Remove(addedRows.Contacts.exportColumn);

				//Message
				addedRows.Message.Constraints.Remove("ContactMessage");
				//Contacts.Chat
				addedRows.Contacts.Columns.Remove(addedRows.Contacts.chatColumn);
				addedRows.Message.Constraints.Clear();


				addedRows.Contacts.Columns.Remove(addedRows.Contacts.messagesColumn);
				//Message.Key
				addedRows.Message.Columns.Remove(addedRows.Message.keyColumn);

				//Message.Export
				addedRows.Message.Columns.Remove(addedRows.Message.exportColumn);

				//Message.Chat
				addedRows.Message.Columns.Remove(addedRows.Message.chatColumn);

				addedRows.Tables.Remove(addedRows.Message);
				
				// Transform data to binary representation
				MemoryStream ms=new MemoryStream();
				// Only the data of the tables and columns left in the copy reach the hash.
				addedRows.WriteXml(ms,XmlWriteMode.IgnoreSchema);
				ms.Position=0;
				// Compute MD5 for input data
				MD5 md5 = MD5.Create();
				byte [] buffer = md5.ComputeHash(ms);
				string ss;
				for (int i=0; i<buffer.Length; i++)
				{
					// Base-16 conversion gives lowercase hex without a leading zero, so single
					// digits are padded; e.g. byte 10 gives a, then 0a, and 0A after ToUpper, for
					// 32 characters in all.
					ss=Convert.ToString(buffer[i],16);
					if (ss.Length==1) ss="0"+ss;
					hash=hash+ss;
				}
				hash=hash.ToUpper();				
			}
			catch(Exception Ex)
			{
				// Any failure is logged and reported as the fixed text NO HASH instead of a hash.
				hash="NO HASH";
				Log.Write(Ex, false);
			}
			return hash;
		}

	}
}
