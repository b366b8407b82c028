/*
 * Defines saving a typed value under a preference key.
 */
using System.Threading.Tasks;

namespace PowerCal.UserData.Interfaces
{
    public interface IUserPreferenceWriter
    {
        Task SavePreference<T>(string preferenceKey, T data);
    }
}
