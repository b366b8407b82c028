/*
 * Maps the template editor type to the scalar item editor type, with Text as the fallback.
 */
using ScalarEditorType = Calibrations.CalibrationItems.Scalar.ScalarEditorType;

namespace Calibrations.CalibrationItems
{
    public static class ScalarEditorTypeExtensions
    {
        public static ScalarEditorType ToScalarEditorType(this Templates.EditorTypeEnum editorTypeEnum)
        {
            ScalarEditorType editorType = ScalarEditorType.Text;
            switch (editorTypeEnum)
            {
                case Templates.EditorTypeEnum.DropDown:
                    editorType = ScalarEditorType.DropDown;
                    break;

                case Templates.EditorTypeEnum.OnOff:
                    editorType = ScalarEditorType.OnOff;
                    break;

                case Templates.EditorTypeEnum.Text:
                // Any value not listed, including an integer cast to the enum outside its named
                // members, maps to Text.
                default:
                    editorType = ScalarEditorType.Text;
                    break;
            }

            return editorType;
        }
    }
}
