/*
 * Draws a stream's bytes as a hex dump with sixteen bytes per row: an address column, a hex column
 * and a printable-text column, plus mouse selection of bytes or whole rows. countingParametrs
 * fixes the row layout, drawStrings picks a renderer by bytesview, and drawString1 paints each
 * visible row onto shadowGraph, overlaying the selected part by copying slices of off-screen
 * bitmaps. The mouse handlers turn a pixel into a character cell and then into a byte offset
 * through getCharNumber, GetCoords and numInBinary. They keep the selection in
 * firstSelectedByte/lastSelectedByte, and in firstSelectedLine/lastSelectedLine for whole-row
 * selection. A drag only extends while the pointer stays in the column where OnMouseDown began it,
 * and OnMouseUp ends it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using RennoVia.Controls.Utils;
using RennoVia.Controls.HexView;


namespace RennoVia.Controls.StreamControls
{
    /// <summary>
    /// Grouping of bytes in the hex column; hexCharsCount and getHexString give each grouping its
    /// own width and text format.
    /// </summary>
    public enum BytesView { OneByte, TwoBytes, FourBytes}
	public class StreamHexViewControl : StreamTextViewControl
	{

        /// <summary>
        /// Width of the address column: "0x", eight hex digits and a colon make 11 characters, plus
        /// one spare column.
        /// </summary>
        private const int positionCharsCount = 12;//положение
        /// <summary>
        /// Added as pixels to every drawn x position, but counted as two columns in charsInLine.
        /// </summary>
        private const int firstMarginLength = 2;
        private const int secondMarginLength = 2;
        /// <summary>
        /// 12 address columns plus the 2-column margin; isHex, isBinary and numInBinary count hex
        /// and text columns from here.
        /// </summary>
        private const int hexStart = 14;
        /// <summary>
        /// Bytes per row, and also the width of the text column, one character per byte.
        /// </summary>
        private const int binaryCharsCount = 16;
        /// <summary>
        /// Columns per byte in the one-byte hex layout: two digits and a space.
        /// </summary>
        private const int hexChars = 3;
        /// <summary>
        /// Column in which the current drag began; None while no drag is active. OnMouseDown sets
        /// it and OnMouseUp clears it.
        /// </summary>
        protected NowSelection nowSelectType = NowSelection.None;
        /// <summary>
        /// Row range chosen by dragging in the address column, as absolute row numbers; -1 means no
        /// row selection. getPositionBrushes highlights addresses inside this range.
        /// </summary>
        protected int firstSelectedLine = -1;
        protected int lastSelectedLine = -1;
        protected enum NowSelection { None, Hex, Binary, Position }
        protected enum SelectionType { Standart, Hex }
        protected SelectionType selectType;

        protected int sumCharsCount;

        /// <summary>
        /// When true getHex yields upper-case digits, otherwise lower-case.
        /// </summary>
        protected bool bigsymbols;
        #region значения характеристик отображения

        protected BytesView bytesview = BytesView.OneByte;
        protected UnicodeFixOffset unicodefixoffset = UnicodeFixOffset.ToLeft;

        /// <summary>
        /// drawString1 compares a row's address brush colour with this to decide that the row is
        /// wholly selected, so it has to match the colour of highlightSelectionBrush.
        /// </summary>
        protected Color highlightSelectionColor = Color.Red;
        protected Color positionColor = Color.DarkGray;
        protected Color positionBackgroundColor = Color.White;

        protected Brush highlightSelectionBrush = new SolidBrush(Color.Red);
        protected Brush positionBrush = new SolidBrush(Color.DarkGray);
        protected Brush positionBackgroundBrush = new SolidBrush(Color.White);       
        #endregion 

		public StreamHexViewControl()
		{
        }

        #region данные для отображения

        /// <summary>
        /// Any bytesview outside the three enum members, such as a cast integer, throws
        /// BytesViewException.
        /// </summary>
        protected override void drawStrings()
        {
            switch (bytesview)
            {
                case BytesView.OneByte:
                    drawString1();
                    break;

                case BytesView.TwoBytes:
                    drawString2();
                    break;

                case BytesView.FourBytes:
                    drawString4();
                    break;

                default:
                    throw new BytesViewException();
            }
        }
        #region отрисовка

        /// <summary>
        /// Paints each visible row for the one-byte layout: address, both hex halves and the text
        /// column in normal colours, then the selected part on top. Any exception thrown while
        /// painting is caught and shown in a message box instead of propagating.
        /// </summary>
        protected virtual void drawString1()
        {
            try
            {
                // A backward drag leaves lastSelectedByte below firstSelectedByte, so min and max
                // give the span in order. getCoordsView turns each end into an absolute row (yy,
                // yy2) and a column (xx, xx2); with no selection they stay -1.
                int f = Math.Min(firstSelectedByte, lastSelectedByte);
                int s = Math.Max(firstSelectedByte, lastSelectedByte);
                Graphics gg = shadowGraph;
                int xx  = -1, yy = -1, xx2 = -1, yy2 = -1;
                if (f != -1)
                    this.getCoordsView(f, out xx, out yy);

                if (s != -1)
                    this.getCoordsView(s, out xx2, out yy2);

                for (int i = 0; i < visibleLinesCount; i++)
                {
                    int firstOffset = firstVisibleByte + i * binaryCharsCount;
                    int lastOffset = Math.Min(firstOffset + binaryCharsCount, this.Length);

                    int cCount = charSize.Width;
                    int cHeight = charSize.Height;

                    Brush foreBrush, curBackBrush;
                    int x = 0;

                    // Column layout of a row: first hex half at 14, second half at 40 after a
                    // two-column gap, hex end at 64 and text column at 66.
                    int hexStart = 14;
                    int hexMiddle = hexStart + 26;
                    int hexEnd = hexMiddle + 24;
                    int binaryStart = hexEnd + 2;

                    string positionString = getPositionString(firstOffset);
                    Byte[] data = new Byte[16];
                    // A full row copies 16 bytes; the last row copies only what remains, and a row
                    // past the end (n < 0) is skipped. this[firstOffset] supplies the buffer index
                    // to copy from.
                    if ((this.Length - firstOffset) >= binaryCharsCount)
                    {
                        Array.Copy(this.buffer, this[firstOffset], data, 0, binaryCharsCount);
                    }
                    else
                    {
                        int n = this.Length - firstOffset;
                        if (n < 0) continue;
                        data = new byte[n];
                        Array.Copy(this.buffer, this[firstOffset], data, 0, n);
                    }
                    // getHexString pads to hexCharsCount (50 here), so both Substring calls stay
                    // in range even for a short or empty last row; hexLast starts at 26, which is
                    // hexMiddle - hexStart.
                    string hexData = this.getHexString(data);

                    string hexFirst = hexData.Substring(0, 24);
                    string hexLast = hexData.Substring(hexMiddle - hexStart, 24);
                    string binaryData = this.getBinaryString(data);

                    Brush pgBrush, pBrush;
                    // pgBrush is the address text brush and pBrush its background.
                    this.getPositionBrushes(firstVisibleLine + i, out pgBrush, out pBrush);

                    SizeF size = gg.MeasureString(positionString, this.Font);
                    Rectangle rect = new Rectangle(firstMarginLength + this.visibleRectangle().Location.X + x * charSize.Width, i * charSize.Height + this.visibleRectangle().Location.Y, (int)size.Width, charSize.Height);
                    gg.FillRectangle(pBrush, rect);
                    gg.DrawString(positionString, this.Font, pgBrush, rect);

                    // A row whose address is highlighted lies inside the row range selected
                    // through the address column, so its hex and text are drawn wholly in
                    // selection colours. The cast needs the address brushes to be SolidBrush
                    // instances, as the fields create them.
                    if (((SolidBrush)pgBrush).Color == highlightSelectionColor)
                    {
                        foreBrush = selectionCharBrush;
                        curBackBrush = selectionBackBrush;

                        size = gg.MeasureString(hexFirst, this.Font);
                        // Widened by four character widths so the selection background also covers
                        // the gap before the second half.
                        rect = new Rectangle(firstMarginLength + this.visibleRectangle().Location.X + hexStart * charSize.Width, i * charSize.Height + this.visibleRectangle().Location.Y, (int)size.Width + 4 * charSize.Width, charSize.Height);
                        gg.FillRectangle(curBackBrush, rect);
                        gg.DrawString(hexFirst, this.Font, foreBrush, rect);

                        size = gg.MeasureString(hexLast, this.Font);
                        rect = new Rectangle(firstMarginLength + this.visibleRectangle().Location.X + hexMiddle * charSize.Width, i * charSize.Height + this.visibleRectangle().Location.Y, (int)size.Width + charSize.Width, charSize.Height);
                        gg.FillRectangle(curBackBrush, rect);
                        gg.DrawString(hexLast, this.Font, foreBrush, rect);

                        size = gg.MeasureString(binaryData, this.Font);
                        rect = new Rectangle(firstMarginLength + this.visibleRectangle().Location.X + binaryStart * charSize.Width, i * charSize.Height + this.visibleRectangle().Location.Y, (int)size.Width + charSize.Width, charSize.Height);
                        gg.FillRectangle(curBackBrush, rect);
                        gg.DrawString(binaryData, this.Font, foreBrush, rect);
                    }
                    else
                    {
                        // Columns of this row covered by the byte selection: from the first
                        // selected byte's column on its own row, else 0, up to one past the last
                        // selected byte's column on its row, else 16. For a selection of 19..37,
                        // yy=1, xx=3, yy2=2 and xx2=5, so row 1 covers 3..16 and row 2 covers
                        // 0..6.
                        int posSelStart = -1, posSelEnd = -1;
                        if (firstVisibleLine + i == yy)
                            posSelStart = xx;
                        else
                            posSelStart = 0;

                        if (firstVisibleLine + i == yy2)
                            posSelEnd = xx2 + 1;
                        else
                            posSelEnd = 16;

                        foreBrush = charBrush;
                        curBackBrush = backBrush;


                        size = gg.MeasureString(hexFirst, this.Font);
                        rect = new Rectangle(firstMarginLength + this.visibleRectangle().Location.X + hexStart * charSize.Width, i * charSize.Height + this.visibleRectangle().Location.Y, (int)size.Width + charSize.Width, charSize.Height);
                        gg.FillRectangle(curBackBrush, rect);
                        gg.DrawString(hexFirst, this.Font, foreBrush, rect);

                        size = gg.MeasureString(hexLast, this.Font);
                        rect = new Rectangle(firstMarginLength + this.visibleRectangle().Location.X + hexMiddle * charSize.Width, i * charSize.Height + this.visibleRectangle().Location.Y, (int)size.Width + charSize.Width, charSize.Height);
                        gg.FillRectangle(curBackBrush, rect);
                        gg.DrawString(hexLast, this.Font, foreBrush, rect);

                        size = gg.MeasureString(binaryData, this.Font);
                        rect = new Rectangle(firstMarginLength + this.visibleRectangle().Location.X + binaryStart * charSize.Width, i * charSize.Height + this.visibleRectangle().Location.Y, (int)size.Width + charSize.Width, charSize.Height);
                        gg.FillRectangle(curBackBrush, rect);
                        gg.DrawString(binaryData, this.Font, foreBrush, rect);


                        // For rows between the first and last selected rows, the whole text column
                        // is drawn in selection colours into a bitmap. Only the slice from
                        // posSelStart to posSelEnd is copied onto the row, so the rest keeps its
                        // normal colours. The -1.5 and widthCorrection are pixel adjustments to
                        // the slice edges.
                        if (yy != -1 && yy <= firstVisibleLine + i && yy2 >= firstVisibleLine + i)
                        {

                            foreBrush = selectionCharBrush;
                            curBackBrush = selectionBackBrush;



                            Rectangle rectBit = new Rectangle(0, 0, (int)size.Width + charSize.Width, charSize.Height);
                            Bitmap bitmapBit = new Bitmap(rectBit.Width, rectBit.Height, gg);
                            Graphics gImage = Graphics.FromImage(bitmapBit);

                            gImage.FillRectangle(curBackBrush, rectBit);
                            gImage.DrawString(binaryData, this.Font, foreBrush, rectBit);

                            int scrx = firstMarginLength + this.visibleRectangle().Location.X + binaryStart * charSize.Width;
                            int scry = i * charSize.Height + this.visibleRectangle().Location.Y;

                            // The slice's left edge is the measured width of the text before the
                            // first selected character, and its width is the measured width of the
                            // selected characters.
                            size = gg.MeasureString(binaryData.Substring(0, posSelStart), this.Font);
                            string str = binaryData.Substring(posSelStart, posSelEnd - posSelStart);
                            SizeF size1 = gg.MeasureString(str, this.Font);
                            int widthCorrection = 0;
                            if (posSelStart != 0)
                                widthCorrection = 3;


                            Rectangle r1 = new Rectangle(scrx + (int)(size.Width - 1.5), scry, (int)size1.Width - widthCorrection, rectBit.Height);
                            Rectangle r2 = new Rectangle((int)(size.Width - 1.5), 0, (int)size1.Width - widthCorrection, rectBit.Height);

                            gg.DrawImage(bitmapBit, r1, r2, GraphicsUnit.Pixel);

                            bitmapBit.Dispose();
                            gImage.Dispose();

                            // Bytes 0..7 sit in hexFirst and 8..15 in hexLast, so the selection is
                            // split at 8. For posSelStart=3 and posSelEnd=12, bytes 3..7 of the
                            // first half are highlighted with a tail across the gap, then bytes
                            // 0..3 of the second half.
                            if (posSelStart < 8)
                                drawPiece(hexFirst, hexStart, i, posSelStart, Math.Min(posSelEnd, 8), gg, posSelEnd > 8);
                            if (posSelEnd > 8)
                                drawPiece(hexLast, hexMiddle, i, Math.Max(posSelStart, 8) - 8, posSelEnd - 8, gg, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Highlights bytes seli up to seli2-1 of a 24-character hex half drawn at column j2 of
        /// visible row line. The whole half is drawn in selection colours into a bitmap four
        /// character widths wider than the text, and only the selected slice is copied onto gg.
        /// With tail set, the slice grows by those four widths to bridge the gap to the next half.
        /// </summary>
        private void drawPiece(string s2, int j2, int line, int seli, int seli2, Graphics gg, bool tail)
        {
            Brush foreBrush = selectionCharBrush;
            Brush curBackBrush = selectionBackBrush;

            SizeF size = gg.MeasureString(s2, this.Font);
            Rectangle rectBit = new Rectangle(0, 0, (int)size.Width + charSize.Width + charSize.Width * 4, charSize.Height);
            Bitmap bitmapBit = new Bitmap(rectBit.Width, rectBit.Height, gg);
            Graphics gImage = Graphics.FromImage(bitmapBit);

            gImage.FillRectangle(curBackBrush, rectBit);
            gImage.DrawString(s2, this.Font, foreBrush, rectBit);

            int scrx = firstMarginLength + this.visibleRectangle().Location.X + j2 * charSize.Width;
            int scry = line * charSize.Height + this.visibleRectangle().Location.Y;

            // Byte k starts at character 3k of the half, and the selected text is 3*(seli2-seli)-1
            // characters long, which leaves out the trailing space. For seli=3 and seli2=8, 9
            // characters are skipped and 14 taken, five two-digit bytes.
            size = gg.MeasureString(s2.Substring(0, hexChars * seli), this.Font);
            string str = s2.Substring(hexChars * seli, hexChars * (seli2 - seli) - 1);
            // Spaces are measured as underscores, and the width is at least two character widths,
            // so even a single byte gets a full highlight.
            SizeF size1 = gg.MeasureString(str.Replace(" ", "_"), this.Font);
            size1 = new SizeF(Math.Max(size1.Width, charSize.Width * 2), size1.Height);
            int offset = 5;
            int widthCorrection = -2;
            // At the start of a half the slice uses a smaller pixel offset and a narrower width.
            if (seli == 0)
            {
                offset = 3;
                widthCorrection = -4;
            }
            if (tail) widthCorrection += charSize.Width * 4;

            Rectangle r1 = new Rectangle(scrx + (int)(size.Width + offset), scry, (int)size1.Width + widthCorrection, rectBit.Height);
            Rectangle r2 = new Rectangle((int)(size.Width + offset), 0, (int)size1.Width + widthCorrection, rectBit.Height);

            gg.DrawImage(bitmapBit, r1, r2, GraphicsUnit.Pixel);

            bitmapBit.Dispose();
            gImage.Dispose();
        }
        protected virtual void drawString2()
        {
        }
        protected virtual void drawString4()
        {
        }
        #endregion

        #endregion

        #region работа со строковыми данными

        /// <summary>
        /// Address label: "0x", the offset in hex zero-padded to eight digits, then a colon, so 419
        /// gives "0x000001a3:" (upper-case when bigsymbols). Base-16 text of an int has at most
        /// eight digits, so the padding length is never negative.
        /// </summary>
        protected string getPositionString(int pos)
        {
            string result = "0x";
            string hexString = getHex(pos);
            string add = "00000000";

            result = result + add.Substring(0, 8 - hexString.Length) + hexString + ":";
            return result;
        }
        /// <summary>
        /// Hex text of one row in the current grouping, padded with spaces to hexCharsCount so that
        /// callers can slice it at fixed positions.
        /// </summary>
        protected string getHexString(byte[] data)
        {
            string result = "";
            string hex = "";
            string hex2 = "";
            switch(this.bytesview)
            {
                case BytesView.OneByte:
            for (int i = 0; i<data.Length; i++)
            {
                // Once eight bytes (24 characters) are written, two extra spaces separate the
                // halves, so 16 bytes give 24 + 2 + 24 = 50 characters.
                if (result.Length == 24) result += "  ";
                hex = getHex(data[i]);
                if (hex.Length == 1) hex = "0" + hex;
                result = result + hex + " ";
            }
                break;
                case BytesView.TwoBytes :
            // Each pair prints its second byte first, so {0x34, 0x12} gives "1234 "; integer
            // division leaves out an odd trailing byte.
            for (int i = 0; i<data.Length/2; i++)
            {
                hex = getHex(data[2*i]);
                if (hex.Length == 1) hex = "0" + hex;
                hex2 = getHex(data[2*i + 1]);
                if (hex2.Length == 1) hex2 = "0" + hex2;
                result = result + hex2 + hex + " ";
            }
                break;
                case BytesView.FourBytes:
            // Each group prints its four bytes in array order, so {01, 02, 03, 04} gives "01020304
            // "; up to three trailing bytes are left out.
            for (int i = 0; i<data.Length/4; i++)
            {
                hex = getHex(data[4*i]);
                if (hex.Length == 1) hex = "0" + hex;
                result += hex;
                hex = getHex(data[4*i + 1]);
                if (hex.Length == 1) hex = "0" + hex;
                result += hex;
                hex = getHex(data[4*i + 2]);
                if (hex.Length == 1) hex = "0" + hex;
                result += hex;
                hex = getHex(data[4*i + 3]);
                if (hex.Length == 1) hex = "0" + hex;
                result += hex;
                result += " ";
            }
                break;
                default:
                    throw new BytesViewException();
             }

            
            while (result.Length < hexCharsCount)
                result += " ";

            return result;
        }
        /// <summary>
        /// Text column: bytes 32..127 appear as the character with that code, every other byte as
        /// '.', always one character per byte.
        /// </summary>
        protected string getBinaryString(byte[] data)
        {
            string result = "";
            for (int i = 0; i<data.Length; i++)
            {
                if ((data[i]<32) || (data[i]>127))
                {
                    result = result + ".";
                    continue;
                }
                result = result + (char)data[i];
            }
            return result;
        }
        /// <summary>
        /// Returns digits without leading zeros, so 10 gives "a"; callers add their own padding.
        /// </summary>
        protected string getHex(int b)
        {
            string result = Convert.ToString(b, 16);
            if (bigsymbols) return result.ToUpper();
            return result.ToLower();
        }
		
        #endregion 

        #region Работа с цветами

        /// <summary>
        /// Address colours for absolute row line: the highlight brush when line lies in the
        /// selected row range, taken in either order, otherwise positionBrush; the background is
        /// always positionBackgroundBrush.
        /// </summary>
        protected virtual void getPositionBrushes(int line, out Brush foreBrush, out Brush backBrush)
        {
            foreBrush = positionBrush;
            backBrush = positionBackgroundBrush;
            if ((firstSelectedLine != -1) && (lastSelectedLine != -1))
            {
                int startLine = Math.Min(firstSelectedLine, lastSelectedLine);
                int endLine = Math.Max(firstSelectedLine, lastSelectedLine);
                if ((line >= startLine) && (line <= endLine))
                    foreBrush = this.highlightSelectionBrush;
            }
        }

        #endregion

        #region вспомогательные функции перевода координат

        /// <summary>
        /// Byte offset to absolute row and column in 16-byte rows, so 37 gives row 2, column 5.
        /// </summary>
        protected void getCoordsView(int n, out int x, out int y)
        {
            y = n / binaryCharsCount;
            x = n % binaryCharsCount;
        }
        /// <summary>
        /// Character cell index from getCharNumber to visible row and 1-based column; with
        /// charsInLine 82, cell 100 gives row 1, column 19.
        /// </summary>
        protected void GetCoords(int n, out int x, out int y)
        {
            y = n / charsInLine;
            x = n % charsInLine + 1;
        }
        /// <summary>
        /// Maps a 1-based column on visible row y to a byte offset counted from the first visible
        /// byte, or -1 outside the hex and text columns. In the one-byte layout, column 67 is a
        /// row's byte 0, so x=70 on row 1 gives 16 + 3 = 19. In hex, three columns per byte count
        /// from column 15, so 15..17 give byte 0 and 18 gives byte 1.
        /// </summary>
        protected int numInBinary(int x, int y)
        {
            int result = -1;
            if (isBinary(x, y)) result = y * binaryCharsCount + x - (hexStart + hexCharsCount + secondMarginLength) - 1;
            if (isHex(x, y)) result = y * binaryCharsCount + (x - 1 - hexStart) / (hexChars);
            return result;
        }
        /// <summary>
        /// The text column takes the 1-based columns after hexStart + hexCharsCount +
        /// secondMarginLength: 67..82 in the one-byte layout; y is not used.
        /// </summary>
        protected bool isBinary(int x, int y)
        {
            bool result = false;
            if ((x > hexStart + hexCharsCount + secondMarginLength) &&
                (x <= hexStart + hexCharsCount + secondMarginLength + binaryCharsCount)) result = true;
            return result;
        }
        /// <summary>
        /// Columns 15..64 in the one-byte layout; y is not used.
        /// </summary>
        protected bool isHex(int x, int y)
        {
            bool result = false;
            if ((x > hexStart) && (x <= hexStart + hexCharsCount)) result = true;
            return result;
        }
        /// <summary>
        /// Columns 1..12.
        /// </summary>
        protected bool isPosition(int x, int y)
        {
            bool result = false;
            if (x <= positionCharsCount) result = true;
            return result;
        }
        /// <summary>
        /// Pixel position to character cell index, counted row by row from the top-left of the
        /// visible rectangle with charsInLine cells per row; firstMarginLength is not subtracted.
        /// </summary>
        protected override int getCharNumber(int x, int y)
        {
            int xMin = this.visibleRectangle().Location.X;
            int yMin = this.visibleRectangle().Location.Y;
            int column = (x - xMin) / this.charSize.Width;
            int row = (y - yMin) / this.charSize.Height;
            int result =  row * charsInLine + column;
            return result;
        }
        #endregion


        #region MouseActions

        /// <summary>
        /// Moves the end of an active drag. A pointer outside the column where the drag began
        /// leaves the byte selection unchanged, and each change is followed by Refresh.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (nowSelectType != NowSelection.None)
            {
                int n = this.getCharNumber(e.X, e.Y);
                int x, y;
                GetCoords(n, out x, out y);
                // The visible-relative offset plus firstVisibleByte gives an absolute offset,
                // capped at the last byte.
                int byteNumber = numInBinary(x, y) + firstVisibleByte;
                if (byteNumber >= this.Length) byteNumber = this.Length - 1;
                if (byteNumber == -1) byteNumber = lastSelectedByte;
                if ((nowSelectType == NowSelection.Hex) && (isHex(x, y)))
                {
                    lastSelectedByte = byteNumber;
                    this.Refresh();
                }
                if ((nowSelectType == NowSelection.Binary) && (isBinary(x, y)))
                {
                    lastSelectedByte = byteNumber;
                    this.Refresh();
                }
                // Row selection always covers whole rows, with the anchor row fixed. Dragging from
                // row 3 up to row 1 gives first 63 and last 16, and drawString1's min and max then
                // cover 16..63.
                if (nowSelectType == NowSelection.Position)
                {
                    lastSelectedLine = firstVisibleLine + y;
                    if (lastSelectedLine >= firstSelectedLine)
                    {
                        firstSelectedByte = firstSelectedLine * binaryCharsCount;
                        lastSelectedByte = (lastSelectedLine + 1) * binaryCharsCount - 1;
                    }
                    else
                    {
                        firstSelectedByte = (firstSelectedLine + 1) * binaryCharsCount - 1;
                        lastSelectedByte = lastSelectedLine * binaryCharsCount;
                    }
                    this.Refresh();
                }

                // Above the view, each mouse move scrolls up one step and moves the selection end
                // to the first byte of the top visible row. Below, it scrolls down and moves the
                // end to the last byte of the row after the visible ones, capped at Length-1. The
                // new value goes through controlVerticalValue before assignment.
                if (e.Y < this.visibleRectangle().Location.Y)
                {
                    if (vScrollBar.Value > vScrollBar.Minimum)
                    {
                        lastSelectedByte = firstVisibleLine * binaryCharsCount;
                        int value = vScrollBar.Value;
                        value--;
                        controlVerticalValue(ref value);
                        vScrollBar.Value = value;
                    }
                }
                if (e.Y > this.visibleRectangle().Location.Y + this.visibleRectangle().Height)
                {
                    if (vScrollBar.Value < vScrollBar.Maximum - 1)
                    {
                        lastSelectedByte = (firstVisibleLine + visibleLinesCount + 1) * binaryCharsCount - 1;
                        if (lastSelectedByte >= this.Length)
                            lastSelectedByte = this.Length - 1;
                        int value = vScrollBar.Value;
                        value++;
                        controlVerticalValue(ref value);
                        vScrollBar.Value = value;
                    }
                }



            }
        }

        /// <summary>
        /// A left-button release applies the final pointer position as OnMouseMove does, and also
        /// caps a stored lastSelectedByte at the last byte. A release of any button ends the drag
        /// and repaints.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int n = getCharNumber(e.X, e.Y);
                int x, y;
                this.GetCoords(n, out x, out y);
                int byteNumber = numInBinary(x, y) + firstVisibleByte;
                if (byteNumber >= this.Length) byteNumber = this.Length - 1;
                if (this.lastSelectedByte >= this.Length) lastSelectedByte = this.Length - 1;
                if ((nowSelectType == NowSelection.Hex) && (isHex(x, y)))
                {
                    lastSelectedByte = byteNumber;
                }
                if ((nowSelectType == NowSelection.Binary) && (isBinary(x, y)))
                {
                    lastSelectedByte = byteNumber;
                }
                if (nowSelectType == NowSelection.Position)
                {
                    lastSelectedLine = firstVisibleLine + y;
                    if (lastSelectedLine >= firstSelectedLine)
                    {
                        firstSelectedByte = firstSelectedLine * binaryCharsCount;
                        lastSelectedByte = (lastSelectedLine + 1) * binaryCharsCount - 1;
                    }
                    else
                    {
                        firstSelectedByte = (firstSelectedLine + 1) * binaryCharsCount - 1;
                        lastSelectedByte = lastSelectedLine * binaryCharsCount;
                    }

                }
            }
            nowSelectType = NowSelection.None;
            isNowSelect = false;
            this.Refresh();
        }

        /// <summary>
        /// A left press clears every selection and repaints, then anchors a new one in the column
        /// under the pointer: one byte in the hex or text column, or the whole row in the address
        /// column. isNowSelect is set for every button, and a right press also opens the context
        /// menu.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.firstSelectedByte = -1;
                this.lastSelectedByte = -1;
                this.firstSelectedLine = -1;
                this.lastSelectedLine = -1;
                this.Refresh();
                int n = this.getCharNumber(e.X, e.Y);
                int x, y;
                this.GetCoords(n, out x, out y);
                int byteNumber = this.numInBinary(x, y) + firstVisibleByte;
                if (byteNumber >= this.Length) byteNumber = this.Length - 1;
                // OnMouseUp resets nowSelectType, so a new press normally starts here.
                if (nowSelectType == NowSelection.None)
                {
                    if (isHex(x, y))
                    {
                        firstSelectedByte = byteNumber;
                        lastSelectedByte = byteNumber;
                        nowSelectType = NowSelection.Hex;
                    }
                    if (isBinary(x, y))
                    {
                        firstSelectedByte = byteNumber;
                        lastSelectedByte = byteNumber;
                        nowSelectType = NowSelection.Binary;
                    }
                    if (isPosition(x, y))
                    {
                        firstSelectedLine = firstVisibleLine + y;
                        firstSelectedByte = firstSelectedLine * binaryCharsCount;
                        lastSelectedLine = firstVisibleLine + y;
                        lastSelectedByte = (lastSelectedLine + 1) * binaryCharsCount - 1;
                        nowSelectType = NowSelection.Position;
                    }
                }

                if ((nowSelectType == NowSelection.Hex) && (isHex(x, y)))
                {
                    lastSelectedByte = byteNumber;
                }
                if ((nowSelectType == NowSelection.Binary) && (isBinary(x, y)))
                {
                    lastSelectedByte = byteNumber;
                }
                if (nowSelectType == NowSelection.Position)
                {
                    lastSelectedLine = firstVisibleLine + y;
                    lastSelectedByte = (lastSelectedLine + 1) * binaryCharsCount - 1;
                }

            }
			isNowSelect = true;
            if (e.Button == MouseButtons.Right)
            {
                this.ShowContextMenu(e);
            }
        }
        #endregion


        #region Общие характеристики
        
        /// <summary>
        /// Character and visible sizes are computed first, because the rest divides by
        /// charSize.Height. In the one-byte layout a row is 12+50+16+2+2 = 82 columns. linesCount
        /// rounds up, so a Length of 100 gives 6 full rows plus 1 partial row, 7 in total.
        /// </summary>
        public override void countingParametrs()
		{
			this.countingCharSize();
			this.setVisibleSize();

            charsInLine = positionCharsCount + hexCharsCount + binaryCharsCount + firstMarginLength + secondMarginLength;
            bytesInLine = binaryCharsCount;


            visibleLinesCount = visibleRectangle().Height / charSize.Height;
            linesCount = this.Length / bytesInLine;
	        if (this.Length % bytesInLine != 0) linesCount++;
		}

        /// <summary>
        /// Width of the hex column per grouping: 16×3 + 2 gap = 50 for single bytes, 8×5 = 40 for
        /// two-byte groups and 4×9 = 36 for four-byte groups; any other value throws
        /// BytesViewException.
        /// </summary>
        public int hexCharsCount
        {
            get
            {
                switch (this.bytesview)
                {
                    case BytesView.OneByte:
                        return 50;

                    case BytesView.TwoBytes:
                        return 40;

                    case BytesView.FourBytes:
                        return 36;

                    default:
                        throw new BytesViewException();
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// Root of these exceptions: StreamHexViewException derives from it, and BytesViewException and
    /// DrawHexViewException derive from that; the parameterless constructors supply a default
    /// message.
    /// </summary>
    public class StreamControlException : Exception
    {
        public StreamControlException()
            : base("The stream is not valid")
        {
        }
        public StreamControlException(string m)
            : base(m)
        {
        }
    }
    public class StreamHexViewException : StreamControlException
    {
        public StreamHexViewException()
            : base("Hex view error")
        {
        }
        public StreamHexViewException(string m)
            : base(m)
        {
        }
    }
    /// <summary>
    /// Thrown by drawStrings, getHexString and hexCharsCount when bytesview is none of the three
    /// members.
    /// </summary>
    public class BytesViewException : StreamHexViewException
    {
        public BytesViewException()
            : base("Wrong BytesView format")
        {
        }
        public BytesViewException(string m)
            : base(m)
        {
        }
    }
    public class DrawHexViewException : StreamHexViewException
    {
        public DrawHexViewException()
            : base("Draw hex view error")
        {
        }
        public DrawHexViewException(string m)
            : base(m)
        {
        }
    }
}
