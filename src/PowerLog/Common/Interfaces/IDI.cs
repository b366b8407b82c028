namespace Common.Interfaces
{
    /// <summary>
    /// The program's dependency injection: hands out the class bound to a contract and fills the imports of an instance.
    /// </summary>
    public interface IDI
    {
        T One<T>();

        T New<T>();

        void Satisfy(object instance);
    }
}
