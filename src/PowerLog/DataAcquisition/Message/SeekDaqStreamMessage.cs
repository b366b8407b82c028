/*
 * Actor message carrying a seek offset as a TimeSpan that is set after construction.
 */
using System;
using DataAcquisition.Interfaces;

namespace DataAcquisition.Message
{
    public class SeekDaqStreamMessage : IDaqActorMessage
    {
        public TimeSpan seekTime { get; set; }
        public SeekDaqStreamMessage() {}
    }
}
