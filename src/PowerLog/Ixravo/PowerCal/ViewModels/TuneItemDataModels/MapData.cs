/*
 * Lays out a tunable Map and an optional fixed Map as a DataTable of cells for side-by-side use.
 * Each cell holds a MapDataValue whose two MapValueInfo objects point at the same position in the
 * tune and fixed maps' own Values tables, so reads and writes go straight to the source data.
 * UpdateMapFixedData rebinds the fixed side of every cell in place, and InvalidateFixedData
 * unbinds it; both then update FixedItem and HasFixedDataErrors.
 */
using System.Data;
using Calibrations.CalibrationItems;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class MapData : BaseTuneItemData
    {
        private bool _HasFixeDataErrors;

        public new Map FixedItem
        {
            get => base.FixedItem as Map;
            protected set => base.FixedItem = value;
        }

        public new Map TuneItem
        {
            get => base.TuneItem as Map;
            protected set => base.TuneItem = value;
        }

        public DataTable Values { get; set; }

        public TuneItemMetaData TuneValueMetadata { get; set; }

        public TuneItemMetaData FixedValueMetadata { get; set; }

        /// <summary>
        /// The change notification is raised only when the flag actually flips.
        /// </summary>
        public bool HasFixedDataErrors
        {
            get => _HasFixeDataErrors;
            set
            {
                if (value != _HasFixeDataErrors)
                {
                    _HasFixeDataErrors = value;
                    NotifyPropertyChanged("HasFixedDataErrors");
                }
            }
        }

        public MapData(Map pFixed, Map pTunable)
            : base(pFixed, pTunable)
        {
            Id = pTunable.Id;
            Name = pTunable.Name;
            TuneValueMetadata = new TuneItemMetaData(pTunable);
            FixedValueMetadata = pFixed != null ? new TuneItemMetaData(pFixed) : null;

            // Adds one column per map column, named "0", "1" and so on and typed MapDataValue; the
            // rows stay empty until the loop below fills each cell. That loop counts rows and
            // columns from pTunable.Values, so those counts must match RowCount and ColumnCount.
            Values = new DataTable();
            for (int columns = 0; columns < pTunable.ColumnCount; columns++)
            {
                Values.Columns.Add(columns.ToString(), typeof(MapDataValue));
            }

            for (int rows = 0; rows < pTunable.RowCount; rows++)
            {
                Values.Rows.Add(Values.NewRow());
            }

            // The cells share these instances, not the TuneValueMetadata and FixedValueMetadata
            // objects set above.
            var tuneItemMetaData = new TuneItemMetaData(pTunable);
            TuneItemMetaData fixedItemMetaData = pFixed != null ? new TuneItemMetaData(pFixed) : null;

            for (int row = 0; row < pTunable.Values.Rows.Count; row++)
            {
                // Quadrant-1 maps are read bottom-up: with 8 rows, display row 0 takes source row
                // 7 and row 2 takes source row 5. The tune and fixed sides are flipped
                // independently.
                int tunableRow = row;
                int fixedRow = row;

                // Handle the situation where either the tune or fixed maps are listed upside down
                if (pFixed?.Quadrant == 1)
                {
                    fixedRow = pFixed.Values.Rows.Count - 1 - row;
                }

                if (pTunable.Quadrant == 1)
                {
                    tunableRow = pTunable.Values.Rows.Count - 1 - row;
                }

                for (int column = 0; column < pTunable.Values.Rows[tunableRow].ItemArray.Length; column++)
                {
                    long tunableAddress = pTunable.GetCellAddress(tunableRow, column);
                    // The fixed address stays 0 when there is no fixed map or the cell lies
                    // outside its column or row count; a fixed map with 10 columns gives column 12
                    // address 0.
                    long fixedAddress = 0;
                    if ((pFixed?.Values != null)
                        && (column < pFixed.ColumnCount)
                        && (fixedRow < pFixed.RowCount))
                    {
                        fixedAddress = pFixed.GetCellAddress(fixedRow, column);
                    }

                    var tunableMapValue = new MapValueInfo
                                          {
                                              CalItem = pTunable,
                                              CalItemTable = pTunable.Values,
                                              Column = column,
                                              Row = tunableRow,
                                              Address = tunableAddress,
                                              MetaData = tuneItemMetaData,
                                          };

                    // A fixed MapValueInfo is made even with no fixed map; its null CalItemTable
                    // makes its Value read NaN.
                    var fixedMapValue = new MapValueInfo
                                        {
                                            CalItem = pFixed,
                                            CalItemTable = pFixed?.Values,
                                            Column = column,
                                            Row = fixedRow,
                                            Address = fixedAddress,
                                            MetaData = fixedItemMetaData,
                                        };

                    var hybridMapValue = new MapDataValue(tunableMapValue, fixedMapValue);
                    Values.Rows[row][column] = hybridMapValue;
                }
            }
        }

        /// <summary>
        /// lFixedMap must be non-null, and InvalidateFixedData handles the missing case. Existing
        /// MapDataValue objects are updated rather than replaced, so each fixed-side MapValueInfo
        /// raises ValueInfoChanged to its current listeners.
        /// </summary>
        public void UpdateMapFixedData(Map lFixedMap)
        {
            FixedValueMetadata = new TuneItemMetaData(lFixedMap);

            for (int row = 0; row < Values.Rows.Count; row++)
            {
                int fixedRow = row;
                // Handle the situation where either the tune or fixed maps are listed upside down
                if (lFixedMap.Quadrant == 1)
                {
                    fixedRow = lFixedMap.Values.Rows.Count - 1 - row;
                }

                for (int column = 0; column < Values.Rows[row].ItemArray.Length; column++)
                {
                    var hybridMapValue = (MapDataValue) Values.Rows[row][column];
                    hybridMapValue.FixedValue.MetaData = FixedValueMetadata;
                    hybridMapValue.FixedValue.CalItem = lFixedMap;
                    hybridMapValue.FixedValue.Address = lFixedMap.GetCellAddress(fixedRow, column);
                    hybridMapValue.FixedValue.CalItemTable = lFixedMap.Values;
                    hybridMapValue.FixedValue.Row = fixedRow;
                    hybridMapValue.FixedValue.Column = column;
                    hybridMapValue.FixedValue.FireValueInfoChanged();
                }
            }

            // FixedItem is set after the cells are rebound, which moves the PropertyChanged
            // subscription to the new map.
            FixedItem = lFixedMap;
            HasFixedDataErrors = false;
        }

        public void InvalidateFixedData()
        {
            for (int row = 0; row < Values.Rows.Count; row++)
            {
                for (int column = 0; column < Values.Rows[row].ItemArray.Length; column++)
                {
                    var hybridMapValue = (MapDataValue) Values.Rows[row][column];
                    // Clearing CalItemTable makes every fixed cell read NaN; Row, Column and
                    // MetaData keep their last values.
                    hybridMapValue.FixedValue.Address = 0;
                    hybridMapValue.FixedValue.CalItem = null;
                    hybridMapValue.FixedValue.CalItemTable = null;
                    hybridMapValue.FixedValue.FireValueInfoChanged();
                }
            }

            HasFixedDataErrors = true;
            FixedItem = null;
        }
    }
}
