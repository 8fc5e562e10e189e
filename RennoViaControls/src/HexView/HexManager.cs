namespace RennoVia.Controls.HexView
{
	using System;

	/// <summary>
	/// Data and selection shared by the views that show it: setting Data raises DataChanged,
	/// setting a position raises PosChanged. A position of -1 means no selection.
	/// </summary>
	public class HexManager
	{
		public event EventHandler DataChanged;
		public event EventHandler PosChanged;

		private byte[] data = new byte[0];
		private int currentPos = -1;
		private int secondPos = -1;

		public byte[] Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
				if (DataChanged != null)
					DataChanged(this, EventArgs.Empty);
			}
		}

		public int CurrentPos
		{
			get
			{
				return currentPos;
			}
			set
			{
				currentPos = value;
				if (PosChanged != null)
					PosChanged(this, EventArgs.Empty);
			}
		}

		public int SecondPos
		{
			get
			{
				return secondPos;
			}
			set
			{
				secondPos = value;
				if (PosChanged != null)
					PosChanged(this, EventArgs.Empty);
			}
		}
	}
}
