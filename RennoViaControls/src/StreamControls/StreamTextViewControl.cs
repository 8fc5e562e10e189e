using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RennoVia.Controls.TextRange;

namespace RennoVia.Controls.StreamControls
{
	/// <summary>
	/// Shows a Stream as lines of characters. Only the visible window of the stream is read into
	/// buffer; it is read again when the vertical scroll bar moves. Offsets are absolute positions
	/// in the stream; the indexer turns one into an index into buffer.
	/// </summary>
	public class StreamTextViewControl : TextRangeControl2
	{
		protected Stream stream;
		protected byte[] buffer = new byte[0];
		protected int bufferStart;

		protected int firstSelectedByte = -1;
		protected int lastSelectedByte = -1;
		protected int firstVisibleByte;
		protected int lastVisibleByte;
		protected int firstVisibleLine;
		protected int bytesInLine = 1;

		protected Brush charBrush = new SolidBrush(Color.Black);
		protected Brush backBrush = new SolidBrush(Color.White);
		protected Brush selectionCharBrush = new SolidBrush(Color.White);
		protected Brush selectionBackBrush = new SolidBrush(Color.Blue);

		public StreamTextViewControl()
		{
		}

		public Stream Stream
		{
			get
			{
				return stream;
			}
			set
			{
				stream = value;
				firstSelectedByte = -1;
				lastSelectedByte = -1;
				vScrollBar.Value = 0;
				Refresh();
			}
		}

		/// <summary>
		/// Length of the stream, 0 without one.
		/// </summary>
		public int Length
		{
			get
			{
				return stream == null ? 0 : (int)stream.Length;
			}
		}

		/// <summary>
		/// Index into buffer of an absolute stream offset.
		/// </summary>
		public int this[int absoluteOffset]
		{
			get
			{
				return absoluteOffset - bufferStart;
			}
		}

		/// <summary>
		/// Works out the visible window from the scroll position and reads it from the stream.
		/// </summary>
		protected virtual void fillBuffer()
		{
			firstVisibleLine = vScrollBar.Value;
			firstVisibleByte = firstVisibleLine * bytesInLine;
			int end = Math.Min(Length, firstVisibleByte + (visibleLinesCount + 1) * bytesInLine);
			lastVisibleByte = end - 1;
			bufferStart = firstVisibleByte;
			buffer = new byte[Math.Max(end - bufferStart, 0)];
			if (stream == null || buffer.Length == 0)
				return;
			stream.Seek(bufferStart, SeekOrigin.Begin);
			int read = 0;
			while (read < buffer.Length)
			{
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0)
					break;
				read += n;
			}
		}

		protected override void vScrollBarValueChanged(object sender, EventArgs e)
		{
			int k = vScrollBar.Value;
			controlVerticalValue(ref k);
			vScrollBar.Value = k;
			fillBuffer();
			base.vScrollBarValueChanged(sender, e);
		}

		public override void countingParametrs()
		{
			countingCharSize();
			setVisibleSize();
			charsInLine = Math.Max(visibleSize.Width / Math.Max(charSize.Width, 1), 1);
			bytesInLine = charsInLine;
			visibleLinesCount = visibleSize.Height / Math.Max(charSize.Height, 1);
			linesCount = Length / bytesInLine;
			if (Length % bytesInLine != 0) linesCount++;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			countingParametrs();
			buildScrolls();
			drawBitmap = new Bitmap(Math.Max(visibleSize.Width + leftMargin + rightMargin, 1),
									Math.Max(visibleSize.Height + topMargin + bottomMargin, 1));
			shadowGraph = Graphics.FromImage(drawBitmap);
			shadowGraph.FillRectangle(backBrush, 0, 0, drawBitmap.Width, drawBitmap.Height);
			fillBuffer();
			if (buffer.Length != 0)
			{
				drawStrings();
			}
			e.Graphics.DrawImage(drawBitmap, 0, 0);
			OnPaintBase(e);
		}

		/// <summary>
		/// Draws the visible lines, one character a byte, the selection in its own colours.
		/// </summary>
		protected virtual void drawStrings()
		{
			int f = Math.Min(firstSelectedByte, lastSelectedByte);
			int s = Math.Max(firstSelectedByte, lastSelectedByte);
			for (int i = 0; i < visibleLinesCount; i++)
			{
				for (int j = 0; j < bytesInLine; j++)
				{
					int offset = firstVisibleByte + i * bytesInLine + j;
					if (offset > lastVisibleByte)
						return;
					bool selected = f != -1 && offset >= f && offset <= s;
					Rectangle rect = new Rectangle(visibleRectangle().X + j * charSize.Width,
						visibleRectangle().Y + i * charSize.Height, charSize.Width, charSize.Height);
					shadowGraph.FillRectangle(selected ? selectionBackBrush : backBrush, rect);
					byte b = buffer[this[offset]];
					string c = (b < 32 || b > 127) ? "." : ((char)b).ToString();
					shadowGraph.DrawString(c, Font, selected ? selectionCharBrush : charBrush, rect.X, rect.Y);
				}
			}
		}
	}
}
