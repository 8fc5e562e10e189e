/*
 * Shows a byte array as wrapped single-byte text in a Windows Forms control, drawing bytes below
 * 32 or above 127 as dots, with scroll bars, mouse and keyboard selection and copying to the
 * clipboard. Each paint first runs countingParametrs to get the text area, character cell, wrap
 * width and row counts, then buildScrolls to size the scroll bars from those counts, then draws
 * the visible rows into an offscreen bitmap and copies that bitmap to the screen. The scroll bar
 * values are the scroll state: the vertical value is the first shown row and the horizontal value
 * the first shown column, and drawing, hit testing and the arrow-key methods all read them. The
 * selection is two byte indexes, both -1 when empty, which the mouse handlers, the arrow-key
 * methods, selectRegion and selectAll set before calling Refresh. Data only grows through the add
 * methods, which append to the array, record the colors of the new block and raise DataChanged.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RennoVia.Controls.TextRange
{
    /// <summary>
    /// Summary description for TextRangeControl2.
    /// </summary>
    public class TextRangeControl2 : System.Windows.Forms.Control
    {
        #region Тип элемента
        private const int mouseWheelStepDiver = 100;
        /// <summary>
        /// Holds per-byte colors: mainAddBinary records one entry for each added block with its
        /// length and colors, and GetCharBrushes asks it for the fore and back color of a byte
        /// index outside the selection.
        /// </summary>
        protected TextInfo textInfo;
        /// <summary>
        /// Every displayed byte in order; all selection, scrolling and hit-test indexes count into
        /// this array. It starts empty, each append replaces it with a new longer array, and
        /// OnPaint skips text drawing while its length is 0.
        /// </summary>
        protected byte[] bData;

        /// <summary>
        /// currentColor and backgroundColor are the defaults for the addText and addBinary
        /// overloads that take fewer colors; backgroundColor also fills the whole offscreen bitmap
        /// at the start of each paint.
        /// </summary>
        protected Color currentColor;
        protected Color backgroundColor;
        protected Color selectionBackgroundColor;
        protected Color selectionColor;

        /// <summary>
        /// Built once in the constructor from the initial colors; selectionBrush is the highlight
        /// brush that drawString and GetCharBrushes paint with.
        /// </summary>
        protected Brush currentBrush;
        protected Brush selectionBrush;
        protected Brush backgroundBrush;

        /// <summary>
        /// While true, the mouse down, move and up handlers leave the selection alone and only call
        /// the base handlers.
        /// </summary>
        protected bool blockFlag;

        /// <summary>
        /// Pixel gaps around the text area: setVisibleSize subtracts them from the client size, and
        /// visibleRectangle offsets every drawn row and every hit test by leftMargin and topMargin.
        /// </summary>
        protected int leftMargin;
        protected int rightMargin;
        protected int topMargin;
        protected int bottomMargin;

        /// <summary>
        /// OnResize never lets Width or Height drop below these, so the text area keeps some room
        /// for at least one cell.
        /// </summary>
        protected int minWidth;
        protected int minHeight;

        protected System.Windows.Forms.MenuItem copyItem;
        protected System.Windows.Forms.MenuItem selectAllItem;
        protected System.Windows.Forms.ContextMenu contextMenu;

        /// <summary>
        /// vScrollBar.Value is the first shown row and hScrollBar.Value the first shown column;
        /// nothing else stores the scroll position, so setting a value is how the code scrolls.
        /// </summary>
        protected System.Windows.Forms.VScrollBar vScrollBar;
        protected System.Windows.Forms.HScrollBar hScrollBar;
        /// <summary>
        /// Wanted visibility of both scroll bars; buildHorizontalScrollBar still hides the
        /// horizontal bar when every column fits.
        /// </summary>
        protected bool scrollsVisible;

        /// <summary>
        /// Pixel size of the text area: client size minus margins and any visible scroll bar, set
        /// by setVisibleSize.
        /// </summary>
        protected Size visibleSize;
        protected StringFormat textFormat;
        /// <summary>
        /// Limits on bytes per row used by countingCharsInLine; -1 means no limit, and the
        /// properties turn any value of 0 or less into -1.
        /// </summary>
        protected int minCharsInLine;
        protected int maxCharsInLine;
        /// <summary>
        /// linesCount is the number of rows needed for all bytes at the current wrap width;
        /// visibleLinesCount is the number of whole rows that fit in visibleSize.
        /// </summary>
        protected int linesCount;
        protected int visibleLinesCount;
        /// <summary>
        /// visibleCharsInLine is how many cells fit across the text area; charsInLine is the wrap
        /// width, the number of bytes per row after the min and max limits.
        /// </summary>
        protected int visibleCharsInLine;
        protected int charsInLine;
        /// <summary>
        /// Width and height in pixels of one character cell, from countingCharSize; every
        /// byte-to-pixel and pixel-to-byte conversion divides or multiplies by it.
        /// </summary>
        protected Size charSize;

        /// <summary>
        /// Filled from the scroll bars by the find methods at the start of each drawText call, so
        /// between paints they keep the values of the last drawing pass, which the arrow-key
        /// methods compare against.
        /// </summary>
        protected int firstVisibleChar;
        protected int lastVisibleChar;
        protected int firstVisibleRow;
        protected int firstVisibleColumn;

        /// <summary>
        /// The two ends of the selection in either order, both -1 when nothing is selected; readers
        /// take Math.Min and Math.Max of the pair. FirstSelectedChar is the anchor and
        /// LastSelectedChar the end that mouse drags and Shift+arrow keys move.
        /// </summary>
        protected int firstSelectedChar;
        protected int lastSelectedChar;
        /// <summary>
        /// isNowSelect is true from a left button press until its release, making mouse moves
        /// extend the selection; isNowKeySelect is true after a Shift+arrow move so the next plain
        /// arrow first collapses to the moved end.
        /// </summary>
        protected bool isNowSelect;
        protected bool isNowKeySelect;

        /// <summary>
        /// Offscreen buffer rebuilt on every paint and kept afterwards so OnMouseMove can redraw
        /// into it and copy it to the window without a full paint.
        /// </summary>
        protected Graphics shadowGraph;
        protected Bitmap drawBitmap;

        /// <summary>
        /// When false, a right click shows no context menu.
        /// </summary>
        protected bool isContextMenuActive;
        #endregion

        /// <summary>
        /// Raised by the scroll handlers with the new value; the vertical event gets the value
        /// after clamping.
        /// </summary>
        public event ScrollBarValueChanged verticalScrollBarChanged;
        public event ScrollBarValueChanged horizontalScrollBarChanged;
        /// <summary>
        /// Raised after each append with the whole new data array.
        /// </summary>
        public event DataChangeDelegate DataChanged;

        public delegate void ScrollBarValueChanged(int newValue);
        public delegate void DataChangeDelegate(byte[] bData);

        /// <summary>
        /// Sets up empty data, default colors and brushes, the docked scroll bars and the context
        /// menu before the style and font. The Font assignment comes last and runs OnFontChanged,
        /// which measures the character cell through the window handle.
        /// </summary>
        public TextRangeControl2()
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
            // -1 in the limits and in both selection ends means no limit and no selection.
            minCharsInLine = -1;
            maxCharsInLine = -1;
            firstSelectedChar = -1;
            lastSelectedChar = -1;
            minWidth = 40;
            minHeight = 40;
            // The typographic format adds no extra padding around measured text, so dividing a
            // measured width by its character count gives a usable cell width.
            textFormat = new StringFormat(StringFormat.GenericTypographic);

            // Docking puts the bars on the right and bottom edges inside the client area, which is
            // why setVisibleSize subtracts their size when they are visible.
            vScrollBar = new VScrollBar();
            vScrollBar.Dock = DockStyle.Right;
            vScrollBar.ValueChanged += new EventHandler(vScrollBarValueChanged);
            hScrollBar = new HScrollBar();
            hScrollBar.Dock = DockStyle.Bottom;
            hScrollBar.ValueChanged += new EventHandler(hScrollBarValueChanged);
            Controls.Add(vScrollBar);
            Controls.Add(hScrollBar);
            scrollsVisible = true;

            contextMenu = new ContextMenu();
            InitContextMenu();
            isContextMenuActive = true;

            // The control paints every pixel itself: OnPaint fills the full offscreen bitmap with
            // the background color, so no background erase is needed.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque, true);
            // Setting the font runs OnFontChanged, which swaps in a monospace font if needed; the
            // fixed-cell math in hit testing and scrolling depends on all characters having the
            // same width.
            Font = new Font(FontFamily.GenericMonospace, 9);
        }

        /// <summary>
        /// 200 by 100 pixels when the designer or caller gives no size.
        /// </summary>
        protected override Size DefaultSize
        {
            get { return new Size(200, 100); }
        }

        #region Вспомогательные методы
        /// <summary>
        /// Builds the two-item context menu; Copy copies the selected bytes as text and the second
        /// item selects all data. Overrides can add or replace items because contextMenu already
        /// exists when this runs.
        /// </summary>
        protected virtual void InitContextMenu()
        {
            copyItem = new MenuItem();
            copyItem.Text = "Copy";
            copyItem.Index = 0;
            copyItem.Click += new EventHandler(this.copyItemClick);

            selectAllItem = new MenuItem();
            selectAllItem.Text = "Select All...";
            selectAllItem.Index = 1;
            selectAllItem.Click += new EventHandler(this.selectAllClick);

            contextMenu.MenuItems.Add(copyItem);
            contextMenu.MenuItems.Add(selectAllItem);

        }

        // Проверка вертикального положения
        protected virtual void vScrollBarValueChanged(object sender, EventArgs e)
        {
            // Clamps the new value so the last page of rows fills the view; writing back a changed
            // value runs this handler once more with the clamped value, which then stays the same.
            int k = vScrollBar.Value;

            controlVerticalValue(ref k);

            vScrollBar.Value = k;

            // Вызов сообщения о том, что прокрутка изменилась
            if (verticalScrollBarChanged != null)
            {
                // Listeners get the value after clamping, not the raw value the bar produced.
                verticalScrollBarChanged(vScrollBar.Value);
            }

            // A redraw is needed because the scroll bar value is the first row drawTextuses.
            Refresh();
        }

        // Вызов сообщения о том, что прокрутка изменилась
        protected virtual void hScrollBarValueChanged(object sender, EventArgs e)
        {
            // The horizontal value is not clamped here; OnSizeChanged and the arrow-key methods
            // keep it in range.
            if (horizontalScrollBarChanged != null)
            {
                horizontalScrollBarChanged(hScrollBar.Value);
            }

            Refresh();
        }
        #endregion

        /// <summary>
        /// Основные алгоритмы прорисовки
        /// 
        /// Алгоритм действует по-простому. Сперва он создает битовый образ и пишет туда,
        /// что надо рисовать, затем вытаскивает образ в дисплей.
        /// </summary>
        /// <param name="e">
        /// Элемент для прорисовки
        /// </param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Recomputes all layout, resizes the scroll bars, renders into a fresh bitmap and
            // copies it to the screen in one call, so the text is never drawn half done.
            Graphics graph = e.Graphics;

            Brush brush = new SolidBrush(backgroundColor);
            // Layout must come before buildScrolls, since the bars are sized from linesCount,
            // visibleLinesCount and charsInLine. setVisibleSize reads the bar visibility left by
            // the previous buildScrolls, so a change of visibility takes effect on the next paint.
            countingParametrs();
            buildScrolls();
            // The old buffer is freed before the new one is made; the size can change between
            // paints, so the bitmap is rebuilt each time instead of reused.
            if (shadowGraph != null) shadowGraph.Dispose();
            if (drawBitmap != null) drawBitmap.Dispose();
            // The bitmap covers the text area plus margins but not the scroll bars, so drawing it
            // at 0,0 leaves the docked bars uncovered.
            drawBitmap = new Bitmap(visibleSize.Width + leftMargin + rightMargin,
                                    visibleSize.Height + topMargin + bottomMargin);
            shadowGraph = Graphics.FromImage(drawBitmap);
            Rectangle r = new Rectangle(0, 0,
                                        drawBitmap.Width,
                                        drawBitmap.Height);
            shadowGraph.FillRectangle(brush, r);
            // With no data there is nothing to lay out, and the background fill alone is shown.
            if (bData.Length != 0)
            {
                drawText();
            }

            // The brush was made from backgroundColor for this paint and is disposed after use.
            graph.DrawImage(drawBitmap, 0, 0);
            brush.Dispose();
            base.OnPaint(e);
        }

        protected void OnPaintBase(PaintEventArgs e) { base.OnPaint(e); }

        /// <summary>
        /// Определение действий для комбинации клавиш
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Handles copy, paging and select-all on key release; arrows are handled earlier in
            // ProcessCmdKey.
            string s = e.KeyCode.ToString();
            int k;
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.C:
                    // Modifiers must be exactly Control, so Ctrl+Shift+C does not copy.
                    if (e.Modifiers == Keys.Control)
                    {
                        copyToClipboard();
                    }
                    break;
                case System.Windows.Forms.Keys.Insert:
                    if (e.Modifiers == Keys.Control)
                    {
                        copyToClipboard();
                    }
                    break;
                // Example: position 3, 5 visible rows, Maximum 7 gives min(8, 6) = 6; the scroll
                // handler then clamps 6 to 7 - 5 + 1 = 3, so at the end of the data the view stays
                // put.
                case Keys.PageDown:
                    k = VerticalPosition;
                    k += VisibleLinesCount;
                    // Page Down stops at Maximum - 1, and the VerticalPosition setter also ignores
                    // Maximum.
                    VerticalPosition = Math.Min(k, (vScrollBar.Maximum - 1));
                    break;
                // Moves back one page and stops at the first row instead of going negative.
                case Keys.PageUp:
                    k = VerticalPosition;
                    k -= VisibleLinesCount;
                    VerticalPosition = Math.Max(k, vScrollBar.Minimum);
                    break;
                // Ctrl+A, Ctrl+E and Ctrl+Home all select the whole data.
                case Keys.A:
                    if (e.Modifiers == Keys.Control)
                    {
                        selectAll();
                    }
                    break;
                case Keys.E:
                    if (e.Modifiers == Keys.Control)
                    {
                        selectAll();
                    }
                    break;
                case Keys.Home:
                    if (e.Modifiers == Keys.Control)
                    {
                        selectAll();
                    }
                    break;
                case Keys.B:
                default:
                    break;
            }

            base.OnKeyUp(e);
        }

        // Перегрузка обработчика клавиши с модификатором
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg,
                                              System.Windows.Forms.Keys keyData)
        {
            // Plain arrows move a one-byte selection like a caret and scroll to keep it shown.
            if (keyData == Keys.Left) { MoveLeft(); }
            if (keyData == Keys.Right) { MoveRight(); }
            if (keyData == Keys.Up) { MoveUp(); }
            if (keyData == Keys.Down) { MoveDown(); }

            // Clearing the Shift bit lets one test cover both plain and Shift arrows for the
            // handled result. The Shift tests below subtract the Shift flag, which gives a bare
            // arrow key only when keyData is exactly Shift plus that arrow, so Ctrl+Shift+Left
            // matches none of them.
            Keys arrow = keyData & ~Keys.Shift;
            // Нажат ли шифт?
            if (keyData - (int)Keys.Shift == Keys.Left) { MoveShiftLeft(); }
            if (keyData - (int)Keys.Shift == Keys.Right) { MoveShiftRight(); }
            if (keyData - (int)Keys.Shift == Keys.Up) { MoveShiftUp(); }
            if (keyData - (int)Keys.Shift == Keys.Down) { MoveShiftDown(); }
            // Only the arrows handled above are reported as handled; every other command key is
            // passed on to the base class and to the form.
            if (arrow == Keys.Left || arrow == Keys.Right || arrow == Keys.Up || arrow == Keys.Down)
                return (true);
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Включение полосы прокрутки под колесиком
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // One wheel notch of 120 gives 120 / 100 = 1 row, so each notch scrolls one row; the
            // integer division drops any remainder below 100. Wheel down gives a negative delta,
            // which raises the value and scrolls toward later rows.
            int k = vScrollBar.Value - e.Delta / 100;
            // Clamped the same way as the scroll handler so the value is valid before it reaches
            // the bar; the bar's change event then redraws.
            controlVerticalValue(ref k);
            vScrollBar.Value = k;

            base.OnMouseWheel(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Taking focus on click lets the key handlers receive the copy, paging and arrow keys.
            Focus();
            base.OnClick(e);
        }

        /// <summary>
        /// Обработка перетянутого курсора
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // During a left-button drag, moves the selection end to the byte under the cursor,
            // redraws only the offscreen buffer straight to the window, and scrolls one row when
            // the cursor is above or below the text area.
            if (blockFlag != true)
            {
                if (isNowSelect)
                {
                    // getCharNumber clamps to the first and last shown byte, so dragging outside
                    // the text still gives a valid index.
                    int charNumber = getCharNumber(e.X, e.Y);
                    int prevLastSelectedChar = lastSelectedChar;
                    LastSelectedChar = charNumber;

                    // When there was no previous end, the new end is used for both, so the redraw
                    // below still runs on the first move.
                    if (prevLastSelectedChar == -1)
                    {
                        prevLastSelectedChar = lastSelectedChar;
                    }
                    if (lastSelectedChar == -1)
                    {
                        lastSelectedChar = prevLastSelectedChar;
                    }

                    // The buffer only exists after a first paint, so this partial redraw is
                    // skipped until then.
                    if (prevLastSelectedChar != -1
                        && shadowGraph != null
                        && drawBitmap != null)
                    {
                        drawText(lastSelectedChar, prevLastSelectedChar, shadowGraph);
                        // Draws to the window directly instead of calling Refresh, which avoids
                        // recomputing layout and rebuilding the bitmap on every mouse move.
                        Graphics graph = Graphics.FromHwnd(this.Handle);
                        graph.DrawImage(drawBitmap, 0, 0);
                        graph.Dispose();
                    }
                    // Each move event above the text area scrolls up one row, so holding the
                    // cursor there and moving keeps scrolling while extending the selection.
                    if (e.Y < visibleRectangle().Location.Y
                        && vScrollBar.Value > vScrollBar.Minimum)
                    {
                        int k1 = vScrollBar.Value;
                        k1--;
                        controlVerticalValue(ref k1);
                        vScrollBar.Value = k1;
                    }
                    // Scrolling down stops at Maximum - 1, and controlVerticalValue lowers that
                    // further so the last page still fills the view.
                    if (e.Y > visibleRectangle().Location.Y + visibleRectangle().Height
                        && vScrollBar.Value < vScrollBar.Maximum - 1)
                    {
                        int k1 = vScrollBar.Value;
                        k1++;
                        controlVerticalValue(ref k1);
                        vScrollBar.Value = k1;
                    }
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Обработка событий отпущенного курсора
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // On left release, fixes the selection end at the byte under the cursor, ends the drag
            // and repaints with the full-paint highlight. Any exception from hit testing or
            // painting is dropped here, so a failed release still reaches the base handler.
            try
            {
                if (blockFlag != true)
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        if (isNowSelect)
                        {
                            int charNumber = getCharNumber(e.X, e.Y);
                            LastSelectedChar = charNumber;
                        }
                        isNowSelect = false;
                        Refresh();
                    }
                }
            }
            catch {; }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Обработка события нажатого курсора
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left press clears the selection and repaints first, so the old highlight is gone
            // before the new anchor is set.
            if (blockFlag != true)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Both ends go to -1 before the new anchor, which makes the Refresh below draw
                    // with no highlight.
                    FirstSelectedChar = -1;
                    LastSelectedChar = -1;
                    Refresh();
                    int charNumber = getCharNumber(e.X, e.Y);
                    // On a fresh press both ends become the clicked byte. If isNowSelect is still
                    // set, FirstSelectedChar stays at -1 from the reset, so the swap below moves
                    // the clicked index into FirstSelectedChar and leaves -1 in LastSelectedChar.
                    if (isNowSelect != true)
                    {
                        FirstSelectedChar = charNumber;
                    }
                    LastSelectedChar = charNumber;

                    if (LastSelectedChar > FirstSelectedChar)
                    {
                        int temp = LastSelectedChar;
                        LastSelectedChar = FirstSelectedChar;
                        FirstSelectedChar = temp;
                    }
                    // From here until the button is released, OnMouseMove extends the selection.
                    isNowSelect = true;
                }
                // A right press shows the context menu at the click point and leaves the selection
                // unchanged.
                if (e.Button == MouseButtons.Right)
                {
                    ShowContextMenu(e);
                }
            }
            base.OnMouseDown(e);
        }

        protected virtual void ShowContextMenu(MouseEventArgs e)
        {
            // The menu appears at the cursor, given in client coordinates relative to this
            // control.
            if (isContextMenuActive == true)
            {
                Point point = new Point(e.X, e.Y);
                contextMenu.Show(this, point);
            }
        }

        /// <summary>
        /// Обработка события ухода мыши с элемента
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Контроль вертикальных параметров
        /// </summary>
        /// <param name="k"></param>
        protected void controlVerticalValue(ref int k)
        {
            // Keeps a first-row value in the range the bar can reach. WinForms scroll bars reach
            // at most Maximum - LargeChange + 1, and LargeChange is visibleLinesCount. Example: 7
            // rows, 5 visible gives an upper limit of 7 - 5 + 1 = 3; when fewer rows exist than
            // fit, Math.Max holds the limit at 0.
            if (k < vScrollBar.Minimum)
            {
                k = vScrollBar.Minimum;
            }
            if (k > (vScrollBar.Maximum - visibleLinesCount + 1))
            {
                k = Math.Max(vScrollBar.Maximum - visibleLinesCount + 1, 0);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Enforces the minimum size before repainting; changing Width or Height here starts
            // another resize with the corrected size.
            Width = Math.Max(minWidth, Width);
            Height = Math.Max(minHeight, Height);
            Refresh();
            countingParametrs();
            base.OnResize(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // After a size change the wrap width and visible columns change, so the horizontal
            // value is pulled back to the last position that still fills the view. Example: 16
            // bytes per row and 10 visible columns allow at most 6.
            countingParametrs();
            buildScrolls();
            int k = Math.Max(charsInLine - visibleCharsInLine, 0);
            if (hScrollBar.Value > k)
            {
                hScrollBar.Value = k;
            }
            base.OnSizeChanged(e);
        }

        protected void copyItemClick(Object sender, System.EventArgs e)
        {
            copyToClipboard();
        }

        protected void selectAllClick(Object sender, System.EventArgs e)
        {
            selectAll();
        }

        protected virtual void drawText()
        {
            // Draws the visible rows of the whole data; the range drawn is chosen from the scroll
            // bars inside the overload, not from these arguments.
            drawText(0, bData.Length, shadowGraph);
        }

        /// <summary>
        /// Отображение области
        /// 
        /// Пересчет адресации в координаты экрана и вывод информации
        /// </summary>
        /// <param name="min">
        /// minSelectedChar
        /// </param>
        /// <param name="max">
        /// maxSelectedChar
        /// </param>
        /// <param name="e">
        /// Графический контекст
        /// </param>
        protected virtual void drawText(int min, int max, Graphics e)
        {
            // Refreshes the cached first-visible and last-visible indexes from the current scroll
            // bars before every draw; getCharNumber and the arrow-key methods read these cached
            // values later.
            findFirstVisibleChar();
            findLastVisibleChar();
            findFirstVisibleRow();
            findFirstVisibleColumn();
            if (max < min)
            {
                int temp = max;
                max = min;
                min = temp;
            }


            // First byte drawn: row start plus the horizontal scroll offset. Example: first row 3,
            // 16 bytes per row, column 0 gives byte 48.
            int startByte = firstVisibleRow * charsInLine + firstVisibleColumn;
            // Last byte index of the view, cut to the end of the data.
            int endByte = (firstVisibleRow + visibleLinesCount) * charsInLine + Math.Min(charsInLine, visibleCharsInLine) + firstVisibleColumn;
            if (endByte >= bData.Length)
            {
                endByte = bData.Length - 1;
            }

            // A row shows at most charsInLine bytes even when more columns fit, and there are
            // visibleLinesCount rows.
            int sx = Math.Min(charsInLine, visibleCharsInLine);
            int sy = visibleLinesCount;
            drawString(startByte, endByte, sx, sy, e);
        }

        /// <summary>
        /// Поиск первого видимого символа в окне
        /// </summary>
        /// <returns></returns>
        protected virtual void findFirstVisibleChar() { firstVisibleChar = vScrollBar.Value * charsInLine; }

        /// <summary>
        /// Поиск последнего видимого символа в окне
        /// </summary>
        /// <returns></returns>
        protected virtual void findLastVisibleChar()
        {
            // Index of the last byte of the row after the last fully visible row, cut to the end
            // of the data. Example: first row 3, 5 visible rows, 16 per row gives (3 + 1 + 5) * 16
            // - 1 = 143. getCharNumber uses this as its upper clamp, so a partly shown row below
            // the last full row can still be hit.
            lastVisibleChar = (vScrollBar.Value + 1 + visibleLinesCount) * charsInLine - 1;
            if (lastVisibleChar >= bData.Length)
            {
                lastVisibleChar = bData.Length - 1;
            }
        }

        /// <summary>
        /// Вывод отдельного символа
        /// </summary>
        /// <param name="k">
        /// Номер символа
        /// </param>
        /// <param name="j">
        /// Координата по X
        /// </param>
        /// <param name="i">
        /// Координата по Y
        /// </param>
        /// <param name="e">
        /// Графический контекст
        /// </param>
        protected virtual void drawChar(int k, int j, int i, Graphics e)
        {
            // Paints one cell: byte k at column j and row i of the visible grid, with brushes from
            // GetCharBrushes, so a single cell can be colored from textInfo or as selected.
            int min = Math.Min(FirstSelectedChar, LastSelectedChar);
            int max = Math.Max(FirstSelectedChar, LastSelectedChar);

            try
            {
                // Grid position times cell size, offset by the top-left of the text area.
                int x1 = j * charSize.Width + visibleRectangle().Location.X;
                int y1 = i * charSize.Height + visibleRectangle().Location.Y;
                Brush fBrush, bBrush;
                GetCharBrushes(k, out fBrush, out bBrush);
                string ss = getStrByte(bData[k]);
                // The background starts 2 pixels right, the same offset drawString uses for whole
                // rows.
                e.FillRectangle(bBrush, x1 + 2, y1, charSize.Width, charSize.Height);
                e.DrawString(ss, this.Font, fBrush, x1, y1);
            }
            catch (Exception ex)
            {
                // Any drawing failure is rethrown as TextRangeDrawException carrying only the
                // original message.
                throw new TextRangeDrawException(ex.Message);
            }
        }

        /// <summary>
        /// Метод вывода строки
        /// </summary>
        /// <param name="startbyte"></param>
        /// <param name="endbyte"></param>
        /// <param name="sx"></param>
        /// <param name="sy"></param>
        /// <param name="e"></param>
        protected virtual void drawString(int startbyte,
                                          int endbyte,
                                          int sx,
                                          int sy,
                                          Graphics e)
        {
            // Draws sy rows of up to sx bytes each, starting at startbyte and stepping charsInLine
            // bytes per row. Each row is drawn as one string in black on white, then the part of
            // it inside the selection is drawn again from a selection-colored copy of the row.
            int iMinSelectedChar = Math.Min(FirstSelectedChar, LastSelectedChar);
            int iMaxSelectedChar = Math.Max(FirstSelectedChar, LastSelectedChar);
            try
            {
                for (int i = 0; i < sy; i++)
                {
                    // Определение границы выбора
                    int k1 = startbyte + i * charsInLine;
                    // Example: startbyte 48 and 16 per row make row 2 cover bytes 80 to 95, cut to
                    // the data length; rows past the end build an empty string and only fill their
                    // background.
                    int k2 = Math.Min(k1 + sx, bData.Length);
                    int x1 = charSize.Width;
                    int y1 = charSize.Height;

                    // Normal rows are always black on white here; the per-byte colors in textInfo
                    // are used only by drawChar through GetCharBrushes.
                    Brush fBrush = new SolidBrush(Color.Black);
                    Brush bBrush = new SolidBrush(Color.White);

                    StringBuilder sb = new StringBuilder();
                    for (int j = k1; j < k2; j++)
                    {
                        sb.Append(getStrByte(bData[j]));
                    }

                    // The row rectangle spans the full wrap width from 2 pixels right of the text
                    // area, so drawing the string inside it clips at the row edge.
                    Rectangle r = new Rectangle(2 + visibleRectangle().Location.X,
                                                i * charSize.Height + visibleRectangle().Location.Y,
                                                charSize.Width * charsInLine,
                                                charSize.Height);
                    e.FillRectangle(bBrush, r);
                    e.DrawString(sb.ToString(), Font, fBrush, r);

                    //Calculating selected part
                    int d1 = -1;
                    int d2 = -1;
                    // A one-byte selection, where both ends are equal as after an arrow key, draws
                    // no highlight here. Otherwise d1 and d2 become the first selected byte and
                    // one past the last selected byte inside this row.
                    if (iMinSelectedChar != iMaxSelectedChar)
                    {
                        // A selection that begins before this row and continues into it starts its
                        // highlight at the row start, and one that reaches past the row end stops
                        // at k2; ends inside the row override these. Example: row 32 to 48,
                        // selection 35 to 40 gives d1 = 35 and d2 = 41.
                        if (iMinSelectedChar < k1 && iMaxSelectedChar > k1)
                        {
                            d1 = k1;
                        }
                        if (iMaxSelectedChar >= k2 && iMinSelectedChar < k2)
                        {
                            d2 = k2;
                        }
                        if (k1 <= iMinSelectedChar && iMinSelectedChar < k2)
                        {
                            d1 = iMinSelectedChar;
                        }
                        if (k1 <= iMaxSelectedChar && iMaxSelectedChar < k2)
                        {
                            d2 = iMaxSelectedChar + 1;
                        }
                    }
                    // Both ends must be found in this row to draw a highlight.
                    if ((d1 != -1) && (d2 != -1))
                    {
                        fBrush = new SolidBrush(Color.White);
                        bBrush = selectionBrush;
                        // The whole row is drawn again in white on the selection brush into a
                        // bitmap of the row size, so a slice of it can be laid over the normal
                        // row.
                        Bitmap b = new Bitmap(r.Width, r.Height, e);
                        Graphics g = Graphics.FromImage(b);
                        g.FillRectangle(bBrush, 0, 0, r.Width, r.Height);
                        g.DrawString(sb.ToString(),
                                     Font,
                                     fBrush,
                                     new Rectangle(0, 0, r.Width, r.Height));
                        // Keeps the selected run within the data before its bytes are read.
                        d2 = Math.Min(d2, bData.Length);

                        sb = new StringBuilder();
                        for (int j = k1; j < d1; j++)
                        {
                            sb.Append(getStrByte(bData[j]));
                        }
                        SizeF s1 = e.MeasureString(sb.ToString(), Font);

                        sb = new StringBuilder();
                        for (int j = d1; j < d2; j++)
                        {
                            sb.Append(getStrByte(bData[j]));
                        }
                        // Spaces are swapped for underscores only for measuring, so spaces at the
                        // end of the selected run still add to its width. The prefix width s1 and
                        // the run width s2 give the slice to copy.
                        SizeF s2 = e.MeasureString(sb.ToString().Replace(" ", "_"), Font);

                        int x3 = 0;
                        // When the highlight does not start at the row start, the slice is moved 3
                        // pixels left.
                        if (d1 != k1) { x3 = 3; }

                        // r1 is where the slice goes on the target and r2 is the same slice inside
                        // the selection bitmap, so the highlighted text lines up with the normal
                        // text under it.
                        Rectangle r1 = new Rectangle(r.Left + (int)s1.Width - x3,
                                                     r.Top,
                                                     (int)s2.Width,
                                                     r.Height);
                        Rectangle r2 = new Rectangle((int)s1.Width - x3,
                                                     0,
                                                     (int)s2.Width,
                                                     r.Height);
                        e.DrawImage(b, r1, r2, GraphicsUnit.Pixel);

                        b.Dispose();
                        g.Dispose();

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or drawing the rows is rethrown as
                // TextRangeDrawException with the original message.
                throw new TextRangeDrawException(ex.Message);
            }
        }

        /// <summary>
        /// Генератор кистей по умолчанию
        /// </summary>
        /// <param name="index"></param>
        /// <param name="foreBrush"></param>
        /// <param name="backBrush"></param>
        protected virtual void GetCharBrushes(int index, out Brush foreBrush, out Brush backBrush)
        {
            // Bytes inside the selection, counted inclusively from the lower to the higher end,
            // get the selection colors; all others get their colors from textInfo. With no
            // selection both ends are -1, so no byte index of 0 or more falls inside. A new fore
            // brush is made on each call.
            int iMinSelectedChar = Math.Min(FirstSelectedChar, LastSelectedChar);
            int iMaxSelectedChar = Math.Max(FirstSelectedChar, LastSelectedChar);
            if (index >= iMinSelectedChar && index <= iMaxSelectedChar)
            {
                foreBrush = new SolidBrush(selectionColor);
                backBrush = selectionBrush;
            }
            else
            {
                backBrush = new SolidBrush(textInfo.getCharBackColor(index));
                foreBrush = new SolidBrush(textInfo.getCharForeColor(index));
            }
        }

        /// <summary>
        /// Преобразование массива байт в строку
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        protected string dataToString(byte[] b)
        {
            // Same mapping as getStrByte, applied to the whole array: bytes 32 to 127 become the
            // character with that code and the rest become dots.
            string s = "";
            for (int i = 0; i < b.Length; i++)
            {
                if ((b[i] < 32) || (b[i] > 127))
                {
                    s += ".";
                }
                else
                {
                    s += (char)b[i];
                }
            }
            return (s);
        }

        /// <summary>
        /// Преобразование строки в массив байт
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        protected byte[] stringToData(string s)
        {
            // Each char is cast to a byte, which keeps only its low 8 bits in the default
            // unchecked context, so chars above 255 do not come back unchanged.
            byte[] b = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                b[i] = (byte)s[i];
            }
            return (b);
        }

        /// <summary>
        /// Подсчет количества байт в строке
        /// </summary>
        protected virtual void countingCharsInLine()
        {
            // Example: text area 300 pixels wide with 7-pixel cells gives 42 columns;
            // MaxCharsInLine 16 then makes rows 16 bytes wide, and the horizontal bar hides
            // because every column fits. The min limit is applied last, so it wins if both apply.
            visibleCharsInLine = visibleSize.Width / charSize.Width;
            charsInLine = visibleCharsInLine;
            if ((visibleCharsInLine > maxCharsInLine) && (maxCharsInLine != -1))
            {
                charsInLine = maxCharsInLine;
            }
            if ((visibleCharsInLine < minCharsInLine) && (minCharsInLine != -1))
            {
                charsInLine = minCharsInLine;
            }
            // A window narrower than one character still holds one character a line.
            if (charsInLine < 1)
            {
                charsInLine = 1;
            }
        }

        /// <summary>
        /// Количество строк, видимых на данный момент
        /// </summary>
        protected virtual void countingRowsInRange()
        {
            // Ceiling division: 100 bytes at 16 per row gives 6 full rows plus 1 partial, 7 rows.
            linesCount = bData.Length / charsInLine;
            if (bData.Length % charsInLine != 0) linesCount++;
            // Only whole rows count; a partly shown row at the bottom is left out.
            visibleLinesCount = visibleSize.Height / charSize.Height;
        }

        /// <summary>
        /// Подсчет параметров
        /// </summary>
        public virtual void countingParametrs()
        {
            // Order matters: the cell size needs the text area size, bytes per row need both, and
            // row counts need bytes per row. setTextSize writes linesCount too, and
            // countingRowsInRange runs after it and replaces that value with the count from the
            // data.
            setVisibleSize();
            countingCharSize();
            setTextSize();
            countingCharsInLine();
            countingRowsInRange();
        }

        /// <summary>
        /// Построение вертикальной полосы прокрутки
        /// </summary>
        protected virtual void buildVerticalScrollBar()
        {
            // One bar step per row with a page of visibleLinesCount rows; with LargeChange set to
            // the visible rows, the top of the bar stops where the last page fills the view.
            vScrollBar.Maximum = linesCount;

            if (vScrollBar.Maximum < 0)
            {
                vScrollBar.Maximum = 0;
            }
            vScrollBar.SmallChange = 1;
            if (visibleLinesCount < 0)
            {
                visibleLinesCount = 0;
            }
            // A negative row count, from a text area shorter than zero, is raised to 0 before it
            // becomes LargeChange.
            vScrollBar.LargeChange = visibleLinesCount;
            vScrollBar.Minimum = 0;
            vScrollBar.Visible = scrollsVisible;
        }

        /// <summary>
        /// Построение горизонтальной полосы прокрутки
        /// </summary>
        protected virtual void buildHorizontalScrollBar()
        {
            // One step per column with a page one column more than the visible columns; the -1
            // floor keeps LargeChange at 0 or more.
            int k = charsInLine;
            if (k > 0)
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

            // The horizontal bar is shown only when the wrap width is wider than the columns that
            // fit.
            if (visibleCharsInLine >= charsInLine)
            {
                hScrollBar.Visible = false;
            }
            else
            {
                hScrollBar.Visible = scrollsVisible;
            }
        }

        protected virtual void buildScrolls()
        {
            // Vertical first, then horizontal; both read the counts from the last
            // countingParametrs.
            buildVerticalScrollBar();
            buildHorizontalScrollBar();
        }


        protected virtual Rectangle visibleRectangle()
        {
            // Top-left of the text inside the control and the size from setVisibleSize; drawing
            // and hit testing use its location.
            Point point = new Point(leftMargin, topMargin);
            Rectangle r = new Rectangle(point, visibleSize);

            return (r);
        }

        // Сохранить видимый размер
        protected virtual void setVisibleSize()
        {
            // Example: 200 by 100 client, 17-pixel bars both visible, margins 2, 0, 2, 0 gives a
            // text area of 181 by 81 pixels.
            visibleSize = new Size();
            int h = 0;
            if (hScrollBar.Visible) h = hScrollBar.Height;
            int w = 0;
            if (vScrollBar.Visible) w = vScrollBar.Width;
            visibleSize.Height = ClientSize.Height - h - (topMargin + bottomMargin);
            visibleSize.Width = ClientSize.Width - w - (leftMargin + rightMargin);
        }

        /// <summary>
        /// Расчет размера шрифта
        /// </summary>
        protected virtual void setTextSize()
        {
            int charFitted;
            // Measures the control's base Text, which this class's Text setter does not change,
            // and writes the rows-filled count into linesCount. Reading Handle creates the window
            // handle if it does not exist yet.
            Graphics graph = Graphics.FromHwnd(Handle);
            SizeF textSize = graph.MeasureString(this.Text, Font, visibleSize.Width);
            graph.MeasureString(Text, Font, textSize, textFormat, out charFitted, out linesCount);
            graph.Dispose();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            // Any font assignment is replaced by the generic monospace family at the same size;
            // setting Font again runs this override once more, where the fonts are equal and the
            // loop stops.
            Font monospace = new Font(FontFamily.GenericMonospace, Font.Size);
            if (!monospace.Equals(Font))
                Font = monospace;
            countingCharSize();
            base.OnFontChanged(e);
        }

        /// <summary>
        /// Расчет размера знакоместа
        /// </summary>
        protected virtual void countingCharSize()
        {
            // Measures a short sample string and divides its width by its length to get one cell
            // width. Example: a measured width of 35.6 is cut to 35 before the division, and 35 /
            // 5 gives 7 pixels.
            Graphics graph = Graphics.FromHwnd(Handle);
            string testStr = "iopas"; // среднешириный символ
            SizeF textSize = graph.MeasureString(testStr, Font, visibleSize, textFormat);
            graph.Dispose();
            charSize.Height = (int)textSize.Height;
            charSize.Width = (int)textSize.Width / testStr.Length;
        }

        protected void findFirstVisibleRow()
        {
            // Called from drawText, so these hold the scroll values from the last drawing pass.
            firstVisibleRow = vScrollBar.Value;
        }

        protected void findFirstVisibleColumn()
        {
            firstVisibleColumn = hScrollBar.Value;
        }

        /// <summary>
        /// Определение номера символа в строке с заданными координатами на экране
        /// </summary>
        /// <param name="x">
        /// Положение указателя по горизонтали
        /// </param>
        /// <param name="y">
        /// Положение указателя по вертикали
        /// </param>
        /// <returns>
        /// Номер символа вы выбранном элементе
        /// </returns>
        protected virtual int getCharNumber(int x, int y)
        {
            // Turns a mouse position into a byte index using the cell size, the text area origin
            // and the scroll offsets from the last draw.
            Point p = visibleRectangle().Location;
            int x1 = p.X;
            int y1 = p.Y;

            // Выравнивание влево
            int x2 = x - x1;
            x2 /= charSize.Width;
            int y2 = y - y1;
            y2 /= charSize.Height;
            // Example: cursor at 37, 30, origin 2, 2, cells 7 by 14, first row 3, 16 per row,
            // column 0: x2 = 35 / 7 = 5, y2 = 28 / 14 = 2, so k = (2 + 3) * 16 + 5 = 85.
            int k = (y2 + firstVisibleRow) * charsInLine + x2 + firstVisibleColumn;
            // Past the last visible byte, including past the end of the data, the result is held
            // to the last visible byte.
            if (k > lastVisibleChar) { k = lastVisibleChar; }
            // A point above the first line or left of the text lands on the first character.
            if (k < 0) { k = 0; }
            return (k);
        }

        public virtual void copyToClipboard()
        {
            // Copies the selected bytes, ends included, as ASCII text with bytes below 32 or above
            // 127 turned into dots, the same mapping the display uses.
            int min = Math.Min(FirstSelectedChar, LastSelectedChar);
            int max = Math.Max(FirstSelectedChar, LastSelectedChar);
            // With no selection the lower end is -1, so nothing is copied; an end past the data
            // also leaves the clipboard unchanged.
            if (min < 0 || max >= BinaryData.Length)
            {
                return;
            }
            byte[] toExchange = new byte[max - min + 1];
            Array.Copy(BinaryData, min, toExchange, 0, toExchange.Length);
            for (int k = 0; k < toExchange.Length; k++)
            {
                if ((toExchange[k] > 127 || toExchange[k] < 32))
                {
                    toExchange[k] = (byte)'.';
                }
            }
            // After the replacement every byte is 32 to 127, so ASCII decoding maps each byte to
            // exactly one character.
            string s = (new System.Text.ASCIIEncoding()).GetString(toExchange, 0, toExchange.Length);
            Clipboard.SetDataObject(s);
        }

        /// <summary>
        /// Добавить CString-строку в список выводимой информации
        /// </summary>
        /// <param name="newText">
        /// Добавляемая строка
        /// </param>
        /// <param name="fC">
        /// Цвет шрифта
        /// </param>
        /// <param name="bC">
        /// Цвет подложки
        /// </param>
        protected virtual void mainAddText(string newText, Color fC, Color bC)
        {
            // One byte per char, keeping only the low 8 bits, so characters above 255 are stored
            // with a different code.
            byte[] newData = new byte[newText.Length];
            for (int i = 0; i < newText.Length; i++)
            {
                newData[i] = (byte)newText[i];
            }
            mainAddBinary(newData, fC, bC);

        }

        /// <summary>
        /// Добавить массив в список выводимой информации
        /// </summary>
        /// <param name="newData"></param>
        /// <param name="fC"></param>
        /// <param name="bC"></param>
        protected virtual void mainAddBinary(byte[] newData, Color fC, Color bC)
        {
            // Builds a new array holding the old bytes followed by the new ones, so each append
            // copies all existing data.
            byte[] oldData = bData;
            bData = new byte[oldData.Length + newData.Length];
            Array.Copy(oldData, 0, bData, 0, oldData.Length);
            Array.Copy(newData, 0, bData, oldData.Length, newData.Length);
            // textInfo gets the block length and its colors, which ties these colors to the bytes
            // just appended.
            textInfo.addItem(newData.Length, fC, bC);

            // Listeners get the new full array after both the data and the colors are updated.
            DataChange(this.bData);
        }

        /// <summary>
        /// Создание сообщения для объекта-обработчика данных о 
        /// возниконовении событий события изменения данных
        /// </summary>
        /// <param name="b"></param>
        protected virtual void DataChange(byte[] b)
        {
            // The event is raised only if a handler is attached.
            if (DataChanged != null)
            {
                DataChanged(b);
            }
        }

        /// <summary>
        /// Конвертер байта в строку
        /// </summary>
        /// <param name="b">Входной байт</param>
        /// <returns>Выход</returns>
        protected string getStrByte(byte b)
        {
            // Bytes 32 to 127 show as the character with that code; all others show as a dot, so
            // each byte always takes exactly one cell.
            string s;
            if ((b < 32) || (b > 127))
            {
                s = ".";
            }
            else
            {
                s = "" + (char)b;
            }
            return (s);
        }


        /// <summary>
        /// Сдвиг влево
        /// </summary>
        protected virtual void MoveLeft()
        {
            // Collapses any Shift selection to its moved end, steps one byte back, stopping at 0,
            // and makes that byte the whole selection. The checks below then scroll so the byte
            // stays shown.
            isNowSelect = false;
            if (isNowKeySelect)
            {
                FirstSelectedChar = LastSelectedChar;
            }
            isNowKeySelect = false;
            if (FirstSelectedChar <= 0)
            {
                FirstSelectedChar = 0;
                LastSelectedChar = 0;
            }
            else
            {
                FirstSelectedChar -= 1;
                LastSelectedChar = FirstSelectedChar;
            }
            // firstVisibleColumn is from the last draw; a byte left of the shown columns scrolls
            // one column left.
            if (FirstSelectedChar % charsInLine < firstVisibleColumn)
            {
                hScrollBar.Value--;
            }
            // Stepping back from a row start lands in the last column of the row above. Example:
            // 16 per row, 32 to 31 gives column 15, so the bar jumps to its right end.
            if (FirstSelectedChar % charsInLine == charsInLine - 1)
            {
                hScrollBar.Value = Math.Max(hScrollBar.Minimum, hScrollBar.Maximum - visibleCharsInLine);
            }
            // Moving above the first shown row scrolls up one row.
            if (FirstSelectedChar / charsInLine < firstVisibleRow)
            {
                vScrollBar.Value--;
            }
            Refresh();
        }

        /// <summary>
        /// Сдвиг вправо
        /// </summary>
        protected virtual void MoveRight()
        {
            // Steps one byte forward, stopping at the last byte, and makes it the whole selection.
            if (isNowKeySelect)
            {
                FirstSelectedChar = LastSelectedChar;
            }
            isNowSelect = false;
            isNowKeySelect = false;
            if (FirstSelectedChar >= BinaryData.Length - 1)
            {
                FirstSelectedChar = BinaryData.Length - 1;
                LastSelectedChar = BinaryData.Length - 1;
            }
            else
            {
                FirstSelectedChar += 1;
                LastSelectedChar = FirstSelectedChar;
            }
                        
            // A byte right of the shown columns scrolls one column right, and wrapping to column 0
            // of the next row resets the horizontal scroll.
            if (FirstSelectedChar % charsInLine >= firstVisibleColumn + visibleCharsInLine)
            {
                hScrollBar.Value++;
            }
            if (FirstSelectedChar % charsInLine == 0)
            {
                hScrollBar.Value = 0;
            }
            // A byte below the last fully shown row scrolls down one row.
            if (FirstSelectedChar / charsInLine >= firstVisibleRow + visibleLinesCount)
            {
                vScrollBar.Value++;
            }
            Refresh();
        }

        /// <summary>
        /// Сдвиг вверх
        /// </summary>
        protected virtual void MoveUp()
        {
            // Moves one row up only when the target byte exists; otherwise the selection stays
            // where it is.
            if (isNowKeySelect)
            {
                FirstSelectedChar = LastSelectedChar;
            }
            isNowSelect = false;
            isNowKeySelect = false;

            if (FirstSelectedChar - charsInLine >= 0)
            {
                FirstSelectedChar -= charsInLine;
            }
            LastSelectedChar = FirstSelectedChar;

            // When the byte leaves the top of the view, the view moves up one row.
            if (FirstSelectedChar / charsInLine < firstVisibleRow)
            {
                vScrollBar.Value--;
            }
            Refresh();
        }

        /// <summary>
        /// Сдвиг вниз
        /// </summary>
        protected virtual void MoveDown()
        {
            // Moves one row down only if that byte exists. Example: 100 bytes, 16 per row, from 90
            // the move to 106 is refused and the selection stays at 90.
            if (isNowKeySelect)
            {
                FirstSelectedChar = LastSelectedChar;
            }
            isNowSelect = false;
            isNowKeySelect = false;

            if (FirstSelectedChar + charsInLine < BinaryData.Length)
            {
                FirstSelectedChar += charsInLine;
            }
            LastSelectedChar = FirstSelectedChar;

            // When the byte goes past the last fully shown row, the view moves down one row.
            if (FirstSelectedChar / charsInLine >= firstVisibleRow + visibleLinesCount)
            {
                vScrollBar.Value++;
            }
            Refresh();
        }

        /// <summary>
        /// Сдвиг влево при нажатом шифте
        /// </summary>
        protected virtual void MoveShiftLeft()
        {
            // The Shift variants keep FirstSelectedChar as the anchor and move only
            // LastSelectedChar, so the selection grows or shrinks from the anchor.
            isNowKeySelect = true;
            isNowSelect = false;

            if (LastSelectedChar > 0)
            {
                LastSelectedChar -= 1;
            }
            if (LastSelectedChar % charsInLine < firstVisibleColumn)
            {
                hScrollBar.Value--;
            }
            // Wrapping back into the row above jumps the horizontal bar to the right end.
            if (LastSelectedChar % charsInLine == charsInLine - 1)
            {
                hScrollBar.Value = hScrollBar.Maximum - visibleCharsInLine;
            }
            if (LastSelectedChar / charsInLine < firstVisibleRow)
            {
                vScrollBar.Value--;
            }
            Refresh();
        }

        /// <summary>
        /// Сдвиг вправо при нажатом шифте
        /// </summary>
        protected virtual void MoveShiftRight()
        {
            // Moves the selection end one byte forward, stopping at the last byte, and scrolls the
            // same way as MoveRight.
            isNowKeySelect = true;
            isNowSelect = false;

            if (LastSelectedChar < BinaryData.Length - 1)
            {
                LastSelectedChar += 1;
            }
            if (LastSelectedChar % charsInLine >= firstVisibleColumn + visibleCharsInLine)
            {
                hScrollBar.Value++;
            }
            if (LastSelectedChar % charsInLine == 0)
            {
                hScrollBar.Value = 0;
            }
            if (LastSelectedChar / charsInLine >= firstVisibleRow + visibleLinesCount)
            {
                vScrollBar.Value++;
            }
            Refresh();
        }

        /// <summary>
        /// Сдвиг вверх при нажатом шифте
        /// </summary>
        protected virtual void MoveShiftUp()
        {
            // Moves the selection end up one row when that byte exists and scrolls up one row if
            // it leaves the view.
            isNowKeySelect = true;
            isNowSelect = false;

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

        /// <summary>
        /// Сдвиг вниз при нажатом шифте
        /// </summary>
        protected virtual void MoveShiftDown()
        {
            // Moves the selection end down one row only if that byte exists, then scrolls down one
            // row if needed.
            isNowKeySelect = true;
            isNowSelect = false;
            if (LastSelectedChar + charsInLine <= BinaryData.Length - 1)
            {
                LastSelectedChar += charsInLine;
            }
            if (LastSelectedChar / charsInLine >= firstVisibleRow + visibleLinesCount)
            {
                vScrollBar.Value++;
            }
            Refresh();
        }
        #region Публичные методы

        /// <summary>
        /// Добавить строку
        /// </summary>
        /// <param name="newText"></param>
        public virtual void addText(string newText)
        {
            // Appends the text with the current fore and back colors and repaints; each overload
            // differs only in which colors it takes.
            mainAddText(newText, currentColor, backgroundColor);

            Refresh();
        }

        /// <summary>
        /// Добавить строку
        /// </summary>
        /// <param name="newText"></param>
        /// <param name="foreColor"></param>
        public virtual void addText(string newText, Color foreColor)
        {
            mainAddText(newText, foreColor, backgroundColor);
            Refresh();
        }

        /// <summary>
        /// Добавить строку
        /// </summary>
        /// <param name="newText"></param>
        /// <param name="foreColor"></param>
        /// <param name="backColor"></param>
        public virtual void addText(string newText, Color foreColor, Color backColor)
        {
            mainAddText(newText, foreColor, backColor);
            Refresh();
        }

        /// <summary>
        /// Добавить бинарные данные
        /// </summary>
        /// <param name="newData"></param>
        public virtual void addBinary(byte[] newData)
        {
            // Appends the bytes unchanged, with the current colors, and repaints.
            mainAddBinary(newData, currentColor, backgroundColor);
            Refresh();
        }

        /// <summary>
        /// Добавить бинарные данные
        /// </summary>
        /// <param name="newData"></param>
        /// <param name="fColor"></param>
        public virtual void addBinary(byte[] newData, Color fColor)
        {
            mainAddBinary(newData, fColor, backgroundColor);
            Refresh();
        }

        /// <summary>
        /// Добавить бинарные данные
        /// </summary>
        /// <param name="newData"></param>
        /// <param name="fColor"></param>
        /// <param name="bColor"></param>
        public virtual void addBinary(byte[] newData, Color fColor, Color bColor)
        {
            mainAddBinary(newData, fColor, bColor);
            Refresh();
        }

        /// <summary>
        /// Очистка области вывода
        /// </summary>
        public virtual void clear()
        {
            // Resets scroll, selection, data and colors but does not repaint or raise DataChanged;
            // the Text and BinaryData setters call an add method right after, which does both.
            vScrollBar.Value = 0;
            firstSelectedChar = -1;
            lastSelectedChar = -1;
            bData = new byte[0];
            textInfo.clear();
        }

        /// <summary>
        /// Выделение всей области
        /// </summary>
        public virtual void selectAll()
        {
            // Selects from byte 0 to the last byte; on empty data the end is -1.
            FirstSelectedChar = 0;
            LastSelectedChar = BinaryData.Length - 1;
            Refresh();
        }

        /// <summary>
        /// Выделение выборочной области
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="len"></param>
        public virtual void selectRegion(int pos, int len)
        {
            // Rejects a region that starts or ends past the data. Example: pos 10 and len 5 select
            // bytes 10 to 14. The fields are set directly, bypassing the overridable properties.
            if ((pos >= bData.Length) || (pos + len - 1 >= bData.Length))
            {
                throw new ArgumentOutOfRangeException("Selected out of Text");
            }
            firstSelectedChar = pos;
            lastSelectedChar = pos + len - 1;

            Refresh();
        }

        public virtual void scrollToPosition(int k)
        {
            // Splits the byte index into row and column. Example: 85 at 16 per row gives row 5 and
            // column 5, each held so the last page still fills the view.
            int newY = k / charsInLine;
            int newX = k % charsInLine;
            vScrollBar.Value = Math.Min(Math.Max(vScrollBar.Maximum - visibleLinesCount, 0), newY);
            hScrollBar.Value = Math.Min(Math.Max(hScrollBar.Maximum - visibleCharsInLine, 0), newX);
            Refresh();
        }

        /// <summary>
        /// Переместиться к области
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="len"></param>
        public virtual void find(int pos, int len)
        {
            // Selects the region and scrolls to its start. Any exception, including an
            // out-of-range region, is dropped, so bad input leaves the view unchanged without an
            // error.
            try
            {
                if (pos + len > bData.Length)
                {
                    throw new ArgumentOutOfRangeException("Not data in this position");
                }
                selectRegion(pos, len);
                scrollToPosition(pos);
            }
            catch { }
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Флаг показа полос прокрутки
        /// </summary>
        public bool ScrollsVisible
        {
            get
            {
                return (scrollsVisible);
            }
            set
            {
                // Sets both bars at once; the next paint hides the horizontal bar again if every
                // column fits.
                scrollsVisible = value;
                vScrollBar.Visible = scrollsVisible;
                hScrollBar.Visible = scrollsVisible;
                Refresh();
            }
        }

        /// <summary>
        /// Текущее вертикальное положение полосы прокрутки
        /// </summary>
        public int VerticalPosition
        {
            get
            {
                // The first shown row.
                return (vScrollBar.Value);
            }
            set
            {
                // Maximum is exclusive, so setting it is ignored without an error.
                if ((vScrollBar.Maximum > value) && (vScrollBar.Minimum <= value))
                {
                    vScrollBar.Value = value;
                }
            }
        }

        /// <summary>
        /// Текущее горизонтальное положение полосы прокрутки
        /// </summary>
        public int HorizontalPosition
        {
            get
            {
                return (hScrollBar.Value);
            }
            set
            {
                // Unlike VerticalPosition, a value out of range throws an exception.
                if ((hScrollBar.Maximum > value) && (hScrollBar.Minimum <= value))
                {
                    hScrollBar.Value = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Position out of range");
                }
            }
        }

        /// <summary>
        /// Минимальная высота
        /// </summary>
        public int MinimumHeight
        {
            get
            {
                return (minHeight);
            }
            set
            {
                // Values above 50 are stored as 50.
                minHeight = Math.Min(50, value);
            }
        }

        /// <summary>
        /// Минимальная ширина
        /// </summary>
        public int MinimumWidth
        {
            get
            {
                return (minWidth);
            }
            set
            {
                // Values above 50 are stored as 50, the same as MinimumHeight.
                minWidth = Math.Min(50, value);
            }
        }

        /// <summary>
        /// Ширина строки
        /// </summary>
        public int fullRowWidth
        {
            get
            {
                // Pixel width of a full row: cell width times bytes per row.
                return (charSize.Width * charsInLine);
            }
        }

        /// <summary>
        /// Количество строк
        /// </summary>
        public int LinesCount
        {
            get
            {
                // Rows needed for all bytes, as of the last countingParametrs.
                return (linesCount);
            }
        }

        /// <summary>
        /// Видимое количество строк
        /// </summary>
        public int VisibleLinesCount
        {
            get
            {
                return (visibleLinesCount);
            }
        }

        /// <summary>
        /// Начало выделенной области
        /// </summary>
        public virtual int FirstSelectedChar
        {
            get
            {
                return (firstSelectedChar);
            }
            set
            {
                // Sets the field only; callers must call Refresh to see the change.
                firstSelectedChar = value;
            }
        }

        /// <summary>
        /// Конец выделенной области
        /// </summary>
        public virtual int LastSelectedChar
        {
            get
            {
                return (lastSelectedChar);
            }
            set
            {
                lastSelectedChar = value;
            }
        }

        /// <summary>
        /// Первая видимая строка
        /// </summary>
        public int FirstVisibleLine
        {
            get
            {
                // The first shown row as of the last draw, not the live scroll bar value.
                return (firstVisibleRow);
            }
        }

        /// <summary>
        /// Последний видимый символ
        /// </summary>
        public int LastVisibleChar
        {
            get
            {
                // The last-visible index from the last draw, held to the end of the data.
                return (lastVisibleChar);
            }
        }

        public bool IsContextMenuActive
        {
            get
            {
                return (isContextMenuActive);
            }
            set
            {
                // Read when a right click reaches ShowContextMenu.
                isContextMenuActive = value;
            }
        }

        public virtual Color CurrentForeColor
        {
            get
            {
                return (currentColor);
            }
            set
            {
                // Used only by the add overloads that take fewer colors; bytes already added keep
                // their colors in textInfo.
                currentColor = value;
            }
        }

        public virtual Color CurrentBackgroundColor
        {
            get
            {
                return (backgroundColor);
            }
            set
            {
                // Used for the add overloads without a back color and for the bitmap fill in
                // OnPaint.
                backgroundColor = value;
            }
        }

        public virtual Color SelectionBackgroundColor
        {
            get
            {
                return (selectionBackgroundColor);
            }
            set
            {
                // Stores the color for later use.
                selectionBackgroundColor = value;
            }
        }
        public virtual Color SelectionColor
        {
            get
            {
                return (selectionColor);
            }
            set
            {
                // The text color GetCharBrushes gives selected bytes.
                selectionColor = value;
            }
        }

        public int MaxCharsInLine
        {
            get
            {
                return (maxCharsInLine);
            }
            set
            {
                // A value of 0 or less turns into -1, which means no upper limit on bytes per row.
                maxCharsInLine = value;
                if (maxCharsInLine <= 0)
                {
                    maxCharsInLine = -1;
                }
            }
        }

        public int MinCharsInLine
        {
            get
            {
                return (minCharsInLine);
            }
            set
            {
                // A value of 0 or less turns into -1, which means no lower limit on bytes per row.
                minCharsInLine = value;
                if (minCharsInLine <= 0)
                {
                    minCharsInLine = -1;
                }
            }
        }

        public int TopMargin
        {
            get
            {
                return (topMargin);
            }
            set
            {
                // Each margin setter repaints at once so the text area is recomputed with the new
                // gap.
                topMargin = value;
                Refresh();
            }
        }

        public int BottomMargin
        {
            get
            {
                return (bottomMargin);
            }
            set
            {
                bottomMargin = value;
                Refresh();
            }
        }

        public int LeftMargin
        {
            get
            {
                return (leftMargin);
            }
            set
            {
                leftMargin = value;
                Refresh();
            }
        }

        public int RightMargin
        {
            get
            {
                return (rightMargin);
            }
            set
            {
                rightMargin = value;
                Refresh();
            }
        }

        public override string Text
        {
            get
            {
                // Returns the base control text; setting Text instead replaces the displayed data
                // with the string's bytes, so a read after a set need not return the same string.
                return (base.Text);
            }
            set
            {
                // Clears data, selection, colors and scroll, then appends the string with the
                // current colors, which repaints and raises DataChanged.
                clear();
                addText(value);
            }
        }

        public virtual byte[] BinaryData
        {
            get
            {
                return (bData);
            }
            set
            {
                // Replaces all data with the given bytes, using the current colors.
                clear();
                addBinary(value);
            }
        }
        #endregion
    }
}
