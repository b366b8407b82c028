/*
 * Couples the tune and fixed MapValueInfo for one map cell; the constructor takes the tune side
 * first.
 */
namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class MapDataValue
    {
        public MapValueInfo FixedValue { get; set; }
        public MapValueInfo TuneValue { get; set; }

        public MapDataValue(MapValueInfo tuneValue, MapValueInfo fixedValue)
        {
            FixedValue = fixedValue;
            TuneValue = tuneValue;
        }
    }
}
