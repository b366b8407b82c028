// The namespace that UserPrefencesTabViewModel imports; the first commit holds none of its types and the view model
// uses none.
namespace PowerCal.UI.Dialogs.PreferencesDialog.InputInjectionActions
{
}
