/*
 * Chooses a template for a Scalar by its data type: bool gets the boolean template, int gets the
 * drop-down template and every other type gets the default.
 */
using System.Windows;
using System.Windows.Controls;
using Calibrations.CalibrationItems;

namespace PowerCal.UI.Controls.Scalars.DataTemplates
{
    public class TemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultDataTemplate { get; set; }

        public DataTemplate BooleanDataTemplate { get; set; }

        public DataTemplate DropDownDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a non-null Scalar, because DataType is read without a check.
            var scalar = item as Scalar;
            if (scalar.DataType == typeof(bool))
            {
                return BooleanDataTemplate;
            }
            else if (scalar.DataType == typeof(int))
            {
                return DropDownDataTemplate;
            }

            return DefaultDataTemplate;
        }
    }

}
