/*
 * Tracks round-trip time in milliseconds between a sent request and its reply. MarkSent stamps the
 * send time and counts the request. RecordReceive measures against that stamp and updates the
 * current, minimum and maximum values and the running sum. AvgLatency divides the sum by the send
 * count. Only one pending stamp is kept, so sends and receives must alternate for the figures to
 * pair up.
 */
using System;
using System.Text;

namespace BackEnd.Tcp
{
	/// <summary>
    /// Latency 정보
	/// </summary>
    public class Latency
    {
        /// <summary>
        /// Minimum latency time
        /// </summary>
        public long MinLatency { get; internal set; }

        /// <summary>
        /// Maximum latency time
        /// </summary>
        public long MaxLatency { get; internal set; }

        /// <summary>
        /// Now latency time
        /// </summary>
        public long NowLatency { get; internal set; }

        /// <summary>
        /// This is integer division over the sends counted by MarkSent. For example, replies of 30
        /// and 51 ms after two sends give 81 / 2 = 40. It returns zero before any send.
        /// </summary>
        public long AvgLatency
        {
            get
            {
                if (m_numberOfLatency > 0)
                {
                    return m_sumLatency / m_numberOfLatency;
                }
                return 0;
            }
        }
        /// <summary>
        /// Before any reply has been recorded, MinLatency is still long.MaxValue, and that value is
        /// what gets printed.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("RTT Min/Avg/Max: ").Append(MinLatency)
                                           .Append("/").Append(AvgLatency)
                                           .Append("/").Append(MaxLatency)
                                           .Append(" ms");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Accepts "min", "max", "avg" or "now". Any other text, including null, falls back to the
        /// combined Min/Avg/Max summary.
        /// </summary>
        public string ToString(string arg)
        {
            if (arg == "min")
            {
                return MinLatency.ToString() + " ms";
            }
            else if (arg == "max")
            {
                return MaxLatency.ToString() + " ms";
            }
            else if (arg == "avg")
            {
                return AvgLatency.ToString() + " ms";
            }
            else if (arg == "now")
            {
                return NowLatency.ToString() + " ms";
            }
            else
            {
                return ToString();
            }
        }

        /// <summary>
        /// Clears the counters, the sum and the extremes. NowLatency and the last send stamp keep
        /// their values.
        /// </summary>
        internal void Reset()
        {
            m_numberOfLatency = 0;
            MinLatency = long.MaxValue;
            MaxLatency = 0;
            m_sumLatency = 0;
        }
        internal void MarkSent()
        {
            ++m_numberOfLatency;
            m_lastRequestTime = (long)(DateTime.UtcNow - m_startTime).TotalMilliseconds;
        }
        internal void RecordReceive()
        {
            // Ignored until MarkSent has run, because the stamp would still be zero and the
            // measured value would span the whole time since 1970.
            if (m_numberOfLatency <= 0)
            {
                return;
            }

            long responseTime = (long)(DateTime.UtcNow - m_startTime).TotalMilliseconds;
            NowLatency = responseTime - m_lastRequestTime;

            if (NowLatency > MaxLatency)
            {
                MaxLatency = NowLatency;
            }
            if (NowLatency < MinLatency)
            {
                MinLatency = NowLatency;
            }
            m_sumLatency += NowLatency;
        }
        public Latency()
        {
            MinLatency = long.MaxValue;
            MaxLatency = 0;
            NowLatency = 0;
            // Fixed reference point for the millisecond stamps. Only differences between two
            // stamps are ever used.
            m_startTime = new DateTime(1970, 1, 1, 0, 0, 0);
            m_lastRequestTime = 0;
            m_numberOfLatency = 0;
            m_sumLatency = 0;
        }

        private DateTime m_startTime;
        private long m_lastRequestTime;
        private int m_numberOfLatency;
        private long m_sumLatency;
    }
}
