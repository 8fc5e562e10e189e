using System;
using System.Runtime.InteropServices;

namespace ChatExaminer.Loader
{
	// Callbacks the plugin loader makes while a parser reads a chat base
	public delegate void ProgressEvent(int Max, int Curr, IntPtr Description);
	public delegate void ContactEvent(IntPtr UIN, IntPtr NickName, IntPtr Password, IntPtr FirstName, IntPtr LastName, IntPtr Email, Int32 Age, byte Gender, IntPtr allUIN, IntPtr allNickName);
	public delegate void MessageEvent(IntPtr UIN, sbyte Send, Int32 Time, IntPtr Text, IntPtr RichText, IntPtr Utf8Text, IntPtr Sender);
	public delegate void UniversalEvent(int dataType, IntPtr Reserved, ref IntPtr ArrPtr, int count);
	public delegate void FinishEvent(int ErrCode, IntPtr Description);

	// Each callback reaches the loader as a pointer to a record holding the function pointer
	[StructLayout(LayoutKind.Sequential)]
	public struct ProgressDelegate
	{
		public ProgressEvent Progress;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct ContactDelegate
	{
		public ContactEvent Contact;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct MessageDelegate
	{
		public MessageEvent Message;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct UniversalDelegate
	{
		public UniversalEvent Universal;
	}

	/// <summary>
	/// One argument or result of Invoke: a function id or a pointer to its data.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Invokees
	{
		public Guid _iid;
		public IntPtr _data;
	}

	/// <summary>
	/// The function ids of one parser.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ParserMarshal
	{
		public Guid GetChatBaseType;
		public Guid Initialize;
		public Guid GetProgressMax;
		public Guid GetColumns;
		public Guid Parse;
	}

	/// <summary>
	/// Native layout of Columns: widths of the columns a parser fills (0 for none), whether a
	/// base is a folder, and the file extension of a base.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct ColumnsMarshal
	{
		public int uin;
		public int nickName;
		public int email;
		public int firstName;
		public int lastName;
		public int age;
		public int gender;
		public int messages;
		public int text;
		public int richText;
		public int utf8Text;
		public int time;
		public int contactExport;
		public int messageExport;
		public int folderFlag;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)] public string fileExtension;
	}

	/// <summary>
	/// One value of a universal record: what it means and a pointer to it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct UniDataStruc
	{
		public int nDataSense;
		public IntPtr pData;
	}

	/// <summary>
	/// What a universal record describes; also the InfoType of a bookmark made from it.
	/// </summary>
	public enum StoredInformationType
	{
		JournalInformation = 1,
		PictureInformation = 3
	}

	public enum DataSense_Journal
	{
		DS_J_Time = 0,
		DS_J_Caption = 1,
		DS_J_Description = 2
	}

	/// <summary>
	/// Values of a picture record; time and size point to an int32, incoming to an int32 that
	/// is 0 or 1, data to the image bytes, the others to UTF-16 strings.
	/// </summary>
	public enum DataSense_Picture
	{
		DS_P_Time = 0,
		DS_P_Incoming = 1,
		DS_P_Sender = 2,
		DS_P_Recipient = 3,
		DS_P_FileName = 4,
		DS_P_Description = 5,
		DS_P_Data = 6,
		DS_P_Size = 7
	}

	public struct JournalInfoData
	{
		public DateTime time;
		public string caption;
		public string description;
	}

	public struct PictureInfoData
	{
		public string description;
		public int fileSize;
		public bool isIncoming;
		public string name;
		public string path;
		public string recipientId;
		public string senderId;
		public string thumbnailPath;
		public DateTime time;
		public string url;
	}
}
