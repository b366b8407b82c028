/*
 * Nullable description of one PID, with its enum-like fields kept as strings. CreatePidInfo fills
 * it from a Cerberus.RemoteConnection Pid and turns each enum into its member name with ToString;
 * CerberusPidFactory.New maps it back. Address and SerialNumber split the 64-bit Id into two
 * halves.
 */
using Cerberus.RemoteConnection;
using System.Collections.Generic;
using System.Linq;

namespace Devices.Communication.Cerberus.Models.Pids
{
    public class PidInfo
    {
        /// <summary>
        /// Id packs two values: the high 32 bits are read as SerialNumber and the low 32 bits as
        /// Address. For Id 0x0000_0007_0000_0102, SerialNumber is 7 and Address is 0x102. A null Id
        /// makes both null.
        /// </summary>
        public ulong? Id { get; set; }

        public string Name { get; set; }

        public ushort? Bytes { get; set; }

        public ushort? PackedOffset { get; set; }

        public ushort? PackedSize { get; set; }

        public bool? Signed { get; set; }

        public string Description { get; set; }

        public ushort? Precision { get; set; }

        public string Unit { get; set; }

        public float? Slope { get; set; }

        public float? Offset { get; set; }

        public float? Min { get; set; }

        public float? Max { get; set; }

        public string Module { get; set; }

        public string Group { get; set; }

        /// <summary>
        /// Holds a PidEnumType member name. CerberusPidFactory.New falls back to NONE for any text
        /// it cannot parse.
        /// </summary>
        public string PidType { get; set; }

        public uint? Channel { get; set; }

        public float? BottomRange { get; set; }

        public float? TopRange { get; set; }

        public float? MajorTick { get; set; }

        public float? MinorTick { get; set; }

        /// <summary>
        /// Holds a TickUnitEnumType member name. Anything unparsable becomes UNKNOWN in the
        /// factory, not NONE.
        /// </summary>
        public string TickDefaultUnit { get; set; }

        public float? WarnValue { get; set; }

        public float? AlertValue { get; set; }

        public string AlertType { get; set; }

        public int? Priority { get; set; }

        public string GaugeAffinity { get; set; }

        public string Acronym { get; set; }

        public string Alias { get; set; }

        public bool? Visible { get; set; }

        public string DefaultLabel { get; set; }

        public string SetName { get; set; }

        public IEnumerable<PidLabel> Labels { get; set; }

        /// <summary>
        /// Returns the lower 32 bits of the Id
        /// </summary>
        public ulong? Address { get => Id == null ? (ulong?)null : Id & 0xFFFF_FFFF; }

        /// <summary>
        /// Returns the high 32 bits of the Id
        /// </summary>
        public ulong? SerialNumber { get => Id == null ? (ulong?)null : Id >> 32; }

        /// <summary>
        /// A null pid throws NullReferenceException. Labels is a deferred Select over pid.Labels,
        /// so new PidLabel objects are built each time the sequence is enumerated, and they reflect
        /// pid.Labels as it is at that moment. Enum fields become their member names, such as
        /// "NONE", which CerberusPidFactory.New parses back to the same values.
        /// </summary>
        public static PidInfo CreatePidInfo(Pid pid) => new PidInfo()
        {
            Id = pid.Id,
            Name = pid.Name,
            Acronym = pid.Acronym,
            Alias = pid.Alias,
            SetName = pid.SetName,
            Description = pid.Description,
            Min = pid.Min,
            Max = pid.Max,
            Unit = pid.Unit,
            Signed = pid.Signed,
            DefaultLabel = pid.DefaultLabel,
            Offset = pid.Offset,
            PackedSize = pid.PackedSize,
            Precision = (ushort)pid.Precision,
            BottomRange = pid.BottomRange,
            Bytes = pid.Bytes,
            Channel = pid.Channel,
            Visible = pid.Visible,
            Group = pid.Group,
            TopRange = pid.TopRange,
            MajorTick = pid.MajorTick,
            MinorTick = pid.MinorTick,
            Module = pid.Module,
            PackedOffset = pid.PackedOffset,
            Slope = pid.Slope,
            PidType = pid.Type.ToString(),
            TickDefaultUnit = pid.TickDefaultUnit.ToString(),
            AlertType = pid.AlertType.ToString(),
            AlertValue = pid.AlertValue,
            GaugeAffinity = pid.GaugeAffinity.ToString(),
            WarnValue = pid.WarnValue,
            Priority = pid.Priority,
            Labels = pid.Labels?.Select(x => new PidLabel { Label = x.Label, Value = x.Value })
        };

    }
}
