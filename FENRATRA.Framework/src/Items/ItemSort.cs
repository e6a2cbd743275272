/*
 * Describes a sort on one named column with a direction, compares sorts by value, and tells
 * subscribers each time the direction is assigned. The column is fixed at construction, and only
 * the Direction setter can change the direction afterwards. The equality operators settle null
 * cases themselves before handing two live objects to Equals. A serializable exception type with
 * the standard constructor set is declared alongside.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Linq.Expressions;

namespace FENRATRA.Items
{
    public class ItemSort
    {
        /// <summary>
        /// The direction is left at the enum's default, its zero value.
        /// </summary>
        public ItemSort(string column)
        {
            this.column = column;
        }
        public ItemSort(string column, ItemSortDirection direction)
        {
            this.column = column;
            this.direction = direction;
        }
        public static bool operator ==(ItemSort sort1, ItemSort sort2)
        {
            if (object.ReferenceEquals(sort1, null) && object.ReferenceEquals(sort2, null))
            {
                return true;
            }
            // Exactly one side is null here, so the sorts differ.
            if ((object.ReferenceEquals(sort1, null) && !object.ReferenceEquals(sort2, null)) || (!object.ReferenceEquals(sort1, null) && object.ReferenceEquals(sort2, null)))
            {
                return false;
            }
            // Both sides are non-null, so the Equals call cannot throw.
            return sort1.Equals(sort2);
        }
        public static bool operator !=(ItemSort sort1, ItemSort sort2)
        {
            return !(sort1 == sort2);
        }
        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }
            ItemSort sort = obj as ItemSort;
            // The != here uses the overloaded operator, which returns false for a null sort
            // without calling Equals again. Column is compared by string value.
            return sort != null && ((this.column == sort.column) && (this.direction == sort.direction));
        }

        public override int GetHashCode()
        {
            // Equal sorts share their column, so they hash alike.
            return column == null ? 0 : column.GetHashCode();
        }
        private string column;
        private ItemSortDirection direction;
        /// <summary>
        /// Backing delegate for the event; the Direction setter reads it directly to raise the
        /// event.
        /// </summary>
        private EventHandler<ItemSortDirectionChangedEventArgs> ItemSortDirectionChangedEvent;
        public event EventHandler<ItemSortDirectionChangedEventArgs> ItemSortDirectionChanged
        {
            // Synchronized locks the instance, so concurrent subscribe and unsubscribe calls
            // cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ItemSortDirectionChangedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ItemSortDirectionChangedEvent -= value;
            }
        } 
        public string Column
        {
            get { return column; }
        }
        public ItemSortDirection Direction
        {
            get { return direction; }
            set
            {
                ItemSortDirection old = this.direction;
                direction = value;
                // A local copy is taken so a handler removed between the null check and the call
                // cannot leave a null delegate.
                EventHandler<ItemSortDirectionChangedEventArgs> handler = (EventHandler<ItemSortDirectionChangedEventArgs>)ItemSortDirectionChangedEvent;
                if (handler != null)
                {
                    // The event fires on every assignment, even when the new value equals the old
                    // one, and only after the field is updated.
                    handler(this, new ItemSortDirectionChangedEventArgs(column, value, old));
                }
            }
        }
    }

    [Serializable()]
    public class ItemConstructorNotFoundException : System.Exception
    {
        public ItemConstructorNotFoundException() : base() { }
        public ItemConstructorNotFoundException(string message) : base(message) { }
        public ItemConstructorNotFoundException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client.
        protected ItemConstructorNotFoundException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }
}
