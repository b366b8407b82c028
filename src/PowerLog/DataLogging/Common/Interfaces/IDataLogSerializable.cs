/*
 * Declares a contract for returning an object's data as T.
 */
namespace DataLogging.Common.Interfaces
{
    public interface IDataLogSerializable<T>
    {
        T GetObjectData();
    }
}
