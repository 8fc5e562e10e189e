/*
 * Keeps a text range control in step with a HexManager in both directions. When the manager
 * reports new data, the control is cleared and refilled from the manager's bytes. When the
 * manager's positions move, the matching span is found in the text. When the user changes the
 * control's first or last selected character, the new value is written back to the manager's
 * CurrentPos or SecondPos. The freeze flag is held around those write-backs so that a position
 * event raised in response does not feed a find back into the control.
 */
using System;
using RennoVia.Controls.TextRange;

namespace RennoVia.Controls.HexView
{
    public class ManagedTextRange : TextRangeControl
    {
        /// <summary>
        /// True only while a selection change is being pushed to the manager; both position setters
        /// and the PosChanged handler do nothing while it is set.
        /// </summary>
        bool freeze = false;
        HexManager hexManager = null;
        void UnhookFromManagerEvents()
        {
            hexManager.DataChanged -=
              new EventHandler(HexManager_DataChanged);
            hexManager.PosChanged -=
              new EventHandler(HexManager_PosChanged);
        }

        void HookToManagerEvents()
        {
            hexManager.DataChanged +=
              new EventHandler(HexManager_DataChanged);
            hexManager.PosChanged +=
              new EventHandler(HexManager_PosChanged);
        }
        public HexManager Manager
        {
            get
            {
                return hexManager;
            }
            // Switching managers unhooks the old one first, so a previous manager's events no
            // longer reach this control; assigning null just detaches.
            set
            {
                if (hexManager != null)
                {
                    UnhookFromManagerEvents();
                }
                hexManager = value;
                if (hexManager != null)
                    HookToManagerEvents();
            }
        }

        void HexManager_DataChanged(object sender, EventArgs e)
        {
            // Rebuilds the whole text from Data rather than applying only the part that changed.
            clear();
            addBinary(hexManager.Data);
        }
        void HexManager_PosChanged(object sender, EventArgs e)
        {
            if (freeze != true)
            {
                // The two positions may come in either order, and min and max turn them into an
                // inclusive span: SecondPos 10 and CurrentPos 4 give pos 4 and len 7.
                int pos = Math.Min(hexManager.SecondPos, hexManager.CurrentPos);
                int len = Math.Max(hexManager.SecondPos, hexManager.CurrentPos) - pos + 1;
                find(pos, len);
            }
        }
        public virtual void OnSelect(int pos, int len)
        {
            selectRegion(pos, len);
        }
        public virtual void OnGoToSelect(int pos, int len)
        {
            find(pos, len);
        }
        public override int FirstSelectedChar
        {
            get
            {
                return base.FirstSelectedChar;
            }
            set
            {
                // While frozen, the value is dropped entirely and is not even stored in the base
                // control.
                if (!freeze)
                {
                    base.FirstSelectedChar = value;
                    if (Manager != null)
                    {
                        // Raising the flag before writing CurrentPos stops any PosChanged raised
                        // by that write from calling find back into this control.
                        freeze = true;
                        Manager.CurrentPos = value;
                        freeze = false;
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
                if (!freeze)
                {
                    base.LastSelectedChar = value;
                    if (Manager != null)
                    {
                        freeze = true;
                        Manager.SecondPos = value;
                        freeze = false;
                    }
                }
            }
        }
    }
}
