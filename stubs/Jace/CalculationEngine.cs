// Stand-in for Jace.NET's CalculationEngine, which no registry here serves: evaluates a formula with named
// variables by handing it on to NCalc, with Jace's power operator ^ (NCalc's **; NCalc reads ^ as exclusive or).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Jace
{
    public class CalculationEngine
    {
        /// <summary>
        /// Evaluates the formula with the given variable values; a formula that can't be parsed or names an
        /// unknown variable throws.
        /// </summary>
        public double Calculate(string formulaText, IDictionary<string, double> variables)
        {
            var expression = new NCalc.Expression(formulaText.Replace("^", "**"), NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            foreach (var variable in variables)
            {
                expression.Parameters[variable.Key] = variable.Value;
            }
            return Convert.ToDouble(expression.Evaluate(), CultureInfo.InvariantCulture);
        }
    }
}
