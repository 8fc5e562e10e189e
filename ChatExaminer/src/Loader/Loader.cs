/*
 * Connects the program to the native plugin loader. Loader.Initialize wraps the managed event
 * handlers in static holders, passes them to native code and keeps the identifier that get_Parsers
 * then sends to list the available parsers. Each Parser returned holds the function identifiers of
 * one plugin, and each of its methods puts one of them in the first Invokees record, with
 * arguments in later records. Initialize must run before get_Parsers, and Deinitialize ends the
 * session.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ChatExaminer.Loader
{
	/// <summary>
	/// Managed copy of the ColumnsMarshal block a parser reports, filled field by field in
	/// Parser.GetColumns; fileExtension is marshalled as an inline string of at most 8 characters.
	/// </summary>
	public class Columns
	{
		[MarshalAs(UnmanagedType.U4)] public int uin = 0;
		[MarshalAs(UnmanagedType.U4)] public int nickName = 0;
		[MarshalAs(UnmanagedType.U4)] public int email = 0;
		[MarshalAs(UnmanagedType.U4)] public int firstName = 0;
		[MarshalAs(UnmanagedType.U4)] public int lastName = 0;
		[MarshalAs(UnmanagedType.U4)] public int age = 0;
		[MarshalAs(UnmanagedType.U4)] public int gender = 0;
		[MarshalAs(UnmanagedType.U4)] public int messages = 0;
		[MarshalAs(UnmanagedType.U4)] public int text = 0;
		[MarshalAs(UnmanagedType.U4)] public int richText = 0;
		[MarshalAs(UnmanagedType.U4)] public int utf8Text = 0;
		[MarshalAs(UnmanagedType.U4)] public int time = 0;
		[MarshalAs(UnmanagedType.U4)] public int contactExport = 0;
		[MarshalAs(UnmanagedType.U4)] public int messageExport = 0;
		[MarshalAs(UnmanagedType.U4)] public int folderFlag = 0;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)] public string fileExtension = string.Empty;
	}

	/// <summary>
	/// This class parses the databases for contacts and messages.
	/// </summary>
	public class Parser
	{
		/// <summary>
		/// Identifiers read from the plugin; every method below sends one of them as the _iid of
		/// the first input record.
		/// </summary>
		private ParserMarshal ParserFunctions;

		/// <summary>
		/// Construct the Parser
		/// </summary>
		/// <param name="pm">function identifiers of the plugin parser</param>
		internal Parser(ParserMarshal pm)
		{
			this.ParserFunctions = pm;
		}

		/// <summary>
		/// Get the chatBaseType at the selected directory
		/// </summary>
		/// <param name="chatBaseType">out back the chatBaseType</param>
		public void GetChatBaseType(ref string chatBaseType)
		{
			Invokees[] input = new Invokees[1];
			input[0]._iid = this.ParserFunctions.GetChatBaseType;

			Invokees[] output = null;
			Invoker.Invoke(input, ref output);

			// this is where we get the db type
			IntPtr iType = output[0]._data;
			// The first output record's _data points to a native UTF-16 string, copied here into
			// the managed result.
			chatBaseType = Marshal.PtrToStringUni(iType);
		}

		/// <summary>
		/// Initialize the Parser according to the data base path
		/// </summary>
		/// <param name="chatBasePath">The ChatBase selected</param>
		public void Initialize(string chatBasePath)
		{
			Invokees[] input = new Invokees[2];
			input[0]._iid = this.ParserFunctions.Initialize;
			// The second record carries only the argument: a CoTaskMem copy of the path in UTF-16,
			// its _iid left at the default.
			input[1]._data = Marshal.StringToCoTaskMemUni(chatBasePath);

			Invokees[] output = null;
			Invoker.Invoke(input, ref output);
		}

		public int GetProgressMax()
		{
			Invokees[] input = new Invokees[1];
			input[0]._iid = this.ParserFunctions.GetProgressMax;

			Invokees[] output = null;
			// The native return code of the call is passed back as the progress maximum.
			return Invoker.Invoke(input, ref output);
		}

		public void GetColumns(ref Columns columns)
		{
			Invokees[] input = new Invokees[1];
			input[0]._iid = this.ParserFunctions.GetColumns;

			Invokees[] output = null;
			Invoker.Invoke(input, ref output);

			// this is where we get the columns
			IntPtr marshal = output[0]._data;
			// _data points to a native ColumnsMarshal layout; its values are copied into the
			// caller's object, so columns must not be null.
			ColumnsMarshal columnsMarshal = (ColumnsMarshal)Marshal.PtrToStructure(marshal, typeof(ColumnsMarshal));
			columns.uin = columnsMarshal.uin;
			columns.nickName = columnsMarshal.nickName;
			columns.email = columnsMarshal.email;
			columns.firstName = columnsMarshal.firstName;
			columns.lastName = columnsMarshal.lastName;
			columns.age = columnsMarshal.age;
			columns.gender = columnsMarshal.gender;
			columns.messages = columnsMarshal.messages;
			columns.text = columnsMarshal.text;
			columns.richText = columnsMarshal.richText;
			columns.utf8Text = columnsMarshal.utf8Text;
			columns.time = columnsMarshal.time;
			columns.contactExport = columnsMarshal.contactExport;
			columns.messageExport = columnsMarshal.messageExport;
			columns.folderFlag = columnsMarshal.folderFlag;
			columns.fileExtension = columnsMarshal.fileExtension;
		}

		public void Parse()
		{
			Invokees[] input = new Invokees[1];
			input[0]._iid = this.ParserFunctions.Parse;

			Invokees[] output = null;
			Invoker.Invoke(input, ref output);
		}
	}

	/// <summary>
	/// Static class, provides all the methods used to communicate with the
	/// plugins.
	/// </summary>
	public class Loader
	{
		/// <summary>
		/// Taken from the first record Initialize returns; it stays at the default Guid if the
		/// native side returned nothing.
		/// </summary>
		private static Guid _get_parsers;
		/// <summary>
		/// Held in static fields, so the event delegates they wrap stay referenced for as long as
		/// native code may call them back.
		/// </summary>
		private static ProgressDelegate Progress;
		private static ContactDelegate UserInfo;
		private static ContactDelegate Contact;
		private static MessageDelegate Message;
		private static UniversalDelegate Universal;

		/// <summary>
		/// Private constructor so no instances can be created.
		/// </summary>
		private Loader()
		{
		}
		

		public static int Initialize(string pluginPath, ProgressEvent progress, ContactEvent userInfo, ContactEvent contact, 
										MessageEvent message, UniversalEvent universal)
		{
			// Each holder is assigned through a static field, then passed by ref to the native
			// side.
			Progress.Progress = progress;
			UserInfo.Contact = userInfo;
			Contact.Contact = contact;
			Message.Message = message;
			Universal.Universal = universal;

			int ierr;	
			Invokees[]output = null;
			ierr = Invoker.Initialize(pluginPath, Progress, UserInfo, Contact, Message, Universal, out output);
			if (output != null)
			{
				// Only the first record's identifier is used; it names the function that lists
				// parsers.
				_get_parsers = output[0]._iid;
			}
			return ierr;
		}

		public static int get_Parsers(out ArrayList aParsers)
		{
			int ierr = -1;
			aParsers = new ArrayList();
			Invokees [] input = new Invokees[1];
			input[0]._iid = _get_parsers;

			Invokees[]output = null;
			ierr = Invoker.Invoke(input, ref output);

			try
			{
				// Each record's _data points to one ParserMarshal, which becomes one Parser; if
				// output is null the exception is swallowed and an empty list is returned with the
				// Invoke code.
				for (int i = 0; i < output.Length; i++)
				{
					IntPtr marshal = output[i]._data;
					ParserMarshal parserMarshal = (ParserMarshal)Marshal.PtrToStructure(marshal, typeof(ParserMarshal));
					aParsers.Add(new Parser(parserMarshal));
				}
			}
			catch
			{
			}
			return ierr;
		}

		public static void Deinitialize()
		{
			try
			{
				// Any exception from the native call is swallowed, so shutdown carries on.
				Invoker.Deinitialize();
			}
			catch
			{
			}
		}
	}
}
