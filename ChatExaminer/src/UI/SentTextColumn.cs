using System;
using System.Windows.Forms;

namespace ChatExaminer.UI
{
	/// <summary>
	/// Shows the bool "sent" column of a message as its direction, "Out" or "In".
	/// </summary>
	public class SentTextColumn : DataGridTextBoxColumn
	{
		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			object value = base.GetColumnValueAtRow(source, rowNum);
			if (value is bool)
				return (bool)value ? "Out" : "In";
			return value;
		}
	}
}
