/*
 * A panel for one repeater row, whose child controls are its cells, one per header column by
 * index. SetControlsWidth and SetLocation read the parent repeater's column edges, border padding
 * and bookmark width to size and place each cell. They run when the row's items change, when the
 * repeater restacks rows, and, with AutoSize off, when the header columns resize. Clicking or
 * focusing the row or any nested child marks it selected. The resulting SelectedChanged event is
 * what the parent repeater uses to keep a single selection.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using RennoVia.Controls.Common;
using System;

namespace RennoVia.Controls.Repeater 
{
    public class RepeaterRow:Panel
    {
        Repeater parentRepeater = null;
        public event System.EventHandler SelectedChanged;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        protected System.ComponentModel.Container components = null;
        RowItems items = new RowItems();
        Image image = null;
        bool isSelected = false;
        /// <summary>
        /// Object the caller attaches to the row; RepeaterRowCollection.RemoveByObject finds rows
        /// by this reference.
        /// </summary>
        object _object = null;
        public object Object
        {
            get
            {
                return _object;
            }
            set
            {
                _object = value;
            }
        }
        public RepeaterRow()
        {
            items.Cleared += new CollectionClear(OnItemsCleared);
            items.Inserted += new CollectionChange(OnItemInserted);
            items.Removed += new CollectionChange(OnItemRemoved);
        }
        /// <summary>
        /// Sizes cells without moving them, each one the row height minus a border at top and
        /// bottom. Cells beyond the number of columns collapse to zero size, and the last column's
        /// cell is a further border pixels narrower than the others.
        /// </summary>
        internal void SetControlsWidth()
        {
            if (parentRepeater == null)
                return;
            for (int i = 0; i < Items.Count; i++)
            {
                Control ctrl = Items[i];
                if (i >= parentRepeater.Columns.Count)
                {
                    ctrl.Size = new Size(0, 0);
                }
                else
                {
                    RepeaterColumn col = parentRepeater.Columns[i];
                    int border = parentRepeater.BorderPadding;
                    if (i == parentRepeater.Columns.Count - 1)
                    {
                        ctrl.Size = new Size(
                            col.RigthPosition - col.LeftPosition - border - 2,
                            Height - border * 2);
                    }
                    else
                    {
                        ctrl.Size = new Size(
                            col.RigthPosition - col.LeftPosition - 2,
                            Height - border * 2);
                    }
                }
            }
        }
        /// <summary>
        /// Example: first-column edges of 0 and 122, with BookmarkWidth 6 and BorderPadding 2 in a
        /// row 16 high, give a cell at (6, 2) sized 114 by 12.
        /// </summary>
        internal void SetLocation()
        {
            if (parentRepeater == null)
                return;
            for (int i = 0; i < Items.Count; i++)
            {
                Control ctrl = Items[i];
                if (i >= parentRepeater.Columns.Count)
                {
                    ctrl.Size = new Size(0, 0);
                }
                else
                {
                    RepeaterColumn col = parentRepeater.Columns[i];
                    int border = parentRepeater.BorderPadding;
                    // The first-column branch is checked first, so with a single column that cell
                    // gets the bookmark offset but not the extra last-column border trim.
                    if (i == 0)
                    {
                        ctrl.Location = new Point(
                           col.LeftPosition + parentRepeater.BookmarkWidth,
                            border);
                        ctrl.Size = new Size(
                            col.RigthPosition - col.LeftPosition - 2 - parentRepeater.BookmarkWidth,
                            Height - border * 2);
                    }
                    else if (i == parentRepeater.Columns.Count - 1)
                    {
                        ctrl.Location = new Point(
                            col.LeftPosition,
                            border);
                        ctrl.Size = new Size(
                            col.RigthPosition - col.LeftPosition - border - 2,
                            Height - border * 2);
                    }
                    else
                    {
                        ctrl.Location = new Point(col.LeftPosition, border);
                        ctrl.Size = new Size(
                            col.RigthPosition - col.LeftPosition - 2,
                            Height - border * 2);
                    }
                }
            }
            // Repaints the row once all cells are placed.
            Refresh();
        }
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Only a real change repaints and raises SelectedChanged, so setting the current
                // value again does nothing.
                if (isSelected != value)
                {
                    isSelected = value;
                    Refresh();
                    OnSelectedChanged(EventArgs.Empty);
                }
            }
        }

        public Image Image
        {
            get
            {
                return image;
            }
            set
            {
                // Only stored; nothing in this class draws it.
                image = value;
            }
        }

        protected void OnItemInserted(int index, object value)
        {
            Control ctrl = value as Control;
            // A new cell is placed at once, and Controls.Add also reaches OnControlAdded, which
            // wires its click and focus events.
            Controls.Add(ctrl);
            SetLocation();
        }

        protected void OnItemRemoved(int index, object value)
        {
            Control ctrl = value as Control;
            Controls.Remove(ctrl);
            SetLocation();
        }

        protected virtual void OnSelectedChanged(EventArgs e)
        {
            if (SelectedChanged != null)
                SelectedChanged(this, e);
        }

        protected void OnItemsCleared()
        {
            // Removes every child control, then runs SetLocation over the now empty item list.
            Controls.Clear();
            SetLocation();
        }

        public RowItems Items
        {
            get
            {
                return items;
            }
        }

        public Repeater ParentRepeater
        {
            get
            {
                return parentRepeater;
            }
            set
            {
                // Assigning a repeater subscribes this row to its header's ColumnsResize.
                parentRepeater = value;
                if (parentRepeater != null)
                    parentRepeater.Header.ColumnsResize +=
                        new System.EventHandler(HeaderColumnsResize);
            }
        }

        protected void HeaderColumnsResize(object sender, System.EventArgs e)
        {
            if (parentRepeater == null)
                return;
            // With AutoSize on, the repeater restacks rows itself in headerColumnsResize, so the
            // row follows the header width here only when AutoSize is off.
            if (!parentRepeater.AutoSize)
            {
                Width = parentRepeater.Header.HeaderWidth;
                SetLocation();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            IsSelected = true;
            base.OnClick(e);
        }

        /// <summary>
        /// Hooks click and focus so that either one selects the row. It also watches ControlAdded,
        /// so controls added later inside this child are hooked the same way at any depth.
        /// </summary>
        protected void SetChildControlsEvent(Control control)
        {
            control.Click += new EventHandler(Control_Click);
            control.Enter += new EventHandler(Control_Enter);

            control.ControlAdded +=
              new System.Windows.Forms.ControlEventHandler(Control_ControlAdded);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            SetChildControlsEvent(e.Control);
            base.OnControlAdded(e);
        }

        protected void Control_Click(object sender, System.EventArgs e)
        {
            IsSelected = true;
        }

        protected void Control_Enter(object sender, System.EventArgs e)
        {
            IsSelected = true;
        }

        protected void Control_ControlAdded(object sender,
          System.Windows.Forms.ControlEventArgs e)
        {
            SetChildControlsEvent(e.Control);
        }

        /// <summary>
        /// Empty hook that the repeater calls between sizing and placing cells when AutoSize is on;
        /// a subclass can set Height here from the cell widths.
        /// </summary>
        public virtual void SetPreferedHeight()
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
          if (disposing)
          {
            if (components != null)
            {
              components.Dispose();
            }
          }
          base.Dispose(disposing);
        }
    }
}
