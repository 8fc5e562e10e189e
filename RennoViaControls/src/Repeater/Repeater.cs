/*
 * Shows a vertical list of rows under a shared column header inside a scrolling panel. The header
 * and rows sit on an inner canvas panel that is sized to the content, so the outer panel's
 * AutoScroll provides the scrolling. The header moves down as the canvas scrolls up, which keeps
 * it in view. Item collection events add, remove and dispose row controls and then restack all
 * rows, and header column resizes restack them again when AutoSize is on. Each row's
 * SelectedChanged event drives selection: the repeater records the selected row, deselects the
 * others and raises SelectedRepeaterItemChanged.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;
using RennoVia.Controls.Common;

namespace RennoVia.Controls.Repeater
{
    /// <summary>
    /// Event data for a selection change; OldSelection is null when no other row was selected
    /// before.
    /// </summary>
    public class SelectedRepeaterItemChangedEventArgs
    {
        public RepeaterRow NewSelection;
        public RepeaterRow OldSelection;
        public Repeater Repeater;
        public SelectedRepeaterItemChangedEventArgs(
            Repeater repeater, RepeaterRow newSelection, RepeaterRow oldSelection)
        {
            NewSelection = newSelection;
            OldSelection = oldSelection;
            this.Repeater = repeater;
        }
    }
    public delegate void SelectedRepeaterItemChangedEvent(SelectedRepeaterItemChangedEventArgs e);

    public class Repeater : Panel
    {

        public event SelectedRepeaterItemChangedEvent
          SelectedRepeaterItemChanged;

        /// <summary>
        /// Inner panel that holds the header and every row; its size, not the repeater's, sets the
        /// scroll range.
        /// </summary>
        Panel Canvas;

        public Repeater()
        {
            Canvas = new Panel();
            Canvas.Location = new Point(0, 0);
            Canvas.LocationChanged += new EventHandler(Canvas_LocationChanged);
            Canvas.ControlAdded += new ControlEventHandler(Canvas_ControlAdded);
            Canvas.ControlRemoved += new ControlEventHandler(Canvas_ControlRemoved);
            header.Location = new Point(0, 0);
            // The header is four pixels taller than an item, which is 20 with the default
            // ItemHeight of 16.
            header.Height = itemHeight + 4;
            header.ColumnsResize += new EventHandler(headerColumnsResize);
            Canvas.Controls.Add(header);
            items.Inserted += new CollectionChange(OnItemInserted);
            items.Removing += new CollectionChange(OnItemRemoving);
            items.Removed += new CollectionChange(OnItemRemoved);
            items.Clearing += new CollectionClear(OnItemClearing);
            Controls.Add(Canvas);
            AutoScroll = true;
        }

        /// <summary>
        /// When true, each layout pass gives rows the header's width and their own preferred
        /// height. When false, rows get ItemHeight and handle header resizes themselves.
        /// </summary>
        bool autoSize = true;
        public bool AutoSize
        {
            get
            {
                return autoSize;
            }
            set
            {
                autoSize = value;
            }
        }
        RepeaterRow selectedRow = null;
        public RepeaterRow SelectedRow
        {
            get
            {
                return selectedRow;
            }
            // A row not in Items deselects the current row and clears the selection. For a row in
            // Items, only its IsSelected is set. selectedRow itself is updated by
            // Repeater_SelectedChanged when the row raises SelectedChanged, and that happens only
            // if the row was not already selected.
            set
            {
                int res = Items.IndexOf(value);
                if (res == -1)
                {
                    // the row that was selected lets go of its selection too
                    if (selectedRow != null)
                        selectedRow.IsSelected = false;
                    selectedRow = null;
                }
                else
                {
                    value.IsSelected = true;
                }
            }
        }
        Color bookmarkColor = SystemColors.Control;
        public Color BookmarkColor
        {
            get
            {
                return bookmarkColor;
            }
            set
            {
                bookmarkColor = value;
            }
        }
        Color bookmarkSelectColor = SystemColors.Highlight;
        public Color BookmarkSelectColor
        {
            get
            {
                return bookmarkSelectColor;
            }
            set
            {
                bookmarkSelectColor = value;
            }
        }

        Size imageSize = new Size(14, 14);
        public Size ImageSize
        {
            get
            {
                return imageSize;
            }
            set
            {
                imageSize = value;
            }
        }

        Point imageLocation = new Point(2, 2);
        public Point ImageLocation
        {
            get
            {
                return imageLocation;
            }
            set
            {
                imageLocation = value;
            }
        }

        int cornerSize = 16;
        public int CornerSize
        {
            get
            {
                return cornerSize;
            }
            set
            {
                cornerSize = value;
            }
        }

        /// <summary>
        /// Width of the strip reserved at the left of the first column in each row;
        /// RepeaterRow.SetLocation shifts the first cell right by this amount.
        /// </summary>
        int bookmarkWidth = 6;
        public int BookmarkWidth
        {
            get
            {
                return bookmarkWidth;
            }
            set
            {
                bookmarkWidth = value;
            }
        }
        public void Clear()
        {
            Items.Clear();
            // Once the rows are gone, the header goes back to the top and the canvas shrinks to
            // match.
            Header.Location = new Point(Header.Location.X, 0);
            RecalculateCanvasSize();
        }
        
        /// <summary>
        /// Gap in pixels between the header and the first row and between rows; rows also use it to
        /// inset their cells.
        /// </summary>
        int borderPadding = 2;
        public int BorderPadding
        {
            get
            {
                return borderPadding;
            }
            set
            {
                borderPadding = value;
            }
        }

        int itemHeight = 16;
        public int ItemHeight
        {
            get
            {
                return itemHeight;
            }
            set
            {
                itemHeight = value;
            }
        }

        RepeaterRowCollection items = new RepeaterRowCollection();
        public RepeaterRowCollection Items
        {
            get
            {
                return items;
            }
        }

        Header header = new Header();
        public Header Header
        {
            get
            {
                return header;
            }
        }

        void Canvas_LocationChanged(object Sender, System.EventArgs e)
        {
            // While the view is scrolled, the canvas has a negative Top, and moving the header to
            // minus that Top keeps it at the visible top. Scrolled by 40, the header sits at
            // canvas Y 40.
            Header.Location =
                new Point(Header.Location.X, -Canvas.Top);
        }

        void RecalculateItemsLocation()
        {
            // Stacks rows from the top down, below the header. With AutoSize off and the defaults,
            // the header is 20 high, so rows start at 22, then 40, then 58.
            int y = header.Height + BorderPadding;
            foreach (RepeaterRow row in Items)
            {
                row.Location = new Point(Header.Location.X + 1, y);
                if (autoSize)
                {
                    // Cells are sized before SetPreferedHeight, so a row can compute its height
                    // from its cell widths, and are placed again afterwards.
                    row.Width = Header.HeaderWidth - 2;
                    row.SetControlsWidth();
                    row.SetPreferedHeight();
                    row.SetLocation();
                }
                else
                {
                    row.Height = itemHeight;
                }
                y += row.Height + BorderPadding;
            }
            RecalculateCanvasSize();
        }

        /// <summary>
        /// Sizes the canvas to the content height, or to just under the visible height when the
        /// content is shorter.
        /// </summary>
        void RecalculateCanvasSize()
        {
            int canvasWidth = 0;
            int canvasHeight = 0;
            int scrollBarWidth = 0;
            if (Items.Count != 0)
            {
                canvasHeight = Items[Items.Count - 1].Top;
                canvasHeight += Items[Items.Count - 1].Height;
            }
            else
            {
                canvasHeight = Header.Height;
            }
            // Content taller than the view will scroll, so the vertical scroll bar's width is
            // subtracted from the canvas width.
            if (canvasHeight < (Height - borderPadding))
            {
                canvasHeight = Height - borderPadding - 1;
            }
            else
            {
                scrollBarWidth = SystemInformation.VerticalScrollBarWidth;
            }
            canvasWidth = Width - borderPadding - 1;
            Canvas.Size = new Size(canvasWidth - scrollBarWidth, canvasHeight);
            // The header always matches the canvas width, and in AutoSize mode that width is what
            // rows take.
            Header.Width = Canvas.Width;
        }

        protected virtual void OnItemInserted(int index, object value)
        {
            RepeaterRow row = value as RepeaterRow;
            row.Size = new Size(header.HeaderWidth, itemHeight);
            // Setting ParentRepeater lets the row read the columns and hooks it to header resizes.
            // Adding the row to the canvas triggers Canvas_ControlAdded, which subscribes to its
            // SelectedChanged.
            row.ParentRepeater = this;
            Canvas.Controls.Add(row);
            RecalculateItemsLocation();
            row.SetLocation();
        }

        protected void OnItemRemoved(int index, object value)
        {
            // A removed row must not stay referenced as the selection.
            if (value == selectedRow)
                selectedRow = null;
            Canvas.Controls.Remove(value as Control);
            RecalculateItemsLocation();
        }

        protected void OnItemClearing()
        {
            // Runs before the list is emptied, while the rows can still be enumerated; each row is
            // disposed and taken off the canvas.
            selectedRow = null;
            foreach (RepeaterRow row in Items)
            {
                row.Dispose();
                Canvas.Controls.Remove(row);
            }
        }

        public RepeaterColumnCollection Columns
        {
            get
            {
                return Header.Columns;
            }
            set
            {
                Header.Columns = value;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            RecalculateCanvasSize();
            Header.Invalidate();
            base.OnSizeChanged(e);
        }

        protected virtual void OnItemRemoving(int index, object value)
        {
        }

        protected void headerColumnsResize(object sender, System.EventArgs e)
        {
            // With AutoSize off, each row reacts to ColumnsResize on its own in
            // RepeaterRow.HeaderColumnsResize, so only AutoSize mode restacks here.
            if (autoSize)
                RecalculateItemsLocation();
        }

        protected void Repeater_SelectedChanged(object sender, System.EventArgs e)
        {
            RepeaterRow newSelection = sender as RepeaterRow;
            RepeaterRow oldSelection = null;
            // Deselection events are ignored. Deselecting the other rows raises their
            // SelectedChanged again, and that call returns at once because they are no longer
            // selected; OldSelection ends up as the last such row found.
            if (!newSelection.IsSelected)
                return;
            selectedRow = newSelection;
            foreach (RepeaterRow row in items)
            {
                if (row != newSelection && row.IsSelected)
                {
                    oldSelection = row;
                    row.IsSelected = false;
                }
            }
            OnSelectedRepeaterItemChanged(new SelectedRepeaterItemChangedEventArgs(this, newSelection, oldSelection));
        }

        public virtual void OnSelectedRepeaterItemChanged(SelectedRepeaterItemChangedEventArgs e)
        {
            if (SelectedRepeaterItemChanged != null)
                SelectedRepeaterItemChanged(e);
        }

        void Canvas_ControlRemoved(object sender, System.Windows.Forms.ControlEventArgs e)
        {
            // The subscription follows canvas membership, so rows taken off the canvas stop
            // reporting selection changes.
            if (e.Control is RepeaterRow)
                (e.Control as RepeaterRow).SelectedChanged -=
                  new System.EventHandler(Repeater_SelectedChanged);
        }

        void Canvas_ControlAdded(object sender, System.Windows.Forms.ControlEventArgs e)
        {
            if (e.Control is RepeaterRow)
                (e.Control as RepeaterRow).SelectedChanged +=
                  new System.EventHandler(Repeater_SelectedChanged);
        }


    }
}
