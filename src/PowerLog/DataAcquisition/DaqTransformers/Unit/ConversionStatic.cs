using UnitConversion.Interfaces;
using DataAcquisition.Interfaces;
using System;

namespace DataAcquisition.DaqTransformers.Unit
{
    /// <summary>
    /// Provides a static interface to <see cref="IPid"/> conversions and their properties, delegating to an instance of <see cref="IUnitConversion"/>
    /// </summary>
    public static class ConversionStatic
    {
        /// <summary>
        /// A static property of the conversion object to delegate to 
        /// </summary>
        public static IUnitConversion conversionCoreInstance { get; internal set ; }

        /// <summary>
        /// Get a delegate function to convert value between of <typeparamref name="TIn"/> in the unit of <paramref name="fromType"/> to a value of <typeparamref name="TOut"/> in the unit represented by <paramref name="toType"/>
        /// </summary>
        /// <typeparam name="TIn"></typeparam>
        /// <typeparam name="TOut"></typeparam>
        /// <param name="fromType"></param>
        /// <param name="toType"></param>
        /// <returns></returns>
        public static Func<TIn, TOut> GetConversion<TIn, TOut>(IUnit fromType, IUnit toType)
        {
            return conversionCoreInstance.GetConversion<TIn, TOut>(fromType, toType);
        }

        /// <summary>
        /// Get a double to double delegate function to convert value of the value of the unit of <paramref name="fromType"/> to a value of the unit represented by <paramref name="toType"/>
        /// </summary>
        /// <param name="fromType"></param>
        /// <param name="toType"></param>
        /// <returns></returns>
        public static Func<double, double> GetDoubleConversion(IUnit fromType, IUnit toType)
        {
            return conversionCoreInstance.GetDoubleConversion(fromType, toType);
        }
    }
}
