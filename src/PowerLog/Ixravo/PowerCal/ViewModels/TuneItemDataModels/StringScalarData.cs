/*
 * Pairs a tunable StringScalar with an optional fixed one and exposes both string values through
 * one StringScalarDataValue.
 */
using Calibrations.CalibrationItems;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class StringScalarData : BaseTuneItemData
    {
        public StringScalarDataValue Value { get; set; }

        /// <summary>
        /// These public setters hide the protected base ones but still route through them.
        /// </summary>
        public new StringScalar FixedItem
        {
            get => base.FixedItem as StringScalar;
            set => base.FixedItem = value;
        }

        public new StringScalar TuneItem
        {
            get => base.TuneItem as StringScalar;
            set => base.TuneItem = value;
        }

        public StringScalarData(StringScalar pFixed, StringScalar pTunable) : base(pFixed, pTunable)
        {
            Id = pTunable.Id;
            Name = pTunable.Name;

            // Unlike ScalarData, the fixed info is built even when pFixed is null; it then has
            // Address 0 and its Value reads as an empty string.
            var fixedValueMetaData = new StringScalarValueInfo()
                                    {
                                         CalItem = pFixed,
                                         Address = pFixed?.Address ?? 0,
                                    };

            var tuneValueMetaData = new StringScalarValueInfo()
                                    {
                                        CalItem = pTunable,
                                        Address = pTunable.Address,
                                    };

            Value = new StringScalarDataValue(tuneValueMetaData, fixedValueMetaData);
        }

        /// <summary>
        /// Rebinds the existing fixed info in place and raises ValueInfoChanged. MetaData is not
        /// assigned here, and fixedScalar must be non-null.
        /// </summary>
        public void UpdateFixedScalarItem(StringScalar fixedScalar)
        {
            FixedItem = fixedScalar;
            Value.FixedValueInfo.CalItem = fixedScalar;
            Value.FixedValueInfo.Address = fixedScalar.Address;
            Value.FixedValueInfo.FireValueInfoChanged();
        }

        /// <summary>
        /// Afterwards the fixed Value reads as an empty string and DisplayValueOptions returns
        /// null.
        /// </summary>
        public void InvalidateFixedData()
        {
            FixedItem = null;
            Value.FixedValueInfo.CalItem = null;
            Value.FixedValueInfo.MetaData = null;
            Value.FixedValueInfo.Address = 0;
            Value.FixedValueInfo.FireValueInfoChanged();
        }
    }
}
