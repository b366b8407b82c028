namespace Common.Interfaces
{
    /// <summary>
    /// The program's application settings, by name.
    /// </summary>
    public interface IAppSettingsReaderWriter
    {
        string GetSetting(string key);
    }
}
