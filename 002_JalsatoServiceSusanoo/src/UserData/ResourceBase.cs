/*
 * Holds one non-negative long amount capped by a limit and reports changes through changeEvent.
 * Add and Subtract go through Set, which clamps the amount and returns any excess, while
 * SetInitialValue writes the amount without clamping or an event.
 */
namespace Jalsato.Service.Susanoo.UserData
{
    using System;

    /// <summary>
    /// The self-referencing constraint lets this as T hand handlers the concrete subclass rather
    /// than the base.
    /// </summary>
    public abstract class ResourceBase<T> : IResource where T: ResourceBase<T>
    {
        private long value = 0;
        private long limit = 0x7fffffffffffffffL;

        public event ChangeEventHandler<T> changeEvent;

        protected ResourceBase()
        {
        }
        
        public long Add(long amount)
        {
            return this.Set(this.value + amount);
        }

        public long Set(long value)
        {
            // A negative result sets the amount to zero and returns 0 without raising changeEvent.
            if (value < 0)
            {
                this.value = 0;
                return 0;
            }
            long offer = 0;
            // Example: limit 100, amount 90, Add(25) gives Set(115); offer is 15, the amount
            // becomes 100, the event reports a delta of 10 and 15 is returned.
            if (value >= this.limit)
            {
                offer = value - this.limit;
            }
            long amt = this.value;
            this.value = (offer > 0) ? this.limit : value;
            if (this.changeEvent != null)
            {
                this.changeEvent(this as T, this.value - amt, this.limit);
            }
            return (offer > 0) ? offer : 0;
        }

        public void SetLimit(long limit)
        {
            // The current amount must not exceed the new limit, otherwise ArgumentException; on
            // success the event fires twice, here and via Refresh.
            if (this.value > limit)
            {
                throw new System.ArgumentException((this.GetType().Name + ": attemted to set resource more than limit") + " (" + this.value + ">" + limit + ")");
            }
            this.limit = limit;
            if (this.changeEvent != null)
            {
                this.changeEvent(this as T, 0L, this.limit);
            }
            this.Refresh();
        }

        public void SetInitialValue(long value)
        {
            this.value = value;
        }

        public void Refresh()
        {
            if (this.changeEvent != null)
            {
                this.changeEvent(this as T, 0L, this.limit);
            }
        }

        public void Subtract(long amount)
        {
            this.Set(this.value - amount);
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}", this.value, this.limit);
        }

        public long Value
        {
            get
            {
                return this.value;
            }
        }

        public long Limit
        {
            get
            {
                return this.limit;
            }
        }

        public bool IsFull
        {
            get
            {
                return (this.value == this.limit);
            }
        }
    }
}
