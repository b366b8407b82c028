/*
 * Pairs descriptive metadata of type M with a payload of type P.
 */
namespace PowerCal.IO
{
    public interface IMetaDataPayload<M, P>
    {
        M MetaData { get; }
        P Payload { get; }
    }
}
