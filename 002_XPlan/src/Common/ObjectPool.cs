using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Keeps returned objects for reuse.
    /// </summary>
    public class ObjectPool<T> where T : new()
    {
        private Stack<T> items = new Stack<T>();

        /// <summary>
        /// A returned object, or a new one when none is left.
        /// </summary>
        public T Get()
        {
            return items.Count > 0 ? items.Pop() : new T();
        }

        public void Return(T item)
        {
            items.Push(item);
        }
    }
}
