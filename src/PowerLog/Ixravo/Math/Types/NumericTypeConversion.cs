/*
 * Converts numeric values between raw bytes and double for a fixed set of primitive types. A
 * static list pairs each supported Type with a decoder from bytes and an encoder from double. The
 * three public methods take the first entry whose type matches exactly, so an unsupported type
 * makes First throw InvalidOperationException. Multi-byte types go through BitConverter and so
 * follow the machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixravo.Math.Types
{
    public static class NumericTypeConversion
    {
        /// <summary>
        /// Holds one type's decoder and encoder. ToSDouble is built from the byte decoder, so
        /// signed-byte input needs no converters of its own.
        /// </summary>
        protected class TypeConversion
        {
            public Type DataType { get; set; }
            public Func<byte[], double> ToDouble { get; set; }
            public Func<sbyte[], double> ToSDouble { get; set; }
            public Func<double, byte[]> ToBytes { get; set; }
            public Func<double, sbyte[]> ToSBytes { get; set; }

            public TypeConversion(Type dataType, 
                Func<byte[], double> toDouble, 
                Func<double, byte[]> toBytes)
            {
                DataType    = dataType;
                ToDouble    = toDouble;
                // Each sbyte is reinterpreted bit for bit as a byte, so -1 becomes 255, before the
                // same decoder runs.
                ToSDouble   = sbytes => toDouble(Array.ConvertAll(sbytes, b => unchecked((byte) b)));
                ToBytes     = toBytes;
            }
        }

        /// <summary>
        /// Encoders go through Convert.ToXxx, which rounds the double to the nearest integer,
        /// halves to even, and throws OverflowException outside the target range. Decoders read
        /// from index 0, so the input must hold at least the type's size in bytes. The bool decoder
        /// maps only a first byte of 1 to 1.0.
        /// </summary>
        static IEnumerable<TypeConversion> TypeConverters
            = new List<TypeConversion>
            {
                new TypeConversion(typeof(SByte), 
                    bytes => (sbyte) bytes[0], 
                    value => new[] { unchecked((byte) Convert.ToSByte(value)) }),

                new TypeConversion(typeof(Byte),  
                    bytes => bytes[0], 
                    value => new[] { Convert.ToByte(value) }),

                new TypeConversion(typeof(UInt16),  
                    bytes => BitConverter.ToUInt16(bytes, 0), 
                    value => BitConverter.GetBytes(Convert.ToUInt16(value))),

                new TypeConversion(typeof(Int16), 
                    bytes => BitConverter.ToInt16(bytes, 0), 
                    value => BitConverter.GetBytes(Convert.ToInt16(value))),

                new TypeConversion(typeof(UInt32), 
                    bytes => BitConverter.ToUInt32(bytes, 0), 
                    value => BitConverter.GetBytes(Convert.ToUInt32(value))),

                new TypeConversion(typeof(Int32), 
                    bytes => BitConverter.ToInt32(bytes, 0), 
                    value => BitConverter.GetBytes(Convert.ToInt32(value))),

                new TypeConversion(typeof(UInt64), 
                    bytes => BitConverter.ToUInt64(bytes, 0), 
                    value => BitConverter.GetBytes(Convert.ToUInt64(value))),

                new TypeConversion(typeof(Int64), 
                    bytes => BitConverter.ToInt64(bytes, 0), 
                    value => BitConverter.GetBytes(Convert.ToInt64(value))),

                new TypeConversion(typeof(Single), 
                    bytes => BitConverter.ToSingle(bytes, 0), 
                    value => BitConverter.GetBytes(Convert.ToSingle(value))),

                new TypeConversion(typeof(double), 
                    bytes => BitConverter.ToDouble(bytes, 0), 
                    BitConverter.GetBytes),

                new TypeConversion(typeof(bool), 
                    bytes => bytes[0] == 1 ? 1d : 0, 
                    value => BitConverter.GetBytes(Convert.ToBoolean(value)))
            };

        /// <summary>
        /// The decoded value is widened to double, so Int64 and UInt64 values beyond 2^53 can lose
        /// precision.
        /// </summary>
        public static double ConvertToType(byte[] bytes, Type type) 
            => TypeConverters.First(t => t.DataType == type).ToDouble(bytes);

        public static double ConvertToType(sbyte[] bytes, Type type) 
            => TypeConverters.First(t => t.DataType == type).ToSDouble(bytes);

        /// <summary>
        /// Returns a new array sized to the type, for example 4 bytes for Int32 and 1 for Byte,
        /// SByte or bool.
        /// </summary>
        public static byte[] GetBytesAsType(double data, Type type) 
            => TypeConverters.First(t => t.DataType == type).ToBytes(data);
    }
}
