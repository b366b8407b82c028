namespace PowerCal.Interfaces
{
    /// <summary>
    /// A data log on disk: opened from its path, its data handed out, and saved as a copy elsewhere.
    /// </summary>
    public interface IDataLogFile
    {
        string FilePath { get; }

        object GetData();

        void Open(string psFileName);

        void Save(string psFileName);
    }
}
