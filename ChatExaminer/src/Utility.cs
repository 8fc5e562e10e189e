/*
 * Static helpers that turn a count of seconds from the 1970 base into a DateTime, hash a file's
 * contents into uppercase MD5 hex, and try other locations for a stored chat path that no longer
 * exists as saved, falling back to the stored path.
 */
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
    
		
		public static DateTime getDateTime(uint Time)
		{
			// E.g. 86400 gives midnight one day after the base; the result is marked neither UTC
			// nor local.
			return Utility.timeBase.AddSeconds(Time);
		}

		public static string GetMD5(string fileName)
		{   string hash="";
			// Same hex formatting as ChatBasesAdapter.GetMD5; a missing or unreadable file gives
			// NO HASH.
			try
				{using (FileStream file = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read))
				{
				MD5 md5 = MD5.Create();
				byte [] buffer = md5.ComputeHash(file);
				string ss;
				for (int i=0; i<buffer.Length; i++)
				{
					ss=Convert.ToString(buffer[i],16);
					if (ss.Length==1) ss="0"+ss;
					hash=hash+ss;
				}
				}
				hash=hash.ToUpper();				
			}
			catch
			{hash="NO HASH";}
			return hash;
		}

		public static string getAppropriativePath(ChatExaminer.Business.DataChatExaminer.ColumnVisibleRow chat)
		{	
			string oldPath=chat.path!=string.Empty?chat.path:null;
			try
			{
				if (oldPath==null) return null;

				// True when the path contains a backslash; only then may a step return the parent
				// folder of a missing path.
				bool noFile=-1!=oldPath.LastIndexOf(@"\");	
					
				DirectoryInfo info=new DirectoryInfo(oldPath);
				// DirectoryInfo.Exists is false for a file, so a path to a file can only match
				// through the parent check.
				if (info.Exists) return oldPath;
				if (info.Parent.Exists)  if (noFile)return info.Parent.FullName;

				string specialFolder=System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				string candidate=oldPath;
				// E.g. Program Files\App\Data becomes App\Data and is tried under this machine's
				// Program Files folder.
				candidate=candidate.Replace("Program Files\\","");
				bool candidateHasFolder=-1!=candidate.LastIndexOf(@"\");	
				candidate=specialFolder+"\\"+candidate;
				info=new DirectoryInfo(candidate);
				if (info.Exists) return candidate;
				if (info.Parent.Exists)if (noFile) if(candidateHasFolder)return info.Parent.FullName;
			
				specialFolder=System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				info=new DirectoryInfo(specialFolder);
				// Tries the stored path under the folder above My Documents, and next under the
				// folder above the common application data folder.
				candidate=info.Parent.FullName+"\\"+oldPath;
				info=new DirectoryInfo(candidate);
				if (info.Exists) return candidate;
				if (info.Parent.Exists) if (noFile)return info.Parent.FullName;

				specialFolder=System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				info=new DirectoryInfo(specialFolder);
				candidate=info.Parent.FullName+"\\"+oldPath;
				info=new DirectoryInfo(candidate);
				if (info.Exists) return candidate;
				if (info.Parent.Exists)if (noFile)return info.Parent.FullName;
			}
			catch
			{
			}
			
			// Reached when no candidate matched or a step threw, such as Parent being null at a
			// drive root; the stored path is returned unchanged.
			return oldPath;		
		}
	}
}
