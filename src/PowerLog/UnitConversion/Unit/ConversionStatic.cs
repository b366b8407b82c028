/*
 * A static entry point that forwards conversion requests to the IUnitConversion instance stored in
 * conversionCoreInstance.
 */
using System;
using UnitConversion.Interfaces;

namespace UnitConversion.Unit
{
    public static class ConversionStatic
    {
        /// <summary>
        /// Must be assigned before either method is called, or the calls throw
        /// NullReferenceException.
        /// </summary>
        public static Interfaces.IUnitConversion conversionCoreInstance { get; set; }
        public static Func<TIn, TOut> GetConversion<TIn, TOut>(IUnit fromType, IUnit toType)
        {
            return conversionCoreInstance.GetConversion<TIn, TOut>(fromType, toType);
        }
        public static Func<double, double> GetDoubleConversion(IUnit fromType, IUnit toType)
        {
            return conversionCoreInstance.GetDoubleConversion(fromType, toType);
        }
    }
}
