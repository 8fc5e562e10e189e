/*
 * Shows a seekable stream in a Windows Forms control as rows of an offset column, a hex column and
 * a text column. Only a window of bytes is kept in memory: BinaryManager refills its buffer from
 * the first visible row when the stream is assigned, when the control is resized and when the
 * vertical scroll bar moves, and it indexes that buffer by subtracting firstVisibleChar from a
 * stream offset. OnPaint lays out the rows, then drawString picks drawString1, drawString2 or
 * drawString4 by BytesView and paints into an off-screen bitmap. That bitmap is copied to the
 * screen shifted by the horizontal scroll. Mouse and key handlers turn screen cells into stream
 * offsets and keep the selection as byte offsets, and the copy commands read those bytes back from
 * the stream itself. Nothing is painted or copied until a readable, seekable stream is assigned.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.CompilerServices;

using RennoVia.Controls.TextRange;

namespace RennoVia.Controls.HexView
{
	/// <summary>
	/// With the default 16 bytes per row, the screen row is laid out in character cells: the offset
	/// string starts at cell 0, the hex column at cell 14, and the text column at cell 66 in
	/// OneByte mode. Dividing a stream offset by binaryCharsCount gives its row, and the remainder
	/// gives its column.
	/// </summary>
	public class HexViewControl2 : TextRangeControl2
	{
		/// <summary>
		/// Created and wired in InitContextMenu, next to the base copyItem and selectAllItem.
		/// </summary>
		protected MenuItem copyUnicode;
		protected MenuItem copyHex;
		protected MenuItem canselItem;

		/// <summary>
		/// Cells counted as the offset column; isPosition treats any 1-based cell x up to this
		/// value as a click on the offsets, and charsInLine2 includes it in the row width.
		/// </summary>
		private const int positionCharsCount = 12;
    
		/// <summary>
		/// Bytes per displayed row. Every offset-to-row or row-to-offset conversion divides or
		/// multiplies by it. The BytesView setter needs it to be divisible by 2 for TwoBytes and by
		/// 4 for FourBytes.
		/// </summary>
		private int binaryCharsCount = 16;
    
		/// <summary>
		/// Cell gaps between the hex and text columns; both are added into charsInLine2, and
		/// firstMarginLength also shifts the text column start used by CoordsInBinary and isBinary.
		/// </summary>
		private const int firstMarginLength = 2;
		private const int secondMarginLength = 2;
		/// <summary>
		/// Cells per byte in OneByte hex text: two digits and a separating space.
		/// </summary>
		private int hexChars = 3;
    
		/// <summary>
		/// Set to Hex in the constructor. GetCharBrushes then matches the selection against byte
		/// offsets found by numInBinary; with Standart it compares the raw cell index instead.
		/// </summary>
		private SelectionType selectType;
    
		/// <summary>
		/// Windowed byte buffer for the visible rows; Length holds the full stream length, not the
		/// buffer size.
		/// </summary>
		public BinaryManager binary;

		/// <summary>
		/// Метод, делегат которого можно добавить в обработку события изменения данных
		/// </summary>
		/// <param name="bData">Данные, которые были изменены</param>
		public	delegate	void	HexViewDataChangeDelegate(ref byte[]	bData);

		/// <summary>
		/// Backing delegate for HexViewDataChanged; DataChange invokes it when it is non-null.
		/// </summary>
		private HexViewDataChangeDelegate bt;

		/// <summary>
		/// The accessors are marked Synchronized, so adding and removing handlers lock on the
		/// control instance.
		/// </summary>
		public event HexViewDataChangeDelegate HexViewDataChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add	{	bt += value;	}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove	{	bt -= value;	}
		}
		/// <summary>
		/// Both margin arrays hold only spaces, filled by BuildMargins from the constructor.
		/// </summary>
		private byte[] firstMarginBytes;
		private byte[] secondMarginBytes;

		/// <summary>
		/// Upper bound that getCharNumber clamps cell numbers to, set in countingCharsInLine as
		/// (Length / binaryCharsCount + 1) * charsInLine2. For example, 40 bytes at 82 cells per
		/// row give (2 + 1) * 82 = 246.
		/// </summary>
		private int charslastvisible;
		/// <summary>
		/// Width of one full screen row in cells, set in countingCharsInLine; 82 with OneByte
		/// defaults (12 + 50 + 16 + 2 + 2). getCharNumber, GetCoords and GetCharBrushes all use it
		/// to turn cell numbers into rows.
		/// </summary>
		private int charsInLine2;
		/// <summary>
		/// Chooses upper-case or lower-case hex digits in getHex.
		/// </summary>
		private bool bigsymbols;
		private int sumCharsCount;

		/// <summary>
		/// Selection ends as column and row within 16-byte rows, recomputed by drawString1 on each
		/// paint; -1 means no selection end.
		/// </summary>
		private int minx;
		private int miny;
		private int maxx;
		private int maxy;

		/// <summary>
		/// Capacity of the BinaryManager buffer in bytes. BuildBinary reads binaryCharsCount *
		/// visibleLinesCount bytes into it, so at 16 bytes per row the visible row count must stay
		/// at or below 625.
		/// </summary>
		private int binarysize = 10000; //размер буфера в байтах

		/// <summary>
		/// Source of all displayed data. The copy commands seek and read it directly, which moves
		/// its position; BuildBinary seeks before each read.
		/// </summary>
		private System.IO.Stream stream;

		/// <summary>
		/// While true, the FirstSelectedChar and LastSelectedChar setters drop assignments. Code
		/// that writes firstSelectedChar or lastSelectedChar directly is not affected.
		/// </summary>
		private bool freeze = false;

		/// <summary>
		/// Cleared by BuildBinary during a read; OnPaint then only fills the client area with the
		/// window color.
		/// </summary>
		private bool candraw = true;

		private BytesView bytesview = BytesView.OneByte;

		/// <summary>
		/// Numeric value (-1 or +1) added by doUnicodeFixOffset to move selection ends onto UTF-16
		/// code-unit boundaries.
		/// </summary>
		private UnicodeFixOffset unicodefixoffset = UnicodeFixOffset.ToLeft;

		/// <summary>
		/// Fore color that GetCharBrushes gives to offset cells of rows chosen by dragging in the
		/// offset column. The drawString methods test the offset brush for this color and then
		/// paint the whole row as selected.
		/// </summary>
		private	Color	HighlightSelectionColor = Color.Red;
		/// <summary>
		/// Initializes a new instance of the <see cref="T:RennoVia.Controls.HexView.HexViewControl2" />.
		/// </summary>
		public HexViewControl2()
			: base()
		{
			// Minimum and maximum chars per line are both pinned to 16, so countingCharsInLine
			// sets charsInLine to 16. drawString2 and drawString4 use that as the byte step
			// between rows.
			sumCharsCount = binaryCharsCount;
			MinCharsInLine = sumCharsCount;
			MaxCharsInLine = sumCharsCount;
			BuildMargins();
			//основная привязка
			binary = new BinaryManager(binarysize, this);
			selectType = SelectionType.Hex;
			blockFlag = true;
			// -1 on both ends means no selection; the copy commands and drawing code test for it.
			firstSelectedChar = -1;
			lastSelectedChar = -1;
		}
		/// <summary>
		/// Освобождает ресурсы контрола.
		/// </summary>
		public new void Dispose()
		{
			// Because this method hides rather than overrides the base Dispose, the stream is
			// closed only when Dispose is called through a HexViewControl2 reference.
			if (stream != null)
				stream.Close();
			base.Dispose();
		}

		/// <summary>
		/// Инициализирует контекстное меню контрола.
		/// </summary>
		protected override void InitContextMenu()
		{
			// Menu order: Copy text, Copy unicode, Copy hex, a separator, Select All, another
			// separator and Cansel. An item with the text "-" is shown as a separator line.
			copyItem = new MenuItem();
			copyItem.Text = "Copy text";
			copyItem.Index = 0;
			copyItem.Click += new EventHandler(copyItemClick);
			copyUnicode = new MenuItem();
			copyUnicode.Text = "Copy unicode";
			copyUnicode.Index = 1;
			copyUnicode.Click += new EventHandler(copyUnicodeClick);
			copyHex = new MenuItem();
			copyHex.Text = "Copy hex";
			copyHex.Index = 2;
			copyHex.Click += new EventHandler(copyHexClick);
			selectAllItem = new MenuItem();
			selectAllItem.Text = "Select All...";
			selectAllItem.Index = 3;
			selectAllItem.Click += new EventHandler(selectAllClick);
			contextMenu.MenuItems.Add(copyItem);
			contextMenu.MenuItems.Add(copyUnicode);
			contextMenu.MenuItems.Add(copyHex);
			contextMenu.MenuItems.Add(new MenuItem("-"));
			contextMenu.MenuItems.Add(selectAllItem);
			contextMenu.MenuItems.Add(new MenuItem("-"));
			contextMenu.MenuItems.Add(new MenuItem("Cansel"));
		}
		
		/// <summary>
		/// Orders the selection so that first &lt;= last, then aligns it to whole two-byte units:
		/// an odd start and an even end are each moved by the offset. With ToLeft, 5..10 becomes
		/// 4..9; with ToRight it becomes 6..11. The end is then clamped to Length - 1 and, if that
		/// is even, moved down one. With Length 11 the ToRight end 11 becomes 10 and then 9. It
		/// writes the fields directly, so freeze does not block it.
		/// </summary>
		private void doUnicodeFixOffset()
		{
			int min = Math.Min(this.FirstSelectedChar, this.LastSelectedChar);
			int max = Math.Max(this.FirstSelectedChar, this.LastSelectedChar);
			// Min is -1 if either end is unset, so a half-set selection is left alone.
			if (min != -1 && max != -1)
			{
				firstSelectedChar = min;
				lastSelectedChar = max;
				int i = (int)unicodefixoffset;
				if (firstSelectedChar%2 == 1)
					firstSelectedChar += i;
				if (lastSelectedChar%2 == 0)
					lastSelectedChar += i;
				if (firstSelectedChar < 0)
					firstSelectedChar = 0;
				if (lastSelectedChar >= binary.Length)
				{
					lastSelectedChar = binary.Length - 1;
					if (lastSelectedChar%2 == 0)
						lastSelectedChar--;
				}
				Refresh();
			}
		}
		/// <summary>
		/// Copies the selected bytes as ASCII text. Bytes below 32 or above 127 become '.' (46);
		/// 127 itself is kept. The end is clamped to stream.Length - 1, so an empty stream gives
		/// max -1 and nothing is copied.
		/// </summary>
		public override void copyToClipboard()
		{
			if (!binary.canwork())
				return;
			int min = Math.Min(this.FirstSelectedChar, this.LastSelectedChar);
			int max = Math.Min(Math.Max(this.FirstSelectedChar, this.LastSelectedChar), (int)stream.Length - 1);
			if (min != -1 && max != -1)
			{
				byte[] bb = new byte[max - min + 1];
				// Reads from the stream, not the windowed buffer, so selections that reach beyond
				// the visible rows are copied in full.
				stream.Seek((long)min, SeekOrigin.Begin);
				stream.Read(bb, 0, max - min + 1);
				for (int i = 0; i < bb.Length; i++)
					if (bb[i] > 127 || bb[i] < 32)
						bb[i] = 46;//"."
				string s = new System.Text.ASCIIEncoding().GetString(bb, 0, bb.Length);
				Clipboard.SetDataObject(s);
			}
		}
		/// <summary>
		/// Copies the selection as little-endian UTF-16 text. The selection is first aligned by
		/// doUnicodeFixOffset so the byte count is normally even. With ToLeft, a selection of 3..8
		/// becomes 2..7, and its 6 bytes decode to 3 characters.
		/// </summary>
		protected void copyUnicodeClick(object sender, EventArgs e)
		{
			if (!binary.canwork())
				return;
			doUnicodeFixOffset();
			int min = Math.Min(this.FirstSelectedChar, this.LastSelectedChar);
			int max = Math.Min(Math.Max(this.FirstSelectedChar, this.LastSelectedChar), (int)stream.Length - 1);
			if (min != -1 && max != -1)
			{
				byte[] bb = new byte[max - min + 1];
				stream.Seek((long)min, SeekOrigin.Begin);
				stream.Read(bb, 0, max - min + 1);
				StringBuilder sb = new StringBuilder();
				sb.Append(System.Text.Encoding.Unicode.GetChars(bb));
				string s = sb.ToString();
				Clipboard.SetDataObject(s);
			}
		}
		/// <summary>
		/// Copies the selection as hex digits arranged as in the current BytesView; see
		/// getHexBytesS for the layout.
		/// </summary>
		protected void copyHexClick(object sender, EventArgs e)
		{
			if (!binary.canwork())
				return;
			int min = Math.Min(this.FirstSelectedChar, this.LastSelectedChar);
			int max = Math.Min(Math.Max(this.FirstSelectedChar, this.LastSelectedChar), (int)stream.Length - 1);
			if (min != -1 && max != -1)
			{
				byte[] bb = new byte[max - min + 1];
				stream.Seek((long)min, SeekOrigin.Begin);
				stream.Read(bb, 0, max - min + 1);
				
				// The second argument is the number of bytes left before the next 4-byte boundary.
				// A selection starting at offset 6 passes 4 - 2 = 2, so in FourBytes mode the
				// first two bytes form their own group. At offset 8 it passes 4, a full first
				// group.
				string s = this.getHexBytesS(bb, 4 - min % 4);
				Clipboard.SetDataObject(s);
			}
		}

		/// <summary>
		/// With an empty stream the end becomes -1, so the selection still reads as empty.
		/// </summary>
		public override	void selectAll()
		{
			this.FirstSelectedChar = 0;
			this.LastSelectedChar = this.binary.Length - 1;
			this.Refresh();
		}

		/// <summary>
		/// Width in cells of the hex column. OneByte gives 16 * 3 + 2 = 50, where 2 is the extra
		/// gap inserted after the eighth byte. TwoBytes gives 8 groups of 5 cells (four digits and
		/// a space) = 40. FourBytes gives 4 groups of 9 cells = 36.
		/// </summary>
		public int hexCharsCount
		{
			get
			{
				switch (bytesview)
				{
					case BytesView.OneByte:
						return binaryCharsCount * hexChars + 2;
					case BytesView.TwoBytes:
						return (binaryCharsCount / 2) * 5;
					case BytesView.FourBytes:
						return (binaryCharsCount / 4) * 9;
					default:
						throw new BytesViewException();
				}
			}
		}
		protected void DataChange(ref byte[] b)
		{
			if (bt != null)
				bt(ref b);
		}
		/// <summary>
		/// Builds a fixed 11-character label: "0x", the offset padded with zeros to 8 hex digits,
		/// then ':'. For example, 416 becomes "0x000001a0:" (upper-case digits when BigSymbols is
		/// set). An int never needs more than 8 hex digits, so the padding length is never
		/// negative.
		/// </summary>
		protected string getPositionString(int pos)
		{
			string s = this.getHex(pos);
			string d = "00000000";
			return "0x" + d.Substring(0, 8 - s.Length) + s + ":";
		}
		/// <summary>
		/// Formats one row of bytes for the hex column, padded with spaces to hexCharsCount so the
		/// two halves and the text column line up.
		/// </summary>
		protected string getHexString(byte[] data)
		{
			string s = "";
			string s1 = "";
			string s2 = "";
			switch (bytesview)
			{
				case BytesView.OneByte:
					{
						for (int i = 0; i < data.Length; i++)
						{
							// In OneByte mode, two extra spaces go in once eight bytes (8 * 3 = 24
							// characters) have been written. drawString1 relies on this gap when
							// it splits the row at 0..23 and 26..49.
							if (s.Length == (binaryCharsCount / 2) * hexChars)
								s += "  ";
							s1 = this.getHex(data[i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1 + " ";
						}
						break;
					}
				case BytesView.TwoBytes:
					{
						for (int i = 0; i < data.Length / 2; i++)
						{
							s1 = this.getHex(data[2 * i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s2 = this.getHex(data[2 * i + 1]);
							if (s2.Length == 1)
								s2 = "0" + s2;
							// The second byte's digits come first, so each pair reads as a
							// little-endian 16-bit value: bytes 34 12 give "1234 ". A trailing odd
							// byte is left out.
							s += s2 + s1 + " ";
						}
						break;
					}
				case BytesView.FourBytes:
					{
						// Four bytes are written in stored order with no swapping, then a space,
						// so 12 34 56 78 gives "12345678 ". Up to three trailing bytes that do not
						// fill a group are left out.
						for (int i = 0; i < data.Length / 4; i++)
						{
							s1 = this.getHex(data[4 * i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							s1 = this.getHex(data[4 * i + 1]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							s1 = this.getHex(data[4 * i + 2]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							s1 = this.getHex(data[4 * i + 3]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							s += " ";
						}
						break;
					}
				default:
					throw new BytesViewException();
			}
			while (s.Length < this.hexCharsCount)
				s += " ";
			return s;
		}
		/// <summary>
		/// Builds the text column: bytes 32 through 127 appear as characters and anything else as
		/// '.', one character per byte.
		/// </summary>
		protected string getBinaryString(byte[] data)
		{
			string s = "";
			for (int i = 0; i < data.Length; i++)
				if (data[i] < 32 || data[i] > 127)//приколы с юникодами
					s += ".";
				else
					s += (char)data[i];
			return s;
		}
		/// <summary>
		/// Convert.ToString gives no leading zeros, so callers pad single digits themselves.
		/// </summary>
		protected string getHex(int b)
		{
			string s = Convert.ToString(b, 16);
			if (bigsymbols)
				return s.ToUpper();
			else
				return s.ToLower();
		}
		/// <summary>
		/// Builds the same padded text as getHexString and returns it as one byte per character
		/// through getStrBytes.
		/// </summary>
		protected byte[] getHexBytes(byte[] data)
		{
			string s = "";
			string s1 = "";
			string s2 = "";
			switch (bytesview)
			{
				case BytesView.OneByte:
					{
						for (int i = 0; i < data.Length; i++)
						{
							if (s.Length == (binaryCharsCount / 2) * hexChars)
								s += "  ";
							s1 = this.getHex(data[i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1 + " ";
						}
						break;
					}
				case BytesView.TwoBytes:
					{
						for (int i = 0; i < data.Length / 2; i++)
						{
							s1 = this.getHex(data[2 * i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s2 = this.getHex(data[2 * i + 1]);
							if (s2.Length == 1)
								s2 = "0" + s2;
							s += s2 + s1 + " ";
						}
						break;
					}
				case BytesView.FourBytes:
					{
						for (int i = 0; i < data.Length / 4; i++)
						{
							s1 = this.getHex(data[4 * i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							s1 = this.getHex(data[4 * i + 1]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							s1 = this.getHex(data[4 * i + 2]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							s1 = this.getHex(data[4 * i + 3]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							s += " ";
						}
						break;
					}
				default:
					throw new BytesViewException();
			}
			while (s.Length < this.hexCharsCount)
				s += " ";
			return this.getStrBytes(s);
		}

		/// <summary>
		/// Builds the clipboard hex text. OneByte and TwoBytes use the display grouping but add no
		/// mid-row gap and no padding. FourBytes first joins the leading prebytes bytes without
		/// spaces, then starts each following group of up to four with a space. For example, six
		/// bytes with prebytes 2 give "aabb ccddeeff". With prebytes 4 and exactly four bytes, the
		/// second loop never runs.
		/// </summary>
		protected string getHexBytesS(byte[] data, int prebytes)
		{
			string s = "";
			string s1 = "";
			string s2 = "";
			switch (bytesview)
			{
				case BytesView.OneByte:
					{
						for (int i = 0; i < data.Length; i++)
						{
							s1 = this.getHex(data[i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1 + " ";
						}
						break;
					}
				case BytesView.TwoBytes:
					{
						for (int i = 0; i < data.Length / 2; i++)
						{
							s1 = this.getHex(data[2 * i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s2 = this.getHex(data[2 * i + 1]);
							if (s2.Length == 1)
								s2 = "0" + s2;
							s += s2 + s1 + " ";
						}
						break;
					}
				case BytesView.FourBytes:
					{
						int i;
						for (i = 0; i < Math.Min(prebytes, data.Length); i++)
						{
							s1 = this.getHex(data[i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
						}
						// The body advances i three times itself, and the for step adds the
						// fourth, so each pass takes one group. The breaks end a short final
						// group.
						for(; i < data.Length ; i++)
						{
							s += " ";
							s1 = this.getHex(data[i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							i++;
							if (i >= data.Length)
								break;
							s1 = this.getHex(data[i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							i++;
							if (i >= data.Length)
								break;
							s1 = this.getHex(data[i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
							i++;
							if (i >= data.Length)
								break;
							s1 = this.getHex(data[i]);
							if (s1.Length == 1)
								s1 = "0" + s1;
							s += s1;
						}
						break;
					}
				default:
					throw new BytesViewException();
			}
			return s;
		}

		protected byte[] getPositionBytes(int pos)
		{
			string s = this.getHex(pos);
			string d = "00000000";
			string s2 = "0x" + d.Substring(0, 8 - s.Length) + s + ":";
			return this.getStrBytes(s2);
		}
		/// <summary>
		/// Casts each char straight to a byte, which keeps ASCII text unchanged; characters above
		/// 255 would lose their high bits.
		/// </summary>
		protected byte[] getStrBytes(string s)
		{
			byte[] bytes = new byte[s.Length];
			for (int i = 0; i < s.Length; i++)
				bytes[i] = (byte)s[i];
			return bytes;
		}
		/// <summary>
		/// Returns a new array holding b1 followed by b2; neither input is changed.
		/// </summary>
		protected byte[] sumBytes(byte[] b1, byte[] b2)
		{
			byte[] result = new byte[b1.Length + b2.Length];
			Array.Copy(b1, 0, result, 0, b1.Length);
			Array.Copy(b2, 0, result, b1.Length, b2.Length);
			return result;
		}
		/// <summary>
		/// Overwrites b1 in place from pos without shifting; Array.Copy throws if pos + b2.Length
		/// exceeds b1.Length.
		/// </summary>
		protected void insertBytes(byte[] b1, int pos, byte[] b2)
		{
			Array.Copy(b2, 0, b1, pos, b2.Length);
		}
		protected void BuildMargins()
		{
			firstMarginBytes = new byte[firstMarginLength];
			secondMarginBytes = new byte[secondMarginLength];
			for (int i = 0; i < firstMarginBytes.Length; i++)
				firstMarginBytes[i] = (byte)' ';
			for (int i = 0; i < secondMarginBytes.Length; i++)
				secondMarginBytes[i] = (byte)' ';
		}
		public override void clear()
		{
			base.clear();
		}
		/// <summary>
		/// Turns a pixel point into a cell number in the full virtual grid, where each row has
		/// charsInLine2 cells. With 8x16 cells, origin (0,0), the mouse at (130,40) and first
		/// visible row 10: xc = 16, yc = 2, and the cell is 12 * 82 + 16 = 1000. GetCoords then
		/// gives row 12 and 1-based x 17.
		/// </summary>
		protected override int getCharNumber(int x, int y)
		{
			Point p = this.visibleRectangle().Location;
			int startx = p.X;
			int starty = p.Y;
			int xc = (x - startx) / charSize.Width;
			int yc = (y - starty) / charSize.Height;
			int cnum = (yc + this.firstVisibleRow) * charsInLine2 + xc + this.firstVisibleColumn;
			// Clamping keeps a click below the last row from turning into a cell past the data.
			if (cnum > charslastvisible)
				cnum = charslastvisible;
			return cnum;
		}
		/// <summary>
		/// During a drag, moves only the selection end. The hex and text modes update it only while
		/// the pointer stays in the column where the drag began. An offset-column drag selects
		/// whole rows. Dragging above or below the visible area scrolls one row per mouse move.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (nowSelectType != NowSelection.None)
			{
				int pos = getCharNumber(e.X, e.Y);
				int x, y;
				GetCoords(pos, out x, out y);
				int numofbinary = numInBinary(x, y);
				// numInBinary returns -1 outside the hex and text columns; the end then stays
				// where it was.
				if (numofbinary >= binary.Length)
					numofbinary = binary.Length - 1;
				if (numofbinary == -1)
					numofbinary = LastSelectedChar;
				if (nowSelectType == NowSelection.Hex && isHex(x, y))
				{
					int a = LastSelectedChar;
					LastSelectedChar = numofbinary;
					this.Refresh();
				}
				if (nowSelectType == NowSelection.Binary && isBinary(x, y))
				{
					int a = LastSelectedChar;
					LastSelectedChar = numofbinary;
					this.Refresh();
				}
				if (nowSelectType == NowSelection.Position)
				{
					lastSelectedLine = y;
					if (lastSelectedLine >= firstSelectedLine)
					{
						FirstSelectedChar = firstSelectedLine * binaryCharsCount;
						LastSelectedChar = (lastSelectedLine + 1) * binaryCharsCount - 1;
					}
					else
					{
						// When dragging upward, the anchor row's last byte becomes the first end
						// and the target row's first byte the last end. For example, anchor row 3
						// and pointer row 1 give 63 and 16.
						FirstSelectedChar = (firstSelectedLine + 1) * binaryCharsCount - 1;
						LastSelectedChar = lastSelectedLine * binaryCharsCount;
					}
					this.Refresh();
				}
				//если вышли за пределы сверху
				if (e.Y < this.visibleRectangle().Location.Y && this.vScrollBar.Value > this.vScrollBar.Minimum)
				{
					LastSelectedChar = firstVisibleRow * binaryCharsCount;
					int value = vScrollBar.Value;
					value--;
					controlVerticalValue(ref value);
					vScrollBar.Value = value;
				}
				//если вышли снизу
				if (e.Y > this.visibleRectangle().Location.Y + this.visibleRectangle().Height && this.vScrollBar.Value < this.vScrollBar.Maximum - 1)
				{
					int old = this.LastSelectedChar;
					// Extends to the last byte of the row after the visible area and repaints only
					// the bytes between the old and new ends into the shadow bitmap, which is then
					// copied to the window.
					LastSelectedChar = ((firstVisibleRow + visibleLinesCount) + 1) * binaryCharsCount - 1;
					if (LastSelectedChar >= binary.Length)
						LastSelectedChar = binary.Length - 1;
					this.DrawHexRegion(old, LastSelectedChar, shadowGraph);
					Graphics gr = Graphics.FromHwnd(this.Handle);
					gr.DrawImage(this.drawBitmap, 0, 0);
					gr.Dispose();

					int value = vScrollBar.Value;
					value++;
					controlVerticalValue(ref value);
					vScrollBar.Value = value;
				}
			}
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Fixes the final selection end for a left-button release, then ends any drag for every
		/// button.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				int pos = getCharNumber(e.X, e.Y);
				int x, y;
				GetCoords(pos, out x, out y);
				int numofbinary = numInBinary(x, y);
				if (numofbinary >= binary.Length)
					numofbinary = binary.Length - 1;
				// Writes the field directly, bypassing the freeze check in the property setter.
				if (lastSelectedChar >= binary.Length)
					lastSelectedChar = binary.Length - 1;
				if (nowSelectType == NowSelection.Hex && isHex(x, y))
					lastSelectedChar = numofbinary;
				if (nowSelectType == NowSelection.Binary && isBinary(x, y))
					lastSelectedChar = numofbinary;
				if (nowSelectType == NowSelection.Position)
				{
					lastSelectedLine = y;
					if (lastSelectedLine >= firstSelectedLine)
					{
						FirstSelectedChar = firstSelectedLine * binaryCharsCount;
						LastSelectedChar = (lastSelectedLine + 1) * binaryCharsCount - 1;
					}
					else
					{
						FirstSelectedChar = (firstSelectedLine + 1) * binaryCharsCount - 1;
						LastSelectedChar = lastSelectedLine * binaryCharsCount;
					}
				}
			}
			nowSelectType = NowSelection.None;
			isNowSelect = false;
			this.Refresh();
			base.OnMouseUp(e);
		}

		/// <summary>
		/// A left click clears the selection and starts a new one in whichever column was hit: hex,
		/// text or offsets. A click in the offset column anchors a whole row. A right click keeps
		/// the current selection and opens the context menu, so the copy commands act on what was
		/// already selected.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				FirstSelectedChar = -1;
				LastSelectedChar = -1;
				firstSelectedLine = -1;
				lastSelectedLine = -1;
				this.Refresh();
				int pos = getCharNumber(e.X, e.Y);
				int x, y;
				GetCoords(pos, out x, out y);
				int numofbinary = numInBinary(x, y);
				if (numofbinary >= binary.Length)
					numofbinary = binary.Length - 1;
				if (nowSelectType == NowSelection.None)
				{
					if (isHex(x, y))
					{
						FirstSelectedChar = numofbinary;
						LastSelectedChar = numofbinary;
						nowSelectType = NowSelection.Hex;
					}
					if (isBinary(x, y))
					{
						FirstSelectedChar = numofbinary;
						LastSelectedChar = numofbinary;
						nowSelectType = NowSelection.Binary;
					}
					if (isPosition(x, y))
					{
						firstSelectedLine = y;
						FirstSelectedChar = firstSelectedLine * binaryCharsCount;
						lastSelectedLine = y;
						LastSelectedChar = (y + 1) * binaryCharsCount - 1;
						nowSelectType = NowSelection.Position;
					}
				}
				// nowSelectType was just set from the same cell, so this repeats the end already
				// stored.
				if (nowSelectType == NowSelection.Hex && isHex(x, y))
					LastSelectedChar = numofbinary;
				if (nowSelectType == NowSelection.Binary && isBinary(x, y))
					LastSelectedChar = numofbinary;
				if (nowSelectType == NowSelection.Position)
				{
					lastSelectedLine = y;
					LastSelectedChar = (lastSelectedLine + 1) * binaryCharsCount - 1;
				}
			}
			isNowSelect = true;
			if (e.Button == MouseButtons.Right)
				ShowContextMenu(e);
			base.OnMouseDown(e);
		}
		/// <summary>
		/// Redraws the text cell and the three hex cells of every byte between the two offsets, in
		/// either order, using drawChar on the shadow graphics.
		/// </summary>
		protected virtual void DrawHexRegion(int min, int max, Graphics e)
		{
			if (max < min)
			{
				int t = max;
				max = min;
				min = t;
			}
			int a, b, c;
			for (int i = min; i <= max; i++)
			{
				CoordsInBinary(i, out a, out b, out c);
				drawChar(c, a, b, e);
				CoordsInHex(i, out a, out b, out c);
				drawChar(c, a, b, e);
				drawChar(c + 1, a + 1, b, e);
				drawChar(c + 2, a + 2, b, e);
			}
		}

		/// <summary>
		/// Splits a byte offset into its column and row in 16-byte rows; offset 37 gives x 5 and y
		/// 2.
		/// </summary>
		private void GetCoordsView(int n, out int x, out int y)
		{
			y = n / (binaryCharsCount);
			x = n % (binaryCharsCount);
		}

		public void ClearScreen()
		{
			Graphics g = Graphics.FromHwnd(this.Handle);
			g.FillRectangle(new SolidBrush(Color.White), this.ClientRectangle);
			this.Refresh();
		}

		/// <summary>
		/// Recomputes layout and scroll bars, then draws into a new bitmap wide enough for a full
		/// row. The bitmap is rebuilt on every paint because its size follows the layout. The part
		/// starting hScrollBar.Value cells from the left is then copied to the screen. When candraw
		/// is false or no usable stream is set, only the window color is painted.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (candraw && binary.canwork())
			{
				Graphics gc = e.Graphics;
				Brush sbrush = new SolidBrush(backgroundColor);
				countingParametrs();
				buildScrolls();
				if (shadowGraph != null) shadowGraph.Dispose();
				if (drawBitmap != null) drawBitmap.Dispose();
				drawBitmap = new Bitmap(Math.Max(charSize.Width * charsInLine2, visibleSize.Width), visibleSize.Height + topMargin + bottomMargin);
				shadowGraph = Graphics.FromImage(drawBitmap);
				Rectangle rectangle = new Rectangle(0, 0, drawBitmap.Width, drawBitmap.Height);
				shadowGraph.FillRectangle(sbrush, rectangle);
				if (binary.Length != 0)
					drawText();
				Rectangle destRect = new Rectangle(0, 0, visibleSize.Width + leftMargin + rightMargin, visibleSize.Height + topMargin + bottomMargin);
				Rectangle srcRect = new Rectangle(charSize.Width * hScrollBar.Value, 0, visibleSize.Width + leftMargin + rightMargin, visibleSize.Height + topMargin + bottomMargin);
				gc.DrawImage(drawBitmap, destRect, srcRect, GraphicsUnit.Pixel);
				sbrush.Dispose();
			}
			else
				e.Graphics.FillRectangle(new SolidBrush(Color.FromKnownColor(KnownColor.Window)), this.ClientRectangle);
			OnPaintBase(e);
		}
		private void InitializeComponent()
		{
			this.vScrollBar.Name = "vScrollBar";
			this.hScrollBar.Name = "hScrollBar";
		}
		/// <summary>
		/// A new height can change visibleLinesCount, so the buffer is reloaded from the current
		/// top row to cover the new number of visible rows.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (binary.canwork())
				binary.BuildBinary(VerticalPosition * binaryCharsCount);
		}
		/// <summary>
		/// The range covers the full row of charsInLine2 cells; the bar is hidden once every cell
		/// fits on screen.
		/// </summary>
		protected override void buildHorizontalScrollBar()
		{
			int tmpCharsInLine = charsInLine2;
			if (tmpCharsInLine > 0)
				hScrollBar.Maximum = charsInLine2;
			else
				hScrollBar.Maximum = 0;
			hScrollBar.SmallChange = 1;
			if (visibleCharsInLine < -1)
				visibleCharsInLine = -1;
			hScrollBar.LargeChange = visibleCharsInLine + 1;
			hScrollBar.Minimum = 0;

			if (visibleCharsInLine >= charsInLine2)
			{
				hScrollBar.Visible = false;
			}
			else
			{
				hScrollBar.Visible = scrollsVisible;
			}
		}

		/// <summary>
		/// Each mode has its own drawing method because the hex widths, text decoding and selection
		/// mapping differ.
		/// </summary>
		protected override void drawString(int startbyte, int endbyte, int sx, int sy, Graphics e)
		{
			switch (bytesview)
			{
				case BytesView.OneByte:
					drawString1(startbyte, endbyte, sx, sy, e);
					break;
				case BytesView.TwoBytes:
					drawString2(startbyte, endbyte, sx, sy, e);
					break;
				case BytesView.FourBytes:
					drawString4(startbyte, endbyte, sx, sy, e);
					break;
				default:
					throw new BytesViewException();
			}
		}

		/// <summary>
		/// Draws OneByte rows. For each visible row it copies up to 16 bytes from the buffer, draws
		/// the offset label, both hex halves and the text column, and then overlays the selected
		/// part of that row.
		/// </summary>
		protected	void	drawString1(int startbyte, int endbyte, int sx, int sy, Graphics e)
		{
			int selmin = Math.Min(this.FirstSelectedChar, this.LastSelectedChar);
			int selmax = Math.Max(this.FirstSelectedChar, this.LastSelectedChar);
			minx = -1;
			miny = -1;
			maxx = -1;
			maxy = -1;
			if (selmin != -1)
				this.GetCoordsView(selmin, out minx, out miny);
			if (selmax != -1)
				this.GetCoordsView(selmax, out maxx, out maxy);
			int ti;
			Rectangle brect;
			Rectangle drawRectangle;
			Rectangle srcRectangle;
			SizeF s;
			SizeF h;
			byte[] data = new byte[binaryCharsCount];
			try
			{
				for (int j = 0; j < sy; j++)
				{
					// Rows are 16 bytes apart. geti turns the stream offset into a buffer index by
					// subtracting firstVisibleChar.
					int firstbyte = (int)(startbyte + j * (binaryCharsCount));
					int lastbyte = Math.Min(firstbyte + sx, binary.Length);
					int letterWidth = charSize.Width;
					int lineHeight = charSize.Height;

					Brush foreBrush, backBrush;
					int x0 = 0;
					int x1 = 14;
					// Cell columns: offsets at 0, first hex half at 14, second half at 14 + 24 + 2
					// = 40, text at 14 + 50 + 2 = 66.
					int x2 = 14 + binaryCharsCount / 2 * hexChars + 2;
					int x3 = 14 + hexCharsCount + 2;

					string firstMarginString = getPositionString(firstbyte);
					// A short last row gets a shorter data array. A row starting past the end of
					// the data gives a negative count and is skipped.
					if (binary.Length - firstbyte >= binaryCharsCount)
						Array.Copy(binary, binary.geti(firstbyte), data, 0, binaryCharsCount);
					else
					{
						ti = binary.Length - firstbyte;
						if (ti < 0)
							continue;
						data = new byte[ti];
						Array.Copy(binary, binary.geti(firstbyte), data, 0, ti);
					}
					string secondMarginString = getHexString(data);
					// Splits the padded 50-character hex string into bytes 0 to 7 (characters
					// 0..23) and bytes 8 to 15 (characters 26..49), skipping the two-space gap.
					string str = secondMarginString.Substring(0, (binaryCharsCount / 2) * hexChars);
					string str2 = secondMarginString.Substring(x2 - x1, (binaryCharsCount / 2) * hexChars);


					string str3 = getBinaryString(data);
					GetCharBrushes(firstbyte, out foreBrush, out backBrush);
					s = e.MeasureString(firstMarginString, this.Font);
					brect = new Rectangle(2 + visibleRectangle().Location.X + (int)(x0) * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width, charSize.Height);
					e.FillRectangle(backBrush, brect);
					e.DrawString(firstMarginString, this.Font, foreBrush, brect);
					// A row picked by an offset-column drag has its offset label in
					// HighlightSelectionColor; the hex and text columns are then painted entirely
					// in selection colors.
					if (((SolidBrush)foreBrush).Color == HighlightSelectionColor)
					{
						Brush f, b;
						f = new SolidBrush(selectionColor);
						b = selectionBrush;
						s = e.MeasureString(str, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + x1 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + 4 * charSize.Width, charSize.Height);
						e.FillRectangle(b, brect);
						e.DrawString(str, this.Font, f, brect);
						s = e.MeasureString(str2, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + x2 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
						e.FillRectangle(b, brect);
						e.DrawString(str2, this.Font, f, brect);
						s = e.MeasureString(str3, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + x3 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
						e.FillRectangle(b, brect);
						e.DrawString(str3, this.Font, f, brect);
					}
					else
					{
						// ti is the first selected column on this row and tj the column just past
						// the last: minx on the first selected row, otherwise 0, and maxx + 1 on
						// the last selected row, otherwise 16.
						ti = -1;
						int tj = -1;
						if (FirstVisibleLine + j == miny)
						{
							ti = minx;
						}
						else
						{
							ti = 0;
						}
						if (FirstVisibleLine + j == maxy)
						{
							tj = maxx + 1;
						}
						else
						{
							tj = binaryCharsCount;
						}
						Brush f, b;
						f = new SolidBrush(Color.FromKnownColor(KnownColor.WindowText));
						b = new SolidBrush(Color.FromKnownColor(KnownColor.Window));
						s = e.MeasureString(str, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + x1 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
						e.FillRectangle(b, brect);
						e.DrawString(str, this.Font, f, brect);
						s = e.MeasureString(str2, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + x2 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
						e.FillRectangle(b, brect);
						e.DrawString(str2, this.Font, f, brect);
						s = e.MeasureString(str3, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + x3 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
						e.FillRectangle(b, brect);
						e.DrawString(str3, this.Font, f, brect);
						// The overlay is drawn as a fully highlighted copy of the text in a
						// temporary bitmap. Only the pixel span between the measured widths of the
						// unselected prefix and the selected run is copied over the normal text.
						// The small pixel adjustments move that span when the selection does not
						// begin at column 0.
						if (miny != -1 && miny <= FirstVisibleLine + j && maxy >= FirstVisibleLine + j)
						{
							f = new SolidBrush(selectionColor);
							b = selectionBrush;
							s = e.MeasureString(str3, this.Font);
							brect = new Rectangle(0, 0, (int)s.Width + charSize.Width, charSize.Height);
							Bitmap hlb = new Bitmap(brect.Width, brect.Height, e);
							Graphics hlg = Graphics.FromImage(hlb);
							hlg.FillRectangle(b, brect);
							hlg.DrawString(str3, this.Font, f, brect);
							int x = 2 + visibleRectangle().Location.X + (int)(x3) * charSize.Width;
							int y = j * charSize.Height + visibleRectangle().Location.Y;
							h = e.MeasureString(str3.Substring(0, ti), this.Font);
							string ss = str3.Substring(ti, tj - ti);
							s = e.MeasureString(ss, this.Font);
							int widthCorrection = 0;
							if (ti != 0)
								widthCorrection = 3;
							drawRectangle = new Rectangle(x + (int)(h.Width - 1.5), y, (int)s.Width - widthCorrection, brect.Height);
							srcRectangle = new Rectangle((int)(h.Width - 1.5), 0, (int)s.Width - widthCorrection, brect.Height);
							e.DrawImage(hlb, drawRectangle, srcRectangle, GraphicsUnit.Pixel);
							hlb.Dispose();
							hlg.Dispose();
							// The first hex half is highlighted if the selection starts in bytes 0
							// to 7, and tail widens it across the gap when the selection goes on
							// into the second half. The second half gets columns shifted down by
							// 8.
							if (ti < binaryCharsCount / 2)
								drawpiece(str, x1, j, ti, Math.Min(tj, binaryCharsCount / 2), e, tj > binaryCharsCount / 2);
							if (tj > binaryCharsCount / 2)
								drawpiece(str2, x2, j, Math.Max(ti, binaryCharsCount / 2) - binaryCharsCount / 2, tj - binaryCharsCount / 2, e, false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any drawing failure comes back as DrawHexViewException carrying only the
				// original message.
				throw new DrawHexViewException(ex.Message);
			}
		}
		/// <summary>
		/// Highlights bytes seli up to but not including seli2 of one hex half drawn at cell column
		/// j2, copying that span from a fully highlighted bitmap of the half. The bitmap is 4 extra
		/// cells wide so that a widened tail still has source pixels.
		/// </summary>
		private	void	drawpiece(string s2, int j2, int line, int seli, int seli2, Graphics e, bool tail)
		{
			Brush f = new SolidBrush(selectionColor);
			Brush b = selectionBrush;
			SizeF h = e.MeasureString(s2, this.Font);
			Rectangle brect = new Rectangle(0, 0, (int)h.Width + charSize.Width + charSize.Width * 4, charSize.Height);
			Bitmap hlb = new Bitmap(brect.Width, brect.Height, e);
			Graphics hlg = Graphics.FromImage(hlb);
			hlg.FillRectangle(b, brect);
			hlg.DrawString(s2, this.Font, f, brect);
			int x = 2 + visibleRectangle().Location.X + (int)(j2) * charSize.Width;
			int y = line * charSize.Height + visibleRectangle().Location.Y;
			h = e.MeasureString(s2.Substring(0, hexChars * seli), this.Font);
			// Used only for its width. It holds hexChars * (seli2 - seli) - 1 characters, which is
			// 8 for three bytes: the digits and inner spaces without the trailing space.
			string ss = s2.Substring(seli, hexChars * (seli2 - seli) - 1);
			// MeasureString leaves out trailing spaces by default, so spaces are measured as
			// underscores. The width is at least two cells.
			SizeF s = e.MeasureString(ss.Replace(" ", "_"), this.Font);
			s = new SizeF(Math.Max(s.Width, charSize.Width * 2), s.Height);
			int offset = 5;
			int widthCorrection = -2;
			if (seli == 0)
			{
				offset = 3;
				widthCorrection = -4;
			}
			if (tail)
				widthCorrection += charSize.Width * 4;
			Rectangle drawRectangle = new Rectangle(x + (int)(h.Width + offset), y, (int)(s.Width + widthCorrection), brect.Height);
			Rectangle srcRectangle = new Rectangle((int)(h.Width + offset), 0, (int)(s.Width + widthCorrection), brect.Height);
			e.DrawImage(hlb, drawRectangle, srcRectangle, GraphicsUnit.Pixel);
			hlb.Dispose();
			hlg.Dispose();
		}

		/// <summary>
		/// Draws TwoBytes rows. The hex column shows little-endian 16-bit words, and the text
		/// column decodes the same bytes as UTF-16, giving 8 characters for 16 bytes. Selections
		/// are mapped to two-byte units.
		/// </summary>
		protected	void	drawString2(int startbyte, int endbyte, int sx, int sy, Graphics e)
		{
			int selmin = Math.Min(this.FirstSelectedChar, this.LastSelectedChar);
			int selmax = Math.Max(this.FirstSelectedChar, this.LastSelectedChar);
			int selx1 = -1;
			int sely1 = -1;
			int selx2 = -1;
			int sely2 = -1;
			if (selmin != -1)
				this.GetCoordsView(selmin, out selx1, out sely1);
			if (selmax != -1)
				this.GetCoordsView(selmax, out selx2, out sely2);
			int ti;
			Rectangle brect;
			Rectangle drawRectangle;
			Rectangle srcRectangle;
			SizeF s;
			SizeF h;
			byte[] data = new byte[binaryCharsCount];
			try
			{
				for (int j = 0; j < sy; j++)
				{
					// charsInLine is pinned to 16 through Min/MaxCharsInLine, so rows are again 16
					// bytes apart.
					int firstbyte = (int)(startbyte + j * (charsInLine));
					int lastbyte = Math.Min(firstbyte + sx, binary.Length);
					if (firstbyte <= binary.Length)
					{
						if (binary.Length - firstbyte >= binaryCharsCount)
							Array.Copy(binary, binary.geti(firstbyte), data, 0, binaryCharsCount);
						else
						{
							ti = binary.Length - firstbyte;
							if (ti < 0)
								continue;
							data = new byte[ti];
							Array.Copy(binary, binary.geti(firstbyte), data, 0, ti);
						}
						int letterWidth = charSize.Width;
						int lineHeight = charSize.Height;

						Brush foreBrush, backBrush;
						int x0 = 0;
						int x1 = 14;
						int x3 = 14 + hexCharsCount + 2;
						string firstMarginString = getPositionString(firstbyte);
						string secondMarginString = this.getHexString(data);
						StringBuilder sb = new StringBuilder();
						// Decodes at most 16 bytes, or fewer on the last row. Line breaks and the
						// BOM character become '.' and NUL becomes a space, so each row stays one
						// line with fixed width.
						sb.Append(System.Text.Encoding.Unicode.GetChars(binary, binary.geti(firstbyte), Math.Min(binaryCharsCount, binary.Length - firstbyte)));
						string str3 = sb.ToString().Replace('\n', '.');
						str3 = str3.Replace('\r', '.');
						str3 = str3.Replace("\uFEFF", ".");
						str3 = str3.Replace('\0', ' ');
						GetCharBrushes(firstbyte, out foreBrush, out backBrush);

						s = e.MeasureString(firstMarginString, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + (int)(x0) * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width, charSize.Height);
						e.FillRectangle(backBrush, brect);
						e.DrawString(firstMarginString, this.Font, foreBrush, brect);
						if (((SolidBrush)foreBrush).Color == HighlightSelectionColor)
						{
							Brush f, b;
							f = new SolidBrush(selectionColor);
							b = selectionBrush;
							s = e.MeasureString(secondMarginString, this.Font);
							brect = new Rectangle(2 + visibleRectangle().Location.X + x1 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
							e.FillRectangle(b, brect);
							e.DrawString(secondMarginString, this.Font, f, brect);
							s = e.MeasureString(str3, this.Font);
							brect = new Rectangle(2 + visibleRectangle().Location.X + x3 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
							e.FillRectangle(b, brect);
							e.DrawString(str3, this.Font, f, brect);
						}
						else
						{
							ti = -1;
							int tj = -1;
							if (FirstVisibleLine + j == sely1)
							{
								// Byte columns are halved into character positions. For example, a
								// selection from column 4 to column 9 covers characters 2 up to 5.
								ti = selx1 / 2;
							}
							else
							{
								ti = 0;
							}
							if (FirstVisibleLine + j == sely2)
							{
								tj = selx2 / 2 + 1;
							}
							else
							{
								tj = binaryCharsCount / 2;
							}
							Brush f, b;
							f = new SolidBrush(Color.FromKnownColor(KnownColor.WindowText));
							b = new SolidBrush(Color.FromKnownColor(KnownColor.Window));
							s = e.MeasureString(secondMarginString, this.Font);
							brect = new Rectangle(2 + visibleRectangle().Location.X + x1 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
							e.FillRectangle(b, brect);
							e.DrawString(secondMarginString, this.Font, f, brect);
							s = e.MeasureString(str3, this.Font);
							brect = new Rectangle(2 + visibleRectangle().Location.X + x3 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
							e.FillRectangle(b, brect);
							e.DrawString(str3, this.Font, f, brect);
							if (sely1 != -1 && sely1 <= FirstVisibleLine + j && sely2 >= FirstVisibleLine + j )
							{
								f = new SolidBrush(selectionColor);
								b = selectionBrush;
								s = e.MeasureString(str3, this.Font);
								brect = new Rectangle(0, 0, (int)s.Width + charSize.Width, charSize.Height);
								Bitmap hlb = new Bitmap(brect.Width, brect.Height, e);
								Graphics hlg = Graphics.FromImage(hlb);
								hlg.FillRectangle(b, brect);
								hlg.DrawString(str3, this.Font, f, brect);
								int x = 2 + visibleRectangle().Location.X + (int)(x3) * charSize.Width;
								int y = j * charSize.Height + visibleRectangle().Location.Y;
								h = e.MeasureString(str3.Substring(0, ti).Replace(" ", "_"), this.Font);
								string ss = str3.Substring(ti, tj - ti);
								s = e.MeasureString(ss.Replace(" ", "_"), this.Font);
								int offset = 0;
								if (ti != 0)
									offset = 3;
								drawRectangle = new Rectangle(x + (int)(h.Width - 1), y, (int)s.Width - offset, brect.Height);
								srcRectangle = new Rectangle((int)(h.Width - 1), 0, (int)s.Width - offset, brect.Height);
								e.DrawImage(hlb, drawRectangle, srcRectangle, GraphicsUnit.Pixel);
								hlb.Dispose();
								hlg.Dispose();
								// The appended space lets the last 5-cell group be measured and
								// copied like the others.
								secondMarginString += " ";
								s = e.MeasureString(secondMarginString, this.Font);
								brect = new Rectangle(0, 0, (int)s.Width + charSize.Width, charSize.Height);
								hlb = new Bitmap(brect.Width, brect.Height, e);
								hlg = Graphics.FromImage(hlb);
								hlg.FillRectangle(b, brect);
								hlg.DrawString(secondMarginString, this.Font, f, brect);
								x = 2 + visibleRectangle().Location.X + (int)(x1) * charSize.Width;
								y = j * charSize.Height + visibleRectangle().Location.Y;
								// Each word takes 5 characters. For ti 2 and tj 5, the prefix is
								// 10 characters and the highlighted run 15 characters, and the
								// run's width is at least 22 pixels.
								ss = secondMarginString.Substring(0, 5 * ti);
								h = e.MeasureString(ss, this.Font);
								ss = secondMarginString.Substring(5 * ti, 5 * (tj - ti) );
								s = e.MeasureString(ss, this.Font);
								s = new SizeF(Math.Max(s.Width, 22), s.Height);
								int costil1 = 5;
								int widthCorrection = -2;
								if (ti == 0)
								{
									costil1 = 3;
									widthCorrection = -4;
								}
								drawRectangle = new Rectangle(x + (int)(h.Width + costil1), y, (int)(s.Width + widthCorrection), brect.Height);
								srcRectangle = new Rectangle((int)(h.Width + costil1), 0, (int)(s.Width + widthCorrection), brect.Height);
								e.DrawImage(hlb, drawRectangle, srcRectangle, GraphicsUnit.Pixel);
								hlb.Dispose();
								hlg.Dispose();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new DrawHexViewException(ex.Message);
			}
		}

		/// <summary>
		/// Draws FourBytes rows: offsets and hex groups only, with no text column. isBinary also
		/// reports no text column in this mode.
		/// </summary>
		protected	void	drawString4(int startbyte, int endbyte, int sx, int sy, Graphics e)
		{
			int selmin = Math.Min(this.FirstSelectedChar, this.LastSelectedChar);
			int selmax = Math.Max(this.FirstSelectedChar, this.LastSelectedChar);
			int selx1 = -1;
			int sely1 = -1;
			int selx2 = -1;
			int sely2 = -1;
			if (selmin != -1)
				this.GetCoordsView(selmin, out selx1, out sely1);
			if (selmax != -1)
				this.GetCoordsView(selmax, out selx2, out sely2);
			int ti;
			Rectangle brect;
			Rectangle drawRectangle;
			Rectangle srcRectangle;
			SizeF s;
			SizeF h;
			byte[] data = new byte[binaryCharsCount];
			try
			{
				for (int j = 0; j < sy; j++)
				{
					int firstbyte = (int)(startbyte + j * (charsInLine));
					int lastbyte = Math.Min(firstbyte + sx, binary.Length);
					int letterWidth = charSize.Width;
					int lineHeight = charSize.Height;

					Brush f = new SolidBrush(Color.FromKnownColor(KnownColor.WindowText));
					Brush b = new SolidBrush(Color.FromKnownColor(KnownColor.Window));
					int x0 = 0;
					int x1 = 14;

					string firstMarginString = getPositionString(firstbyte);
					if (binary.Length - firstbyte >= binaryCharsCount)
						Array.Copy(binary, binary.geti(firstbyte), data, 0, binaryCharsCount);
					else
					{
						ti = binary.Length - firstbyte;
						if (ti < 0)
							continue;
						data = new byte[ti];
						Array.Copy(binary, binary.geti(firstbyte), data, 0, ti);
					}
					string secondMarginString = getHexString(data);
					Brush foreBrush, backBrush;
					GetCharBrushes(firstbyte, out foreBrush, out backBrush);
					s = e.MeasureString(firstMarginString, this.Font);
					brect = new Rectangle(2 + visibleRectangle().Location.X + (int)(x0) * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width, charSize.Height);
					e.FillRectangle(backBrush, brect);
					e.DrawString(firstMarginString, this.Font, foreBrush, brect);
					if (((SolidBrush)foreBrush).Color == HighlightSelectionColor)
					{
						Brush f1, b1;
						f1 = new SolidBrush(selectionColor);
						b1 = selectionBrush;
						s = e.MeasureString(secondMarginString, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + x1 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
						e.FillRectangle(b1, brect);
						e.DrawString(secondMarginString, this.Font, f1, brect);
					}
					else
					{
						ti = -1;
						int tj = -1;
						if (FirstVisibleLine + j == sely1)
						{
							ti = selx1;
						}
						else
						{
							ti = 0;
						}
						if (FirstVisibleLine + j == sely2)
						{
							tj = selx2 + 1;
						}
						else
						{
							tj = binaryCharsCount;
						}
						f = new SolidBrush(Color.Black);
						b = new SolidBrush(Color.White);
						s = e.MeasureString(secondMarginString, this.Font);
						brect = new Rectangle(2 + visibleRectangle().Location.X + x1 * charSize.Width, j * charSize.Height + visibleRectangle().Location.Y, (int)s.Width + charSize.Width, charSize.Height);
						e.FillRectangle(b, brect);
						e.DrawString(secondMarginString, this.Font, f, brect);
						if (sely1 != -1 && sely1 <= FirstVisibleLine + j && sely2 >= FirstVisibleLine + j)
						{
							f = new SolidBrush(selectionColor);
							b = selectionBrush;
							s = e.MeasureString(secondMarginString, this.Font);
							brect = new Rectangle(0, 0, (int)s.Width + charSize.Width, charSize.Height);
							Bitmap hlb = new Bitmap(brect.Width, brect.Height, e);
							Graphics hlg = Graphics.FromImage(hlb);
							hlg.FillRectangle(b, brect);
							hlg.DrawString(secondMarginString, this.Font, f, brect);
							int x = 2 + visibleRectangle().Location.X + (int)(x1) * charSize.Width;
							int y = j * charSize.Height + visibleRectangle().Location.Y;
							// Maps byte columns to character positions in the hex string, where
							// each group has 9 characters and each byte 2. For example, start
							// column 5 gives 9 + 2 - 1 = 10, and an end of 8 (a group boundary)
							// gives 18 + 0 - 1 - 1 = 16, a 6-character run. A start of 0 would
							// give -1 and is clamped to 0.
							ti = 9 * (ti / 4) + 2 * (ti % 4) - 1;
							tj = 9 * (tj / 4) + 2 * (tj % 4) - 1 + (tj % 4 == 0 ? -1 : 0);
							if (ti < 0)
								ti = 0;
							h = e.MeasureString(secondMarginString.Substring(0, ti), this.Font);
							string ss = secondMarginString.Substring(ti, tj - ti);
							s = e.MeasureString(ss, this.Font);
							s = new SizeF(Math.Max(s.Width, charSize.Width * 2), s.Height);
							int offset = 5;
							int widthCorrection = -2;
							if (ti == 0)
							{
								offset = 3;
								widthCorrection = 3;
								if (tj - ti < 2)
									widthCorrection = 0;
							}
							drawRectangle = new Rectangle(x + (int)(h.Width + offset), y, (int)(s.Width + widthCorrection), brect.Height);
							srcRectangle = new Rectangle((int)(h.Width + offset), 0, (int)(s.Width + widthCorrection), brect.Height);
							e.DrawImage(hlb, drawRectangle, srcRectangle, GraphicsUnit.Pixel);
							hlb.Dispose();
							hlg.Dispose();
						}

					}
				}
			}
			catch (Exception ex)
			{
				throw new DrawHexViewException(ex.Message);
			}
		}
		/// <summary>
		/// The first visible byte is also the base offset of the BinaryManager buffer, so geti and
		/// the indexer depend on this value.
		/// </summary>
		protected override void findFirstVisibleChar()
		{
			int vert = this.vScrollBar.Value;
			this.firstVisibleChar = vert * (binaryCharsCount);
		}
		/// <summary>
		/// Covers one row more than the visible count and is clamped to the last byte of the data.
		/// </summary>
		protected override void findLastVisibleChar()
		{
			int vert = this.vScrollBar.Value;
			this.lastVisibleChar = ((vert + 1) + visibleLinesCount) * binaryCharsCount - 1;
			if (lastVisibleChar >= binary.Length)
				lastVisibleChar = binary.Length - 1;
		}
		/// <summary>
		/// Refreshes the visible range first, then draws visibleLinesCount rows of binaryCharsCount
		/// bytes starting at the first visible row.
		/// </summary>
		protected override void drawText(int min, int max, Graphics e)
		{
			findFirstVisibleChar();
			findLastVisibleChar();
			findFirstVisibleRow();
			findFirstVisibleColumn();
			if (max < min)
			{
				int t = max;
				max = min;
				min = t;
			}
			int firstbyte = firstVisibleRow * (binaryCharsCount);
			int lastbyte = (firstVisibleRow + visibleLinesCount) * (binaryCharsCount) + binaryCharsCount;
			if (lastbyte >= binary.Length)
				lastbyte = binary.Length - 1;
			int hsize = binaryCharsCount;
			int vsize = visibleLinesCount;

			drawString(firstbyte, lastbyte, hsize, vsize, e);
			return;
		}
		/// <summary>
		/// Rounds up so that a partial last row counts; 40 bytes give 3 rows. The visible row count
		/// is the floor of the height divided by the cell height.
		/// </summary>
		protected override void countingRowsInRange()
		{
			this.linesCount = (int)(binary.Length / (binaryCharsCount));
			if (binary.Length % binaryCharsCount != 0)
				linesCount++;
			visibleLinesCount = visibleSize.Height / charSize.Height;
		}
		/// <summary>
		/// The row width depends on hexCharsCount, so it changes with BytesView: 82 cells for
		/// OneByte, 72 for TwoBytes and 68 for FourBytes at 16 bytes per row.
		/// </summary>
		protected override void countingCharsInLine()
		{
			visibleCharsInLine = visibleSize.Width / charSize.Width;
			charsInLine = maxCharsInLine;
			charsInLine2 = positionCharsCount + hexCharsCount + binaryCharsCount + firstMarginLength + secondMarginLength;
			charslastvisible = (int)(binary.Length / (binaryCharsCount)) * charsInLine2 + charsInLine2;
		}
		/// <summary>
		/// Receives a byte offset and picks colors for the cell at that offset.
		/// </summary>
		protected override void GetCharBrushes(int index, out Brush foreBrush, out Brush backBrush)
		{
			int min = Math.Min(firstSelectedChar, lastSelectedChar);
			int max = Math.Max(firstSelectedChar, lastSelectedChar);
			int minl = Math.Min(firstSelectedLine, lastSelectedLine);
			int maxl = Math.Max(firstSelectedLine, lastSelectedLine);			
			// Converts the byte offset into a cell number whose 1-based x is the column plus 1. A
			// row's first byte therefore maps to x 1, inside the offset column. For example,
			// offset 32 gives 82 * 2 + 0 = 164, which is row 2 and x 1.
			index = charsInLine2 * (index / binaryCharsCount) + index % binaryCharsCount;
			int x, y;
			GetCoords(index, out x, out y);
			int numofbinary = numInBinary(x, y);
			backBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Window));
			foreBrush = new SolidBrush(Color.FromKnownColor(KnownColor.WindowText));
			if (isPosition(x, y))
			{
				backBrush = new SolidBrush(this.PositionBackgroundColor);
				foreBrush = new SolidBrush(this.PositionColor);
			}
			if (selectType == SelectionType.Hex)
			{
				if (numofbinary >= min && numofbinary <= max && numofbinary != -1)
				{
					foreBrush = new SolidBrush(selectionColor);
					backBrush = selectionBrush;
				}
				// Rows chosen by an offset-column drag mark their offset cell with
				// HighlightSelectionColor, which the drawString methods detect.
				if (y >= minl && y <= maxl && isPosition(x, y))
				{
					foreBrush = new SolidBrush(HighlightSelectionColor);
				}
			}
			// In Standart mode the cell number, not a byte offset, is compared with the selection.
			if (index >= min && index <= max && selectType == SelectionType.Standart)
			{
				foreBrush = new SolidBrush(selectionColor);
				backBrush = selectionBrush;
			}
		}
		/// <summary>
		/// Перемещает положение полосы прокрутки на байт с номером k
		/// </summary>
		/// <param name="k">Номер символа в котором нужно быть</param>
		public override	void scrollToPosition(int k)
		{
			// Converts the byte offset to a row and passes it through controlVerticalValue before
			// assigning the scroll value.
			int value = k / (binaryCharsCount);
			controlVerticalValue(ref value);
			vScrollBar.Value = value;
		}

		/// <summary>
		/// Plain arrow moves turn the selection into a single byte. If the previous selection was
		/// extended with Shift, the moving end becomes the new position first. Left stops at offset
		/// 0; moving back onto a row's last column jumps the horizontal bar to its right end.
		/// </summary>
		protected override void MoveLeft()
		{
			isNowSelect = false;
			if (isNowKeySelect)
				firstSelectedChar = lastSelectedChar;
			isNowKeySelect = false;
			if (firstSelectedChar <= 0)
			{
				firstSelectedChar = 0;
				lastSelectedChar = 0;
			}
			else
			{
				firstSelectedChar--;
				lastSelectedChar = firstSelectedChar;
			}
			if ((firstSelectedChar % binaryCharsCount) < firstVisibleColumn)
				hScrollBar.Value--;
			if (firstSelectedChar % binaryCharsCount == binaryCharsCount - 1)
				hScrollBar.Value = hScrollBar.Maximum - visibleCharsInLine;
			if ((firstSelectedChar / binaryCharsCount) < firstVisibleRow)
				vScrollBar.Value--;
			Refresh();
		}
		protected override void MoveRight()
		{
			if (isNowKeySelect)
				firstSelectedChar = lastSelectedChar;
			isNowSelect = false;
			isNowKeySelect = false;
			// Stops at the last byte; with an empty stream both ends become -1.
			if (firstSelectedChar >= binary.Length - 1)
			{
				firstSelectedChar = binary.Length - 1;
				lastSelectedChar = binary.Length - 1;
			}
			else
			{
				firstSelectedChar++;
				lastSelectedChar = firstSelectedChar;
			}
			if ((firstSelectedChar % binaryCharsCount) >= (firstVisibleColumn + visibleCharsInLine))
				hScrollBar.Value++;
			if (firstSelectedChar % binaryCharsCount == 0)
				hScrollBar.Value = 0;
			if ((firstSelectedChar / binaryCharsCount) >= (firstVisibleRow + visibleLinesCount))
				vScrollBar.Value++;
			Refresh();
		}
		protected override void MoveUp()
		{
			if (isNowKeySelect)
				firstSelectedChar = lastSelectedChar;
			isNowSelect = false;
			isNowKeySelect = false;
			// In the first row the position stays put, and the selection still collapses to it.
			if (firstSelectedChar - binaryCharsCount >= 0)
				firstSelectedChar -= binaryCharsCount;
			lastSelectedChar = firstSelectedChar;
			if ((firstSelectedChar / binaryCharsCount) < firstVisibleRow)
				vScrollBar.Value--;
			Refresh();
		}
		protected override void MoveDown()
		{
			if (isNowKeySelect)
				firstSelectedChar = lastSelectedChar;
			isNowSelect = false;
			isNowKeySelect = false;
			if (firstSelectedChar + binaryCharsCount < binary.Length)
				firstSelectedChar += binaryCharsCount;
			lastSelectedChar = firstSelectedChar;
			if ((firstSelectedChar / binaryCharsCount) >= (firstVisibleRow + visibleLinesCount))
				vScrollBar.Value++;
			Refresh();
		}

		/// <summary>
		/// Shift moves keep firstSelectedChar as the anchor and move only lastSelectedChar, within
		/// 0 to Length - 1.
		/// </summary>
		protected override void MoveShiftLeft()
		{
			isNowKeySelect = true;
			isNowSelect = false;
			if (lastSelectedChar > 0)
				lastSelectedChar--;
			if ((lastSelectedChar % binaryCharsCount) < firstVisibleColumn)
				hScrollBar.Value--;
			if (lastSelectedChar % binaryCharsCount == binaryCharsCount - 1)
				hScrollBar.Value = hScrollBar.Maximum - visibleCharsInLine;
			if ((lastSelectedChar / binaryCharsCount) < firstVisibleRow)
				vScrollBar.Value--;
			Refresh();
		}
		protected override void MoveShiftRight()
		{
			isNowKeySelect = true;
			isNowSelect = false;
			if (lastSelectedChar < binary.Length - 1)
				lastSelectedChar++;
			if ((lastSelectedChar % binaryCharsCount) >= (firstVisibleColumn + visibleCharsInLine))
				hScrollBar.Value++;
			if (lastSelectedChar % binaryCharsCount == 0)
				hScrollBar.Value = 0;
			if ((lastSelectedChar / binaryCharsCount) >= (firstVisibleRow + visibleLinesCount))
				vScrollBar.Value++;
			Refresh();
		}
		protected override void MoveShiftUp()
		{
			isNowKeySelect = true;
			isNowSelect = false;
			if (lastSelectedChar - binaryCharsCount >= 0)
				lastSelectedChar -= binaryCharsCount;
			if ((lastSelectedChar / binaryCharsCount) < firstVisibleRow)
				vScrollBar.Value--;
			Refresh();
		}
		protected override void MoveShiftDown()
		{
			isNowKeySelect = true;
			isNowSelect = false;
			if (lastSelectedChar + binaryCharsCount <= binary.Length - 1)
				lastSelectedChar += binaryCharsCount;
			if ((lastSelectedChar / binaryCharsCount) >= (firstVisibleRow + visibleLinesCount))
				vScrollBar.Value++;
			Refresh();
		}

		/// <summary>
		/// Gets the coords.
		/// </summary>
		/// <param name="n">The n.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		private void GetCoords(int n, out int x, out int y)
		{
			y = n / charsInLine2;
			x = (n % charsInLine2) + 1;
		}

		/// <summary>
		/// Coordses the in hex.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="col">The col.</param>
		/// <param name="row">The row.</param>
		/// <param name="abs">The abs.</param>
		private void CoordsInHex(int index, out int col, out int row, out int abs)
		{
			col = 14 + (index % binaryCharsCount) * hexChars;
			row = index / binaryCharsCount;
			abs = row * charsInLine + col;
			col = col - firstVisibleColumn;
			row = row - firstVisibleRow;
		}
		/// <summary>
		/// Coordses the in binary.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="col">The col.</param>
		/// <param name="row">The row.</param>
		/// <param name="abs">The abs.</param>
		private void CoordsInBinary(int index, out int col, out int row, out int abs)
		{
			col = 14 + binaryCharsCount * hexChars + firstMarginLength + (index % binaryCharsCount);
			row = index / binaryCharsCount;
			abs = row * charsInLine + col;
			col = col - firstVisibleColumn;
			row = row - firstVisibleRow;
		}

		/// <summary>
		/// Maps a 1-based cell (x, absolute row y) to a stream offset, or -1 outside the hex and
		/// text columns. In OneByte mode, x 15 to 17 is byte 0, x 41 is byte 8 (after the gap), and
		/// x 67 is the first text byte.
		/// </summary>
		private int numInBinary(int x, int y)
		{
			int r = -1;
			if (isBinary(x, y))
				if (bytesview == BytesView.TwoBytes)
				{
					int textStart = 14 + hexCharsCount + 2;
					// Each text character covers two bytes, and the result is the second byte of
					// the clicked character: x 57 gives 1, x 58 gives 3.
					r = y * binaryCharsCount + (x - textStart) * 2 - 1;
				}
				else
				{
					r = y * binaryCharsCount + x - (14 + hexCharsCount + 2) - 1;
				}
			if (isHex(x, y))
			{
				if (bytesview == BytesView.TwoBytes)
				{
					int xx = (x - 15);
					// Every 5 cells hold two bytes. For example, x 20 gives 2 * 5 / 5 = 2.
					int xx2 = 2 * xx / 5;
					r = y * binaryCharsCount + xx2;
				}
				else if (bytesview == BytesView.FourBytes)
				{
					// For example, x 24 gives xx 9, no separators and byte 4, the start of the
					// second group.
					int xx = (x - 15);
					// Every 16 characters past the hex start hold about 4 bytes (8 digits plus
					// separators); subtracting separators corrects for the separator spaces.
					int separators = xx / 16;
					int xx2 = xx / 2 - separators;
					r = y * binaryCharsCount + xx2;
				}
				else
					if (isHex1(x, y))
						r = y * binaryCharsCount + (x - 15) / hexChars;
					else
						r = y * binaryCharsCount + (x - 17) / hexChars;
			}
			return r;
		}
		/// <summary>
		/// The text column is half as wide in TwoBytes mode because each character stands for two
		/// bytes.
		/// </summary>
		private bool isBinary(int x, int y)
		{
			bool result = false;
			if (bytesview == BytesView.FourBytes)
				return false;
			if (bytesview == BytesView.TwoBytes)
			{
				if (x > (14 + hexCharsCount) + firstMarginLength && x <= ((14 + hexCharsCount) + (binaryCharsCount / 2) + firstMarginLength))
					result = true;
			}
			else
				if (x > (14 + hexCharsCount) + firstMarginLength && x <= ((14 + hexCharsCount) + binaryCharsCount + firstMarginLength))
					result = true;
			return result;
		}
		private bool isHex1(int x, int y)
		{
			bool result = false;
			if (x > 14 && x <= (14 + binaryCharsCount / 2 * hexChars - 1))
				result = true;
			return result;
		}
		private bool isHex2(int x, int y)
		{
			bool result = false;
			if (x > (14 + binaryCharsCount / 2 * hexChars + 2) && x <= (14 + hexCharsCount))
				result = true;
			return result;
		}
		/// <summary>
		/// In OneByte mode the hex column has two ranges so that the two-cell gap after byte 7 is
		/// not counted as hex.
		/// </summary>
		private bool isHex(int x, int y)
		{
			bool result = false;
			if (bytesview == BytesView.OneByte)
			{
				if (x > 14 && x <= (14 + binaryCharsCount / 2 * hexChars - 1))
					result = true;
				if (x > (14 + binaryCharsCount / 2 * hexChars + 2) && x <= (14 + hexCharsCount))
					result = true;
			}
			else
				if (x > 14 && x <= (14 + hexCharsCount))
					result = true;
			return result;
		}
		private bool isPosition(int x, int y)
		{
			bool result = false;
			if (x <= positionCharsCount)
				result = true;
			return result;
		}
		public override string Text
		{
			get
			{
				return base.Text;
			}
			// Assigning text clears the control and hands the string to the base addText.
			set
			{
                clear();
                addText(value);
			}
		}
        private Color positionColor = Color.DarkGray;

		public virtual Color PositionColor
		{
			get
			{
				return positionColor;
			}
			set
			{
				positionColor = value;
			}
		}
        private Color positionBackgroundColor = Color.White;
		public virtual Color PositionBackgroundColor
		{
			get
			{
				return positionBackgroundColor;
			}
			set
			{
				positionBackgroundColor = value;
			}
		}
		private enum SelectionType
		{
			Standart,Hex
		}
		/// <summary>
		/// Records which column a mouse drag started in, so later moves only update the selection
		/// while the pointer stays in that column.
		/// </summary>
		private	enum	NowSelection
		{
			None,Hex,Binary,Position
		}
		private NowSelection nowSelectType = NowSelection.None;
		/// <summary>
		/// Rows picked by an offset-column drag; -1 when no such drag is in progress.
		/// </summary>
		private int firstSelectedLine = -1;
		private int lastSelectedLine = -1;
		public	virtual	void	OnSelect(int pos, int len)
		{
			selectRegion(pos, len);
		}

		public virtual	void	OnGoToSelect(int pos, int len)
		{
			this.find(pos, len);
		}

		public override int FirstSelectedChar
		{
			get
			{
				return	base.FirstSelectedChar;
			}
			set
			{
				if (!freeze)
					base.FirstSelectedChar = value;
			}
		}
		public override int LastSelectedChar
		{
			get
			{
				// Clamps the end to the last byte, so a stored 20 with Length 10 reads as 9. With
				// an empty stream it reads as -1.
				return Math.Min(	base.LastSelectedChar, binary.Length - 1);
			}
			set
			{
				if (!freeze)
					base.LastSelectedChar = value;
			}
		}

		public bool BigSymbols
		{
			get
			{
				return bigsymbols;
			}
			set
			{
				bigsymbols = value;
				this.Refresh();
			}
		}

		/// <summary>
		/// Holds the bytes of the visible rows and translates stream offsets into buffer indexes
		/// relative to the control's firstVisibleChar.
		/// </summary>
		public class BinaryManager
		{
			private byte[] binary;
			private int binaryLength;
			private HexViewControl2 hv;
			public BinaryManager(int size, HexViewControl2 _hv)
			{
				binary = new byte[size];
				hv = _hv;
				hv.verticalScrollBarChanged += new ScrollBarValueChanged(hv_verticalScrollBarChanged);
			}
			public byte this[int index]
			{
				get
				{
					// Subtracts the first visible offset: with firstVisibleChar 1600, offset 1605
					// reads buffer slot 5.
					return binary[Math.Min(index - hv.firstVisibleChar , binary.Length)];					
				}
			}
			public int geti(int index)
			{
				return Math.Min(index - hv.firstVisibleChar, binary.Length);
			}
			/// <summary>
			/// Длина файла
			/// </summary>
			public int Length
			{
				get
				{
					return binaryLength;
				}
				set
				{
					binaryLength = value;
				}
			}
			/// <summary>
			/// Implicit convertion from BinaryManager
			/// </summary>
			/// <param name="bm"></param>
			public static implicit operator byte[](BinaryManager bm)
			{
				return bm.binary;
			}
			/// <summary>
			/// candraw is off during the read so that a paint in between shows an empty window,
			/// then the control is repainted. The read length is binaryCharsCount *
			/// visibleLinesCount bytes from pos.
			/// </summary>
			public void BuildBinary(int pos)
			{
				hv.candraw = false;
				hv.stream.Seek(pos, System.IO.SeekOrigin.Begin);
				int readed = hv.stream.Read(binary, 0, hv.binaryCharsCount * hv.visibleLinesCount);
				hv.candraw = true;
				hv.Refresh();
			}
			/// <summary>
			/// A scroll to row n loads the buffer from offset n * 16.
			/// </summary>
			private void hv_verticalScrollBarChanged(int newValue)
			{
				BuildBinary(newValue * hv.binaryCharsCount);
			}
			/// <summary>
			/// Every drawing, copy and reload path checks this first; it is false until a readable,
			/// seekable stream is assigned.
			/// </summary>
			public bool canwork()
			{
				return hv.stream != null && hv.stream.CanRead && hv.stream.CanSeek;
			}
		}

		///<summary>
		///Смещение строки Unicode при выделении. 
		///<example>
		/// Например, если выделить стрингу и нажать copy unicode, то скопируется стринга в зависимости от смещения.
		///</example>
		///</summary>
		public	UnicodeFixOffset	UnicodeFixOffset
		{
			get
			{
				return	unicodefixoffset;
			}
			set
			{
				// Only -1 and +1 are accepted. After storing the value, the current selection is
				// realigned at once.
				int index = (int)value;
				if (index != (int)UnicodeFixOffset.ToLeft && index != (int)UnicodeFixOffset.ToRight)
					throw new HexViewException("Wrong hex view unicode offset");
				unicodefixoffset = value;
				doUnicodeFixOffset();
			}
		}
        /// <summary>
		/// Вид отображения hex-данных
		/// </summary>
		public	BytesView BytesView
		{
			get
			{
				return bytesview;
			}
			set
			{
				// Setting the current value again only repaints.
				if (bytesview == value)
				{
					this.Refresh();
					return;
				}
				switch(value)
				{
					case BytesView.OneByte:
						bytesview = value;
						this.Refresh();
						break;
					case BytesView.TwoBytes:
						// Realigns the selection to two-byte units before the divisibility check,
						// so the selection can change even when the switch then throws.
						doUnicodeFixOffset();
						if (binaryCharsCount % 2 == 0)
							goto case BytesView.OneByte;
						throw new BytesViewException("To switch two bytes mode binary chars count must be divisible by 2");
					case BytesView.FourBytes:
						if (binaryCharsCount % 4 == 0)
							goto case BytesView.OneByte;
						throw new BytesViewException("To switch four bytes mode binary chars count must be divisible by 4");
					default:
						throw new BytesViewException();
				}
			}
		}
		/// <summary>
		/// Присваивает потоковый объект для просмотра.
		/// </summary>
		public System.IO.Stream Stream
		{
			// Needs a non-null stream, since its length is read right after assignment. Length is
			// taken from the stream, the view scrolls to the top, and the first window of bytes is
			// loaded.
			set
			{
				stream = value;
				binary.Length = (int)stream.Length;
				base.scrollToPosition(0);
				binary.BuildBinary(0);
			}
			get
			{
				return stream;
			}
		}
	}

	/// <summary>
	/// Possible unicode fix offsets
	/// </summary>
	public	enum	UnicodeFixOffset
	{
		/// <summary>
		/// Unicode fix offset one byte to left
		/// </summary>
		ToLeft = -1,
		/// <summary>
		/// Unicode fix offset one byte to right
		/// </summary>
		ToRight = 1
	}
    /// <summary>
    /// Byte's view mode. If mode is not OneByte, so, correct positions is not guaranteed
    /// </summary>
	public	enum	BytesView
	{
		/// <summary>
		/// One byte view. Default view
		/// </summary>
		OneByte,
		/// <summary>
		/// Two bytes view
		/// </summary>
		TwoBytes,
		/// <summary>
		/// Four bytes view
		/// </summary>
		FourBytes
	}
}
