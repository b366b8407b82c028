/*
 * Actor message carrying a batch-mode flag, set in the constructor and still writable afterwards.
 */
using DataAcquisition.Interfaces;

namespace DataAcquisition.Message
{
    public class SetDaqSubscriptionMode : IDaqActorMessage
    {
        public bool IsBatchMode { get; set; }
        public SetDaqSubscriptionMode(bool isBatchMode) { IsBatchMode = isBatchMode; }
    }
}
