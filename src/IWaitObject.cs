namespace Basler.Pylon {
    /// <summary>
    /// A common interface for objects that a thread can wait on.
    /// </summary>
    /// <remarks>
    /// The interface is implemented by several objects such as event objects.
    /// </remarks>
    public interface IWaitObject {
        /// <summary>
        /// The current thread will wait until the wait condition is met.
        /// </summary>
        /// <param name="timeout">Wait timeout value in ms or <see cref="TimeoutHandling.InfiniteMs"/> for infinite waiting.</param>
        /// <returns>True if the wait succeeded; otherwise false.</returns>
        public bool Wait(uint timeout);
    }
}
