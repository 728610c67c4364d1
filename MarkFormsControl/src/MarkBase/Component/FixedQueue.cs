using System.Collections.Generic;

namespace MarkBase.Component
{
    /// <summary>
    /// Keeps the last N items added; Next returns them in order from a cursor that AddQueue leaves
    /// in place, Previous walks back; both return default past either end.
    /// </summary>
    public class FixedQueue<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly int capacity;
        private int cursor = -1;

        public FixedQueue(int capacity)
        {
            this.capacity = capacity;
        }

        public void AddQueue(T item)
        {
            items.Add(item);
            if (items.Count > capacity)
            {
                items.RemoveAt(0);
                cursor = System.Math.Max(cursor - 1, -1);
            }
        }

        public T Next()
        {
            if (cursor + 1 >= items.Count)
            {
                return default(T);
            }
            return items[++cursor];
        }

        public T Previous()
        {
            if (cursor < 1)
            {
                return default(T);
            }
            return items[--cursor];
        }
    }
}
