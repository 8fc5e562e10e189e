/*
 * Loads parser plugins from the Plugins folder under the startup path and turns what they report
 * into rows of a DataChatExaminer dataset. GetPluginsInfo writes one ColumnVisible row per parser,
 * and OpenChatBase, GetProgressMax and Parse later pick a parser by that index. Parse stores the
 * target dataset and a new Chat row in static fields before calling the parser. The parser reports
 * back through the static callbacks (owner, contacts, messages, journal entries, pictures), and
 * each one adds a row tied to that Chat row. UniParser unpacks the generic UniDataStruc records
 * that arrive through UniEvent, and all shared state is static.
 */
using System;

using ChatExaminer.Business;
using ChatExaminer.Loader;
using ChatExaminer.Cache;
using ChatExaminer.DataAdapters;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ChatExaminer.ServiceAgents
{
	/// <summary>
	/// Utility class for working with plugins 
	/// </summary>
	public class ServicePlugin
	{
        /// <summary>
        /// Plugin folder, set once in the static constructor and handed to Loader.Initialize.
        /// </summary>
        protected static string Path;
        /// <summary>
        /// Cache rooted at the startup path; UniEvent passes it to UniParser so picture bytes can
        /// be written into it.
        /// </summary>
        protected static CacheManager CacheMan;
		
		/// <summary>
		/// Loaded plugins
		/// </summary>
		protected static ArrayList Parsers;
		
		/// <summary>
		/// Dataset that Parse fills; every callback writes into it, so Parse has to set it before
		/// any callback arrives.
		/// </summary>
		protected static DataChatExaminer dsChatExaminer;

		/// <summary>
		/// Set by OpenChatBase and used by Parse as the name of the new Chat row.
		/// </summary>
		protected static string ChatBasePath;
		protected static int CurrentChatType;
		protected static int CurrentOwner;
		/// <summary>
		/// The Chat row created by Parse; the callbacks copy its key into the chat column of each
		/// row they add.
		/// </summary>
		protected static DataChatExaminer.ChatRow currentChatBaseRow;
		/// <summary>
		/// Counts the rows added by the callbacks during one Parse; zero afterwards means the base
		/// held nothing and is discarded.
		/// </summary>
		protected static int EntityCount;
		
		/// <summary>
		/// CallBack for UI
		/// </summary>
		public static ProgressEvent GuiProgress;
		/// <summary>
		/// Key of the Chat row being filled, or -1 after Parse drops an empty base; ContactEvent
		/// also filters existing contacts on it.
		/// </summary>
		protected static int NewChatBaseKey;

        //this delegates for loader
        public static ProgressEvent ParamToCallProgress = new ProgressEvent(Progress);
        /// <summary>
        /// Each callback is wrapped once in a static field, so the same delegate instances passed
        /// to Loader.Initialize stay referenced for the life of the process.
        /// </summary>
        public static ContactEvent  ParamToCallUserInfo = new ContactEvent(UserInfoEvent);
        public static ContactEvent ParamToCallContact =   new ContactEvent(ContactEvent);
        public static MessageEvent ParamToCallMessage =   new MessageEvent(MessageEvent);
        public static UniversalEvent ParamToCallUniversal = new UniversalEvent(UniEvent);

        public delegate void PictureEventDelegate(PictureInfoData picture);
        public static PictureEventDelegate PictureEventHolder=new PictureEventDelegate(PictureEvent);
        

        /// <summary>
        /// Runs once before the class is first used. Loader.Initialize gets the plugin path and the
        /// five callbacks first, and only then is Parsers filled from get_Parsers, so the parsers
        /// are in place before any other member runs.
        /// </summary>
        static ServicePlugin()
		{	
            Path = Application.StartupPath + "\\Plugins";
            CacheMan = new CacheManager(Application.StartupPath);

            Loader.Loader.Initialize(Path, ParamToCallProgress, ParamToCallUserInfo, ParamToCallContact, ParamToCallMessage, ParamToCallUniversal);
            Loader.Loader.get_Parsers(out Parsers);
        }

		/// <summary>
		/// Adds one ColumnVisible row per parser, holding its shown columns, name, path, folder
		/// flag and file extension. A parser that throws is logged and the loop moves on to the
		/// next one.
		/// </summary>
		public static void GetPluginsInfo(DataChatExaminer dsChatExaminer)
		{
            int chatType = 0;

            foreach (Parser parser in Parsers)
			{
				try
				{
					DataChatExaminer.ColumnVisibleRow row;
					Columns shownColumns = new Columns();

					parser.GetColumns(ref shownColumns);

					row=dsChatExaminer.ColumnVisible.NewColumnVisibleRow();
                    // Keys count up from 0 in Parsers order; the UI later passes such a key back
                    // as chatBaseType to index Parsers.
                    row.key = chatType; chatType++;
					// Columns reports each column as an int; any non-zero value means the column
					// is shown.
					row.nickName=(shownColumns.nickName!=0);
					row.email=(shownColumns.email!=0);
					row.firstName=(shownColumns.firstName!=0);
					row.lastName=(shownColumns.lastName!=0);
					row.age=(shownColumns.age!=0);
					row.gender=(shownColumns.gender!=0);
					row.richText=(shownColumns.richText!=0);
					row.utf8Text=(shownColumns.utf8Text!=0);
                    string chatbasePluginInfo = null;
                    parser.GetChatBaseType(ref chatbasePluginInfo);
                    // The base type string has the form "name;path". "A;B" gives name "A" and path
                    // "B", while a string with no ';' is all name with an empty path.
                    int indexOfSeparator = chatbasePluginInfo.IndexOf(';');
                    row.name = (indexOfSeparator != -1) ? chatbasePluginInfo.Substring(0, indexOfSeparator) : chatbasePluginInfo;
                    row.path = (indexOfSeparator != -1) ? chatbasePluginInfo.Substring(indexOfSeparator + 1, chatbasePluginInfo.Length - indexOfSeparator - 1) : String.Empty;
                    row.folderFlag = (shownColumns.folderFlag != 0);
                    row.fileExtension = (shownColumns.fileExtension);

                    dsChatExaminer.ColumnVisible.AddColumnVisibleRow(row);
				}
				catch(Exception ex)
				{
					Log.Write(ex, true);
				}
			}
            // remember the values just entered into the DataSet
            dsChatExaminer.AcceptChanges(); 
		}
		
		/// <summary>
		/// Hands the chosen parser the base path and returns true only when it reports a non-zero
		/// progress maximum. The path is also kept for the Chat row that Parse creates.
		/// chatBaseType has to be a valid index into Parsers.
		/// </summary>
		public static bool OpenChatBase( int chatBaseType,  string chatBasePath)
		{
			Parser parser=Parsers[chatBaseType] as Parser;
			ChatBasePath=chatBasePath;		 
			
			parser.Initialize(chatBasePath);

			return (0!=parser.GetProgressMax());
		}
		
		/// <summary>
		/// Asks the same parser again for its progress maximum, as already initialized by
		/// OpenChatBase.
		/// </summary>
		public static int GetProgressMax( int chatBaseType)
		{
			Parser parser=Parsers[chatBaseType] as Parser;
			return parser.GetProgressMax();
		}

		/// <summary>
		/// Chat base parser
		/// </summary>
		/// <param name="chatBaseType">Type of chat base</param>
		/// <param name="ds">Chat base dataset</param>
		/// <returns>New chat base key</returns>
		public static int Parse( int chatBaseType,  DataChatExaminer ds)
		{
            // The callbacks below read this static state, so it must be set before parser.Parse is
            // called.
            CurrentChatType = chatBaseType;
			Parser parser=Parsers[chatBaseType] as Parser;

            dsChatExaminer = ds;

            // The Chat row is added before parsing so its key exists when the first callback reads
            // currentChatBaseRow.key.
            currentChatBaseRow = dsChatExaminer.Chat.NewChatRow();			
			currentChatBaseRow.name=ChatBasePath;
			currentChatBaseRow.type=chatBaseType;
			currentChatBaseRow.export=0; // set when is to be exported

			currentChatBaseRow.columnWidth=0;
			dsChatExaminer.Chat.AddChatRow(currentChatBaseRow);
			// The key is read after AddChatRow, once the row is in the table. columnWidth is then
			// set to the same value, so the Chat row and its ColumnWidth row share one key.
			NewChatBaseKey = currentChatBaseRow.key;

			currentChatBaseRow.columnWidth = NewChatBaseKey;

            // The parser's column widths are copied into one ColumnWidth row keyed by the new chat
            // key.
            Columns shownColumns = new Columns();
            parser.GetColumns(ref shownColumns);

            DataChatExaminer.ColumnWidthRow row = dsChatExaminer.ColumnWidth.NewColumnWidthRow();			
			row.uin = shownColumns.uin;
			row.nickName = shownColumns.nickName;
			row.email = shownColumns.email;
			row.firstName = shownColumns.firstName;
			row.lastName = shownColumns.lastName;
			row.age = shownColumns.age;
			row.gender = shownColumns.gender;
			row.messages = shownColumns.messages;
			row.text = shownColumns.text;
			row.richText = shownColumns.richText;
			row.utf8Text = shownColumns.utf8Text;
			row.time = shownColumns.time;
			row.contactExport = shownColumns.contactExport;
			row.messagesExport = shownColumns.messageExport;
			row.key = currentChatBaseRow.columnWidth;

			dsChatExaminer.ColumnWidth.AddColumnWidthRow(row);		

			// Constraints stay off while the parser runs, so rows from the callbacks go in
			// unchecked; they are all checked together once parsing ends.
			dsChatExaminer.EnforceConstraints=false;
			EntityCount=0;
			parser.Parse();

			// EntityCount covers images, journal entries, new contacts and messages; the owner
			// record from UserInfoEvent is not counted.
			if(EntityCount>0)
			{ // count contant parsed
				// The MD5 is computed over the whole dataset after all rows are in.
				currentChatBaseRow.md5 = ChatBasesAdapter.GetMD5(dsChatExaminer);
			}
			else
			{
				// RejectChanges rolls the dataset back to the last AcceptChanges, removing the
				// Chat row, the ColumnWidth row and anything the callbacks added. The -1 tells the
				// caller that no base was kept.
				dsChatExaminer.RejectChanges(); // cleaning empty base
				NewChatBaseKey = -1; // mark for deleting empty base
			}

			try
			{
				// Turning constraints back on checks every row; if that throws, the error is
				// logged and the key is still returned.
				dsChatExaminer.EnforceConstraints=true;
			}
			catch (Exception ex)
			{
				Log.Write(ex, false);
				return NewChatBaseKey;
			}
			return NewChatBaseKey;
		}

        #region Unified plugin callbacks

        /// <summary>
        /// All unified requests passes here
        /// </summary>
        /// <param name="dataType">info type</param>
        /// <param name="Reserved">Reserved for future use</param>
        /// <param name="ArrPtr">array of parameters</param>
        /// <param name="count">element count</param>
        public static void UniEvent(int dataType, IntPtr Reserved, ref IntPtr ArrPtr, int count)
        {
            try
            {
                // dataType chooses which kind of record set is read; any other value is ignored.
                switch ((StoredInformationType)dataType)
                {
                    case StoredInformationType.JournalInformation:
                        JournalInfoData journalInfoData = new JournalInfoData();
                        UniParser.GetParameters(ref journalInfoData, Reserved, ref ArrPtr, count);
                        JournalEvent(
                            journalInfoData.time,
                            journalInfoData.caption,
                            journalInfoData.description);
                        break;

                    case StoredInformationType.PictureInformation:
                        PictureInfoData pictureInfoData = new PictureInfoData();
                        // The cache is handed over before reading, because UniParser writes
                        // picture bytes through it.
                        UniParser.CacheM = CacheMan;
                        UniParser.GetParameters(ref pictureInfoData, Reserved, ref ArrPtr, count);
                        PictureEvent(pictureInfoData);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so a bad record set is skipped and the
                // callback returns normally to the loader.
                Log.Write(e, false);
                return;
            }
        }

        //parse picture callback
        static void PictureEvent(PictureInfoData picture)
        {
            // Adds one Images row for the current Chat row, with export paths starting empty. Any
            // failure is logged and the picture is skipped.
            DataChatExaminer.ImagesRow newRow = null;
            try
            {
                newRow = dsChatExaminer.Images.NewImagesRow();
                newRow.description = picture.description;
                newRow.size = picture.fileSize;
                newRow.incoming = picture.isIncoming;
                newRow.fileName = picture.name;
                newRow.fullPath = picture.path;
                newRow.recipientUID = picture.recipientId;
                newRow.senderUID = picture.senderId;
                newRow.thumbnailPath = picture.thumbnailPath;
                newRow.time = picture.time;
                newRow.url = picture.url;
                newRow.chat = currentChatBaseRow.key;
                newRow.exportFilePath = "";
                newRow.exportThumbPath = "";
                dsChatExaminer.Images.AddImagesRow(newRow);
                EntityCount++;
                
            }
            catch (Exception e)
            {
                Log.Write(e, false);
            }
        }

        static void JournalEvent(DateTime Time, string caption, string description)
        {
            // Adds one Journal row linked to the current Chat row and counts it; any failure is
            // logged and the entry is skipped.
            DataChatExaminer.JournalRow newRow = null;
            try
            {
                newRow = dsChatExaminer.Journal.NewJournalRow();
                newRow.time = Time;
                newRow.caption = caption;
                newRow.description = description;
                newRow.chat = currentChatBaseRow.key;
                dsChatExaminer.Journal.AddJournalRow(newRow);
                EntityCount++;
            }
            catch (Exception e)
            {
                Log.Write(e, false);
            }
        }
        

        #endregion
        /// <summary>
        /// Passes loader progress on to GuiProgress with Curr capped at Max, so Max 100 with Curr
        /// 120 is reported as 100. GuiProgress is called without a null check, so it has to be set
        /// before loading starts.
        /// </summary>
        static void Progress(int Max, int Curr, IntPtr Description)
		{
			// GUI
            GuiProgress(Max, (Max >= Curr) ? Curr : Max, Description);
			//made this to protect from errors while curr bigger than max
		}		
		
		/// <summary>
		/// Adds the owner's contact row with chat 0 and records its key in the current Chat row's
		/// contact column. Gender byte 2 is Male, 1 is Female, and anything else is empty. This row
		/// is not added to EntityCount.
		/// </summary>
		static void UserInfoEvent(IntPtr UIN, IntPtr NickName, IntPtr Password, IntPtr FirstName, IntPtr LastName, IntPtr Email, Int32 Age, byte Gender, IntPtr allUIN, IntPtr allNickName)
		{
			DataChatExaminer.ContactsRow newRow = null;
			try
			{
				newRow = dsChatExaminer.Contacts.NewContactsRow();
				newRow.uin=Marshal.PtrToStringUni(UIN);
				newRow.nickName=Marshal.PtrToStringUni(NickName);
				newRow.chat=0;
				newRow.email=Marshal.PtrToStringUni(Email);
				newRow.firstName=Marshal.PtrToStringUni(FirstName);
				newRow.lastName=Marshal.PtrToStringUni(LastName);
				newRow.age=Age;
				newRow.allUin=Marshal.PtrToStringUni(allUIN);
				newRow.allNickName=Marshal.PtrToStringUni(allNickName);
				if (Gender == 2)
					newRow.gender="Male";
				else if (Gender == 1)
					newRow.gender="Female";
				else
					newRow.gender="";
				newRow.export=0;
				dsChatExaminer.Contacts.AddContactsRow(newRow);
				currentChatBaseRow.contact=newRow.key; 
			}
			catch (Exception e)
			{
				Log.Write(e, false);
			}
		}


		/// <summary>
		/// Adds a contact to the current base unless one with the same uin and NewChatBaseKey
		/// already exists, so a contact reported twice is stored once.
		/// </summary>
		static void ContactEvent(IntPtr UIN, IntPtr NickName, IntPtr Password, IntPtr FirstName, IntPtr LastName, IntPtr Email, Int32 Age, byte Gender, IntPtr allUIN, IntPtr allNickName)
		{
			DataChatExaminer.ContactsRow newRow = null;
			try
			{
				string uin = Marshal.PtrToStringUni(UIN);
				// Single quotes are doubled for the DataTable.Select expression, so a'b becomes
				// a''b; a null uin is filtered as an empty string.
				string filterUin = (uin ?? "").Replace("'", "''");
				if (dsChatExaminer.Contacts.Select("uin='"+filterUin+"' AND chat='"+NewChatBaseKey+"'").Length == 0)
				{
					newRow = dsChatExaminer.Contacts.NewContactsRow();
					newRow.uin= uin;
					newRow.nickName=Marshal.PtrToStringUni(NickName);
					newRow.chat = currentChatBaseRow.key;
					newRow.email=Marshal.PtrToStringUni(Email);
					newRow.firstName=Marshal.PtrToStringUni(FirstName);
					newRow.lastName=Marshal.PtrToStringUni(LastName);
					newRow.age=Age;
					if (Gender == 1)
						newRow.gender="Female";
					else if (Gender == 2)
						newRow.gender="Male";
					else
						newRow.gender="";
					newRow.export=0;
					dsChatExaminer.Contacts.AddContactsRow(newRow);
					EntityCount++;
				}
			}
			catch (Exception e)
			{
				Log.Write(e, false);
			}
		}

		/// <summary>
		/// Adds one Message row for the current base. Any non-zero Send marks the message as sent,
		/// and Time is cast to UInt32 and converted by Utility.getDateTime.
		/// </summary>
		static void MessageEvent(IntPtr UIN, sbyte Send, Int32 Time, IntPtr Text, IntPtr RichText, IntPtr Utf8Text, IntPtr Sender)
		{
			DataChatExaminer.MessageRow newRow = null;
			try
			{
				newRow = dsChatExaminer.Message.NewMessageRow();
				newRow.richText=Marshal.PtrToStringUni(RichText);
				newRow.text=Marshal.PtrToStringUni(Text);
				newRow.contact=Marshal.PtrToStringUni(UIN);
				newRow.chat = currentChatBaseRow.key;
                newRow.sent = Send != 0;

                // eliminated undocumented unicode characters and spurious nulls from text
                if (newRow.text.Length > 0)
                {
                    char lastCharacter = newRow.text[newRow.text.Length - 1];
                    if (lastCharacter == 1 || lastCharacter == 2)
                    {
                        newRow.text = newRow.text.Substring(0, newRow.text.Length - 1);
                    }
                }

                // With no plain text, the RTF is rendered through a RichTextBox to get it.
                // Otherwise the plain text replaces richText, so both columns hold the same
                // string.
                if ("" == newRow.text)
                {
                    RichTextBox rtb = new RichTextBox();
                    rtb.Rtf = newRow.richText;
                    newRow.text = rtb.Text;
                    rtb.Dispose();
                }
                else
                {
                    newRow.richText = newRow.text;
                }
				newRow.time = Utility.getDateTime((UInt32)Time);
				newRow.utf8Text=Marshal.PtrToStringUni(Utf8Text);
				newRow.sender=Marshal.PtrToStringUni(Sender);
				newRow.export = false;
				dsChatExaminer.Message.AddMessageRow(newRow);
				EntityCount++;
			}
			catch (Exception e)
			{
				Log.Write(e, false);
			}
		}

	}

    /// <summary>
    /// Unpacks arrays of UniDataStruc records, each an nDataSense code and a pData pointer, into
    /// journal or picture data.
    /// </summary>
    public class UniParser
    {
        /// <summary>
        /// Set by ServicePlugin.UniEvent before a picture is read; while it is null, picture bytes
        /// are not cached.
        /// </summary>
        public static CacheManager CacheM = null;

        public static void GetParameters(ref JournalInfoData retParam, IntPtr Reserved, ref IntPtr ArrPtr, int count)
        {
            // Fields start with empty strings and a fixed default time, so any value missing from
            // the array keeps its default.
            retParam.caption = ""; retParam.description = "";
            retParam.time = DateTime.Parse("1/01/1979 00:00:01"); // valid start


            IntPtr arg = ArrPtr;
            // Records lie back to back, with record i read at ArrPtr + i ×
            // Marshal.SizeOf(UniDataStruc). With count 0 nothing is read, and if a code appears
            // twice the later record wins.
            for (int i = 0; i < count; i++, arg = (IntPtr)((long)(arg) + Marshal.SizeOf(new UniDataStruc())))
            {
                UniDataStruc s = (UniDataStruc)Marshal.PtrToStructure(arg, typeof(UniDataStruc));

                switch ((DataSense_Journal)s.nDataSense)
                {
                    case DataSense_Journal.DS_J_Time:
                        // pData points to a 32-bit time value, read as unsigned and converted by
                        // Utility.getDateTime.
                        retParam.time = Utility.getDateTime((UInt32)Marshal.ReadInt32(s.pData));
                        break;
                    case DataSense_Journal.DS_J_Caption:
                        retParam.caption = Marshal.PtrToStringUni(s.pData);
                        break;
                    case DataSense_Journal.DS_J_Description:
                        retParam.description = Marshal.PtrToStringUni(s.pData);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills a picture from count UniDataStruc records laid out back to back at ArrPtr. The
        /// image bytes are written into the cache through CacheM under a new unique name with the
        /// picture's extension, so files left by an earlier run are never in the way; path and
        /// thumbnailPath then name the cached file.
        /// </summary>
        public static void GetParameters(ref PictureInfoData retParam, IntPtr Reserved, ref IntPtr ArrPtr, int count)
        {
            retParam.description = ""; retParam.name = ""; retParam.path = ""; retParam.url = "";
            retParam.recipientId = ""; retParam.senderId = ""; retParam.thumbnailPath = "";
            retParam.time = DateTime.Parse("1/01/1979 00:00:01");
            IntPtr data = IntPtr.Zero;
            int size = 0;

            IntPtr arg = ArrPtr;
            for (int i = 0; i < count; i++, arg = (IntPtr)((long)(arg) + Marshal.SizeOf(new UniDataStruc())))
            {
                UniDataStruc s = (UniDataStruc)Marshal.PtrToStructure(arg, typeof(UniDataStruc));
                switch ((DataSense_Picture)s.nDataSense)
                {
                    case DataSense_Picture.DS_P_Time:
                        retParam.time = Utility.getDateTime((UInt32)Marshal.ReadInt32(s.pData));
                        break;
                    case DataSense_Picture.DS_P_Incoming:
                        retParam.isIncoming = Marshal.ReadInt32(s.pData) != 0;
                        break;
                    case DataSense_Picture.DS_P_Sender:
                        retParam.senderId = Marshal.PtrToStringUni(s.pData);
                        break;
                    case DataSense_Picture.DS_P_Recipient:
                        retParam.recipientId = Marshal.PtrToStringUni(s.pData);
                        break;
                    case DataSense_Picture.DS_P_FileName:
                        retParam.name = Marshal.PtrToStringUni(s.pData);
                        break;
                    case DataSense_Picture.DS_P_Description:
                        retParam.description = Marshal.PtrToStringUni(s.pData);
                        break;
                    case DataSense_Picture.DS_P_Data:
                        data = s.pData;
                        break;
                    case DataSense_Picture.DS_P_Size:
                        size = Marshal.ReadInt32(s.pData);
                        break;
                    default:
                        break;
                }
            }

            retParam.fileSize = size;
            // Bytes are copied only when a data pointer, a positive size and a cache are all
            // present. Otherwise path and thumbnailPath stay empty, while fileSize still holds the
            // reported size.
            if (data != IntPtr.Zero && size > 0 && CacheM != null)
            {
                // The cache name is a new GUID in "N" form (32 hex digits, no hyphens) followed by
                // the extension of name, such as ".jpg" for "photo.jpg"; a name without an
                // extension adds none.
                byte[] bytes = new byte[size];
                Marshal.Copy(data, bytes, 0, size);
                // The cache joins its paths with '\\'; the file's own path is handed on.
                retParam.path = CacheM.AddFile(Guid.NewGuid().ToString("N") + Path.GetExtension(retParam.name), bytes, size)
                    .Replace('\\', Path.DirectorySeparatorChar);
                // The thumbnail points to the same cached file as the full picture.
                retParam.thumbnailPath = retParam.path;
            }
        }
    }
}
