/*
 * Draws a column header strip and lays out its columns across the width of the parent control.
 * SetWidth stretches or shrinks column widths so they fill the header, then assigns each column's
 * left and right pixel edges, which rows read when they place their cells. The mouse handlers let
 * the user drag a column's right edge to resize it. Width changes come back through each column's
 * WidthChanged and trigger a relayout, and ColumnsResize reaches listeners only when no drag is in
 * progress. The freezWidth flag stops those width events from re-entering SetWidth.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RennoVia.Controls.Repeater
{
    public class Header : Panel
    {
        /// <summary>
        /// Raised after a layout pass that was asked to notify, except while a column edge is being
        /// dragged.
        /// </summary>
        public event EventHandler ColumnsResize;
        RepeaterColumnCollection columns = new RepeaterColumnCollection();
        public RepeaterColumnCollection Columns
        {
            get
            {
                return columns;
            }
            set
            {
                // The new collection gets the same handlers the constructor attaches, so clearing,
                // inserting and removing columns still drive the layout.
                columns = value;
                columns.Cleared += new RennoVia.Controls.Common.CollectionClear(OnColumnCleared);
                columns.Inserted += new RennoVia.Controls.Common.CollectionChange(OnColumnInserted);
                columns.Removed += new RennoVia.Controls.Common.CollectionChange(OnColumnRemoved);
            }
        }

        /// <summary>
        /// Starting offset used when SetWidth assigns column edges.
        /// </summary>
        internal int columnPadding = 2;
        
        /// <summary>
        /// The column whose edge is being dragged, or null when no drag is in progress;
        /// mouseClickPos and oldColWidth record where the drag began and the column's width at that
        /// moment.
        /// </summary>
        RepeaterColumn mouseColumnMoved = null;
        int mouseClickPos = 0;
        int oldColWidth = 0;

        public Header()
        {
            columns.Cleared += new RennoVia.Controls.Common.CollectionClear(OnColumnCleared);
            columns.Inserted += new RennoVia.Controls.Common.CollectionChange(OnColumnInserted);
            columns.Removed += new RennoVia.Controls.Common.CollectionChange(OnColumnRemoved);
        }

        internal void SetSize() {
            SetWidth(true);
        }
        
        /// <summary>
        /// Set for the whole of SetWidth. Column Width assignments raise WidthChanged, which calls
        /// SetSize, and this flag makes those nested calls return at once.
        /// </summary>
        bool freezWidth = false;
        internal void SetWidth(bool callEvent)
        {
            // Without a parent there is no width to fit to.
            if (freezWidth || this.Parent == null)
                return;
            freezWidth = true;

            // With no columns, the header takes half of the parent's width and no edges are
            // computed.
            if (columns.Count == 0)
            {
                this.Width = this.Parent.Width / 2;
                freezWidth = false;
                return;
            }

            this.Width = this.Parent.Width;

            int sum = 0;
            foreach (RepeaterColumn col in Columns)
                sum += col.Width;
            // If the columns are too wide, they are shrunk from the last one backwards, each no
            // further than its MinWidth, until the total fits. Example: a header 300 wide with
            // widths 120, 150 and 100 and MinWidth 30 sums to 370. The last column could give up
            // 70, and 370 - 70 is not above 300, so it loses exactly 370 - 300 = 70 and ends at
            // 30.
            if (sum > this.Width)
            {
                // If every column reaches its MinWidth and the sum is still too large, the loop
                // ends with the columns wider than the header.
                for (int i = Columns.Count - 1; i >= 0; i--)
                {
                    int shrink = Columns[i].Width - Columns[i].MinWidth;
                    if (shrink < 0) shrink = 0;
                    if ((sum - shrink) > this.Width)
                    {
                        sum -= shrink;
                        Columns[i].Width -= shrink;
                    }
                    else
                    {
                        int dif = (sum - this.Width);
                        Columns[i].Width -= dif;
                        break;
                    }
                }
            }
            else
            {
                // If the columns are narrower than the header, all the spare pixels go to the last
                // column: a sum of 200 in a header 300 wide grows the last column by 100.
                Columns[Columns.Count - 1].Width += (this.Width - sum);
            }

            // Neighbouring columns overlap by one pixel. Widths 120, 150 and 30 give left/right
            // edges of 0/122, 121/272 and 271/302.
            int start = columnPadding;
            for (int i = 0; i < columns.Count; i++)
            {
                RepeaterColumn col = columns[i];
                if (i == 0)
                {
                    col.LeftPosition = 0;
                }
                else if (col.LeftPosition != start - 1)
                {
                    col.LeftPosition = start - 1;
                }
                start += col.Width;
                if (col.RigthPosition != start)
                {
                    col.RigthPosition = start;
                }
            }
            // Skipped during a drag; OnMouseUp calls SetSize when the drag ends, so listeners get
            // one notification at the end.
            if (callEvent && ColumnsResize != null && mouseColumnMoved == null)
                ColumnsResize(this, EventArgs.Empty);
            freezWidth = false;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // SetWidth itself assigns Width, and that assignment can re-enter here; clearing the
            // flag lets the nested call lay out the columns against the new size.
            freezWidth = false;
            SetWidth(true);
            base.OnSizeChanged(e);
        }

        public int HeaderWidth
        {
            get
            {
                return Width;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Pen penDark = new Pen(SystemColors.ControlDark);
            Pen penBright = new Pen(SystemColors.Window);
            // Draws a raised bevel, with light lines on the top and left edges and dark ones on
            // the bottom and right.
            e.Graphics.DrawLine(penBright, 0, 0, Width - 1, 0);
            e.Graphics.DrawLine(penDark, 0, Height - 1, Width - 1, Height - 1);
            e.Graphics.DrawLine(penBright, 0, 0, 0, Height - 1);
            e.Graphics.DrawLine(penDark, Width - 1, 0, Width - 1, Height - 1);

            base.OnPaint(e);

            StringFormat sf = new StringFormat();
            sf.FormatFlags = sf.FormatFlags | StringFormatFlags.LineLimit;
            foreach (RepeaterColumn col in columns)
            {
                // The caption box runs from 4 pixels right of the left edge to 2 pixels before the
                // right edge; the column's Name, not its Title, is drawn in it.
                RectangleF rect = new RectangleF(
                    col.LeftPosition + 4,
                    2,
                    col.RigthPosition - 2 - (col.LeftPosition + 4),
                    Height - 1);
                e.Graphics.DrawString(col.Name, Font,
                    SystemBrushes.ControlText,
                    rect, sf);
                // Each column ends in a dark and light line pair that forms a separator groove.
                e.Graphics.DrawLine(penDark,
                    col.RigthPosition - 1, 2, col.RigthPosition - 1, Height - 3);
                e.Graphics.DrawLine(penBright,
                    col.RigthPosition, 2, col.RigthPosition, Height - 3);
            }
            penDark.Dispose();
            penBright.Dispose();
        }

        /// <summary>
        /// Returns the first resizable column whose right edge lies within g pixels (3) of x, or
        /// null; this is the hit area for starting a resize drag.
        /// </summary>
        RepeaterColumn SplitColumn(int x)
        {
            int g = 3;
            foreach (RepeaterColumn col in columns)
            {
                if (col.CanResize &&
                    col.RigthPosition - g <= x && col.RigthPosition + g >= x)
                {
                    return col;
                }
            }
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mouseColumnMoved != null)
            {
                // The width follows the pointer relative to the press point. The column's Width
                // setter clamps it to MinWidth, and its WidthChanged event lays the header out
                // again.
                mouseColumnMoved.Width = oldColWidth + (e.X - mouseClickPos);
                // Returns without calling the base handler, so MouseMove listeners are not raised
                // during a drag.
                return;
            }
            else
            {
                RepeaterColumn col = SplitColumn(e.X);
                if (col != null)
                {
                    Cursor = Cursors.SizeWE;
                }
                else
                {
                    if (Cursor != Cursors.Default)
                        Cursor = Cursors.Default;
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press away from any column edge leaves mouseColumnMoved null, so no drag starts.
            mouseColumnMoved = SplitColumn(e.X);
            mouseClickPos = e.X;
            if (mouseColumnMoved != null)
            {
                oldColWidth = mouseColumnMoved.Width;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (mouseColumnMoved != null)
            {
                mouseColumnMoved = null;
                SetSize();
            }
            base.OnMouseUp(e);
        }

        protected void OnColumnInserted(int index, object value)
        {
            RepeaterColumn col = value as RepeaterColumn;
            // New columns are watched so that caption changes repaint the header and width changes
            // lay it out again.
            col.PropertyChanged += new System.EventHandler(colPropertyChanged);
            col.WidthChanged += new System.EventHandler(colWidthChanged);
        }

        protected void OnColumnRemoved(int index, object value)
        {
            // The layout runs before the removed column's handlers are detached.
            SetSize();
            RepeaterColumn col = value as RepeaterColumn;
            col.PropertyChanged -= new System.EventHandler(colPropertyChanged);
            col.WidthChanged -= new System.EventHandler(colWidthChanged);
        }

        protected void OnColumnCleared()
        {
            SetSize();
        }

        protected void colPropertyChanged(object sender, System.EventArgs e)
        {
            Invalidate();
        }

        protected void colWidthChanged(object sender, System.EventArgs e)
        {
            SetSize();
            Invalidate();
        }
    }
}
