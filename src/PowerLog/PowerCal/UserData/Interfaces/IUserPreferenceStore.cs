/*
 * Combines reading and writing for one source, and adds an identity slot and a read that stores a
 * default when the value is missing.
 */
using PowerCal.Interfaces;
using System.Security.Principal;
using System.Threading.Tasks;

namespace PowerCal.UserData.Interfaces
{
    public interface IUserPreferenceStore: IUserPreferenceReader, IUserPreferenceWriter
    {
        #region Properties

        IIdentity User { get; set; }

        #endregion

        Task<T> ReadOrCreateTypedPreference<T>(string preferenceKey, T defaultValue);
    }
}
