/*
 * Keeps a list of calibration items and stores it in a password-protected package file. Saving
 * serializes the item array with BinaryFormatter into a "CalFile" entry and adds Comments as an
 * optional header. Loading reverses this through a binder that limits which types can be rebuilt.
 * After loading, each item's tune and fixed units are rebuilt from their physical-unit strings.
 * The async methods wrap the same synchronous work.
 */
using Ixravo.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using UnitConversion.Conversion;
using Calibrations.CalibrationItems.Units;
using UnitConversion.DataInteraction;
using PowerCal.Tunes.Interfaces;

namespace PowerCal.Tunes
{
    public class CalFile : ICalFile
    {
        /// <summary>
        /// Its string form is the package password for both Write and Open, so save and load must
        /// use the same value.
        /// </summary>
        private Guid _password;
        private List<CalFileItem> _items;

        public CalFile()
        {
            Init();
        }

        public IList<CalFileItem> Items { get { return _items; } }
        public string Name { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Exposes the same backing list as the interface's item type, so edits through either view
        /// are shared.
        /// </summary>
        IEnumerable<ITuneItemModifier> ICalFile.Items { get { return _items; } } 

        private void Init()
        {
            _password = new Guid(0x00000000, 0x0000, 0x0000, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
            _items = new List<CalFileItem>();            
        }

        public bool Save(string fileName)
        {
            return _Save(fileName);
        }

        public bool Load(string fileName)
        {
            return _Load(fileName);
        }

        private bool _Save(string fileName)
        {
            bool ret = true;

            try
            {
                using (CalibrationPackage calPackage = new CalibrationPackage())
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        // Written as an array because _Load casts the deserialized object back to
                        // CalFileItem[].
                        formatter.Serialize(memoryStream, Items.ToArray());

                        if (!string.IsNullOrWhiteSpace(Comments))
                        {
                            calPackage.Header.Add("Comments", Comments);
                        }

                        // The entry name must match the key _Load reads from Contents.
                        calPackage.Add(memoryStream.GetBuffer(), "CalFile");
                    }

                    calPackage.Write(fileName, _password.ToString());
                }
            }
            catch (Exception)
            {
                // Any failure is reported as false, whereas _Load lets exceptions escape to the
                // caller.
                ret = false;
            }

            return ret;
        }

        private bool _Load(string fileName)
        {
            bool ret = true;
            CalFileItem[] items;
            byte[] calFileData;

            try
            {
                using (CalibrationPackage calPackage = new CalibrationPackage())
                {
                    calPackage.Open(fileName, _password.ToString());
                    calFileData = calPackage.Contents["CalFile"];

                    items = null;
                    using (MemoryStream memoryStream = new MemoryStream(calFileData))
                    {
                        BinaryFormatter formatter = new BinaryFormatter { Binder = new CalFileBinder() };
                        // A disallowed type makes the binder throw a SerializationException, and
                        // any other root type fails this cast.
                        items = (CalFileItem[])formatter.Deserialize(memoryStream);
                    }

                    // Clearing happens only after deserialization succeeds, so a failed open or
                    // read leaves the current items unchanged.
                    _items.Clear();
                    if (items != null)
                    {
                        _items.AddRange(items);
                    }
                }

                var unitConverter = new UnitConversionCore(new CachedUnitConversionDataContext());
                foreach(var item in _items)
                {
                    // A blank or whitespace-only unit string such as "" or " " gives null Units
                    // instead of a CalibrationUnit.
                    item.TuneItem.Units = string.IsNullOrWhiteSpace(item.TuneItem.PhysicalUnits) ? null : new CalibrationUnit(unitConverter, item.TuneItem.PhysicalUnits);
                    item.FixedItem.Units = string.IsNullOrWhiteSpace(item.FixedItem.PhysicalUnits) ? null : new CalibrationUnit(unitConverter, item.FixedItem.PhysicalUnits);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return ret;
        }

        private class CalFileBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                // a map keeps its values in a DataTable, which writes its remoting Version
                if (!JsonCalibration.CalibrationSerializationBinder.IsAllowed(type) && type != typeof(Version) && type != typeof(System.Data.DataTable))
                {
                    // Rejecting the type here stops deserialization of the whole file, and _Load
                    // passes the exception on.
                    throw new SerializationException("Type not allowed in cal file: " + typeName);
                }
                return type;
            }
        }

        public async Task<bool> SaveAsync(string fileName)
        {
            // _Save runs to completion on the calling thread before the already finished task is
            // awaited.
            return (await Task.FromResult(_Save(fileName)));
        }

        public async Task<bool> LoadAsync(string fileName)
        {
            // Load runs synchronously, and any exception it throws is carried by the returned
            // task.
            return (await Task.FromResult< bool>(Load(fileName)));
        }
    }
}
