/*
 * Describes a problem with one calibration item: its name, the item object when known, a flag set
 * that rates how severe the problem is, and a growing list of internal detail messages. Every
 * public constructor goes through Init, which resolves the item name and creates the detail list.
 * GetObjectData and the matching protected constructor store and restore the name, item, error
 * type and details under fixed keys, on top of the base Exception data.
 */
using Calibrations.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Calibrations.Exceptions
{
    [Serializable]
    public class CalibrationItemException : Exception
    {
        /// <summary>
        /// Values combine bitwise, so Critical together with InvalidAddress is 5; Warning is 0,
        /// which means no flag is set, and HasFlag(Warning) is true for every value.
        /// </summary>
        [Flags]
        public enum ErrorType
        {
            Warning = 0,
            Critical = 1,
            Unusable = 2,
            InvalidAddress = 4,
            InvalidText = 8,
            FixedItemError = 16,
        }

        /// <summary>
        /// Set by Init: an explicit name wins, otherwise the item's Name is used, otherwise it is
        /// "".
        /// </summary>
        public string CalibrationItemName { get; set; }

        public ICalibrationItem CalibrationItem { get; set; }

        public ErrorType ItemErrorType { get; set; }

        /// <summary>
        /// Exposed as read-only; new entries come in through AddInternalMessage.
        /// </summary>
        public IEnumerable<string> InternalDetails => _internalDetails;

        public CalibrationItemException(ICalibrationItem pCalibrationItem, ErrorType pErrorType = ErrorType.Warning)
        {
            Init(null, pCalibrationItem, pErrorType);
        }

        public CalibrationItemException(string calibrationItemName, ErrorType pErrorType = ErrorType.Warning)
        {
            Init(calibrationItemName, null, pErrorType);
        }

        public CalibrationItemException(string calibrationItemName, ICalibrationItem pCalibrationItem, ErrorType pErrorType = ErrorType.Warning)
        {
            Init(calibrationItemName, pCalibrationItem, pErrorType);
        }

        /// <summary>
        /// This constructor and the one taking an inner exception take no ErrorType and default to
        /// Unusable, while the overloads that do take one default to Warning.
        /// </summary>
        public CalibrationItemException(string calibrationItemName, string message) : base(message)
        {
            Init(calibrationItemName, null, ErrorType.Unusable);
        }

        public CalibrationItemException(string calibrationItemName, ICalibrationItem pCalibrationItem, string message, ErrorType pErrorType = ErrorType.Warning) : base(message)
        {
            Init(calibrationItemName, pCalibrationItem, pErrorType);
        }

        public CalibrationItemException(string calibrationItemName, string message, Exception inner) : base(message, inner)
        {
            Init(calibrationItemName, null, ErrorType.Unusable);
        }

        public CalibrationItemException(string calibrationItemName, ICalibrationItem pCalibrationItem, string message, Exception inner, ErrorType pErrorType = ErrorType.Warning) : base(message, inner)
        {
            Init(calibrationItemName, pCalibrationItem, pErrorType);
        }

        /// <summary>
        /// Example: a name of "  " with an item named "Boost" gives "Boost"; a null name with a
        /// null item gives "". The detail list is created here, so it is never null after a public
        /// constructor.
        /// </summary>
        protected void Init(string calibrationItemName, ICalibrationItem pCalibrationItem, ErrorType pErrorType)
        {
            _internalDetails = new List<string>();

            if (string.IsNullOrWhiteSpace(calibrationItemName))
            {
                CalibrationItemName = pCalibrationItem?.Name ?? "";
            }
            else
            {
                CalibrationItemName = calibrationItemName;
            }

            this.CalibrationItem = pCalibrationItem;
            ItemErrorType = pErrorType;
        }

        /// <summary>
        /// Only CalibrationItemName is set here, from the argument; nothing class-specific is read
        /// from info.
        /// </summary>
        protected CalibrationItemException(
          string calibrationItemName,
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            CalibrationItemName = calibrationItemName;
        }

        /// <summary>
        /// Reads back the four values that GetObjectData writes, under the same keys; the base
        /// constructor restores the message and inner exception.
        /// </summary>
        protected CalibrationItemException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            CalibrationItemName = info.GetString("CalibrationItemName");
            CalibrationItem = (ICalibrationItem)info.GetValue("CalibrationItem", typeof(ICalibrationItem));
            ItemErrorType = (ErrorType)info.GetValue("ItemErrorType", typeof(ErrorType));
            _internalDetails = (List<string>)info.GetValue("_internalDetails", typeof(List<string>));
        }

        public void AddInternalMessage(string psMessage)
        {
            _internalDetails.Add(psMessage);
        }

        public void AddInternalMessage(IEnumerable<string> pMessages)
        {
            _internalDetails.AddRange(pMessages);
        }

        /// <summary>
        /// The base call comes first so that Exception's own data is stored next to the values
        /// added here.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("CalibrationItemName", CalibrationItemName);
            info.AddValue("CalibrationItem", CalibrationItem);
            info.AddValue("ItemErrorType", ItemErrorType);
            info.AddValue("_internalDetails", _internalDetails);
        }

        #region fields

        /// <summary>
        /// Protected so that derived exceptions can fill or replace the list directly.
        /// </summary>
        protected List<string> _internalDetails;

        #endregion fields
    }
}
