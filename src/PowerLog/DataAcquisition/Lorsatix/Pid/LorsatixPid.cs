using System;
using System.Linq;
using DataAcquisition.Common.Interfaces;
using DataAcquisition.Lorsatix.Converter;
using DataAcquisition.Lorsatix.Pid.Metadata;
using DataAcquisition.Interfaces;
using VehicleData.Models;
using System.ComponentModel;
using System.Xml.Serialization;
using DataLogging.Common.Helpers;
using DataLogging.Lorsatix;

namespace DataAcquisition.Lorsatix.Pid
{
    public class LorsatixPid : PidBase, IPowerCalPid, IPid
        
    {
        protected ParameterInfo _parameterInfo;
        protected LorsatixLogParameter _logParameter;
        private string _controllerBusId;
        private uint? _Uid;

        #region IPid Members

        /// <summary>
        /// The Unique Id of the PID used by the parameter definitions
        /// </summary>
        public long ParameterId => _parameterInfo?.ParameterId ?? 0;

        /// <summary>
        /// The Parameter Definition Set this PID belongs to.
        /// </summary>
        public string SetName => _parameterInfo?.SetName;

        /// <summary>
        /// The address of the variable in memory in flash or RAM
        /// </summary>
        public long? ParamAddr => _parameterInfo?.ParamAddr;

        /// <summary>
        /// When no alt_acronym is provided the acronym is used.
        /// The alt_acronym cannot be null or white space.
        /// </summary>
        public string Acronym => this._parameterInfo?.Acronym;

        /// <summary>
        /// When no alt_acronym is provided the acronym is used.
        /// The alt_acronym cannot be null or white space.
        /// </summary>
        public string AltAcronym => this._parameterInfo?.AltAcronym;

        /// <summary>
        /// The quantity type of the parameter definition
        /// </summary>
        public ParameterInfo.ParameterQuantityType QuantityType => ParameterInfo.GetParameterQuantityType(_parameterInfo);

        /// <summary>
        /// The description of the metric as provided in the parameter set that this PID belongs to.
        /// If the ParameterInfo is null, it will call through the to the base Description attribute.
        /// </summary>
        public string Description => _parameterInfo?.Description ?? base.GetDescription();

        /// <summary>
        /// The pred_acronym of the metric as provided in the parameter set that this PID belongs to.
        /// </summary>
        public string PredAcronym => _parameterInfo?.PredAcronym;

        /// <summary>
        /// The number of bytes in the payload
        /// </summary>
        public long? Size => _parameterInfo?.Size > 0 ? _parameterInfo.Size : 1;

        /// <summary>
        /// used to indicated if the value is signed or unsigned (0 if signed, 1 if not signed)
        /// </summary>
        public long Sign => _parameterInfo?.Sign ?? 0;

        /// <summary>
        /// The module name inside the controller
        /// </summary>
        public string ModuleName => _parameterInfo?.ModuleName;

        /// <summary>
        /// The section of the module inside the controller
        /// </summary>
        public string ModuleSection => _parameterInfo?.ModuleSection;

        /// <summary>
        /// The priority participates in the frequency at which
        /// the metric will be sampled. The lower the number the
        /// more often the priority will be calculated and sampled.
        /// </summary>
        public long? Priority => _parameterInfo?.Priority;

        /// <summary>
        /// The units associated with the parameter definition
        /// set.
        /// </summary>
        public string DefaultUnits => _parameterInfo?.DefaultUnits;

        /// <summary>
        /// Read type group. PID, DTC, CNC
        /// </summary>
        public string ReadType => _parameterInfo?.ReadType;
        /// <summary>
        /// When true, the device is aware that it is an SAE standard PID.
        /// </summary>
        public bool IsSae
        {
            get
            {
                return SetName?.Equals("SAE", StringComparison.OrdinalIgnoreCase) == true || SetName?.EndsWith("_SAE", StringComparison.OrdinalIgnoreCase) == true ;
            }
        }
        /// <summary>
        /// The unit returned by the predefinition. This will change as a function of the converter.
        /// </summary>
        public virtual string Unit => this._parameterInfo?.Converters?.FirstOrDefault()?.Unit ?? this._parameterInfo?.DefaultUnits;

        /// <summary>
        /// Channel is different from Bus Id, because bus Id may have the same bus Id, but have different hosts in the system - this is more like bus node
        /// Source of channel is produce Id (example - E1) + (node number (0-3)
        /// </summary>
        public string Channel { get; set; }

        /// <summary>
        /// The Host Param Addr can be used to link PIDs together such as in the cases of calculated and scalar types.
        /// It should ultimately be deprectated in favor of the expression system.
        /// </summary>
        public long? HostParamAddr => this._parameterInfo?.HostParamAddr;

        /// <summary>
        /// When Packed is not null, it ia associated with a packed PID.
        /// Packed PIDs group accumulate Size bytes until 
        /// the value associated with Packed is reached. Useful for creating
        /// a super PID from many smaller sized bytes
        /// </summary>
        public long? Packed => this._parameterInfo?.Packed;

