/*
 * Describes one column of a repeater: its caption, its width limits, whether the user can resize
 * it by dragging, and the pixel edges the header assigns to it. Width changes are announced
 * through WidthChanged and caption changes through PropertyChanged, which the header uses to lay
 * out and repaint.
 */
using System;

namespace RennoVia.Controls.Repeater
{
    public class RepeaterColumn
    {
        /// <summary>
        /// Placeholder Title returned when neither title nor name is set.
        /// </summary>
        const string csNoDef = "<no defined>";

        public event System.EventHandler PropertyChanged;
        public event System.EventHandler WidthChanged;

        string title = null;

        string name = null;
        int width = 80;
        int minWidth = 30;
        int leftPosition = 0;
        int rigthPosition = 0;
        bool canResize = true;

        /// <summary>
        /// Only the header's layout pass sets these edges, and no event is raised when they change.
        /// </summary>
        internal int LeftPosition
        {
            get
            {
                return leftPosition;
            }
            set
            {
                if (leftPosition != value)
                    leftPosition = value;
            }
        }

        internal int RigthPosition
        {
            get
            {
                return rigthPosition;
            }
            set
            {
                if (rigthPosition != value)
                    rigthPosition = value;
            }
        }

        public bool CanResize
        {
            get
            {
                return canResize;
            }
            set
            {
                canResize = value;
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                // Values below MinWidth are raised to it: 10 becomes 30 with the default MinWidth.
                // WidthChanged is raised on every assignment, even when the value has not changed.
                width = value;
                if (width < MinWidth)
                    width = MinWidth;
                if (WidthChanged != null)
                    WidthChanged(this, System.EventArgs.Empty);
            }
        }

        public int MinWidth
        {
            get
            {
                return minWidth;
            }
            set
            {
                // Changing MinWidth does not clamp the current width again; the limit applies at
                // the next Width assignment.
                minWidth = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, System.EventArgs.Empty);
            }
        }

        public string Title
        {
            get
            {
                // Falls back to Name and then to the placeholder, so it never returns null.
                if (title != null)
                {
                    return title;
                }
                if (name != null)
                {
                    return name;
                }
                return csNoDef;
            }
            set
            {
                title = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, System.EventArgs.Empty);
            }
        }

        public RepeaterColumn()
        {
        }

        public RepeaterColumn(string name, int width) : this(name, width, true)
        {
        }

        /// <summary>
        /// Keeps the default width of 80.
        /// </summary>
        public RepeaterColumn(string name)
        {
            this.name = name;
        }

        public RepeaterColumn(string name, int width, bool canResize)
        {
            this.name = name;
            // Goes through the Width property so the MinWidth clamp applies; no handlers are
            // attached yet during construction.
            this.Width = width;
            this.canResize = canResize;
        }
    }
}
