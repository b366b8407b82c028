/*
 * Master-key names for the local, registry and cloud preference sources.
 */
namespace PowerCal.UserData {
    public static class PreferenceKeys {
        public const string LocalApplication = "localApp", Registry = "me", Cloud = "cloud";
    }
}
