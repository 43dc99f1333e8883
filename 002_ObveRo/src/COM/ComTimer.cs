/*
 * Tracks a millisecond timeout measured from the last start, defaulting to 1000 ms, and counts
 * attempts against a retry limit that defaults to 5. Each startTimer call restarts the clock and
 * counts one attempt. reset restarts the clock and then clears the count back to zero.
 */
using System;

namespace ObveRo.COM {
    public class ComTimer {
        
        private const long defaultTimeout = 1000;
        private const uint defaultRetry = 5;
        
        private long timeout = defaultTimeout;
        private DateTime startTime = DateTime.Now;
        private uint retry = defaultRetry;
        private uint currentRetry = 0;

        public ComTimer() { }
        public ComTimer(int timeout) { Timeout = timeout; }
        public long Timeout {
            get { return timeout; }
            set { timeout = value; }
        }

        public double Elapse {
            get { return (DateTime.Now - startTime).TotalMilliseconds; }
        }

        public int ElapseSec {
            get { return (int)(Elapse / 1000); }
        }

        public bool IsTimeout {
            get { return (DateTime.Now - startTime).TotalMilliseconds >= timeout; }
        }

        public uint Retry {
            get { return retry; }
            set { retry = value; }
        }

        public void addRetry() { currentRetry++; }
        public void clearRetry() { currentRetry = 0; }
        /// <summary>
        /// With the default limit of 5, this becomes true after five startTimer or addRetry calls
        /// since the last clear.
        /// </summary>
        public bool IsRetrySoldOut() { return currentRetry >= retry; }

        public void reset() {
            startTimer();
            clearRetry();
        }

        public void startTimer() {
            startTime = DateTime.Now;
            addRetry();
        }
    }
}
