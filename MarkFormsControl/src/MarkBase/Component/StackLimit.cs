using System.Collections.Generic;

namespace MarkBase.Component
{
    /// <summary>
    /// A stack that holds at most N items: pushing onto a full stack drops the oldest. Pop on an
    /// empty stack returns default.
    /// </summary>
    public class StackLimit<T>
    {
        private readonly LinkedList<T> items = new LinkedList<T>();
        private readonly int limit;

        public StackLimit(int limit)
        {
            this.limit = limit;
        }

        public void Push(T item)
        {
            items.AddLast(item);
            if (items.Count > limit)
            {
                items.RemoveFirst();
            }
        }

        public T Pop()
        {
            if (items.Count == 0)
            {
                return default(T);
            }
            T item = items.Last.Value;
            items.RemoveLast();
            return item;
        }
    }
}
