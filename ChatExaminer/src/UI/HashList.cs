/*
 * Keeps an ordered ArrayList of Hashtable objects with positional add, insert, remove, lookup and
 * clearing; foreach uses the list's own enumerator, which throws if the list changes mid-loop.
 */
using System;
using System.Collections;

namespace ChatExaminer.UI
{
	/// <summary>
	/// Summary description for HashList.
	/// </summary>
	public class HashList: IEnumerable
	{
		//list of hashes
		ArrayList hashList;

		public HashList()
		{
			hashList = new ArrayList();
		}

		public void AddHash(Hashtable hash)
		{
			hashList.Add(hash);
		}

		public void RemoveHash(int hashToRemove)
		{
			hashList.RemoveAt(hashToRemove);
		}
		public int hashCount
		{
			get
			{
				return hashList.Count;
			}
		}

		public int HashIndex(Hashtable hash)
		{
			// Matching uses Equals, which Hashtable leaves as reference identity; -1 means the
			// table is not in the list.
			return hashList.IndexOf(hash);
		}

		public void InsertHash(int index, Hashtable hash)
		{
			hashList.Insert(index,hash);
		}

		public Hashtable GetHash(int index)
		{
			return (Hashtable)hashList[index];
		}

		public void ClearAllHash()
		{
			hashList.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return hashList.GetEnumerator();
		}
	}
}
