/*
 * Wraps a text formula evaluated by the Jace CalculationEngine and checks it at construction by
 * evaluating it once with every variable set to 1. The outcome of that trial, an error message or
 * null, goes into a static cache keyed by formula and variable names, so building the same formula
 * again skips the trial. The single-value Evaluate binds its argument to the variable x.
 */
using Jace;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Calibrations.CalibrationItems.Conversions
{
    [Serializable]
    public class Expression
    {
        private const string defaultVariable = "x";

        /// <summary>
        /// One engine serves evaluation and validation for all instances.
        /// </summary>
        private static readonly CalculationEngine calculationEngine = new CalculationEngine();

        /// <summary>
        /// Maps a validation key to its error message, where null means valid; it is shared by all
        /// instances and only ever added to.
        /// </summary>
        private static Dictionary<string, string> validationCache = new Dictionary<string, string>();
        public Expression(string expression, IEnumerable<string> variableNames)
        {
            this.TextExpression = expression?.Trim();
            Validate(variableNames);
        }

        public Expression(string expression)
            : this(expression, null)
        { }

        public Expression() : this(null, null) { }

        public bool IsValid { get; private set; }

        public string TextExpression { get; private set; }

        public string ValidationError { get; private set; }

        public double Evaluate(double x)
        {
            return Evaluate(new Dictionary<string, double> { { defaultVariable, x } });
        }

        public double Evaluate(IDictionary<string, double> variables)
        {
            return calculationEngine.Calculate(TextExpression, variables);
        }

        private string GetValidationKey(string textExpression, IEnumerable<string> variableNames)
        {
            // Example: text "x*2" with null names gives "x*2|x"; text "a+b" with names a and b
            // gives "a+b|a|b".
            var variableExpression = variableNames == null ? defaultVariable : string.Join("|", variableNames);
            return textExpression + "|" + variableExpression;
        }

        private void Validate(IEnumerable<string> variableNames)
        {
            var key = GetValidationKey(TextExpression, variableNames);

            // A null text is reported invalid and is not cached, though its key was already built.
            if (TextExpression == null)
            {
                ValidationError = "Text expression is null.";
                IsValid = false;
                return;
            }

            if (validationCache.ContainsKey(key))
            {
                ValidationError = validationCache[key];
                IsValid = ValidationError == null;
                return;
            }
            else
            {
                IsValid = true;
                ValidationError = null;
            }

            try
            {
                if (variableNames == null)
                {
                    //Evalue the text expression to make sure it's valid
                    Evaluate(1);
                }
                else
                {
                    // Each named variable is bound to 1.0 for the trial run.
                    Evaluate(variableNames.ToDictionary(name => name, name => 1.0));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the trial run becomes the error message that is stored in the
                // cache.
                ValidationError = ex.Message;
                IsValid = false;
            }

            validationCache[key] = ValidationError;
        }
    }
}
