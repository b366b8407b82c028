namespace Ixravo.Utils.Interfaces
{
    /// <summary>
    /// A value of type <typeparamref name="T"/> that announces its changes.
    /// </summary>
    public interface INotifiablePrimitive<T> : INotifiablePrimitive
    {
        new T Value { get; set; }
    }
}
