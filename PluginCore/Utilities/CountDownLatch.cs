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
            // With a count of zero or less there is nothing to wait for, so the event starts set.
            m_remain = count;
            m_event = new ManualResetEvent(count <= 0);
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
