/*
 * Pairs a jump-list automatic destination with a DateTime in an immutable holder; both values are
 * fixed by the constructor and exposed through read-only properties.
 */
using System;

namespace Plugins.CustomTitle
{
    public class AutomaticDestinationWithTimestamp
    {
        private readonly JumpList.Automatic.AutomaticDestination m_automaticDestination;
        /// <summary>
        /// Stored exactly as passed in, with no time-zone conversion.
        /// </summary>
        private readonly DateTime m_timestamp;

        public JumpList.Automatic.AutomaticDestination AutomaticDestination => m_automaticDestination;

        public DateTime Timestamp => m_timestamp;

        public AutomaticDestinationWithTimestamp(JumpList.Automatic.AutomaticDestination automaticDestination, DateTime timestamp)
        {
            m_automaticDestination = automaticDestination;
            m_timestamp = timestamp;
        }
    }
}
