/*
 * Typed list of repeater rows built on CollectionWithEvents. The repeater listens to its Inserted,
 * Removing, Removed and Clearing events to add, lay out and dispose row controls.
 */
using System;
using RennoVia.Controls.Common;

namespace RennoVia.Controls.Repeater 
{
    public class RepeaterRowCollection:CollectionWithEvents {
        public RepeaterRow Add(RepeaterRow value) {
            List.Add(value);
            return value;
        }

        public void AddRange(RepeaterRow[] values) {
            foreach (RepeaterRow value in values) {
                this.Add(value);
            }
        }

        public void Remove(RepeaterRow value) {
            List.Remove(value);
        }

        /// <summary>
        /// Removes the first row whose Object is the same reference as value; does nothing when
        /// none matches.
        /// </summary>
        public void RemoveByObject(object value) {
            foreach (RepeaterRow row in List) {
                if (row.Object == value) {
                    Remove(row);
                    // Leaves the loop straight after the list being enumerated has changed.
                    break;
                }
            }
        }

        public void Insert(int index, RepeaterRow value) {
            List.Insert(index, value);
        }

        public bool Contains(RepeaterRow value) {
            return List.Contains(value);
        }

        public RepeaterRow this[int index] {
            get {
                // Returns null for -1 or for an index at or past Count.
                if (index != -1 && index < Count) {
                    return List[index] as RepeaterRow;
                }
                return null;
            }
        }

        public RepeaterRow this[string name] {
            get {
                // Matches on the row control's Name and returns the first match, or null if none
                // matches.
                foreach (RepeaterRow row in List) {
                    if (row.Name == name)
                        return row;
                }
                return null;
            }
        }

        public int IndexOf(RepeaterRow value) {
            return List.IndexOf(value);
        }
    }
}
