/*
 * Pairs a tunable scalar with an optional fixed scalar for a view model. Each side gets a
 * ScalarValueInfo holding the item, its metadata and its address, and both are held in one
 * ScalarDataValue. The constructor builds both sides, and later calls replace or clear the fixed
 * side in place, setting every field before raising the change notice.
 */
using Calibrations.CalibrationItems;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class ScalarData : BaseTuneItemData
    {
        public ScalarDataValue Value { get; set; }

        public new Scalar FixedItem
        {
            get => base.FixedItem as Scalar;
            set => base.FixedItem = value;
        }

        public new Scalar TuneItem
        {
            get => base.TuneItem as Scalar;
            set => base.TuneItem = value;
        }

        public ScalarData(Scalar pFixed, Scalar pTunable) : base(pFixed, pTunable)
        {
            // Id and Name come from the tunable scalar, so pTunable must not be null, while pFixed
            // may be.
            Id = pTunable.Id;
            Name = pTunable.Name;

            // Fixed scalar may be null if doing undone action after newer fixed loaded
            var fixedValueMetaData = pFixed != null
                                     ? new ScalarValueInfo
                                       {
                                           CalItem = pFixed,
                                           MetaData = pFixed != null ? new TuneItemMetaData(pFixed) : null,
                                           Address = pFixed.Address,
                                       }
                                     : null;

            var tuneValueMetaData = new ScalarValueInfo
                                    {
                                        CalItem = pTunable,
                                        MetaData = new TuneItemMetaData(pTunable),
                                        Address = pTunable.Address,
                                    };

            Value = new ScalarDataValue(tuneValueMetaData, fixedValueMetaData);
        }

        public void UpdateFixedScalarItem(Scalar fixedScalar)
        {
            FixedItem = fixedScalar;
            // Creates the fixed info when the constructor left it null because no fixed scalar was
            // given.
            Value.FixedValueInfo ??= new ScalarValueInfo();
            Value.FixedValueInfo.CalItem = fixedScalar;
            Value.FixedValueInfo.MetaData = new TuneItemMetaData(fixedScalar);
            Value.FixedValueInfo.Address = fixedScalar.Address;
            // Fires only after the item, metadata and address are all set, so listeners see a
            // consistent fixed side.
            Value.FixedValueInfo.FireValueInfoChanged();
        }

        public void InvalidateFixedData()
        {
            FixedItem = null;
            Value.FixedValueInfo.CalItem = null;
            Value.FixedValueInfo.MetaData = null;
            // Resets the address to zero but keeps the same FixedValueInfo object, then notifies
            // once.
            Value.FixedValueInfo.Address = 0;
            Value.FixedValueInfo.FireValueInfoChanged();
        }
    }
}
