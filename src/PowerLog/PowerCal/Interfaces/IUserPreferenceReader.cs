using System.Threading.Tasks;

namespace PowerCal.Interfaces
{
    /// <summary>
    /// Reads the user's preferences by key.
    /// </summary>
    public interface IUserPreferenceReader
    {
        Task<string> ReadPlainPreference(string preferenceKey);

        Task<T> ReadTypedPreference<T>(string preferenceKey);
    }
}
