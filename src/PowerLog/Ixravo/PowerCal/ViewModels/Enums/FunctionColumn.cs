/*
 * Selects a function's value column (0) or its key column (1).
 */
namespace Ixravo.PowerCal.ViewModels.Enums
{
    public enum FunctionColumn
    {
        VALUE = 0,
        KEY = 1,
    }
}
