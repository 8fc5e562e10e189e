/*
 * Keeps a folder named by CacheDirName under a given root directory and writes files into it,
 * giving each one a unique name. Initialize, called by the constructor or the Root setter, must
 * succeed before the other methods do anything; until then they return false, an empty string or
 * nothing. AddFile writes either a byte buffer or a copy of an existing file and records the
 * chosen path in existentNames, so a later addition with the same name gets a numbered variant.
 * ClearCache empties the folder and the record, and UnInitializeCache also returns the manager to
 * its uninitialized state.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace ChatExaminer.Cache
{
	public class CacheManager
	{
		/// <summary>
		/// Highest number tried when making a name unique, so at most 999 numbered variants of one
		/// name can be made.
		/// </summary>
		private const int MaxCounterValue = 999;
		public string CacheDirName = "Cache";
		private System.IO.DirectoryInfo rootDi = null;
		private string root = "";
		private bool initialized = false;
		/// <summary>
		/// Lower-cased full paths of the files this manager has written; uniqueness checks look
		/// only at this list, not at the disk.
		/// </summary>
		private ArrayList existentNames = new ArrayList();

		public CacheManager()
		{
		}

		public CacheManager(string Root)
		{
			Initialize(Root);
		}

		public string Root
		{
			get
			{
				return (this.root);
			}
			set
			{
				// Initialize sets root to Root\Cache, the folder that later paths are built under.
				Initialize(value);
				if (this.initialized)
				{
					this.root = value + '\\' + this.CacheDirName;
				}
			}
		}

		public bool Initialized
		{
			get
			{
				return(this.initialized);
			}
		}

		public bool Initialize(string Root)
		{
			bool rs = false;
			try
			{
				DirectoryInfo di = new DirectoryInfo(Root);
				if (di.Exists)
				{
					// CreateSubdirectory does nothing if the folder already exists, so an existing
					// cache folder and its files are kept.
					di.CreateSubdirectory(this.CacheDirName);
					this.root = Root + '\\' + this.CacheDirName;
					this.rootDi = new DirectoryInfo(this.root);
					this.initialized = true;
					rs = true;
				}
				else // root directory does not exist
				{
					this.root = "";
					this.initialized = false;
					rs = false;
				}
			}
			catch(Exception ex)
			{
			}
			// Exceptions from an invalid or inaccessible path are swallowed and reported as false.
			return rs;
		}

		public bool CreateSubDir(string SubDir)
		{
			if(!this.initialized){
				return false;
			}
			bool rs = false;
			try
			{
				if (this.rootDi.Exists)
				{
					this.rootDi.CreateSubdirectory(SubDir);
					rs = true;
				}
			}
			catch(Exception ex)
			{
			}
			return rs;
		}

		public bool FileNameExist(string FilePath)
		{
			return this.FileNameExist(FilePath, false);
		}
		
		public bool FileNameExist(string FilePath, bool IsRelative)
		{
			if(!this.initialized){
				return false;
			}
			string fullNamePath = null;
			try
			{
				// Relative paths are resolved under the cache folder, not under the root passed to
				// Initialize.
				if (IsRelative)
					fullNamePath = this.root + '\\' + FilePath;
				else
					fullNamePath = FilePath;
				return File.Exists(fullNamePath);
			}
			catch(Exception ex)
			{
				return false;
			}
		}

		private void AddToList(string FullFilePath)
		{
			if(!this.initialized){
				return;
			}
			// Both sides are lower-cased, so A.txt and a.txt count as the same file.
			if (!ExistInList(FullFilePath))
				this.existentNames.Add(FullFilePath.ToLower());
		}
		
		private bool ExistInList(string FullFilePath)
		{
			if(!this.initialized){
				return false;
			}
			bool bRs = false;
			IEnumerator e = this.existentNames.GetEnumerator();
			string lowerPath = FullFilePath.ToLower();
			while (!bRs && e.MoveNext())
			{
				string listedPath = e.Current.ToString();
				bRs = listedPath == lowerPath;
			}
			return bRs;
		}

		public string AddFile(string RelativeCachePath, byte[] bufferToWrite, int countToWrite)
		{
			if(!this.initialized){
				return "";
			}
			string fileName = "";
			try
			{
				// The bare name without folder or extension is kept to build numbered variants.
				fileName = Path.GetFileNameWithoutExtension(this.root + '\\' + RelativeCachePath);
			}
			catch(Exception e)
			{
				return "";
			}
			string fileExtension = null;
			string fullFilePath = null;
			bool bExists = false;
			long i = 0;
			FileStream fs = null;
			BinaryWriter outBinary = null;
			try
			{
				fileExtension = Path.GetExtension(this.root + '\\' + RelativeCachePath);
				fullFilePath = this.root + '\\' + RelativeCachePath;
				bExists = ExistInList(fullFilePath);
				i = 0;
				// Tries name[1], name[2] and so on until a path is not in the list; e.g. after
				// root\pic.gif and root\pic[1].gif were added, another pic.gif is written as
				// root\pic[2].gif. The numbered path uses only the bare name, so it lands directly
				// in the cache folder even when RelativeCachePath has a folder part.
				while (bExists && i != CacheManager.MaxCounterValue)
				{
					i++;
				fullFilePath = this.root + '\\' + fileName + '[' + i.ToString() + ']' + fileExtension;
					bExists = ExistInList(fullFilePath);
				}
				// All numbered names up to the limit are taken, so nothing is written.
				if (bExists)
					return "";

				// CreateNew throws if a file already exists on disk at that path, such as one not
				// in the list, and the catch then returns an empty string.
				fs=new FileStream(fullFilePath, System.IO.FileMode.CreateNew);
				outBinary = new BinaryWriter(fs);
				outBinary.Write(bufferToWrite,0,countToWrite);
				outBinary.Close();
				fs.Close();
				// Recorded only after a successful write, so a failed write does not reserve the
				// name.
				AddToList(fullFilePath);
				return fullFilePath;

			}
			catch (Exception e)
			{
				return "";
			}
		}

		public string AddFile(string RelativeCachePath, string RealFullName)
		{
			if(!this.initialized){
				return "";
			}
			string fileName = "";
			try
			{
				fileName = Path.GetFileNameWithoutExtension(this.root + '\\' + RelativeCachePath);
			}
			catch(Exception e)
			{
				return "";
			}
			string fileExtension = null;
			string fullFilePath = null;
			bool bExists = false;
			long i = 0;
			FileStream fsSrc = null;
			BinaryReader inBinary = null;
			FileStream fs = null;
			BinaryWriter outBinary = null;
			int length;
			byte[] buffer;
			try
			{
				fileExtension = Path.GetExtension(this.root + '\\' + RelativeCachePath);
				fullFilePath = this.root + '\\' + RelativeCachePath;
				bExists = ExistInList(fullFilePath);
				i = 0;
				while (bExists && i != CacheManager.MaxCounterValue)
				{
					i++;
				fullFilePath = this.root + '\\' + fileName + '[' + i.ToString() + ']' + fileExtension;
					bExists = ExistInList(fullFilePath);
				}
				if (bExists)
					return "";
				
				// The source is opened read-only; a missing source throws and the method returns
				// an empty string.
				fsSrc=new FileStream(RealFullName, FileMode.Open, FileAccess.Read);
				if (fsSrc==null) 
					return "";
				inBinary = new BinaryReader(fsSrc);
				fs=new FileStream(fullFilePath, System.IO.FileMode.CreateNew);
				outBinary = new BinaryWriter(fs);
				// The whole source is read into one buffer, with its length cast to int.
				length=(int)fsSrc.Length;
				buffer=new byte[length];
				inBinary.Read(buffer,0,length);
				outBinary.Write(buffer,0,length);
				inBinary.Close();
				outBinary.Close();
				fsSrc.Close();
				fs.Close();
				AddToList(fullFilePath);
				return fullFilePath;

			}
			catch (Exception e)
			{
				return "";
			}
		}

		public void ClearCache()
		{
			try
			{
				// Nothing to clear if the cache was never initialized.
				if (this.rootDi==null) return;
				if (this.initialized && this.rootDi.Exists)
				{
					this.rootDi.Delete(true);
					// the emptied cache stays usable for the files added next
					this.rootDi.Create();
				}
				// The record is cleared even when the folder is missing, so every name becomes
				// free again.
				this.existentNames.Clear();				
			}
			catch (System.Exception e)
			{
			}
		}

		public void UnInitializeCache()
		{
			try
			{
				// ClearCache deletes the files through rootDi, so it must run before that
				// reference is dropped.
				this.ClearCache();
				this.rootDi = null;
				this.existentNames.Clear();				
				this.initialized = false;
			}
			catch(Exception e)
			{
			}
		}
	}
}
