/*
 * Builds a Cerberus.RemoteConnection Pid from a PidInfo model, the reverse of
 * PidInfo.CreatePidInfo. Each nullable field falls back to a fixed default: 0 or 0.0f for numbers,
 * false for Signed and true for Visible. Each enum held as a string is read with Enum.TryParse and
 * falls back to UNKNOWN or NONE when the text is null or not recognized. A null PidInfo gives
 * null.
 */
using Devices.Communication.Cerberus.Models.Pids;
using System;
using System.Linq;
using Cerberus.RemoteConnection;

namespace Devices.Communication.Cerberus.Factory
{
    public class CerberusPidFactory
    {
        public static Pid New(PidInfo pid)
        {
            Pid newPid = null;
            if (pid != null)
            {
                // A round trip through CreatePidInfo keeps every enum value, because ToString
                // writes the member name that TryParse reads back. TryParse also accepts a numeric
                // string such as "2". Channel, PackedSize and Precision are cast to fit the Pid
                // field types. Labels stays null when the source has no labels.
                newPid = new Pid
                {
                    Acronym = pid.Acronym,
                    Id = pid.Id ?? 0,
                    DefaultLabel = pid.DefaultLabel,
                    Description = pid.Description,
                    TickDefaultUnit =
                         Enum.TryParse(pid.TickDefaultUnit, out TickUnitEnumType tickUnitEnumType) ? tickUnitEnumType : TickUnitEnumType.UNKNOWN,
                    AlertType = Enum.TryParse(pid.AlertType, out AlertEnumType alertEnumType) ? alertEnumType : AlertEnumType.NONE,
                    AlertValue = pid.AlertValue ?? 0,
                    Alias = pid.Alias,
                    BottomRange = pid.BottomRange ?? 0,
                    Bytes = pid.Bytes ?? 0,
                    SetName = pid.SetName,
                    Channel = (uint)(pid.Channel ?? 0),
                    Signed = pid.Signed ?? false,
                    Slope = pid.Slope ?? 0.0f,
                    PackedSize = (ushort)(pid.PackedSize ?? 0),
                    GaugeAffinity = Enum.TryParse(pid.GaugeAffinity, out AffinityEnumType affinityEnumType) ? affinityEnumType : AffinityEnumType.NONE,
                    Group = pid.Group,
                    Labels = pid.Labels?.Select(x => new PidLabels { Value = x.Value, Label = x.Label })?.ToArray(),
                    MajorTick = pid.MajorTick ?? 0.0f,
                    Max = pid.Max ?? 0.0f,
                    Min = pid.Min ?? 0.0f,
                    MinorTick = pid.MinorTick ?? 0.0f,
                    Module = pid.Module,
                    Name = pid.Name,
                    Offset = pid.Offset ?? 0.0f,
                    PackedOffset = pid.PackedOffset ?? 0,
                    Precision = (ushort)(pid.Precision ?? 0),
                    Priority = pid.Priority ?? 0,
                    TopRange = pid.TopRange ?? 0.0f,
                    Type = Enum.TryParse(pid.PidType, out PidEnumType pidEnumType) ? pidEnumType : PidEnumType.NONE,
                    Unit = pid.Unit,
                    Visible = pid.Visible ?? true,
                    WarnValue = pid.WarnValue ?? 0,
                };
            }
            return newPid;
        }
    }
}
