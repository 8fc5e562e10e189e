/*
 * Typed list of the controls that form one row's cells, where position i corresponds to header
 * column i. RepeaterRow subscribes to its Inserted, Removed and Cleared events to add or remove
 * child controls and place them again.
 */
using System;
using RennoVia.Controls.Common;
using System.Windows.Forms;

namespace RennoVia.Controls.Repeater 
{
    public class RowItems:CollectionWithEvents {
        public Control Add(Control value) {
            List.Add(value);
            return value;
        }

        public void AddRange(Control[] values) {
            foreach (Control value in values) {
                this.Add(value);
            }
        }

        public void Remove(Control value) {
            List.Remove(value);
        }

        public void Insert(int index, Control value) {
            List.Insert(index, value);
        }

        public bool Contains(Control value) {
            return List.Contains(value);
        }

        public Control this[int index] {
            get {
                // Returns null for -1 or for an index at or past Count.
                if (index != -1 && index < Count)
                    return List[index] as Control;
                return null;
            }
        }

        public Control this[string name] {
            get {
                // Returns the first control whose Name equals name, or null if none does.
                foreach (Control ctrl in List) {
                    if (ctrl.Name == name)
                        return ctrl;
                }
                return null;
            }
        }

        public int IndexOf(Control value) {
            return List.IndexOf(value);
        }
    }
}
