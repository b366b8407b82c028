/*
 * Holds the string keys under which the application stores its folder locations, recent-file list,
 * theme and display toggles, plus the application's name and registry subpath. Several keys carry
 * a "me." prefix, which is the same text as the registry master key in PreferenceKeys.
 */
namespace PowerCal.UserData
{
    public static class GlobalPrefs
    {
        public const string CachedUsername = "computer.CachedIdentity";

        public const string LayoutsFolder = "UserLayoutsDir";
        public const string TemplateFolder = "TemplateDir";
        public const string OriFolder = "OriDir";
        public const string TunesFolder = "TunesDir";
        public const string WorkingFolder = "WorkingDir";
        public const string DataLogFolder = "DataLogDir";
        public const string CalFileFolder = "CalFileDir";
        public const string AppLogsFolder = "LogPath";
        public const string RecentFilesCsv = "me.RecentFiles";
        public const string LastFileType = "me.LastFileType";
        public const string Theme = "me.Theme";
        public const string ShowAllScalars = "me.ShowAllScalars";
        public const string ShowComments = "me.ShowComments";
        public const string IsFunctionsHeatMapEnabled = "me.IsFunctionsHeatMapEnabled";
        public const string IsMapsHeatMapEnabled = "me.IsMapsHeatMapEnabled";
        public const string LastSaveDir = "LastSaveDir";

        /// <summary>
        /// This backslash-separated subpath matches the two middle segments that
        /// UserPreferenceStore joins under Software.
        /// </summary>
        public const string AppKey = @"Ixravo\PowerCal";
        public const string AppName = "PowerCal";
    }
}
