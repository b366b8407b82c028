/*
 * Exposes one map cell to the view by copying the tune and fixed sides' row and column from a
 * MapDataValue; the two rows differ when either map is quadrant 1, because MapData reads those
 * maps bottom-up.
 */
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;

namespace Ixravo.PowerCal.ViewModels.Maps
{
    public class MapValueViewModel : TuneItemValueViewModel
    {
        public int FixedRow { get; private set; }
        public int Row { get; private set; }
        public int FixedColumn { get; private set; }
        public int Column { get; private set; }

        public MapValueViewModel(MapDataValue value)
            : base(value.TuneValue, value.FixedValue)
        {
            FixedRow = value.FixedValue.Row;
            FixedColumn = value.FixedValue.Column;
            Row = value.TuneValue.Row;
            Column = value.TuneValue.Column;
        }
    }
}
