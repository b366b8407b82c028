/*
 * IDaqActorMessage carrying a single settable, untyped Source object.
 */
namespace DataAcquisition.Common.Message
{
    using DataAcquisition.Interfaces;

    public class GetDataSourceMessage : IDaqActorMessage
    {
        public object Source { get; set; }

    }
}
