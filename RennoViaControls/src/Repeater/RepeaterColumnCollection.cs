/*
 * Typed collection of repeater columns built on CollectionWithEvents, with every change going
 * through List. The header subscribes to the collection's Inserted, Removed and Cleared events to
 * hook new columns and lay them out again.
 */
using System;
using RennoVia.Controls.Common;

namespace RennoVia.Controls.Repeater
{
    public class RepeaterColumnCollection : CollectionWithEvents
    {
        public RepeaterColumn Add(RepeaterColumn value)
        {
            List.Add(value);
            return value;
        }

        public void AddRange(RepeaterColumn[] values)
        {
            foreach (RepeaterColumn value in values)
            {
                this.Add(value);
            }
        }

        public void Remove(RepeaterColumn value)
        {
            List.Remove(value);
        }

        public void Insert(int index, RepeaterColumn value)
        {
            List.Insert(index, value);
        }

        public bool Contains(RepeaterColumn value)
        {
            return List.Contains(value);
        }

        public RepeaterColumn this[int index]
        {
            get
            {
                // Returns null instead of failing for -1 or for an index at or past Count.
                if (index != -1 && index < Count)
                    return List[index] as RepeaterColumn;
                return null;
            }
        }

        public RepeaterColumn this[string name]
        {
            get
            {
                // Returns the first column whose Name equals name, or null if none does.
                foreach (RepeaterColumn col in List)
                {
                    if (col.Name == name)
                        return col;
                }
                return null;
            }
        }

        public int IndexOf(RepeaterColumn value)
        {
            return List.IndexOf(value);
        }
    }
}