        /// <summary>
        /// When Packed is not null PackedSize is the size of the packed 
        /// field in Bytes. Usually a 4.
        /// Packed PIDs group accumulate Size bytes until 
        /// the value associated with Packed is reached. Useful for creating
        /// a super PID from many smaller sized bytes
        /// </summary>
        public long? PackedSize => this._parameterInfo?.PackedSize;

        /// <summary>
        /// This PID supports aggregating other PIDs into a single value. A common HostPid would be a packed PID.
        /// </summary>
        public LorsatixPid HostPid { get; set; }

        /// <summary>
        /// rename parameters. Used in parameter menu
        /// help in instances of duplicate names
        /// </summary>
        public string Alias => _logParameter?.Alias;

        public string ControllerGroupName => _logParameter?.ControllerModule?.Name;
        public string ControllerBusId
        {
            get
            {
                _controllerBusId = _logParameter?.ControllerModule?.BusId;
                if (string.IsNullOrWhiteSpace(_controllerBusId))
                {
                    LorsatixMetadata lorsatixMetadata = this.GetTypedMetadata<LorsatixMetadata>();
                    _controllerBusId = lorsatixMetadata?.Controllers?.FirstOrDefault()?.BusId;
                }

                return _controllerBusId;
            }
        }
        public long? SerialNumber
        {
            get => _logParameter?.SerialNumber;
            set
            {
                // Added so XmlSerializer would use the value during import
                throw new NotSupportedException("Only added to satisfy the interface");
            }
        }
       
        /// <summary>
        /// Method used to resolve the converted value and back for scalar PIDs
        /// </summary>
        [Obsolete("Architecture only accounts for scalar PIDs")] public virtual Func<double, double> ResolveValue => value => value;
        [Obsolete("Architecture only accounts for scalar PIDs")] public virtual Func<double, double> UnResolveValue => value => value;
        [Obsolete("Architecture only accounts for calculated PIDs")]
        public virtual Func<double, double> ResolveCalculatedFromPackedSample { get; set; }


        #endregion

        #region Overrides
        public uint Uid
        {
            get
            {
                if (!_Uid.HasValue)
                {
                    int hash = 11;
                    hash = hash * 3 + ParameterId.GetHashCode();
                    hash = hash * 3 + ParamAddr.GetHashCode();
                    hash = hash * 3 + SerialNumber.GetHashCode();
                    hash = hash * 3 + (ControllerGroupName ?? "").GetHashCode();
                    hash = hash * 3 + this.Name.GetHashCode();
                    _Uid = (uint)hash;
                }

                return _Uid.Value;
            }
        }
        
        public override string Name
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_logParameter?.Alias))
                {
                    return this._logParameter.Alias;
                }

                if (!string.IsNullOrWhiteSpace(_parameterInfo?.Name))
                {
                    return this._parameterInfo.Name;
                }

                if (!string.IsNullOrWhiteSpace(_parameterInfo?.PredAcronym))
                {
                    return this._parameterInfo.PredAcronym;
                }
                if (!string.IsNullOrWhiteSpace(_parameterInfo?.Acronym))
                {
                    return this._parameterInfo.Acronym;
                }
                if (!string.IsNullOrWhiteSpace(_parameterInfo?.AltAcronym))
                {
                    return this._parameterInfo.AltAcronym;
                }
                if (!string.IsNullOrWhiteSpace(_parameterInfo?.Description))
                {
                    return this._parameterInfo.Description;
                }

                return "Unknown Name";
            }
        }

        public string Id => this.Name ?? this.Acronym;

        public string DisplayFormat { get; set;}


        #endregion
        public LorsatixPid(ParameterInfo parameterInfo, LorsatixLogParameter logParameter)
        {
            this._parameterInfo = parameterInfo;
            this._logParameter = logParameter;
            ProviderName = parameterInfo.Provider;
        }

        public string GetSupportedPidRecordIdentifier()
        {
            return $"{this.ParameterId:X}";
        }


        public SupportedPid CreateSupportedPidRecord(bool isSupported)
        {
            return new SupportedPid()
            {
                Address = (ulong)(this.ParamAddr ?? 0),
                Module = this.ModuleName,
                Identifier = this.GetSupportedPidRecordIdentifier(),
                PidType = this.ReadType,
                SetName = this.SetName,
                IsSupported = isSupported
            };
        }



        public override string GetPath()
        {
            var moduleName = this.ModuleName == null ? string.Empty : this.ModuleName + '/';
            var moduleSection = this.ModuleSection ?? string.Empty;
            return "/" + moduleName + moduleSection;
        }


        public override string GetDisplayName() => this.Name;

        public override string GetDescription() => this.Description;

        public override string GetUnit()
        {
            return this.Unit;
        }


        public override int GetHashCode()
        {
            return (int)this.Uid;
        }

        public bool Equals(LorsatixPid other)
        {
            return this.Uid == other.Uid;
        }



        public override bool Equals(IPid otherPid)
        {
            if (otherPid is LorsatixPid)
            {
                return this.GetHashCode() == otherPid.GetHashCode();
            }
            return base.Equals(otherPid);
        }

        public override bool Equals(object other)
        {
            if (other is IPid pid)
            {
                return base.Equals(pid);
            }
            return base.Equals(other);
        }
    }

}
