/*
 * Declares the naming and comment fields every template parameter supplies, plus the groups and
 * permissions attached at upload.
 */
namespace Templates.Interfaces
{
    public interface IHasBaseParameterInfo
    {
        #region Assigned on Upload
        Groups Groups { get; set; }
        Permissions Permissions { get; set; }
        #endregion

        #region Required From Template
        string Name { get; set; }
        string EngName { get; set; }
        string Comment { get; set; }
        #endregion
       
    }
}
