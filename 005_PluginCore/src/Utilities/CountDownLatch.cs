using System.Threading;

namespace PluginCore.Utilities
{
    /// <summary>
    /// CountDownLatch class like Java CountDownLatch
    /// </summary>
    public class CountDownLatch
    {
        private int m_remain;
        private EventWaitHandle m_event;

        /// <summary>
        /// CountDownLatch constuctor
        /// </summary>
        /// <param name="count">Sum of tasks to complete</param>
        public CountDownLatch(int count)
        {
            // A count of zero or less never reaches exactly zero on decrement, so Wait would block
            // forever.
            m_remain = count;
            m_event = new ManualResetEvent(false);
        }

        /// <summary>
        /// Signal that task are complete
        /// </summary>
        public void Signal()
        {
            // The last thread to signal also sets the event.
            if (Interlocked.Decrement(ref m_remain) == 0)
                m_event.Set();
        }

        /// <summary>
        /// Wait until all tasks are done.
        /// </summary>
        public void Wait()
        {
            // The event is manual-reset, so once set every current and later Wait returns
            // immediately.
            m_event.WaitOne();
        }

    }
}
