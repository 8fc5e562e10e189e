/*
 * Shows a byte buffer as a grid of characters inside a WinForms control, with colors per added
 * run, mouse and keyboard selection, scrolling and copying to the clipboard. Added text or bytes
 * are appended to bData, and textInfo records the colors of each added run. Each paint recomputes
 * the layout in a fixed order (visible area, cell size, characters per line, line counts),
 * rebuilds the scroll bars from it, draws the visible cells into an off-screen bitmap and copies
 * that bitmap to the screen. The scroll bar values pick the first drawn row and column. The
 * selection is two byte indices, either of which may be the larger, with -1 meaning no selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RennoVia.Controls.TextRange
{
	// control for visibling huge text & binary data
	// with changed color of characters
	// used ScrollBars for navigating
	// has method buildVerticalScrollBar() & buildHorizontalScrollBar()
	// and select & copy methods
	public class TextRangeControl : Control
	{
		// mouse action constants
		const int				mouseWheelStepDiver	= 100;
		// control members..
		// texts' infotmation
		protected TextInfo				textInfo;
		// data
		protected byte[]				bData;

		// colors/brushes members..
		protected Color					currentColor, backgroundColor, selectionBackgroundColor, selectionColor;
		/// <summary>
		/// backgroundBrush is reassigned by drawBackgroundSquare. OnPaint uses its own local brush
		/// instead.
		/// </summary>
		protected Brush					currentBrush, selectionBrush, backgroundBrush;

		/// <summary>
		/// While set, the mouse down, move and up handlers skip all selection work and only call
		/// the base handlers.
		/// </summary>
		protected bool					blockFlag;	

		// margins members..
		private int						leftMargin, rightMargin, topMargin, bottomMargin;
		/// <summary>
		/// Lower bounds in pixels that OnResize enforces on Width and Height.
		/// </summary>
		private int						minWidth, minHeight;
		
		// memmbers from contextMenu
		protected MenuItem				copyItem, selectAllItem;
		protected ContextMenu			contextMenu;
		
		// ScrollBars
		protected VScrollBar			vScrollBar;
		protected HScrollBar			hScrollBar;
		/// <summary>
		/// Visibility requested for both scroll bars. The horizontal bar is still hidden whenever
		/// every column fits.
		/// </summary>
		protected bool					scrollsVisible;
	
		// works of visible area on user screen..
		protected Size					visibleSize;
		protected StringFormat			textFormat;
		// min & max count of chars in line in user screen..
		protected int					minCharsInLine, maxCharsInLine;
		// count of lines in whole text..
		protected int					linesCount;
		// count of visible lines in user window..
		protected int					visibleLinesCount;
		// count of possible chars in line..
		protected int					visibleCharsInLine;		
		// count of chars in line in text..
		protected int					charsInLine;
		// widths & heights of characters..
		protected Size					charSize;
		/// <summary>
		/// Refreshed from the scroll bar values by the find* methods at the start of each drawText
		/// call, so they describe the last drawn frame.
		/// </summary>
		protected int					firstVisibleChar, lastVisibleChar, firstVisibleRow, firstVisibleColumn;
		// first & last selected chars..
		protected int					firstSelectedChar, lastSelectedChar;
		// flags for mouse usage
		protected bool					isNowSelect,isNowKeySelect;
		// graphics & bitMap which will be drawed..
		protected Graphics				shadowGraph;
		/// <summary>
		/// Off-screen buffer and its Graphics, recreated on every paint. OnMouseMove redraws into
		/// them between paints, which is why it checks both for null.
		/// </summary>
		protected Bitmap				drawBitmap;
		// flag for context menu using
		protected bool					isContextMenuActive;
		/// ///
		/// events lis /// 
		/// ///

		public event ScrollBarValueChanged	verticalScrollBarChanged;
		public event ScrollBarValueChanged	horizontalScrollBarChanged;
		public event DataChangeDelegate		DataChanged;

		/// <summary>
		/// Starts with an empty buffer, black on white, no selection (-1) and no line-width limits
		/// (-1). It docks both scroll bars and uses a Courier font so that every cell has the same
		/// width.
		/// </summary>
		public TextRangeControl()
		{
			textInfo = new TextInfo();
			bData = new byte[0];

			currentColor = Color.Black;
			backgroundColor = Color.White;
			selectionBackgroundColor = SystemColors.Highlight;
			selectionColor = SystemColors.HighlightText;
			currentBrush = new SolidBrush(currentColor);
			selectionBrush = new SolidBrush(selectionBackgroundColor);
			backgroundBrush = new SolidBrush(backgroundColor);

			leftMargin = 2;
			topMargin = 2;
			minCharsInLine = -1;
			maxCharsInLine = -1;
			firstSelectedChar = -1;
			lastSelectedChar = -1;
			minWidth = 40;
			minHeight = 40;
			textFormat = new StringFormat(StringFormat.GenericTypographic);

			vScrollBar = new VScrollBar();
			vScrollBar.Dock = DockStyle.Right;
			vScrollBar.ValueChanged += new EventHandler(vScrollBarValueChanged);
			hScrollBar = new HScrollBar();
			hScrollBar.Dock = DockStyle.Bottom;
			hScrollBar.ValueChanged += new EventHandler(hScrollBarValueChanged);
			Controls.Add(vScrollBar);
			Controls.Add(hScrollBar);
			scrollsVisible = true;

			copyItem = new MenuItem("Copy", new EventHandler(copyItemClick));
			selectAllItem = new MenuItem("Select All", new EventHandler(selectAllClick));
			contextMenu = new ContextMenu(new MenuItem[] { copyItem, selectAllItem });
			isContextMenuActive = true;

			// With Opaque and AllPaintingInWmPaint the background is not erased separately;
			// OnPaint covers the whole area with the bitmap instead.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque, true);
			Font = new Font("Courier", 9);
		}

		protected override Size DefaultSize
		{
			get { return new Size(200, 100); }
		}

		
		//copyItem & selectAll menu handlers..
		private void copyItemClick(Object sender,EventArgs e)
		{
			copyToClipboard();
		}

		// select all
		private void selectAllClick(Object sender,EventArgs e)
		{
			selectAll();
		}
		
		// scroll bar value has been changed
		// event has been Raised
		protected virtual void vScrollBarValueChanged(Object sender, EventArgs e)
		{
			// The value is clamped to the last full page. If the clamp changes it, assigning it
			// back raises ValueChanged once more with the settled value, and listeners get the
			// clamped value.
			int h = vScrollBar.Value;
			controlVerticalValue(ref h);
			vScrollBar.Value = h;
			if (verticalScrollBarChanged != null)
			{
				verticalScrollBarChanged(vScrollBar.Value);
			}
			Refresh();
		}

		// scroll bar value has been changed
		// event has been Raised
		protected virtual  void hScrollBarValueChanged(Object sender, EventArgs e)
		{
			if (horizontalScrollBarChanged != null)
			{
				horizontalScrollBarChanged(hScrollBar.Value);
			}
			Refresh();
		}

		// paint event
		// invalidate window..
		// build formats
		// draw text & 
		// current BitMap set to Graphics
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Brush backgroundBrush = new SolidBrush(backgroundColor);
			// The layout must be recomputed before the scroll bars are rebuilt and before any cell
			// is drawn, because both read charsInLine, visibleLinesCount and charSize.
			countingParametrs();
			buildScrolls();
			if (shadowGraph != null) shadowGraph.Dispose();
			if (drawBitmap != null) drawBitmap.Dispose();
			// The bitmap covers the visible area plus the margins, so cells drawn at margin
			// offsets stay inside it.
			drawBitmap = new Bitmap(visibleSize.Width + (leftMargin + rightMargin), visibleSize.Height + (topMargin + bottomMargin));
			shadowGraph = Graphics.FromImage(drawBitmap);
			Rectangle rect = new Rectangle(0, 0, drawBitmap.Width, drawBitmap.Height);
			shadowGraph.FillRectangle(backgroundBrush, rect);
			
			if (bData.Length != 0)
			{
				drawText();
			}
			g.DrawImage(drawBitmap, 0, 0);
			backgroundBrush.Dispose();
			base.OnPaint (e);
		}
		
		// key was uped..
		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Ctrl+C and Ctrl+Insert copy the selection; Ctrl+A, Ctrl+NumPad5 and Ctrl+Clear
			// select everything. Page keys move one visible page, and assigning vScrollBar.Value
			// triggers the clamp and repaint in vScrollBarValueChanged.
			switch (e.KeyCode)
			{
				// copy to clipboard
				case Keys.C:
					if (e.Modifiers == Keys.Control)
					{
						copyToClipboard();
					}
					break;
				// insert
				case Keys.Insert:
					if (e.Modifiers == Keys.Control)
					{
						copyToClipboard();
					}
					break;

				// select all
				case Keys.A:
					if (e.Modifiers == Keys.Control)
					{
						selectAll();
					}
					break;

				case Keys.NumPad5:
					if (e.Modifiers == Keys.Control)
					{
						selectAll();
					}
					break;

				case Keys.Clear:
					if (e.Modifiers == Keys.Control)
					{
						selectAll();
					}
					break;

				// scrolling
				case Keys.PageUp:
				{
					int k = vScrollBar.Value;
					k -= visibleLinesCount;
					vScrollBar.Value = Math.Max(k, vScrollBar.Minimum);
				}
					break;

				case Keys.PageDown:
				{
					int k = vScrollBar.Value;
					k += visibleLinesCount;
					vScrollBar.Value = Math.Min(k, vScrollBar.Maximum - 1);
				}
					break;
			}
			base.OnKeyUp (e);
		}

		// process Key..
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			Keys pressed = keyData;
			if (keyData == Keys.Left) { MoveLeft(); }
			if (keyData == Keys.Right) { MoveRight(); }
			if (keyData == Keys.Up) { MoveUp(); }
			if (keyData == Keys.Down) { MoveDown(); }				
			// Subtracting the Shift flag turns Shift+Left into plain Left, so the second group
			// fires only for Shift+arrow. A plain arrow minus Shift no longer equals any arrow
			// key, so it cannot trigger both groups. Only the arrows handled here are consumed;
			// every other command key goes on to the base class and the form.
			keyData -= Keys.Shift;
			if (keyData == Keys.Left) { MoveShiftLeft(); }
			if (keyData == Keys.Right) { MoveShiftRight(); }
			if (keyData == Keys.Up) { MoveShiftUp(); }
			if (keyData == Keys.Down) { MoveShiftDown(); }
			Keys arrow = pressed & ~Keys.Shift;
			if (arrow == Keys.Left || arrow == Keys.Right || arrow == Keys.Up || arrow == Keys.Down)
				return true;
			return base.ProcessCmdKey(ref msg, pressed);
		}

		// change scroll position
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// A standard wheel notch gives a Delta of 120, and 120 / 100 = 1, so each notch
			// scrolls one line. A positive Delta moves up and a negative one moves down.
			int k = vScrollBar.Value - e.Delta / mouseWheelStepDiver;
			controlVerticalValue(ref k);
			vScrollBar.Value = k;
			base.OnMouseWheel (e);
		}

		// focus control
		protected override void OnClick(System.EventArgs e)
		{
			Focus();
			base.OnClick (e);
		}

		// change value - verical scrol bar
		protected void controlVerticalValue(ref int k)
		{
			// Keeps k between Minimum and the last row a full page can start on. For example,
			// Maximum 100 and 20 visible lines give an upper bound of 81, which matches the
			// highest value the thumb can reach when LargeChange is 20. The upper bound is never
			// below 0.
			if (k < vScrollBar.Minimum)
			{
				k = vScrollBar.Minimum;
			}
			if (k > vScrollBar.Maximum - (visibleLinesCount) + 1)
			{
				k = Math.Max(vScrollBar.Maximum - (visibleLinesCount) + 1, 0);
			}
		}

		// resize control
		protected override void OnResize(EventArgs e)
		{
			// Assigning Width or Height here can raise another resize while still inside this
			// handler.
			Width = Math.Max(minWidth, Width);
			Height = Math.Max(minHeight, Height);
			countingParametrs();
			base.OnResize (e);
		}

		// size of control changed..
		// recalulate max sizes & rebuild scrol bars..
		protected override void OnSizeChanged(EventArgs e)
		{
			countingParametrs();
			buildScrolls();
			// Largest useful horizontal offset. For example, 80 chars per line with 60 visible
			// gives 20, so a larger offset left over from a narrower layout is pulled back.
			int a = Math.Max(charsInLine - visibleCharsInLine, 0);
			if (hScrollBar.Value > a)
			{
				hScrollBar.Value = a;
			}
			base.OnSizeChanged (e);
		}

		// mouse move..
		// scrolling window text or selecting chars..
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!blockFlag)
			{
				if (isNowSelect)
				{
					// Only the range between the previous and new end of the selection is redrawn
					// into the existing bitmap. The bitmap is then drawn straight to the window
					// instead of waiting for a full repaint.
					int curr = getCharNumber(e.X,e.Y);

					int old_= lastSelectedChar;
					LastSelectedChar = curr;
					
					if (old_== -1)
					{
						old_= lastSelectedChar;
					}
					if (lastSelectedChar== -1)
					{
						lastSelectedChar= old_;
					}
					if (old_!= -1 && shadowGraph!= null && drawBitmap!= null)
					{
						drawText(lastSelectedChar, old_, shadowGraph);
						Graphics g = Graphics.FromHwnd (Handle);
						g.DrawImage(drawBitmap, 0, 0);
						g.Dispose();
					}

					// Dragging above or below the visible area scrolls one line per mouse-move
					// event, so the selection can grow past the screen.
					if (e.Y < this.visibleRectangle().Location.Y && this.vScrollBar.Value > this.vScrollBar.Minimum)
					{
						int v = this.vScrollBar.Value;
						v--;
						controlVerticalValue(ref v);
						this.vScrollBar.Value = v;
					}
					if (e.Y > this.visibleRectangle().Location.Y + this.visibleRectangle().Height && this.vScrollBar.Value < this.vScrollBar.Maximum - 1)
					{
						int v = this.vScrollBar.Value;
						v++;
						controlVerticalValue(ref v);
						this.vScrollBar.Value = v;
					}
				}
			}
			base.OnMouseMove (e);
		}

		// mouse up..
		// stop selecting text..
		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				if (!blockFlag)
				{
					if (e.Button == MouseButtons.Left)
					{
						if (isNowSelect)
						{
							// The final position under the pointer becomes the selection end. Any
							// exception from hit-testing or refreshing is swallowed so the base
							// handler still runs.
							int n = getCharNumber(e.X,e.Y);
							LastSelectedChar = n;
						}
						isNowSelect = false;
						Refresh();						
					}
				}
			}
			catch{}
			base.OnMouseUp (e);
		}

		// mouse down..
		// start selecting..
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!blockFlag)
			{
				// start select bu left button..
				if (e.Button == MouseButtons.Left)
				{
					// The old selection is cleared and repainted first. After that the press point
					// becomes both ends, giving a one-cell selection that drag and shift keys
					// extend from.
					FirstSelectedChar = -1;
					LastSelectedChar = -1;
					Refresh();
					int n = getCharNumber(e.X,e.Y);
					if (!isNowSelect)
					{
						FirstSelectedChar = n;
					}
					LastSelectedChar = n;
					if (LastSelectedChar > FirstSelectedChar)
					{
						int v = LastSelectedChar;
						LastSelectedChar = FirstSelectedChar;
						FirstSelectedChar = v;
					}
					isNowSelect = true;
				}
				// show context menu -- by right button
				if (e.Button == MouseButtons.Right)
				{
					this.ShowContextMenu(e);
				}
			}
			base.OnMouseDown (e);
		}

		// context menu showing..
		protected virtual void ShowContextMenu(MouseEventArgs e)
		{
			if(isContextMenuActive)
			{
				Point pnt = new Point(e.X, e.Y);
				contextMenu.Show(this, pnt);
			}
		}

		// mouse leaves..
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
		}

		// draw all text..
		protected virtual void drawText()
		{
			// The range 0..Length covers every index, so every visible cell in range is drawn.
			drawText(0,bData.Length ,shadowGraph);
		}

		// draw some part of text..
		// from min char to max char
		// j- char number in row, i - row number..
		protected virtual void drawText(int min, int max, Graphics e)
		{
			//set Top point of vertical scroll bar..
			findFirstVisibleChar();
			findLastVisibleChar();

			findFirstVisibleRow();
			findFirstVisibleColumn();
			int k;
			bool bOutFlag=false;
			if (max < min)
			{
				int v = max;
				max = min;
				min = v;
			}
			// draw chars..
			for (int i = 0; i <= visibleLinesCount && !bOutFlag; i++)
			{				
				for (int j = 0; j < Math.Min(charsInLine, visibleCharsInLine) && !bOutFlag; j++)
				{
					// Byte index of a cell. For example, row offset 3, i = 1, j = 2, column offset
					// 0 and 16 chars per line give (3+1)*16+2 = 66.
					k = ((firstVisibleRow + i) * charsInLine + j) + firstVisibleColumn;
					if (k >= bData.Length)
					{
						bOutFlag = true;
					}
					else if (k <= max && k >= min)
					{
						drawChar(k, j, i, e);
					}
				}
			}
		}

		protected void findFirstVisibleChar()
		{
			int v = this.vScrollBar.Value;
			firstVisibleChar = v * charsInLine;
		}

		protected void findLastVisibleChar()
		{
			int v = this.vScrollBar.Value;
			// Index of the last byte on the line just past the visible lines, capped at the last
			// byte. With empty data this is -1.
			lastVisibleChar = (v + 1 + visibleLinesCount) * charsInLine - 1;
			if (lastVisibleChar >= bData.Length)
			{
				lastVisibleChar = bData.Length - 1;
			}
		}
		
		// draw one char
		protected virtual void drawChar( int k, int j, int i, Graphics e)
		{
			int min = Math.Min(FirstSelectedChar, LastSelectedChar);
			int max = Math.Max(FirstSelectedChar, LastSelectedChar);
			try
			{
				// Cells are placed on a fixed grid from the visible rectangle's corner. The
				// background fill is shifted 2 px right of the text origin, and drawing errors for
				// a single cell are swallowed.
				int x = j * charSize.Width + visibleRectangle().Location.X;
				int y = i * charSize.Height + visibleRectangle().Location.Y;
				Brush foreBrush, backBrush;
				GetCharBrushes(k, out foreBrush, out backBrush);
				
				string tempStr = getStrByte(bData[k]);
				e.FillRectangle(backBrush, x + 2, y, charSize.Width, charSize.Height);
				e.DrawString(tempStr, this.Font, foreBrush, x, y);
			}
			catch{}
		}
		
		// find foreBrush and backgroundBrush for char number "index"..
		protected virtual void GetCharBrushes(int index, out Brush foreBrush, out Brush backBrush)
		{
			// Bytes inside the selection use the selection colors. All other bytes take the colors
			// textInfo stored for the run they were added in.
			int min = Math.Min(FirstSelectedChar, LastSelectedChar);
			int max = Math.Max(FirstSelectedChar, LastSelectedChar);
			if (index >= min && index <= max)
			{
				foreBrush = new SolidBrush(selectionColor);
				backBrush = selectionBrush;
			}
			else
			{
				foreBrush = new SolidBrush(textInfo.getCharForeColor(index));
				backBrush = new SolidBrush(textInfo.getCharBackColor(index));
			}
		}
		// draw square with background color
		// k- char number..
		protected void drawBackgroundSquare(int k)
		{
			// Maps index k to its cell relative to firstVisibleChar: the quotient gives the row
			// and the remainder gives the column. Note that here x holds the row offset and y the
			// column offset.
			int x = (((k - firstVisibleChar) / charsInLine) * charSize.Height) + visibleRectangle().Location.X;
			int y = ((k - firstVisibleChar) % charsInLine) * charSize.Width + visibleRectangle().Location.Y;
			backgroundBrush = new SolidBrush(backgroundColor);
			shadowGraph.FillRectangle(backgroundBrush, y + 2, x, charSize.Width, charSize.Height);
		}

		// data to string
		private string dataToString(byte[] b)
		{
			// Bytes below 32 or above 127 become '.', and all other bytes become the character
			// with the same code.
			string s = "";
			for (int i = 0; i < b.Length; i++)
			{
				if (b[i]<32 || b[i]>127)
				{
					s+= ".";
				}
				else
				{
					s+= (char)b[i];
				}
			}
			return s;
		}
		
		// string to data..
		private byte[] stringToData(string s)
		{
			byte[] bData = new byte[s.Length];
			for (int i = 0; i < s.Length; i++)
			{
				// Each character is cut to its low byte, so characters above 255 lose their high
				// bits.
				bData[i] = (byte)s[i];
			}
			return bData;
		}

		// counting chars in all lines..
		protected virtual void countingCharsInLine()
		{
			// Columns that fit, overridden by the limits, with -1 meaning no limit. For example,
			// width 400 and char width 7 give 57, and a maximum of 16 makes it 16. A minimum is
			// applied after the maximum, so it wins if both apply.
			this.visibleCharsInLine = this.visibleSize.Width / charSize.Width;
			this.charsInLine = this.visibleCharsInLine;
			if (visibleCharsInLine > maxCharsInLine && maxCharsInLine != -1)
			{
				this.charsInLine = this.maxCharsInLine;
			}
			if (visibleCharsInLine < this.minCharsInLine && this.minCharsInLine != -1)
			{
				this.charsInLine = this.minCharsInLine;
			}
			// A window narrower than one char still holds one char a line.
			if (this.charsInLine < 1)
			{
				this.charsInLine = 1;
			}
		}

		// counting row size..
		// linesCount & visibleLinesCount
		protected virtual void countingRowsInRange()
		{
			// Ceiling division: 100 bytes at 16 per line give 6 full lines plus 1 partial line, so
			// 7. This overwrites the linesCount written by setTextSize.
			this.linesCount= this.bData.Length / this.charsInLine;
			if (bData.Length % this.charsInLine != 0)
			{
				this.linesCount++;
			}
	        // Only whole lines are counted: a height of 110 px with 15 px cells gives 7.
	        this.visibleLinesCount = this.visibleSize.Height / charSize.Height;
		}

		// set & count all parametrs..
		// as size, chars in line, rows in range..
		public virtual void countingParametrs()
		{
			// The order matters: the visible size feeds the cell measurement, and both feed the
			// per-line and line counts. countingRowsInRange runs last, so its linesCount is the
			// one that stays.
			setVisibleSize();
			countingCharSize();
			setTextSize();
			countingCharsInLine();
			countingRowsInRange();		
		}

		// build both scrols
		protected virtual void buildVerticalScrollBar()
		{
			// Maximum is the line count and LargeChange is one page, so the thumb can reach at
			// most linesCount - visibleLinesCount + 1, the same bound controlVerticalValue uses.
			vScrollBar.Maximum = this.linesCount;
			if (vScrollBar.Maximum < 0)
			{
				vScrollBar.Maximum = 0;
			}
			vScrollBar.SmallChange = 1;
			if (visibleLinesCount < 0)
			{
				visibleLinesCount = 0;
			}
			vScrollBar.LargeChange = visibleLinesCount;
			vScrollBar.Minimum = 0;
			vScrollBar.Visible = scrollsVisible;	
		}
		protected virtual void buildScrolls()
		{
			buildVerticalScrollBar();
			buildHorizontalScrollBar();
		}

		// build horisontal scroll bar..
		protected virtual void buildHorizontalScrollBar()
		{
			// The horizontal range is the logical line width in chars. The bar is hidden when the
			// whole line fits in the visible columns.
			int maxVisible = charsInLine;
			if (maxVisible > 0)
			{
				hScrollBar.Maximum = charsInLine;
			}
			else
			{
				hScrollBar.Maximum = 0;
			}
			hScrollBar.SmallChange = 1;
			if (visibleCharsInLine < -1)
			{
				visibleCharsInLine = -1;
			}
			hScrollBar.LargeChange = visibleCharsInLine + 1;
			hScrollBar.Minimum = 0;
			if (visibleCharsInLine  >= charsInLine)
			{
				hScrollBar.Visible = false;
			}
			else
			{
				hScrollBar.Visible = scrollsVisible;
			}
		}

		// return visible rectangle region..
		protected virtual Rectangle visibleRectangle()
		{
			Point point = new Point(leftMargin,topMargin);
			Rectangle r = new Rectangle(point, visibleSize) ;
			return r;
		}
		
		// set height & width of visible region
		protected virtual void setVisibleSize()
		{
			// The visible area is the client area minus the margins and minus the thickness of
			// each scroll bar that is currently shown. For example, a client width of 200 with a
			// 17 px bar and margins 2+0 leaves 181.
			visibleSize = new Size();
			int scrollButton = 0;
			if (hScrollBar.Visible)
			{	
				scrollButton = hScrollBar.Height;
			}
			int scrollButton1 = 0;
			if (vScrollBar.Visible)
			{	
				scrollButton1 = vScrollBar.Width;
			}
			this.visibleSize.Height = this.ClientSize.Height - scrollButton - (topMargin + bottomMargin);
			this.visibleSize.Width = this.ClientSize.Width - scrollButton1 - (leftMargin + rightMargin);
		}

		// set text size..
		// count of rows..
		protected virtual void setTextSize()
		{			
			int count;
			Graphics gh = Graphics.FromHwnd(Handle);
			SizeF sizeF = new SizeF();
			// Measures base.Text wrapped to the visible width and writes the fitted line count
			// into linesCount. countingParametrs later replaces that value.
			sizeF = gh.MeasureString(Text, this.Font, this.visibleSize.Width);
	        gh.MeasureString(this.Text, this.Font, sizeF, this.textFormat, out count, out  linesCount);
			gh.Dispose();
		}
        
		// font handler
		protected override void OnFontChanged(EventArgs e)
		{
			// Any font set on the control is replaced by Courier of the same size. The
			// reassignment re-enters this handler once, after which Equals matches and it stops.
			Font courier = new Font ("Courier", this.Font.Size);
			if (!courier.Equals(Font))
				Font = courier;
			this.countingCharSize();
			base.OnFontChanged (e);
		}
		
		// counting char size...
		protected virtual void countingCharSize()
		{
			Graphics gh = Graphics.FromHwnd(Handle);
			// The width of five sample characters is truncated and divided by 5. For example, 36.4
			// px gives 36 / 5 = 7 px per cell. This relies on the monospaced font forced in
			// OnFontChanged.
			string s = "iopas";
			SizeF ch = gh.MeasureString(s, Font, visibleSize, textFormat);
			gh.Dispose();
			charSize.Height = (int)ch.Height;
			charSize.Width = (int)ch.Width / s.Length;
		}
        
		protected void findFirstVisibleRow()
		{
			this.firstVisibleRow = vScrollBar.Value;
		}

		protected void findFirstVisibleColumn()
		{
			this.firstVisibleColumn = this.hScrollBar.Value;
		}

		// return num of clicjed char..
		protected virtual int getCharNumber(int x, int y)
		{
			int x1 = this.visibleRectangle().Location.X;
			int y1 = this.visibleRectangle().Location.Y;
			// Pixel to cell to index. For example, x = 30 and y = 50 with margins 2 and 7x15 cells
			// give column 4 and row 3. With row offset 10 and 16 per line that is 13*16+4 = 212,
			// then clamped to the last visible byte and to 0.
			int x2= (x - x1) / charSize.Width;
			int y2= (y - y1) / charSize.Height;
			
			int n = ((y2 + firstVisibleRow) * charsInLine) + x2 + firstVisibleColumn;
			if (n > lastVisibleChar)
			{
				n = lastVisibleChar;
			}
			// A point above the first line lands on the first char.
			if (n < 0)
			{
				n = 0;
			}
			return n;
		}

		// copy current selected text to clipboard
		public virtual void copyToClipboard()
		{
			int min = Math.Min(FirstSelectedChar, LastSelectedChar);
			int max = Math.Max(FirstSelectedChar, LastSelectedChar);
			// Nothing is copied without a selection (-1) or past the end of the data.
			if (min < 0 || max >= BinaryData.Length)
			{
				return;
			}
			// The selected bytes are copied with every byte outside 32..127 turned into 46 ('.').
			// The result is then decoded as ASCII, so the clipboard text matches what the grid
			// shows.
			byte[] bar = new byte[max - min + 1];
			Array.Copy(BinaryData, min, bar, 0, bar.Length);
			for (int i = 0; i < bar.Length; i++)
			{
				if (bar[i] > 127 || bar[i]< 32)
				{
					bar[i] = 46;
				}
			}
			string hh = new System.Text.ASCIIEncoding().GetString(bar,  0, bar.Length);
			Clipboard.SetDataObject(hh);
		}
		
		/// //
		/// // work with text & data
		/// //
		/// 
		// add text..
		protected virtual void mainAddText(string newText, Color fC, Color bC)
		{
			byte[] data = new byte[newText.Length];
			for (int i=0;i<newText.Length;i++)
			{
				data[i] = (byte)newText[i];
			}
			mainAddBinary(data, fC, bC);
		}

		// add binary data..
		// and set colors..
		protected virtual void mainAddBinary(byte[] newData, Color fC, Color bC)
		{
			// The buffer is rebuilt as old bytes followed by new bytes. Then textInfo records the
			// new run's length and colors, and DataChanged receives the whole combined buffer.
			byte[] temp = this.bData;
			this.bData = new byte[temp.Length + newData.Length];
			Array.Copy(temp, 0, this.bData, 0, temp.Length);
			Array.Copy(newData, 0, this.bData, temp.Length, newData.Length);
			this.textInfo.addItem (newData.Length, fC, bC);
			this.DataChange(bData);
		}
		
		// invoke DataChangeDelegate if event not null
		protected virtual void DataChange(byte [] b)
		{
			if (this.DataChanged != null)
			{
				this.DataChanged(b);
			}
		}
		
		// return string from passed byte
		protected string getStrByte(byte b)
		{
			// Bytes 32 through 127 show as themselves and every other byte shows as '.'. This is
			// the same mapping copyToClipboard uses.
			string tempStr;

			if (b<32 || b> 127)
			{
				tempStr=".";
			}
			else
			{
				tempStr="" + (char)b;
			}
			return tempStr;
		}

		/// ///
		/// Properties //// 
		/// ///

		// Text Property
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				// Assigning Text replaces all content with value in the current colors. The getter
				// still returns base.Text.
				clear();
				addText(value);
			}
		}

		// BinaryData
		public virtual byte[] BinaryData
		{
			get
			{
				return bData;
			}
			set
			{
				// Assigning replaces the buffer and color runs with a copy appended into an empty
				// array. The getter returns the live buffer.
				clear();
				addBinary(value);
			}
		}
		
		// for keyPressed
		// move left				
		protected virtual void MoveLeft()
		{
			// The caret is a selection whose ends are equal. A shift selection is first collapsed
			// to its moving end, then the caret steps one byte left, stopping at 0.
			this.isNowSelect = false;
			if (this.isNowKeySelect)
			{
				FirstSelectedChar = LastSelectedChar;
			}
			this.isNowKeySelect = false;
			if (FirstSelectedChar <= 0)
			{
				FirstSelectedChar = 0;
				LastSelectedChar = 0;
			}
			else
			{
				FirstSelectedChar--;
				LastSelectedChar = FirstSelectedChar;
			}
			if (FirstSelectedChar % charsInLine < firstVisibleColumn)
			{
				hScrollBar.Value--;
			}
			// Stepping left from column 0 wraps to the last column of the previous line, so the
			// view jumps to the rightmost columns.
			if (FirstSelectedChar % charsInLine == charsInLine - 1)
			{
				hScrollBar.Value = Math.Max(hScrollBar.Minimum, hScrollBar.Maximum - visibleCharsInLine);
			}
			if (FirstSelectedChar / charsInLine < firstVisibleRow)
			{
				vScrollBar.Value--;
			}
			Refresh();
		}

		// keypressed - move right
		protected virtual void MoveRight()
		{
			// Same collapse as MoveLeft, then one byte right, stopping at the last byte. Wrapping
			// to column 0 resets the horizontal view to 0.
			if (this.isNowKeySelect)
			{
				FirstSelectedChar = LastSelectedChar;
			}
			this.isNowSelect = false;
			this.isNowKeySelect = false;
			if (FirstSelectedChar >= this.BinaryData.Length -1)
			{
				FirstSelectedChar = this.BinaryData.Length - 1;
				LastSelectedChar = this.BinaryData.Length - 1;
			}
			else
			{
				FirstSelectedChar++;
				LastSelectedChar = FirstSelectedChar;
			}
			if (FirstSelectedChar % charsInLine >= firstVisibleColumn + this.visibleCharsInLine)
			{
				hScrollBar.Value++;
			}
			if (FirstSelectedChar % charsInLine == 0)
			{
				hScrollBar.Value = 0;
			}
			if (FirstSelectedChar / charsInLine >= firstVisibleRow + this.visibleLinesCount)
			{
				vScrollBar.Value++;
			}
			Refresh();
		}

		// key board move up..
		protected virtual void MoveUp()
		{
			if (this.isNowKeySelect)
			{
				FirstSelectedChar = LastSelectedChar;
			}
			this.isNowSelect = false;
			this.isNowKeySelect = false;
			// Moves one line up only if that index exists, otherwise the caret stays. The view
			// scrolls up one line when the caret leaves the top.
			if (FirstSelectedChar - charsInLine >=0)
			{
				FirstSelectedChar -= charsInLine; 
			}
			LastSelectedChar = FirstSelectedChar;
			if (FirstSelectedChar / charsInLine < firstVisibleRow)
			{
				vScrollBar.Value--;
			}
			Refresh();
		}

		// move down
		protected virtual void MoveDown()
		{
			if (this.isNowKeySelect)
			{
				FirstSelectedChar = LastSelectedChar;
			}
			this.isNowSelect = false;
			this.isNowKeySelect = false;
			// Moves one line down only while the target index is still inside the data.
			if (FirstSelectedChar + charsInLine < BinaryData.Length)
			{
				FirstSelectedChar += charsInLine; 
			}
			LastSelectedChar = FirstSelectedChar;
			if (FirstSelectedChar / charsInLine >= firstVisibleRow + this.visibleLinesCount)
			{
				vScrollBar.Value++;
			}
			Refresh();
		}
		
		// same as move left..
		protected virtual void MoveShiftLeft()
		{
			// Shift movement keeps FirstSelectedChar as the anchor and moves only
			// LastSelectedChar. The flag tells the next plain arrow to collapse to this end.
			this.isNowKeySelect = true;
			this.isNowSelect = false;
			if (LastSelectedChar> 0)
			{
				LastSelectedChar--;		
			}
			if (this.LastSelectedChar % charsInLine < firstVisibleColumn)
			{
				hScrollBar.Value--;
			}
			if (LastSelectedChar % charsInLine == charsInLine - 1)
			{
				hScrollBar.Value = hScrollBar.Maximum - this.visibleCharsInLine;
			}
			if (LastSelectedChar /charsInLine < firstVisibleRow)
			{
				vScrollBar.Value--;
			}
			Refresh();
		}

		// move right
		protected virtual void MoveShiftRight()
		{
			this.isNowKeySelect = true;
			this.isNowSelect = false;
			// The moving end stops at the last byte. The scroll adjustments follow the same rules
			// as MoveRight, applied to the moving end.
			if (LastSelectedChar < this.BinaryData.Length -1)
			{
				LastSelectedChar++;
			}
			if (LastSelectedChar % charsInLine >= firstVisibleColumn + this.visibleCharsInLine)
			{
				hScrollBar.Value++;
			}
			if (LastSelectedChar % charsInLine == 0)
			{
				hScrollBar.Value = 0;
			}
			if (LastSelectedChar / charsInLine >= firstVisibleRow + this.visibleLinesCount)
			{
				vScrollBar.Value++;
			}
			Refresh();
		}

		// move up..
		protected virtual void MoveShiftUp()
		{
			this.isNowKeySelect = true;
			this.isNowSelect = false;
			// The moving end steps one line up only while the target is at or above 0.
			if (LastSelectedChar - charsInLine >= 0)
			{
				LastSelectedChar -= charsInLine; 
			}
			if (LastSelectedChar / charsInLine < firstVisibleRow)
			{
				vScrollBar.Value--;
			}
			Refresh();
		}

		// move down
		protected virtual void MoveShiftDown()
		{
			this.isNowKeySelect = true;
			this.isNowSelect = false;
			// The moving end steps one line down only while the target is still a valid index.
			if (LastSelectedChar + charsInLine <= BinaryData.Length- 1)
			{
				LastSelectedChar += charsInLine; 
			}
			if (LastSelectedChar / charsInLine >= firstVisibleRow + this.visibleLinesCount)
			{
				vScrollBar.Value++;
			}
			Refresh();
		}


		/// /// 
		// public methods
		public virtual void addText(string newText)
		{
			// Each add overload fills in the missing colors from the current fore and background
			// colors, then repaints.
			mainAddText(newText, currentColor, backgroundColor);
			Refresh();
		}
		
		public virtual void addText(string newText, Color foreColor)
		{
			mainAddText(newText, foreColor, backgroundColor);
			Refresh();
		}

		public virtual void addText(string newText, Color foreColor, Color backColor)
		{
			mainAddText(newText, foreColor, backColor);
			Refresh();
		}
		
		// add binary data..
		public virtual void addBinary(byte[] newData)
		{
			mainAddBinary(newData,currentColor, backgroundColor);
			Refresh();
		}

		public virtual void addBinary(byte[] newData, Color fColor)
		{
			mainAddBinary(newData, fColor, backgroundColor);
			Refresh();
		}
		public virtual void addBinary(byte[] newData, Color fColor, Color bColor)
		{
			mainAddBinary(newData, fColor, bColor);
			Refresh();
		}

		// clear data..
		public virtual void clear()
		{
			// Resets scrolling, selection, buffer and color runs but does not repaint. The Text
			// and BinaryData setters repaint through the add call that follows.
			vScrollBar.Value = 0;
			firstSelectedChar = -1;
			lastSelectedChar = -1;
			bData = new byte[0];
			this.textInfo.clear();
		}
			
		// properties to colors
		// give us to change colors
		public virtual Color CurrentForeColor
		{
			get
			{
				return currentColor;
			}
			set
			{
				// Applies only to text added afterwards. Existing runs keep the colors textInfo
				// stored for them.
				currentColor = value;
			}
		}

		public virtual Color CurrentBackgroundColor
		{
			get
			{
				return backgroundColor;
			}
			set
			{
				backgroundColor = value;
			}
		}

		public virtual Color SelectionBackgroundColor
		{
			get
			{
				return selectionBackgroundColor;
			}
			set
			{
				// The setter stores only the color. selectionBrush, which paints selected
				// backgrounds, was built from the original value in the constructor.
				selectionBackgroundColor = value;
			}
		}
		public virtual Color SelectionColor
		{
			get
			{
				return selectionColor;
			}
			set
			{
				selectionColor = value;
			}
		}

		// max chars in line..
		public int MaxCharsInLine
		{
			get
			{
				return this.maxCharsInLine;
			}
			set
			{
				// Zero or negative values are stored as -1, meaning no limit. The change takes
				// effect at the next layout pass, on paint or resize.
				this.maxCharsInLine = value;
				if (this.maxCharsInLine <= 0)
				{
					this.maxCharsInLine = -1;
				}
			}
		}

		// min chars in line..
		public int MinCharsInLine
		{
			get
			{
				return this.minCharsInLine;
			}
			set
			{
				this.minCharsInLine = value;
				if (this.minCharsInLine <= 0)
				{
					this.minCharsInLine = -1;
				}
			}
		}
		
		// margins..
		// top margin
		public int TopMargin
		{
			get
			{
				return topMargin;
			}
			set
			{
				// Each margin setter repaints, and OnPaint recomputes the visible area from the
				// new margins.
				topMargin = value;
				Refresh();
			}
		}
		
		// bottom margin..
		public int BottomMargin
		{
			get
			{
				return bottomMargin;
			}
			set
			{
				bottomMargin = value;
				Refresh();
			}
		}
		
		// left margin
		public int LeftMargin
		{
			get
			{
				return leftMargin;
			}
			set
			{
				leftMargin = value;
				Refresh();
			}
		}
		
		// rightMargin
		public int RightMargin
		{
			get
			{
				return rightMargin;
			}
			set
			{
				rightMargin = value;
				Refresh();
			}
		}
		
		// select all chars..
		public virtual void selectAll()
		{
			// Covers indices 0 to Length-1. With empty data the end is -1.
			this.FirstSelectedChar = 0;
			this.LastSelectedChar = BinaryData.Length - 1;
			Refresh();
		}
		
		// select some region of text..
		// and scroll window to selected..
		public virtual void selectRegion(int pos, int len)
		{
			// Throws when the start or the end is past the data. For example, 10 bytes with pos 8
			// and len 3 end at 10 and throw. It does not scroll.
			if (pos >= bData.Length || pos + len - 1 >= bData.Length)
			{
				throw new ArgumentOutOfRangeException("Selected out of Text");
			}
			firstSelectedChar= pos;
			lastSelectedChar = pos + len - 1;
			Refresh();
		}

		// give us to scroll to some position of text..
		public virtual void scrollToPosition(int k)
		{
			// Splits k into row and column. For example, k = 100 at 16 per line gives row 6 and
			// column 4. Each is then limited so that a full page still fits.
			int m = k / charsInLine;
			int n = k % charsInLine;
			vScrollBar.Value = Math.Min(Math.Max(vScrollBar.Maximum - visibleLinesCount, 0), m);
			hScrollBar.Value = Math.Min(Math.Max(hScrollBar.Maximum - visibleCharsInLine, 0), n);
			Refresh();
		}
		
		// select some text and scroll to it..
		public virtual void find(int pos, int len)
		{
			try
			{
				// Any out-of-range request, from here or from selectRegion, is swallowed, so find
				// then changes nothing. Otherwise the region is selected before the view scrolls
				// to its start.
				if (pos + len > bData.Length)
				{
					throw new ArgumentOutOfRangeException("Not data in this position");
				}
				selectRegion(pos, len);
				scrollToPosition(pos);
			}
			catch{}
		}

		// scroll bars mode..
		public bool ScrollsVisible
		{
			get
			{
				return scrollsVisible;
			}
			set
			{
				this.scrollsVisible = value;
				this.vScrollBar.Visible = scrollsVisible;
				this.hScrollBar.Visible = scrollsVisible;
				Refresh();
			}
		}

		// scroll bar positions..
		// vertical
		public int VerticalPosition
		{
			get
			{
				return this.vScrollBar.Value;
			}
			set
			{
				// Values outside Minimum..Maximum-1 are ignored silently.
				if (this.vScrollBar.Maximum > value && this.vScrollBar.Minimum <= value)
				{
					this.vScrollBar.Value = value;
				}
			}
		}

		// horizontal..
		public int HorizontalPosition
		{
			get
			{
				return this.hScrollBar.Value;
			}
			set
			{
				// Unlike VerticalPosition, an out-of-range value throws here.
				if (this.hScrollBar.Maximum > value && this.hScrollBar.Minimum <= value)
				{
					this.hScrollBar.Value = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException("Position out of range");
				}
			}
		}

		// minimum height & minimum width of control..
		public int MinimumHeight
		{
			get
			{
				return minHeight;
			}
			set
			{
				minHeight = Math.Min(50, value);
			}
		}

		public int MinimumWidth
		{
			get
			{
				return minWidth;
			}
			set
			{
				minWidth = Math.Min(50, value);
			}
		}

		// full Width of text in char line..
		public int fullRowWidth
		{
			get
			{	
				// Pixel width of one full logical line, including columns scrolled out of view.
				return charSize.Width * charsInLine;
			}
		}

		// count of lines..
		public int LinesCount
		{
			get
			{
				return linesCount;
			}
		}
		
		// count of visible lines..
		public int VisibleLinesCount
		{
			get
			{
				return visibleLinesCount;
			}
		}

		//first selected char..
		public virtual int FirstSelectedChar
		{
			get
			{
				return firstSelectedChar;
			}
			set
			{
				firstSelectedChar = value;
			}
		}
		
		// last.
		public virtual int LastSelectedChar
		{
			get
			{
				return lastSelectedChar;
			}
			set
			{
				lastSelectedChar = value;
			}
		}

		public int FirstVisibleLine
		{
			get
			{
				return firstVisibleRow;
			}
		}

		public int LastVisibleChar
		{
			get
			{
				return lastVisibleChar;
			}
		}
		
		// context menu activation
		public bool IsContextMenuActive
		{
			get
			{
				return isContextMenuActive;
			}
			set
			{
				isContextMenuActive = value;
			}
		}

		/// <summary>
		/// DataChanged receives the whole buffer after each append. The scroll events receive the
		/// scroll bar's new value.
		/// </summary>
		public delegate void DataChangeDelegate(byte[] bData);
		public delegate void ScrollBarValueChanged(int newValue);
	}
}
