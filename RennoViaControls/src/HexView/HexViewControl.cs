namespace RennoVia.Controls.HexView
{
	using System;
	using System.Drawing;

	/// <summary>
	/// Shows bytes as fixed rows of 84 characters: a 10-char offset, 5 spaces, 48 hex chars (3 per
	/// byte), 5 spaces, then 16 raw byte characters.
	/// </summary>
	public class HexViewControl : TextRange.TextRangeControl
	{
		#region Constants
		private const int positionCharsCount=10;
		private const int binaryCharsCount=16;
		private const int hexChars=3;
		/// <summary>
		/// 16 bytes times 3 chars ("0A ") gives 48 hex chars per row.
		/// </summary>
		private const int hexCharsCount=binaryCharsCount*hexChars;
		private const int firstMarginLength=5;
		private const int secondMarginLength=5;
		#endregion

		#region Fields

		// manager for synchronizing text view of many controls
		private HexManager hexManager;

		// for freezing selecting region changes in Manager
		bool freeze=false;

		// highlighting color for select
		private Color HighlightSelectionColor=Color.Red;

		// what type of select are we?
		enum SelectionType
		{
			Standart, 
			Hex
		}
		enum NowSelection
		{
			None, 
			Hex, 
			Binary, 
			Position
		}
		NowSelection nowSelectType = NowSelection.None;
		int firstSelectedLine = -1;
		int lastSelectedLine = -1;
		Color positionColor = Color.DarkGray;
		Color positionBackgroundColor = Color.White;
		// what are we now selecting
		SelectionType selectType;

		// data as array of bytes
		byte[] binary;

		// info about foreground and background colors of added blocks
		RennoVia.Controls.TextRange.TextInfo binaryInfo;

		// array of bytes, representing positions, which stays befor each text
		byte[] firstMarginBytes;

		//..and after hext representation
		byte[] secondMarginBytes;

		// count of chars in screen view (string)
		private int sumCharsCount;
		#endregion

		
		#region Constructor
		public HexViewControl()
		{
			// 10+5+48+5+16 = 84 characters in every screen row.
			sumCharsCount=positionCharsCount+firstMarginLength+hexCharsCount+
					secondMarginLength+binaryCharsCount;
			// Min and max are both set to the row width so every row is exactly 84 chars and the
			// column arithmetic below stays valid.
			MinCharsInLine=sumCharsCount;
			MaxCharsInLine=sumCharsCount;
			BuildMargins();
			binary=new byte[]{};
			selectType=SelectionType.Hex;
			binaryInfo=new RennoVia.Controls.TextRange.TextInfo();
			blockFlag=true;
			firstSelectedChar=-1;
			lastSelectedChar=-1;
		}
		#endregion Constructor

		#region Methods
		/// <summary>
		/// Each call copies the whole existing buffer and rebuilds all screen rows, so cost grows
		/// with total data size on every append.
		/// </summary>
		protected virtual void addBinaryData(byte[] data,Color fC,Color bC)
		{
			binary=sumBytes(binary,data);
			// Colour runs are recorded by length in append order, so they line up with byte
			// offsets in binary.
			binaryInfo.addItem(data.Length,fC,bC);
			BuildScreenData();
			// Passes the full buffer, not just the appended part.
			DataChange(binary);
			Refresh();
		}


		protected override void mainAddText(string newText,Color fC,Color bC)
		{
			// The cast keeps only the low 8 bits of each char, so characters above 255 do not
			// survive the round trip.
			byte[] data=new byte[newText.Length];
			for(int i=0;i<newText.Length;i++)
				data[i]=(byte) newText[i];
			addBinaryData(data,fC,bC);
		}

		
		public override void addBinary(byte[] newData)
		{
			addBinaryData(newData,CurrentForeColor,CurrentBackgroundColor);
			return;
		}
		
		public override void addBinary(byte[] newData,Color fC)
		{
			addBinaryData(newData,fC,CurrentBackgroundColor);
			return;
		}

		public override void addBinary(byte[] newData,Color fC,Color bC)
		{
			addBinaryData(newData,fC,bC);
			return;
		}

		public override void addText(string newText)
		{
			mainAddText(newText,currentColor,CurrentBackgroundColor);
			Refresh();
			return;
		}
		
		public override void addText(string newText,Color foreColor)
		{
			mainAddText(newText,foreColor,CurrentBackgroundColor);
			Refresh();
			return;
		}
		
		public override void addText(string newText,Color foreColor,Color backColor)
		{
			mainAddText(newText,foreColor,backColor);
			Refresh();
			return;
		}

		/// <summary>
		/// Builds data for outputting on screen
		/// </summary>
		protected void BuildScreenData()
		{
			base.clear();
			// Example: 20 bytes gives one full line plus a partial line, so charsCount = 2*84 =
			// 168.
			int linesCount=binary.Length/binaryCharsCount;
			int charsCount=linesCount*sumCharsCount;
			if(binary.Length%binaryCharsCount!=0)
				charsCount+=sumCharsCount;
			byte[] BinaryForm=new byte[charsCount];
			byte[] partOfBinary=new byte[binaryCharsCount];
			int pos=0;
			for(int i=0;i<linesCount;i++)
			{
				// Each row starts at a multiple of 84, matching charsInLine used by GetCoords.
				pos=i*sumCharsCount;
				insertBytes(BinaryForm,pos,
					getPositionBytes(i*binaryCharsCount));
				pos+=positionCharsCount;
				insertBytes(BinaryForm,pos,firstMarginBytes);
				pos+=firstMarginLength;

				// copy part of binary data for converting to hex
				Array.Copy(binary,i*binaryCharsCount,partOfBinary,0,
					binaryCharsCount);

				insertBytes(BinaryForm,pos,getHexBytes(partOfBinary));
				pos+=hexCharsCount;
				insertBytes(BinaryForm,pos,secondMarginBytes);
				pos+=secondMarginLength;

				insertBytes(BinaryForm,pos,partOfBinary);

			}
			// The last partial row still takes a full 84 chars; its hex part is padded by
			// getHexBytes and its character part by the loop below.
			if(binary.Length%binaryCharsCount!=0)
			{
				partOfBinary=new byte[binary.Length%binaryCharsCount];
				pos=linesCount*sumCharsCount;
				insertBytes(BinaryForm,pos,
					getPositionBytes(linesCount*binaryCharsCount));
				pos+=positionCharsCount;
				insertBytes(BinaryForm,pos,firstMarginBytes);
				pos+=firstMarginLength;
				Array.Copy(binary,linesCount*binaryCharsCount,
					partOfBinary,0,partOfBinary.Length);
				insertBytes(BinaryForm,pos,getHexBytes(partOfBinary));
				pos+=hexCharsCount;
				insertBytes(BinaryForm,pos,secondMarginBytes);
				pos+=secondMarginLength;
				insertBytes(BinaryForm,pos,partOfBinary);
				// With 4 bytes in the last row this writes 12 spaces into the last 12 cells,
				// filling the unused character column.
				for(int i=1;i<binaryCharsCount-partOfBinary.Length+1;i++)
					BinaryForm[BinaryForm.Length-i]=(byte)' ';
			}
			this.bData=BinaryForm;
		}


		/// <summary>
		/// Returns number in hex-view
		/// </summary>
		/// <param name="b">number converting to hex</param>
		/// <returns>string with converted value</returns>
		protected string getHex(int b)
		{
			string s;
			// binaryCharsCount is 16, so this is a base-16 conversion with lowercase digits and no
			// leading zeros.
			s=Convert.ToString(b,binaryCharsCount);
			return s;
		}


		/// <summary>
		/// converts byte array in hex representation in array of bytes
		/// </summary>
		/// <param name="data">byte array for converting</param>
		/// <returns>array of bytes in hex</returns>
		protected byte[] getHexBytes(byte[] data)
		{
			string s="";
			string tmp="";
			for(int i=0;i<data.Length;i++)
			{
				tmp=getHex(data[i]);
				// Pads single digits so each byte always takes exactly two hex chars.
				if(tmp.Length==1)
					tmp="0"+tmp;
				s=s+tmp+" ";
			}

			// Pads a short row with three spaces per missing byte so the hex part is always 48
			// chars.
			for(int i=data.Length;i<binaryCharsCount;i++)
				s=s+"   ";

			return getStrBytes(s);
		}


		/// <summary>
		/// converting position of line in file
		/// </summary>
		/// <param name="pos">position of line in file</param>
		/// <returns>array of bytes converting from string</returns>
		protected byte[] getPositionBytes(int pos)
		{
			string start="0x";
			string s=getHex(pos);
			string nullString="00000000";
			// "0x" plus 8 zero-padded digits gives exactly positionCharsCount (10) chars; for
			// example offset 32 becomes "0x00000020".
			string res=start+nullString.Substring(0,8-s.Length)+s;
			return getStrBytes(res);
		}


		/// <summary>
		/// converts string to the array of bytes
		/// </summary>
		/// <param name="s">string for converting</param>
		/// <returns>array of bytes</returns>
		protected byte[] getStrBytes(string s)
		{
			// Each char is cast to one byte; the strings built here hold only ASCII hex digits,
			// spaces and "0x".
			byte[] res=new byte[s.Length];
			for(int i=0;i<s.Length;i++)
				res[i]=(byte) s[i];
			return res;
		}


		/// <summary>
		/// Concatenates two arrays of bytes
		/// </summary>
		/// <param name="b1">first array</param>
		/// <param name="b2">second array</param>
		/// <returns>new array, contained b1 and b2</returns>
		protected byte[] sumBytes(byte[] b1,byte[] b2)
		{
			byte[] b=new byte[b1.Length+b2.Length];
			Array.Copy(b1,0,b,0,b1.Length);
			Array.Copy(b2,0,b,b1.Length,b2.Length);
			return b;
		}


		/// <summary>
		/// Inserts array of bytes in another array
		/// </summary>
		/// <param name="b1">array for inserting</param>
		/// <param name="pos">position of inserting in array</param>
		/// <param name="b2">array which we'll insert</param>
		protected void insertBytes(byte[] b1,int pos,byte[] b2)
		{
			// b1 must have room for b2 at pos; nothing is checked beyond what Array.Copy itself
			// does.
			Array.Copy(b2,0,b1,pos,b2.Length);
		}


		/// <summary>
		/// fills margins by spaces
		/// </summary>
		protected void BuildMargins()
		{
			firstMarginBytes=new byte[firstMarginLength];
			secondMarginBytes=new byte[secondMarginLength];
			for(int i=0;i<firstMarginBytes.Length;i++)
				firstMarginBytes[i]=(byte) ' ';
			for(int i=0;i<secondMarginBytes.Length;i++)
				secondMarginBytes[i]=(byte) ' ';
		}
		

		/// <summary>
		/// Deletes all binary data of control
		/// </summary>
		public override void clear()
		{
			// The colour runs are cleared too, so they restart at offset zero with the next
			// append.
			binary=new byte[]{};
			binaryInfo.clear();
			base.clear();
		}
		#endregion

		#region Mouse Events
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			if(nowSelectType != NowSelection.None)
			{
				int charNumber=getCharNumber(e.X,e.Y);
				int x,y;
				GetCoords(charNumber,out x,out y);
				// numInBinary returns -1 outside the hex and character columns; that case falls
				// back to the current end of the selection.
				int num = numInBinary(x,y);
				// Clamps a pointer past the last byte, including empty cells at the end of a
				// partial row.
				if(num >= binary.Length)
					num = binary.Length-1;
				if(num == -1)
					num = LastSelectedChar;
				if(nowSelectType == NowSelection.Hex && isHex(x,y))
				{
					int newFirstCh = LastSelectedChar;
					LastSelectedChar = num;
					// Only the changed range is redrawn onto the off-screen bitmap, which is then
					// copied straight to the window.
					DrawHexRegion(newFirstCh,LastSelectedChar,shadowGraph);
					using(System.Drawing.Graphics gh = System.Drawing.Graphics.FromHwnd(this.Handle))
						gh.DrawImage(drawBitmap,0,0);

				}
				if(nowSelectType == NowSelection.Binary && isBinary(x,y))
				{
					int newFirstCh = LastSelectedChar;
					LastSelectedChar = num;
					DrawHexRegion(newFirstCh,LastSelectedChar,shadowGraph);
					using(System.Drawing.Graphics gh = System.Drawing.Graphics.FromHwnd(this.Handle))
						gh.DrawImage(drawBitmap,0,0);
				}
				if(nowSelectType == NowSelection.Position)
				{
					lastSelectedLine = y;
					if(lastSelectedLine>= firstSelectedLine)
					{
						// Whole-line selection: the range runs from the first byte of the start
						// line to the last byte of the current line.
						FirstSelectedChar = firstSelectedLine*binaryCharsCount;
						LastSelectedChar = (lastSelectedLine+1)*binaryCharsCount-1;
					}
					else
					{
						// Dragging upward reverses the ends so both the start line and the current
						// line stay fully covered.
						FirstSelectedChar = (firstSelectedLine+1)*binaryCharsCount-1;
						LastSelectedChar = lastSelectedLine*binaryCharsCount;
				
					}
					Refresh();
				}
				// Pointer above the visible area scrolls up one row while dragging.
				if(e.Y<visibleRectangle().Location.Y && vScrollBar.Value>vScrollBar.Minimum)
				{
					LastSelectedChar = firstVisibleRow*binaryCharsCount;
					int val = vScrollBar.Value;
					val--;
					controlVerticalValue(ref val);
					vScrollBar.Value = val;
				}
				// Pointer below the visible area extends the selection to the end of the next row,
				// clamps it to the data and scrolls down one row.
				if(e.Y>visibleRectangle().Location.Y+visibleRectangle().Height &&
					vScrollBar.Value< vScrollBar.Maximum-1)
				{
					int tmpLast = LastSelectedChar;
					LastSelectedChar = (firstVisibleRow+visibleLinesCount+1)
						*binaryCharsCount-1;
					if(LastSelectedChar >= binary.Length)
						LastSelectedChar = binary.Length-1;
					DrawHexRegion(tmpLast,LastSelectedChar,shadowGraph);
					using(System.Drawing.Graphics gh = System.Drawing.Graphics.FromHwnd(this.Handle))
						gh.DrawImage(drawBitmap,0,0);
					int val=vScrollBar.Value;
					val++;
					controlVerticalValue(ref val);
					vScrollBar.Value=val;
				}
			}
			base.OnMouseMove (e);

		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				int charNumber=getCharNumber(e.X,e.Y);
				int x,y;
				GetCoords(charNumber,out x,out y);
				int num = numInBinary(x,y);
				if(num >= binary.Length)
					num = binary.Length-1;
				// Writes the field directly, so the manager is not told about this clamp.
				if(lastSelectedChar >= bData.Length)
					lastSelectedChar = bData.Length-1;
					
				if(nowSelectType == NowSelection.Hex && isHex(x,y))
				{
					lastSelectedChar = num;
				}
				if(nowSelectType == NowSelection.Binary && isBinary(x,y))
				{
					lastSelectedChar = num;
				}
				if(nowSelectType == NowSelection.Position)
				{
					lastSelectedLine = y;
					if(lastSelectedLine>= firstSelectedLine)
					{
						FirstSelectedChar = firstSelectedLine*binaryCharsCount;
						LastSelectedChar = (lastSelectedLine+1)*binaryCharsCount-1;
					}
					else
					{
						FirstSelectedChar = (firstSelectedLine+1)*binaryCharsCount-1;
						LastSelectedChar = lastSelectedLine*binaryCharsCount;
				
					}
				}

			}
			// Ends any drag mode, whether or not the left button was released.
			nowSelectType = NowSelection.None;
			isNowSelect=false;
			Refresh();
			base.OnMouseUp(e);
		}


		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// Clears the old selection through the properties so a manager, if set, sees the
				// reset.
				FirstSelectedChar=-1;
				LastSelectedChar=-1;
				firstSelectedLine = -1;
				lastSelectedLine = -1;
				Refresh();
				// getting number of char which are we digtizing
				int charNumber=getCharNumber(e.X,e.Y);
				int x,y;
				GetCoords(charNumber,out x,out y);
				int num = numInBinary(x,y);
				if(num >= binary.Length)
					num = binary.Length-1;

				// getting start position in selecting text						
				if(nowSelectType == NowSelection.None)
				{
					// Decides which column the drag belongs to; later moves only extend it while
					// the pointer stays in that same column.
					if(isHex(x,y))
					{
						FirstSelectedChar = num;
						LastSelectedChar = num;
						nowSelectType = NowSelection.Hex;
					}
					if(isBinary(x,y))
					{
						FirstSelectedChar = num;
						LastSelectedChar = num;
						nowSelectType = NowSelection.Binary;
					}
					if(isPosition(x,y))
					{
						firstSelectedLine = y;
						// A click on the offset column selects the whole 16-byte line.
						FirstSelectedChar = firstSelectedLine*binaryCharsCount;
						lastSelectedLine = y;
						LastSelectedChar = (y+1)*binaryCharsCount-1;
						nowSelectType = NowSelection.Position;
					}

				}

				if(nowSelectType == NowSelection.Hex && isHex(x,y))
				{
					LastSelectedChar = num;
				}
				if(nowSelectType == NowSelection.Binary && isBinary(x,y))
				{
					LastSelectedChar = num;
				}
				if(nowSelectType == NowSelection.Position)
				{
					lastSelectedLine = y;
					// This uses charsInLine (84), not binaryCharsCount.
					LastSelectedChar = (lastSelectedLine+1)*charsInLine;
				}
			}

			// We are selecting text now
			isNowSelect=true;
			if(e.Button==System.Windows.Forms.MouseButtons.Right)
				ShowContextMenu(e);
			base.OnMouseDown(e);
		}
		#endregion Mouse Events

		#region Drawings
		/// <summary>
		/// Draws region in hex-view chars
		/// </summary>
		/// <param name="min">first char in region</param>
		/// <param name="max">last  char in region</param>
		/// <param name="e">place(graphics) where we'll draw</param>
		protected virtual void DrawHexRegion(int min,int max,Graphics e)
		{
			// Callers may pass the ends in either order.
			if(max<min) 
			{  // возможно символы表 в неправильном пор駭ке
				int i=min;
				min=max;
				max=i;
			}
			for(int i=min;i<=max;i++)
			{
				int x,y,abs;
				// drawing binary representation:
				CoordsInBinary(i,out x,out y,out abs);
				drawChar(abs,x,y,e);
				// drawing Hex representation
				CoordsInHex(i,out x,out y,out abs);
				drawChar(abs,x,y,e);
				drawChar(abs+1,x+1,y,e);
				drawChar(abs+2,x+2,y,e);

			}
		}



		/// <summary>
		/// Renders whole text
		/// </summary>
		protected override void drawText()
		{
			drawText(0,bData.Length-1,shadowGraph);
		}


		/// <summary>
		/// Renders region of text
		/// </summary>
		/// <param name="min">first char in text for rendering</param>
		/// <param name="max">last char for rendering</param>
		/// <param name="e">place for drawing</param>
		protected override void drawText(int min,int max,Graphics e)
		{
			// important - these methods are for drawing only whole screen
			// text and it's needed for optimution
			findFirstVisibleChar();
			findLastVisibleChar();

			findFirstVisibleRow();
			findFirstVisibleColumn();
			int num;
			bool flag=false;
			if(max<min)
			{  // возможно символы表 в неправильном пор駭ке
				int i=min;
				min=max;
				max=i;
			}
			// Only visible rows and columns are walked, so min and max just filter which visible
			// cells are painted.
			for(int i=0;(i<=visibleLinesCount) && (!flag);i++)
			{
				int MaxI=Math.Min(charsInLine,visibleCharsInLine);
				for(int j=0;(j<MaxI) && (!flag);j++)
				{
					num=(firstVisibleRow+i)*charsInLine+j+firstVisibleColumn;
					// Cells run in order, so the first one past the data ends both loops.
					if(num>=bData.Length)
						// we're in the end of selecting region so
						// ending rendering
						flag=true;
					else
					{
						// checking that char is in selecting reg
						if(num>=min && num<=max)
							drawChar(num,j,i,shadowGraph);
					}
				}
			}
		}


		/// <summary>
		/// Draws char on the place (screen coordinates)
		/// </summary>
		/// <param name="k">number of char which we'll draw</param>
		/// <param name="j">horizontal screen coord</param>
		/// <param name="i">vertical screen coord</param>
		/// <param name="e">Graphics place for drawning</param>
		protected override void drawChar(int k,int j,int i,Graphics e)
		{
			try
			{
				int x = j*charSize.Width+
					(visibleRectangle()).Location.X;
				int y = i*charSize.Height+
					(visibleRectangle()).Location.Y;
				System.Drawing.Brush foreBrush=
					new SolidBrush(Color.Firebrick);
				System.Drawing.Brush backBrush=
					new SolidBrush(Color.Firebrick);
				GetCharBrushes(k,out foreBrush,out backBrush);
				string writeChar = "";
				if(k < bData.Length && k >= 0)
				{
					// drawing the char with its background
					writeChar = getStrByte(bData[k]);
					// The background is drawn 2 pixels to the right of the text origin.
					e.FillRectangle(backBrush,x+2,y,
						charSize.Width,charSize.Height);
					e.DrawString(writeChar,
						Font, foreBrush,x,y);
				}
			}
			catch(Exception er)
			{
				er.ToString();
			}
		}


		// returns forecolor and backcolor brushes
		protected override void GetCharBrushes(int index,out Brush foreBrush,
			out Brush backBrush)
		{
			// getting foreground and background colors for char
			int min=Math.Min(firstSelectedChar,lastSelectedChar);
			int max=Math.Max(firstSelectedChar,lastSelectedChar);
			int minLine=Math.Min(firstSelectedLine,lastSelectedLine);
			int maxLine=Math.Max(firstSelectedLine,lastSelectedLine);
			int x,y;
			GetCoords(index,out x,out y);
			// num is a byte index, or -1 for offset and margin cells; colours are looked up by
			// byte, so a byte's hex and character cells share colours.
			int num=numInBinary(x,y);
			backBrush= new SolidBrush(binaryInfo.getCharBackColor(num));
			foreBrush= new SolidBrush(binaryInfo.getCharForeColor(num));
			if(isPosition(x,y))	
			{
				backBrush= new SolidBrush(PositionBackgroundColor);
				foreBrush= new SolidBrush(PositionColor);
			}
			// if we're selecting some text
			// testing is index in select region or not and we're change colors
			if(selectType==SelectionType.Hex)
			{
				// The -1 check keeps margin and offset cells out of the selection colouring.
				if(num>=min && num<=max && num != -1)
				{
					foreBrush=new SolidBrush(selectionColor);
					backBrush=selectionBrush;
				}
				// In a whole-line selection the offset text of the selected lines is drawn in the
				// highlight colour.
				if(y>=minLine && y<=maxLine && isPosition(x,y))
				{
					foreBrush = new SolidBrush(HighlightSelectionColor);
				}
			}
			// Standard mode compares raw screen cell indices instead of byte indices.
			if(index>=min && index<=max && selectType==SelectionType.Standart)
			{
				foreBrush=new SolidBrush(selectionColor);
				backBrush=selectionBrush;

			}

		}
		#endregion

		#region scrolling
		public override void scrollToPosition(int k)
		{
			// k is a byte index; dividing by 16 gives its row, which is the scroll value.
			int x=k/binaryCharsCount;
			controlVerticalValue(ref x);
			vScrollBar.Value=x;

		}
		#endregion 
		#region Private service methods for converting coords
		private void GetCoords(int n,out int x,out int y)
		{
			y=n/charsInLine;
			// x is 1-based: screen column 0 becomes x = 1. The column tests below rely on this.
			x=n%charsInLine+1;
		}

		private void CoordsInHex(int index, out int col, out int row,
			out int abs)
		{
			// Hex cells start at column 15 (10 offset + 5 margin), 3 columns per byte; byte 5 in a
			// row is at column 30.
			col=15+(index%binaryCharsCount)*hexChars;
			row=index/binaryCharsCount;
			// abs is the index of the cell in bData; col and row are then made relative to the
			// visible window.
			abs=(row)*charsInLine+col;
			col=col-firstVisibleColumn;
			row=row-firstVisibleRow;
		}

		private void CoordsInBinary(int index, out int col, out int row,
			out int abs)
		{
			// Character cells start at column 68 (10+5+48+5).
			col=68+(index%binaryCharsCount);
			row=index/binaryCharsCount;
			abs=(row)*charsInLine+col;
			col=col-firstVisibleColumn;
			row=row-firstVisibleRow;
		}
		private int numInBinary(int x,int y)
		{
			int num = -1;
			if(isBinary(x,y))
				num = y*binaryCharsCount+x-68-1;
			if(isHex(x,y))
				num = y*binaryCharsCount+(x-binaryCharsCount)/hexChars;
			return num;
		}

		private bool isBinary(int x,int y)
		{
			bool res = false;
			if(x> 68 && x<= (68+binaryCharsCount))
				res = true;
			return res;
		}
		private bool isHex(int x,int y)
		{
			bool res = false;
			// With 1-based x this covers columns 15 to 62, all 48 hex cells.
			if(x> 15 && x<= (15+binaryCharsCount*hexChars))
				res = true;
			return res;
		}

		private bool isPosition(int x,int y)
		{
			bool res = false;
			// With 1-based x this covers columns 0 to 9, the "0x" offset text.
			if(x<= positionCharsCount)
				res = true;
			return res;
		}
		#endregion 

		#region Methods for key process
		protected override void MoveLeft()
		{
			isNowSelect=false;
			// After a Shift selection the caret starts from the moving end.
			if (isNowKeySelect) 
				firstSelectedChar=lastSelectedChar;
			isNowKeySelect=false;
			if(firstSelectedChar<=0)
			{
				firstSelectedChar=0;
				lastSelectedChar=0;
			}
			else
			{
				firstSelectedChar--;
				lastSelectedChar=firstSelectedChar;
			}
			// The byte's position in its row (0-15) is compared with the first visible column.
			if(firstSelectedChar%binaryCharsCount<firstVisibleColumn)
				hScrollBar.Value--;
			// Moving left from the start of a row lands on byte 15 of the row above, so the view
			// scrolls fully right.
			if(firstSelectedChar%binaryCharsCount==15)
				hScrollBar.Value=hScrollBar.Maximum-visibleCharsInLine;
			if(firstSelectedChar/binaryCharsCount<firstVisibleRow)
				vScrollBar.Value--;
			Refresh();
		}
		#endregion


		#region other moving methods
		protected override void MoveRight()
		{
			if (isNowKeySelect)
				firstSelectedChar=lastSelectedChar;
			isNowSelect=false;
			isNowKeySelect=false;
			if(firstSelectedChar>=(BinaryData.Length-1))
			{
				firstSelectedChar=BinaryData.Length-1;
				lastSelectedChar=BinaryData.Length-1;
			}
			else
			{
				firstSelectedChar++;
				lastSelectedChar=firstSelectedChar;
			}
			if(firstSelectedChar%binaryCharsCount >=
				firstVisibleColumn+visibleCharsInLine)
				hScrollBar.Value++;
			// Moving onto byte 0 of a row scrolls the view fully left.
			if(firstSelectedChar%binaryCharsCount==0)
				hScrollBar.Value=0;
			if(firstSelectedChar/binaryCharsCount>=
				firstVisibleRow+visibleLinesCount)
				vScrollBar.Value++;
			Refresh();
		}


		protected override void MoveUp()
		{
			if (isNowKeySelect)
				firstSelectedChar=lastSelectedChar;
			isNowSelect=false;
			isNowKeySelect=false;
			// Moves one row up only if that row exists; otherwise the caret stays put.
			if(firstSelectedChar-binaryCharsCount >=0)
				firstSelectedChar = firstSelectedChar - binaryCharsCount;
			lastSelectedChar=firstSelectedChar;
			if(firstSelectedChar/binaryCharsCount<firstVisibleRow)
				vScrollBar.Value--;
			Refresh();
		}


		protected override void MoveDown()
		{
			if (isNowKeySelect)
				firstSelectedChar=lastSelectedChar;
			isNowSelect=false;
			isNowKeySelect=false;
			// Moves one row down only if a byte exists directly below.
			if(firstSelectedChar+binaryCharsCount < BinaryData.Length)
				firstSelectedChar = firstSelectedChar + binaryCharsCount;
			lastSelectedChar=firstSelectedChar;
			if(firstSelectedChar/binaryCharsCount>=
				firstVisibleRow+visibleLinesCount)
				vScrollBar.Value++;
			Refresh();
		}

		#endregion

		#region shift methods

		protected override void MoveShiftLeft()
		{
			isNowKeySelect=true;
			isNowSelect=false;
			if(lastSelectedChar>0)
				lastSelectedChar--;
			if(lastSelectedChar%binaryCharsCount<firstVisibleColumn)
				hScrollBar.Value--;
			if(lastSelectedChar%binaryCharsCount==15)
				hScrollBar.Value=hScrollBar.Maximum-visibleCharsInLine;
			if(lastSelectedChar/binaryCharsCount<firstVisibleRow)
				vScrollBar.Value--;
			Refresh();
		}

		protected override void MoveShiftRight()
		{
			isNowKeySelect=true;
			isNowSelect=false;
			if(lastSelectedChar<(BinaryData.Length-1))
				lastSelectedChar++;
			if(lastSelectedChar%binaryCharsCount >=
				firstVisibleColumn+visibleCharsInLine)
				hScrollBar.Value++;
			if(lastSelectedChar%binaryCharsCount==0)
				hScrollBar.Value=0;
			if(lastSelectedChar/binaryCharsCount>=
				firstVisibleRow+visibleLinesCount)
				vScrollBar.Value++;
			Refresh();
		}

		protected override void MoveShiftUp()
		{
			isNowKeySelect=true;
			isNowSelect=false;
			if(lastSelectedChar-binaryCharsCount >=0)
				lastSelectedChar -= binaryCharsCount;
			if(lastSelectedChar/binaryCharsCount<firstVisibleRow)
				vScrollBar.Value--;
			Refresh();

		}

		protected override void MoveShiftDown()
		{
			isNowKeySelect=true;
			isNowSelect=false;
			if(lastSelectedChar+binaryCharsCount<=BinaryData.Length-1)
				lastSelectedChar+=binaryCharsCount;
			if(lastSelectedChar/binaryCharsCount>=
				firstVisibleRow+visibleLinesCount)
				vScrollBar.Value++;
			Refresh();
		}

		#endregion
	
		
		#region properties
		public override byte[] BinaryData
		{
			get {	return binary;}
			set
			{
				// Setting the data replaces it instead of appending.
				clear();
				addBinary(value);
			}
		}
		
		public override string Text
		{
			set 
			{
				clear();
				addText(value);
			}
			get 
			{
				return base.Text;
			}
		}

		/// <summary>
		/// Color for text, drawn position as top of selecting
		/// alphablend with background color
		/// </summary>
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
		/// <summary>
		/// Background Color for text, drawn position as top of selecting
		/// alphablend with background color
		/// </summary>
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
		/// <summary>
		/// Unsubscribes this control from Manager's events.
		/// </summary>
		private void UnhookFromManagerEvents()
		{
			hexManager.DataChanged-=new System.EventHandler(HexManager_DataChanged);
			hexManager.PosChanged-=new System.EventHandler(HexManager_PosChanged);
		}


		/// <summary>
		/// Subscribes this control to Manager event.
		/// </summary>
		private void HookToManagerEvents()
		{
			hexManager.DataChanged+=new System.EventHandler(HexManager_DataChanged);
			hexManager.PosChanged+=new System.EventHandler(HexManager_PosChanged);
		}


		/// <summary>
		/// Get or set hex manager instance.
		/// </summary>
		public HexManager Manager
		{
			get
			{
				return hexManager;
			}
			set
			{
				// Unsubscribes from the old manager first so it no longer drives this control.
				if(hexManager!=null)
				{
					UnhookFromManagerEvents();
				}

				hexManager=value;

				if(hexManager!=null)
					HookToManagerEvents();
			}
		}
		#endregion

		#region Manager-events
		
		private void HexManager_DataChanged(object sender, System.EventArgs e)
		{
			clear();
			addBinary(hexManager.Data);
		}
		

		private void HexManager_PosChanged(object sender, System.EventArgs e)
		{
			// freeze is true while this control is itself pushing a position to the manager, so
			// its own change does not come back as a new find.
			if(!freeze)
			{
				// The manager's two positions can be in either order; find takes a start and a
				// length, so 3 and 7 give find(3, 5).
				int firstSel=Math.Min(hexManager.SecondPos,hexManager.CurrentPos);
				int secondSel=Math.Max(hexManager.SecondPos,hexManager.CurrentPos);
				find(firstSel,secondSel-firstSel+1);
			}
		}
		/// <summary>
		/// Find and select region defined by this parameters.
		/// </summary>
		/// <param name="pos">Position of find start.</param>
		/// <param name="len">Lenght of selection.</param>
		public virtual void OnSelect(int pos,int len)
		{
			selectRegion(pos,len);
		}
		/// <summary>
		/// Find and select region defined by this parameters.
		/// </summary>
		/// <param name="pos">Position of select start.</param>
		/// <param name="len">Lenght of selection.</param>
		public virtual void OnGoToSelect(int pos,int len)
		{
			find(pos,len);
		}
		#endregion

		#region PositionChangedEvent
		public override int FirstSelectedChar
		{
			get 
			{
				return base.FirstSelectedChar;
			}
			set
			{
				// While freeze is set, a new value is ignored, so a manager event raised in the
				// middle of an update cannot overwrite the selection.
				if(!freeze)
				{
					base.FirstSelectedChar=value;

					if(Manager!=null)
					{
						// Sets freeze around the manager call so the PosChanged raised by it is
						// skipped by HexManager_PosChanged.
						freeze=true;
						Manager.CurrentPos=value;
						freeze=false;
					}
				}
			}
		}

		public override int LastSelectedChar
		{
			get 
			{
				return base.LastSelectedChar;
			}
			set
			{
				if(!freeze)
				{
					base.LastSelectedChar=value;

					if(Manager!=null)
					{
						freeze=true;
						Manager.SecondPos=value;
						freeze=false;
					}
				}
			}
		}
		#endregion
	}
}
