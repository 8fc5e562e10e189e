/*
 * CollectionBase subclass that forwards its list hooks to events, so owners can react before and
 * after a clear, an insert or a removal. An event with no handler is skipped. Replacing an item
 * through the indexer raises none of these events, because the set hooks are not overridden.
 */
using System;
using System.Collections;

namespace RennoVia.Controls.Common
{
	/// <summary>
	/// Clear events carry nothing; change events carry the index and the item.
	/// </summary>
	public delegate void CollectionClear();
	public delegate void CollectionChange(int index, object value);

	/// <summary>
	/// CollectionBase that reports its list changes: before and after a clear, an insert and a
	/// removal.
	/// </summary>
	public class CollectionWithEvents : CollectionBase
	{
		public event CollectionClear Clearing;
		public event CollectionClear Cleared;
		public event CollectionChange Inserting;
		public event CollectionChange Inserted;
		public event CollectionChange Removing;
		public event CollectionChange Removed;

		protected override void OnClear()
		{
			if (Clearing != null)
				Clearing();
		}

		protected override void OnClearComplete()
		{
			if (Cleared != null)
				Cleared();
		}

		/// <summary>
		/// CollectionBase calls this before it inserts, so a handler that throws keeps the item out
		/// of the list.
		/// </summary>
		protected override void OnInsert(int index, object value)
		{
			if (Inserting != null)
				Inserting(index, value);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			if (Inserted != null)
				Inserted(index, value);
		}

		protected override void OnRemove(int index, object value)
		{
			if (Removing != null)
				Removing(index, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			if (Removed != null)
				Removed(index, value);
		}
	}
}
