/*
 * Extends List<T> with a Length alias and an index setter that grows the list.
 */
using System.Collections.Generic;

public class ListEx<T> : List<T>
{
    public ListEx()
        : base()
    {
    }

    public ListEx(IEnumerable<T> list)
        : base(list)
    {
    }

    public int Length
    {
        get
        {
            return this.Count;
        }
    }

    public new T this[int i]
    {
        get
        {
            return base[i];
        }
        set
        {
            // Pads the list with value until index i exists: with Count 2 and i 4, three copies
            // are added.
            for (int j = this.Count; j <= i; j++)
            {
                this.Add(value);
            }

            base[i] = value;
        }
    }
}
