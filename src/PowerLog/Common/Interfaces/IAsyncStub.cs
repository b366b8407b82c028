using System;

namespace Common.Interfaces
{
    /// <summary>
    /// Runs an update loop away from the caller.
    /// </summary>
    public interface IAsyncStub
    {
        /// <summary>
        /// Calls <paramref name="update"/> again and again with the seconds passed since the last call, until it returns false.
        /// </summary>
        void UpdateLoop(Func<float, bool> update);
    }
}
