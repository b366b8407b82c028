/*
 * Picks one of two strings by comparing a float binding value with a threshold. The operator,
 * threshold and both strings come from the converter parameter.
 */
using System;
using System.Windows.Data;

namespace WindowsCommon.TypeConverters
{
    enum ComparisonOperator
    {
        LessThan,               // '<'
        LessThanOrEqual,        // '<='
        GreaterThan,            // '>'
        GreaterThanOrEqual      // '>='
    }

    public class NumericComparisonToStringConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter layout is operator, threshold, true text, false text, split on ':' or
            // ';'. For example, "GreaterThan:5;High;Low" with 7.5f gives "High".
            string[] parameters = parameter.ToString().Split(':', ';');

            // float.Parse reads the threshold with the current thread culture, not the culture
            // argument passed in.
            float comparisonValue = float.Parse(parameters[1]);
            // The unboxing cast needs a boxed float exactly, so a boxed double or int throws
            // InvalidCastException.
            float currentValue = (float)value;


            // The operator token must be one of the enum member names, such as LessThanOrEqual,
            // matched case-sensitively.
            switch ((ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), parameters[0]))
            {
                case ComparisonOperator.GreaterThan:
                    return currentValue > comparisonValue ? parameters[2] : parameters[3];
                case ComparisonOperator.GreaterThanOrEqual:
                    return currentValue >= comparisonValue ? parameters[2] : parameters[3];
                case ComparisonOperator.LessThan:
                    return currentValue < comparisonValue ? parameters[2] : parameters[3];
                case ComparisonOperator.LessThanOrEqual:
                    return currentValue <= comparisonValue ? parameters[2] : parameters[3];
                default:
                    throw new Exception();
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
