/*
 * Exposes a scalar item's settable editor type and read-only group.
 */
using Calibrations.CalibrationItems;

namespace Calibrations.Interfaces
{
    public interface IScalarItem
    {
        Scalar.ScalarEditorType EditorType { get; set; }
        string Group { get; }
    }
}
