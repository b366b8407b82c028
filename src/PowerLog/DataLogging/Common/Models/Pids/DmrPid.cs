/*
 * Describes one measurement as a PidBase whose name is fixed at construction and whose many
 * settable properties mirror the A2L_ keyword names of the nested enums and structs. Optional
 * values use nullable types, so an absent setting stays null instead of looking like zero or the
 * enum's first member. GetDescription exposes LongIdentifier as the description. A protected
 * static table turns numeric scaling-unit codes into readable text for subclasses.
 */
using System.Collections.Generic;

namespace DataLogging.Common.Models.Pids
{
    public class DmrPid : DataAcquisition.PidBase
    {
        /// <summary>
        /// The Name setter is protected, so outside of subclasses this constructor is the only
        /// place a name is assigned.
        /// </summary>
        public DmrPid(string name)
        {
            Name = name;
        }

        public override string Name { get; protected set; }
        public string LongIdentifier { get; set; }
        /// <summary>
        /// Defaults to DIRECT, so an entry that never states an address type still has one.
        /// </summary>
        public DmrPid.A2L_AddressType AddressType { get; set; } = A2L_AddressType.DIRECT;
        public System.Type Datatype { get; set; }
        public Ixravo.Templates.Formulas.IFormula Conversion { get; set; }
        public uint Resolution { get; set; }
        public double Accuracy { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
        /// <summary>
        /// Starts at 1, so a single value counts as a one-element array.
        /// </summary>
        public uint ArraySize { get; set; } = 1;
        public System.Collections.Generic.IEnumerable<string> Annotation { get; set; }
        /// <summary>
        /// Null means no mask was given, which keeps it apart from a mask of 0.
        /// </summary>
        public ulong? BitMask { get; set; }
        public DmrPid.A2L_BitOperationInstruction? BitOperation { get; set; }
        /// <summary>
        /// Null means no byte order was given. MSB_LAST is the enum's zero value, so a non-nullable
        /// field could not tell it from an unset one.
        /// </summary>
        public DmrPid.A2L_ByteOrder? ByteOrder { get; set; }
        public bool Discrete { get; set; }
        public string DisplayIdentifier { get; set; }
        public ulong? EcuAddress { get; set; }
        public int? EcuAddressExtension { get; set; }
        public ulong? ErrorMask { get; set; }
        public string Format { get; set; }
        public System.Collections.Generic.IEnumerable<string> FunctionList { get; set; }
        public System.Collections.Generic.IEnumerable<string> IfData { get; set; }
        public DmrPid.A2L_IndexMode Layout { get; set; }
        public System.Collections.Generic.IEnumerable<uint> MatrixDim { get; set; }
        /// <summary>
        /// Pairs a count with a ScalingUnit code of the kind keyed in ScalingUnitsByNumericCode.
        /// For example, code 3 with Value 10 reads as ten units of "1 msec".
        /// </summary>
        public DmrPid.A2L_ScaledValue<ulong>? MaxRefresh { get; set; }
        public string ModelLink { get; set; }
        public string PhysUnit { get; set; }
        public bool ReadWrite { get; set; }
        public string RefMemorySegment { get; set; }
        public DmrPid.A2L_SymbolLink? SymbolLink { get; set; }
        public System.Collections.Generic.IEnumerable<string> Virtual { get; set; }

        /// <summary>
        /// Returns null when LongIdentifier was never set.
        /// </summary>
        public override string GetDescription() => LongIdentifier;

        public enum A2L_AddressType
        {
            PBYTE, PWORD, PLONG, PLONGLONG, DIRECT,
        }

        /// <summary>
        /// Describes a shift applied to a raw value: the direction, how many bits, and whether the
        /// sign bit is extended.
        /// </summary>
        public struct A2L_BitOperationInstruction
        {
            public DmrPid.A2L_BitOperation Operation { get; set; }
            public int ShiftAmount { get; set; }
            public bool ExtendSign { get; set; }
        }

        public enum A2L_BitOperation
        {
            LEFT_SHIFT,
            RIGHT_SHIFT
        }

        public enum A2L_ByteOrder
        {
            MSB_LAST,
            MSB_FIRST,
            MSB_FIRST_MSW_LAST,
            MSB_LAST_MSW_FIRST
        }

        public struct A2L_ScaledValue<T>
        {
            public uint ScalingUnit { get; set; }
            public T Value { get; set; }
        }

        /// <summary>
        /// Names a symbol and a signed byte offset from it.
        /// </summary>
        public struct A2L_SymbolLink
        {
            public string SymbolName { get; set; }
            public long Offset { get; set; }
        }

        public enum A2L_IndexMode
        {
            ROW_DIR, COLUMN_DIR
        }

        /// <summary>
        /// Key 3 gives "1 msec" and key 100 gives "Angular degree". The keys are not contiguous
        /// (0–10, 20–28, 100–102), so looking up any other code with the indexer throws
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        protected static readonly Dictionary<uint, string> ScalingUnitsByNumericCode = new Dictionary<uint, string>()
        {
            {0 , "1 usec" },
            {1 , "10 usec" },
            {2 , "100 usec" },
            {3 , "1 msec" },
            {4 , "10 msec" },
            {5 , "100 msec" },
            {6 , "1 sec" },
            {7 , "10 sec" },
            {8 , "1 min" },
            {9 , "1 hour" },
            {10 , "1 day" },
            {20 , "1 fs (femto second)" },
            {21 , "10 fs (femto second)" },
            {22 , "100 fs (femto second)" },
            {23 , "1 ps (pico second)" },
            {24 , "10 ps (pico second)" },
            {25 , "100 ps (pico second)" },
            {26 , "1 ns (nano second)" },
            {27 , "10 ns (nano second)" },
            {28 , "100 ns (nano second)" },
            {100 , "Angular degree" },
            {101 , "Revolutions 360 degrees" },
            {102 , "Cycle 720 degrees" },
        };
    }
}
