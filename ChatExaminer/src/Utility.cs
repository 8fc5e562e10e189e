using System;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
using ChatExaminer.Business;

namespace ChatExaminer
{
	public class Utility
	{
		static DateTime timeBase = new DateTime(1970, 1, 1, 0, 0, 0, 0);
    
		
		/// <summary>
		/// Treats Time as seconds since 1970-01-01. For example, 86400 becomes 1970-01-02.
		/// </summary>
		public static DateTime getDateTime(uint Time)
		{
			return Utility.timeBase.AddSeconds((double)Time);
		}

		/// <summary>
		/// Returns the MD5 as 32 uppercase hex digits, or "NO HASH" if the file cannot be opened or
		/// read.
		/// </summary>
		public static string GetMD5(string fileName)
		{   string hash="";
			try
				{using (FileStream file = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read))
				{
				MD5 md5 = MD5.Create();
				byte [] buffer = md5.ComputeHash(file);
				string ss;
				for (int i=0; i<buffer.Length; i++)
				{
					ss=Convert.ToString(buffer[i],16);
					// Pads to two digits so every byte gives exactly two characters; for example,
					// 0x0A becomes "0A".
					if (ss.Length==1) ss="0"+ss;
					hash=hash+ss;
				}
				}
				hash=hash.ToUpper();				
			}
			catch(Exception Ex)
			{hash="NO HASH";}
			return hash;
		}

		/// <summary>
		/// Tries the stored path as it is, then under the current Program Files folder, then under
		/// the parent of My Documents, then under the parent of CommonApplicationData. Falls back
		/// to the stored path.
		/// </summary>
		public static string getAppropriativePath(ChatExaminer.Business.DataChatExaminer.ColumnVisibleRow chat)
		{	
			string oldPath=chat.path!=string.Empty?chat.path:null;
			try
			{
				if (oldPath==null) return null;

				// When the path has a backslash, a missing leaf whose parent exists resolves to
				// that parent folder.
				bool noFile=(-1!=oldPath.LastIndexOf(@"\"))?true:false;	
					
				DirectoryInfo _info=new DirectoryInfo(oldPath);
				if (_info.Exists) return oldPath;
				// If Parent is null (for example, for a drive root), the exception is caught and
				// the original path is returned.
				if (_info.Parent.Exists)  if (noFile)return _info.Parent.FullName;

				string __x=System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				string _x=oldPath;
				_x=_x.Replace("Program Files\\","");
				bool _y=(-1!=_x.LastIndexOf(@"\"))?true:false;	
				_x=__x+"\\"+_x;
				_info=new DirectoryInfo(_x);
				if (_info.Exists) return _x;
				if (_info.Parent.Exists)if (noFile) if(_y)return _info.Parent.FullName;
			
				__x=System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				_info=new DirectoryInfo(__x);
				_x=_info.Parent.FullName+"\\"+oldPath;
				_info=new DirectoryInfo(_x);
				if (_info.Exists) return _x;
				if (_info.Parent.Exists) if (noFile)return _info.Parent.FullName;

				__x=System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				_info=new DirectoryInfo(__x);
				_x=_info.Parent.FullName+"\\"+oldPath;
				_info=new DirectoryInfo(_x);
				if (_info.Exists) return _x;
				if (_info.Parent.Exists)if (noFile)return _info.Parent.FullName;
			}
			catch
			{
			}
			
			return oldPath;		
		}
	}
}
