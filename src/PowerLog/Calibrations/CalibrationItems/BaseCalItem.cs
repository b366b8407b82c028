/*
 * Serves as the shared base for calibration entries: it holds an entry's identity, address, data
 * type, conversion, limits and display settings, along with its groups, linked items, linked PIDs
 * and dependent items. Derived types supply loading, saving, value access, unit conversion and
 * value comparison through the abstract members. This class supplies defaults, change notification
 * and serialization. Both constructors run _Init first, so every instance starts from the same
 * defaults before any deserialized values overwrite them. IsEnabled and IsVisible notify through
 * OnPropertyChanged, which WatchForChanges can silence, while ForceNotifyPropertyChanged ignores
 * that switch. GetRawFileValue turns an engineering value into raw file bits using Conversion and
 * DataType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Calibrations.CalibrationItems.Conversions;
using Calibrations.CalibrationItems.Units;
using Calibrations.Images;
using Calibrations.Interfaces;
using PowerCal.Model;
using Ixravo.Math.Types;
using UnitConversion.Interfaces;

namespace Calibrations.CalibrationItems
{
    [Serializable()]
    public abstract class BaseCalItem : ICalibrationItem, ISearchableCalItem, ISerializable
    {
        /// <summary>
        /// _Init creates these lists. The deserializing constructor replaces _groups and
        /// _linkedPids with the stored lists, while _linkedItemsList stays the empty list from
        /// _Init.
        /// </summary>
        private List<CalGroup> _groups;
        private List<ICalibrationItem> _linkedItemsList;
        private List<LinkedPidData> _linkedPids;

        #region Fields

        /// <summary>
        /// Bit mask exposed through Permissions. It starts at zero, and GetObjectData does not
        /// write it, so a deserialized item also holds zero.
        /// </summary>
        private UInt32 _requiredPermissionsMask;
        private Boolean _IsEnabled;
        private Boolean _IsVisible;

        #endregion Fields

        #region Public properties

        /// <summary>
        /// When false, OnPropertyChanged raises nothing. Column also checks it before raising its
        /// own ValueChanged event.
        /// </summary>
        public Boolean WatchForChanges { get; set; }
        public String Id { get; set; }
        public String ModuleType { get; set; }
        public String Name { get; set; }
        public String AlternateName { get; set; }
        public ICollection<CalGroup> Groups => _groups;
        public Int64 Address { get; set; }
        public Type DataType { get; set; }
        /// <summary>
        /// Gives the size in bytes of the unmanaged form of DataType, or of Byte (1) when DataType
        /// is null; for example, Double gives 8.
        /// </summary>
        public Int32 DataSize => System.Runtime.InteropServices.Marshal.SizeOf(DataType ?? typeof(Byte));
        public String Description { get; set; }
        public String DisplayFormat { get; set; }
        public Boolean IsReadOnly { get; set; }
        public String PhysicalUnits { get; set; }
        public IConversion Conversion { get; set; }
        public Double MinValue { get; set; }
        public Double MaxValue { get; set; }
        public Double MajorAdjustIncrement { get; set; }
        public Double MinorAdjustIncrement { get; set; }
        public String Comment { get; set; }
        public String UserNote { get; set; }
        public CalibrationUnit Units { get; set; }
        public List<BaseCalItem> DependentCalItems { get; set; }

        public IList<ICalibrationItem> LinkedItems => _linkedItemsList;

        public IList<LinkedPidData> LinkedPids => _linkedPids;

        public UInt32 Permissions
        {
            get{ return _requiredPermissionsMask; }
            set{ _requiredPermissionsMask = value; }
        }

        public Boolean IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                // Notifies only on an actual change, so setting the same value twice raises one
                // notification.
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public Boolean IsVisible
        {
            get 
            {
                return _IsVisible;
            }
            set
            {
                if( value != _IsVisible )
                {
                    _IsVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Pushes one visibility to every dependent item, and each item notifies only if its own
        /// value changes.
        /// </summary>
        public void UpdateDependentCalItemVisibility( Boolean visibility )
        {
            foreach( BaseCalItem item in this.DependentCalItems )
            {
                item.IsVisible = visibility;
            }
        }

        #endregion Public properties

        public abstract void Load( ICalibrationImage pImage );
        public abstract Object GetValue();
        public abstract void Save( ICalibrationImage image );
        public abstract void ConvertUnits( IUnit toUnit );
        public abstract Boolean ValuesAreEqual(ICalibrationItem otherCalItem);

        public BaseCalItem()
        {
            _Init();
        }

        /// <summary>
        /// Runs before any stored values are read, so fields the stored data does not cover keep
        /// these defaults: address -1, range 0 to 65535, both increments 1, enabled and visible.
        /// </summary>
        private void _Init()
        {
            WatchForChanges = true;
            DisplayFormat = "0.0000";
            MajorAdjustIncrement = 1;
            MinorAdjustIncrement = 1;

            MaxValue = 65535;
            MinValue = 0;

            IsEnabled = true;
            IsVisible = true;

            Conversion = ExpressionConversion.Default();
            // -1 marks no address, and Column.Equals never treats an item at -1 as equal to
            // another.
            Address = -1;

            _requiredPermissionsMask = 0x00000000;
            _groups = new List<CalGroup>();
            _linkedItemsList = new List<ICalibrationItem>();
            _linkedPids = new List<LinkedPidData>();
            DependentCalItems = new List<BaseCalItem>();
        }
        /// <summary>
        /// Derived types may override this. The Column indexers silently skip writes when it
        /// returns false.
        /// </summary>
        public virtual Boolean CanBeModified()
        {
            return !IsReadOnly && IsEnabled;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged( String psPropertyName )
        {
            if( WatchForChanges )
            {
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( psPropertyName ) );
            }
        }

        /// <summary>
        /// Ignores WatchForChanges, so listeners are told even while ordinary notifications are
        /// muted.
        /// </summary>
        public void ForceNotifyPropertyChanged(String psPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(psPropertyName));
        }
        #endregion

        #region ISerializable support

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", Id);
            info.AddValue("Name", Name);
            info.AddValue("ModuleType", ModuleType);
            info.AddValue("AlternateName", AlternateName);

            info.AddValue("Address", Address);
            // Stored as an assembly-qualified name string, or null when no type is set, because
            // the deserializing constructor rebuilds it with Type.GetType.
            info.AddValue("DataType", DataType?.AssemblyQualifiedName);
            info.AddValue("Description", Description);
            info.AddValue("DisplayFormat", DisplayFormat);
            info.AddValue("IsReadOnly", IsReadOnly);
            info.AddValue("PhysicalUnits", PhysicalUnits);
            info.AddValue("Conversion", Conversion);
            info.AddValue("MinValue", MinValue);
            info.AddValue("MaxValue", MaxValue);
            info.AddValue("MajorAdjustIncrement", MajorAdjustIncrement);
            info.AddValue("MinorAdjustIncrement", MinorAdjustIncrement);
            info.AddValue("Comment", Comment);
            info.AddValue("UserNote", UserNote);

            info.AddValue("Groups", Groups);
            info.AddValue("LinkedPids", LinkedPids);
        }
        /// <summary>
        /// Each key read here must have been written by GetObjectData, because SerializationInfo
        /// throws on a missing key.
        /// </summary>
        protected BaseCalItem(SerializationInfo info, StreamingContext context)
        {
            _Init();
            Id = info.GetString("Id");
            Name = info.GetString("Name");
            ModuleType = info.GetString("ModuleType");
            AlternateName = info.GetString("AlternateName");

            Address = info.GetInt64("Address");
            // A stored null gives a null DataType, and Type.GetType also returns null when the
            // name cannot be resolved.
            DataType = info.GetString("DataType") is string dataType ? Type.GetType(dataType) : null;
            Description = info.GetString("Description");
            DisplayFormat = info.GetString("DisplayFormat");
            IsReadOnly = info.GetBoolean("IsReadOnly");
            PhysicalUnits = info.GetString("PhysicalUnits");
            Conversion = (IConversion)info.GetValue("Conversion", typeof(IConversion));
            MinValue = info.GetDouble("MinValue");
            MaxValue = info.GetDouble("MaxValue");
            MajorAdjustIncrement = info.GetDouble("MajorAdjustIncrement");
            MinorAdjustIncrement = info.GetDouble("MinorAdjustIncrement");
            Comment = info.GetString("Comment");
            UserNote = info.GetString("UserNote");

            _groups = (List<CalGroup>)info.GetValue("Groups", typeof(List<CalGroup>));
            _linkedPids = (List<LinkedPidData>)info.GetValue( "LinkedPids", typeof(List<LinkedPidData>));
        }
        #endregion

        /// <summary>
        /// Conversion.ToRaw turns the engineering value into a raw value for the data type, and
        /// that value's bytes for the type are copied to the start of an eight-byte buffer. The
        /// remaining bytes stay zero, and the buffer is then read as Int64. A null DataType is
        /// treated as Int64.
        /// </summary>
        private long _InternalGetRawFileValue( Double value )
        {
            var dataType = DataType ?? typeof(Int64);
            var doubleRaw = Conversion.ToRaw(dataType, value);
            Byte[] buff = new Byte[8];
            // CopyTo throws if the type's bytes do not fit in the eight-byte buffer.
            NumericTypeConversion.GetBytesAsType(doubleRaw, dataType).CopyTo(buff, 0);

            return BitConverter.ToInt64(buff, 0);
        }
        /// <summary>
        /// Virtual so derived types can change the raw encoding; Column.GetRawValue calls it for
        /// both of its overloads.
        /// </summary>
        public virtual long GetRawFileValue(Double value)
        {
            long ret = _InternalGetRawFileValue( value );
            return ret;
        }
    }
}
