/*
 * Evaluates arithmetic written as an operator token followed by its two operands, where operands
 * are numbers, letter variables or nested expressions. The single-quoted, space-separated
 * expression comes from the converter parameter. Letter variables map to the bound values in
 * order. For example, "'* a 2'" with a bound value of 5 gives 10. The single-value form treats its
 * one value as 'a'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DataAcquisition.Controls.Converters
{
    public class RpnArithmeticConverter : IMultiValueConverter, IValueConverter
    {
        /// <summary>
        /// Each function takes the left operand first, so "- a b" means a minus b.
        /// </summary>
        private Dictionary<string, Func<double, double, double>> Operators =
            new Dictionary<string, Func<double, double, double>>
            {
                {"+", (a, b) => a + b},
                {"-", (a, b) => a - b},
                {"*", (a, b) => a * b},
                {"/", (a, b) => a / b},
                {"^", (a, b) => Math.Pow(a, b)},
            };


        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are neither double nor int count as 0.
            var numericValues = values.Select(o => o is double ? (double) o : (o is int ? (int)o : 0.0d)).ToArray();
            var tokens = ((string)parameter).Trim('\'').Split(' ');
            return EvalRpn(tokens, numericValues, 0, out var _);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Recursively consumes one operand or operator subtree. lastParsedIndex reports the last
        /// token used, so the caller knows where the second operand begins. For example, "- a * b
        /// 2" with a=10 and b=3 gives 10-6=4. Tokens after a complete expression are never read.
        /// </summary>
        private double EvalRpn(string[] tokens, double[] values, int startToken, out int lastParsedIndex)
        {
            lastParsedIndex = startToken;

            if (!Operators.Keys.Contains(tokens[startToken]))
                // Return the value of the token
                return ValueOf(tokens[startToken], values);
            else
            {
                // get values of next until we have two values to operate on
                var arg1 = EvalRpn(tokens, values, startToken + 1, out int newStartToken);
                var arg2 = EvalRpn(tokens, values, newStartToken + 1, out lastParsedIndex);
                return Operators[tokens[startToken]](arg1, arg2);
            }
        }

        private double ValueOf(string token, double[] variableValues)
        {
            if (!char.IsLetter(token[0])) return double.Parse(token, CultureInfo.InvariantCulture);
            // Only the first character counts, as an offset from 'a': 'a' is the first value and
            // 'c' the third.
            return variableValues[token[0] - 'a'];
        }

        #endregion

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The single value becomes variable 'a'.
            return Convert(new object[] {value}, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
