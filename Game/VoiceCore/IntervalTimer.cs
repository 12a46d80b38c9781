/*
 * A polling timer that never runs by itself. Each CheckElapsed call compares DateTime.Now with a
 * start time and, once the interval in milliseconds has passed, invokes the callback with the
 * stored state. Firing does not reset the start time, so the callback repeats on every check until
 * the timer is disabled or given a new start time.
 */
using System;
namespace VoiceCore
{
    public class IntervalTimer
    {
        public delegate void ElapsedHandler(object state);
        private DateTime m_startTime;
        private readonly int m_interval;
        private Object m_state;
        private bool m_enabled;
        public ElapsedHandler callback;
        /// <summary>
        /// A shared no-op handler, so callback has a value even when the owner assigns none.
        /// </summary>
        private static ElapsedHandler s_defaultCallback;

        public IntervalTimer(DateTime startTime, int interval, bool enabled = false, Object state = null)
        {
            if (s_defaultCallback == null)
            {
                s_defaultCallback = IntervalTimer.DefaultCallback;
            }
            this.callback = s_defaultCallback;
            this.m_startTime = startTime;
            this.m_interval = interval;
            this.m_enabled = enabled;
            this.m_state = state;
        }

        public int GetInterval()
        {
            return this.m_interval;
        }

        public bool IsEnabled()
        {
            return this.m_enabled;
        }

        public void SetEnabled(bool enabled)
        {
            this.m_enabled = enabled;
        }

        public void SetStartTime(DateTime startTime)
        {
            this.m_startTime = startTime;
        }

        /*
         * Invokes the callback once the interval has elapsed since the start time.
         */
        public void CheckElapsed()
        {
            if (this.m_enabled)
            {
                // Because the comparison uses the local clock, a change to the system time shifts
                // when this fires.
                if ((DateTime.Now - this.m_startTime).TotalMilliseconds >= m_interval)
                {
                    this.callback(this.m_state);
                }
            }
        }
        private static void DefaultCallback(Object state)
        {
        }

    }
}
