/*
 * Picks the XAML template for each scalar row in priority order: group header, boolean switch,
 * string drop-down, numeric drop-down, plain string, then default. Each template is a settable
 * property, so it can be assigned in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Scalars;

namespace PowerCal.UI.Controls.Scalars.DataTemplates
{
    public class ScalarDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultDataTemplate { get; set; }

        public DataTemplate BooleanDataTemplate { get; set; }

        public DataTemplate DropDownDataTemplate { get; set; }

        public DataTemplate GroupHeaderDataTemplate { get; set; }

        public DataTemplate StringDataTemplate { get; set; }

        public DataTemplate StringDropDownDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Every item except a group header must be a BaseScalarTuneItemViewModel with a
            // TunableCalItem set, because EditorType is read without a null check.
            var scalar = item as BaseScalarTuneItemViewModel;

            if (scalar is ScalarGroupHeaderViewModel)
            {
                return GroupHeaderDataTemplate;
            }

            // Boolean data is checked before editor type, so a bool scalar marked DropDown still
            // gets the switch template.
            if (IsSwitch(scalar.TunableCalItem))
            {
                return BooleanDataTemplate;
            }
            else if (scalar.TunableCalItem.EditorType == Scalar.ScalarEditorType.DropDown && item is StringScalarTuneItemViewModel)
            {
                return StringDropDownDataTemplate;
            }
            else if (scalar.TunableCalItem.EditorType == Scalar.ScalarEditorType.DropDown)
            {
                return DropDownDataTemplate;
            }
            else if(item is StringScalarTuneItemViewModel)
            {
                return StringDataTemplate;
            }
           
            return DefaultDataTemplate;
        }

        public bool IsSwitch(BaseCalItem pScalar)
        {
           // A null item gives false, because null?.DataType is null and does not equal
           // typeof(bool).
           return pScalar?.DataType == typeof(bool);
        }
    }
}
