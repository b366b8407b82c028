using System.Collections.Generic;

namespace Ixravo.UI.Utils.Interfaces
{
    /// <summary>
    /// A stack that holds at most MaxSize items, dropping the oldest.
    /// </summary>
    public interface ISizableStack<T> : IEnumerable<T>
    {
        int Count { get; }
        int MaxSize { get; set; }
        void Clear();
        T Pop();
        void Push(T item);
    }
}
