/*
 * Extends the base parameter fields with the memory, formula and configuration data that binary
 * calibration parameters carry.
 */
namespace Templates.Interfaces
{
    public interface IHasBinaryCalInfo : IHasBaseParameterInfo
    {
        #region Required From Template
        MemoryInfo MemoryInfo { get; set; }
        Formulas Formulas { get; set; }
        Configuration Configuration { get; set; }
        #endregion
    }
}
