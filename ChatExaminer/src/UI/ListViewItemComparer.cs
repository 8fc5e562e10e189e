/*
 * Orders ListViewItems by the text of one subitem column, parsing both values as DateTime when the
 * date flag is set, and swaps the operands for Descending order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace ChatExaminer.UI
{	/// <summary>
	///
	/// This class is an implementation of the 'IComparer' interface.
	/// </summary>
	/// 
	class ListViewItemComparer : IComparer
	{
		private int column;
		private SortOrder order;
		private bool date;

		/// <summary>
		/// Order stays SortOrder.None and date stays false, so every pair compares equal.
		/// </summary>
		public ListViewItemComparer()
		{	column = 0;	}

		public ListViewItemComparer(int column, SortOrder order, bool date)
		{
			this.column	 = column;
			this.date    = date;
			this.order   = order;
		}

		// Compare dates
		private int CompareDates(object x, object y)
		{
			// DateTime.Parse uses the current culture and throws FormatException on non-date text,
			// which escapes the list's sort.
			DateTime dx = DateTime.Parse(((ListViewItem) x).SubItems[column].Text);
			DateTime dy = DateTime.Parse(((ListViewItem) y).SubItems[column].Text);
			if (this.order == SortOrder.Ascending)
				return DateTime.Compare(dx, dy);
			if (this.order == SortOrder.Descending)
				return DateTime.Compare(dy, dx);
			// With SortOrder.None this falls through to CompareStrings, which returns 0.
			return CompareStrings(x, y);
		}

		// Compare strings
		private int CompareStrings(object x, object y)
		{
			if (this.order == SortOrder.Ascending)
				return String.Compare(((ListViewItem) x).SubItems[column].Text, ((ListViewItem) y).SubItems[column].Text);
			if (this.order == SortOrder.Descending)
				return String.Compare(((ListViewItem) y).SubItems[column].Text, ((ListViewItem) x).SubItems[column].Text);
			return 0;
		}

		// Compare the two items
		public int Compare(object x, object y)
		{
			if (this.date)
				return CompareDates(x, y);
			return CompareStrings(x, y);
		}
    }
}
