using System.Resources;

namespace Ixravo.PowerCal.ViewModels.Properties
{
    /// <summary>
    /// The view models' message texts, read from Resources.resx.
    /// </summary>
    internal static class Resources
    {
        internal static readonly ResourceManager ResourceManager =
            new ResourceManager("Ixravo.PowerCal.ViewModels.Properties.Resources", typeof(Resources).Assembly);

        internal static string MULTIPLE_SELECTION_COPY_ERROR_TEXT => ResourceManager.GetString(nameof(MULTIPLE_SELECTION_COPY_ERROR_TEXT));
        internal static string MULTIPLE_SELECTION_COPY_ERROR_TITLE => ResourceManager.GetString(nameof(MULTIPLE_SELECTION_COPY_ERROR_TITLE));
        internal static string SELECTION_SIZE_MISMATCH_TEXT => ResourceManager.GetString(nameof(SELECTION_SIZE_MISMATCH_TEXT));
        internal static string SELECTION_SIZE_MISMATCH_TITLE => ResourceManager.GetString(nameof(SELECTION_SIZE_MISMATCH_TITLE));
        internal static string INVALID_PASTE_MULTIPLE_SELECTIONS_ERROR_TEXT => ResourceManager.GetString(nameof(INVALID_PASTE_MULTIPLE_SELECTIONS_ERROR_TEXT));
        internal static string INVALID_PASTE_MULTIPLE_SELECTIONS_ERROR_TITLE => ResourceManager.GetString(nameof(INVALID_PASTE_MULTIPLE_SELECTIONS_ERROR_TITLE));
    }
}
