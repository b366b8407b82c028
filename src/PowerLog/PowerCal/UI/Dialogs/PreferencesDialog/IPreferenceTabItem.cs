/*
 * Contract for a preferences tab: title, validity and validation switch.
 */
namespace PowerCal.UI.Dialogs.PreferencesDialog
{
    public interface IPreferenceTabItem
    {
        string Title { get; }
        bool IsValidationActive { get; set; }
        bool IsValid { get; }
    }
}
