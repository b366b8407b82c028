namespace PowerCal.Interfaces.Services
{
    /// <summary>
    /// Saves the current user layout under a name in a folder; handed in by the caller of the save-layout dialog.
    /// </summary>
    public interface ILayoutSaveService
    {
        bool SaveLayout(string folder, string name);
    }
}
