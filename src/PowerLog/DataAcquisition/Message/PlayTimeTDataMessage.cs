/*
 * Actor message carrying a single timestamp, set once in the constructor and read-only afterwards.
 */
using System;
using DataAcquisition.Interfaces;

namespace DataAcquisition.Message
{
    public class PlayTimeTDataMessage : IDaqActorMessage
    {
        public DateTime Timestamp { get; private set; }

        public PlayTimeTDataMessage(DateTime timestamp)
        {
            Timestamp = timestamp;
        }
    }
}
