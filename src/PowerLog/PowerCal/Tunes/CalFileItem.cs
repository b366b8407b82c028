/*
 * Holds one calibration item from a cal file as a pair, TuneItem holding the values to apply and
 * FixedItem the reference they are measured against, and replays the difference between them onto
 * a live scalar, function or map view model. ApplyChange picks an overload by view model type.
 * Each overload checks shape and units with ValidateCanApplyChange and switches the view model to
 * Tune display mode. It then converts the file items to the target's unit through
 * SetUnitCompatibility, writes values according to SaveType, and restores the display mode in a
 * finally block. Unit conversion changes TuneItem and FixedItem in place, so they keep the
 * converted unit after the call. Serialization writes five named entries, and ForceLoadAsSaveType
 * is optional when reading.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.UI.Utils.Extensions;
using PowerCal.Model.Enums;
using PowerCal.Tunes.Interfaces;

namespace PowerCal.Tunes
{
    [Serializable]
    public partial class CalFileItem : ISerializable, ITuneItemModifier, ILoadConstrained
    {

        #region Constructor

        /// <summary>
        /// With TuneItem left null, every ValidateCanApplyChange overload returns false, so
        /// ApplyChange does nothing until the items are assigned.
        /// </summary>
        public CalFileItem()
        {
            CalItemId = null;
            SaveType = ModificationSaveType.Save;
            TuneItem = null;
            FixedItem = null;
        }

        /// <summary>
        /// psId becomes CalItemId; every apply mode compares tuneItem against fixedItem, value by
        /// value.
        /// </summary>
        public CalFileItem(string psId, ICalibrationItem tuneItem, ICalibrationItem fixedItem, ModificationSaveType pSaveType)
        {
            TuneItem = tuneItem;
            FixedItem = fixedItem;
            CalItemId = psId;
            SaveType = pSaveType;
        }

        public CalFileItem(string psId, ICalibrationItem tuneItem, ICalibrationItem fixedItem, ModificationSaveType pSaveType, bool forceLoadAsSaveType)
            : this(psId, tuneItem, fixedItem, pSaveType)
        {
            // When true, unchanged values are written as well; see the per-overload notes for
            // where this flag is consulted.
            ForceLoadAsSaveType = forceLoadAsSaveType;
        }

        #endregion

		#region Protected Constructors

		/// <summary>
		/// Reads the keys written by GetObjectData; ForceLoadAsSaveType goes through TryGetValue,
		/// so data without that entry still loads and leaves the flag false.
		/// </summary>
		protected CalFileItem(SerializationInfo info, StreamingContext context)
        {
            CalItemId = info.GetString("CalItemId");
            SaveType = (ModificationSaveType)info.GetValue("SaveType", typeof(ModificationSaveType));
            TuneItem = (ICalibrationItem) info.GetValue("TuneItem", typeof(ICalibrationItem));
            FixedItem = (ICalibrationItem)info.GetValue("FixedItem", typeof(ICalibrationItem));
            object loadAsValue = null;
            if (TryGetValue(info, "ForceLoadAsSaveType", typeof(bool), out loadAsValue))
            {
                ForceLoadAsSaveType = (bool)loadAsValue;
            }
        }

        /// <summary>
        /// Turns any exception from info.GetValue, such as a missing entry, into a false result
        /// with value left null, instead of failing the whole deserialization.
        /// </summary>
        protected bool TryGetValue(SerializationInfo info, string name, Type type, out object value)
        {
            value = null;
            try
            {
                value = info.GetValue(name, type);
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        #endregion

        #region Properties

        public string CalItemId { get; set; }

        public string CalItemDisplayName
        {
            get
            {
                // A null TuneItem yields a null name; a non-null item that does not implement
                // ISearchableCalItem makes the cast throw.
                return ((ISearchableCalItem)TuneItem)?.Name;
            }
        }

        public ICalibrationItem TuneItem { get; set; }
        public ICalibrationItem FixedItem { get; set; }
        public ModificationSaveType SaveType { get; set; }
        public bool ForceLoadAsSaveType { get; set; }

        /// <summary>
        /// Fixed at true for every instance.
        /// </summary>
        public bool SupportsModificationTypes => true;

        #endregion

        #region Utilities
        /// <summary>
        /// Checks scalar, then function, then map; the first matching type wins and any other view
        /// model type is ignored without error.
        /// </summary>
        public void ApplyChange(IBaseTuneItemViewModel calibrationItem)
        {
            if (calibrationItem is ScalarTuneItemViewModel)
            {
                ApplyChange((ScalarTuneItemViewModel)calibrationItem);
            }
            else if (calibrationItem is FunctionTuneItemViewModelEx)
            {
                ApplyChange((FunctionTuneItemViewModelEx)calibrationItem);
            }
            else if (calibrationItem is MapTuneItemViewModel)
            {
                ApplyChange((MapTuneItemViewModel) calibrationItem);
            }
        }

        /// <summary>
        /// Example with file value 12, reference 10 and current value 50: Save gives 12,
        /// PreserveDifference gives 50 + (12 - 10) = 52, and PreserveChange gives 50 * 12 / 10 =
        /// 60.
        /// </summary>
        public void ApplyChange(ScalarTuneItemViewModel calibrationItem)
        {
            if (!ValidateCanApplyChange(calibrationItem))
            {
                return;
            }

            var calItemOwning = (Scalar) TuneItem;
            var calItemSource = (Scalar) FixedItem;

            // The original mode is restored in the finally block, so it comes back even if unit
            // conversion or a cast throws.
            var originalDisplayMode = calibrationItem.CurrentDisplayMode;
            //set target mode to native when applying cal file; required for correct operation of item modifier.
            calibrationItem.CurrentDisplayMode = Ixravo.PowerCal.ViewModels.Enums.CalibrationDisplayMode.Tune;
			try
			{
				//Convert units if needed. 
				if (SetUnitCompatibility(calibrationItem.TunableCalItem))
				{
					//if the value has changed or forceLoad is true, update the value in the MAP
					if (ForceLoadAsSaveType || calItemOwning.Value != calItemSource.Value)
					{
						// Force only widens the gate; with equal values PreserveDifference adds 0
						// and PreserveChange multiplies by 1, so only Save changes the number in
						// that case.
						switch (SaveType)
						{
							case ModificationSaveType.Save:
								calibrationItem.Value = calItemOwning.Value;
								break;
							case ModificationSaveType.PreserveDifference:
								calibrationItem.Value += calItemOwning.Value - calItemSource.Value;
								break;
							case ModificationSaveType.PreserveChange:
								// If either value is 0, the scalar is left untouched, which avoids
								// a division by zero and a ratio of 0.
								if (calItemSource.Value != 0 && calItemOwning.Value != 0)
									calibrationItem.Value *= calItemOwning.Value / calItemSource.Value;
								break;
						}
					}
				}
			}
			finally
			{
				calibrationItem.CurrentDisplayMode = originalDisplayMode;
			}
        }

        /// <summary>
        /// Processes the key column first and then the value column, each with the same three
        /// modes, between StartUndoTransaction and EndUndoTransaction.
        /// </summary>
        public void ApplyChange(FunctionTuneItemViewModelEx calibrationItem)
        {
            if (!ValidateCanApplyChange(calibrationItem))
            {
                return;
            }

            var calItemOwning = (Function)TuneItem;
            var calItemSource = (Function)FixedItem;

            var originalDisplayMode = calibrationItem.CurrentDisplayMode;
            //set target mode to native when applying cal file; required for correct operation of item modifier.
            calibrationItem.CurrentDisplayMode = Ixravo.PowerCal.ViewModels.Enums.CalibrationDisplayMode.Tune;

            // The matching EndUndoTransaction sits in the finally block, so the transaction is
            // closed even when a cast or an index throws.
            calibrationItem.StartUndoTransaction();
            try
            {
                // The key column is handled only when both the target and the file item have one;
                // the value column below is processed in either case.
                var tunableItem = calibrationItem.TunableCalItem;

                //Convert units if needed. 
                if (tunableItem.KeyColumn != null && calItemOwning.KeyColumn != null)
                {
                    if (SetUnitCompatibility(tunableItem.KeyColumn, calItemOwning.KeyColumn, calItemSource.KeyColumn))
                    {
                        // Both columns are cast to Column<double> and copied to arrays. Loops run
                        // to calItemOwning.Count, which the function validation required to equal
                        // the target's Count.
                        var owningCalColumnValues = ((Column<double>)calItemOwning.KeyColumn).Values.Select(x => ((double)x.Value)).ToArray();
                        var sourceCalColumnValues = ((Column<double>)calItemSource.KeyColumn).Values.Select(x => ((double)x.Value)).ToArray();

                        //if the value has changed, update the value in the MAP
                        switch (SaveType)
                        {
                            // In the function case, ForceLoadAsSaveType is consulted only by Save;
                            // the other two modes always skip equal entries.
                            case ModificationSaveType.Save:
                                for (var i = 0; i < calItemOwning.Count; i++)
                                {
                                    if (ForceLoadAsSaveType || owningCalColumnValues[i] != sourceCalColumnValues[i])
                                        calibrationItem.TunableCalItem.KeyColumn[i] = owningCalColumnValues[i];
                                }
                                break;
                            case ModificationSaveType.PreserveDifference:
                                for (var i = 0; i < calItemOwning.Count; i++)
                                {
                                    if (owningCalColumnValues[i] != sourceCalColumnValues[i])
                                    {
                                        // Example: file 3, reference 2 and current 5 give 5 + (3 -
                                        // 2) = 6.
                                        var valueToSet = ((double)calibrationItem.TunableCalItem.KeyColumn[i]) + (owningCalColumnValues[i] - sourceCalColumnValues[i]);
                                        calibrationItem.TunableCalItem.KeyColumn[i] = valueToSet;
                                    }
                                }
                                break;
                            case ModificationSaveType.PreserveChange:
                                for (var i = 0; i < calItemOwning.Count; i++)
                                {
                                    // Entries that are equal, or where either value is 0, are
                                    // skipped. Example: file 3, reference 2 and current 5 give 5 *
                                    // 3 / 2 = 7.5.
                                    if (owningCalColumnValues[i] != sourceCalColumnValues[i] && sourceCalColumnValues[i] != 0 && owningCalColumnValues[i] != 0)
                                    {
                                        var valueToSet = ((double)calibrationItem.TunableCalItem.KeyColumn[i]) * (owningCalColumnValues[i] / sourceCalColumnValues[i]);
                                        calibrationItem.TunableCalItem.KeyColumn[i] = valueToSet;
                                    }
                                }
                                break;
                        }
                    }
                }

                //Convert units if needed. Also set the Native display mode, since the calFile is using the native values for this item
                if (SetUnitCompatibility(tunableItem.ValueColumn, calItemOwning.ValueColumn, calItemSource.ValueColumn))
                {
                    // Same rules as the key column, now driven by the value columns' arrays.
                    var owningCalColumnValues = ((Column<double>)calItemOwning.ValueColumn).Values.Select(x => ((double)x.Value)).ToArray();
                    var sourceCalColumnValues = ((Column<double>)calItemSource.ValueColumn).Values.Select(x => ((double)x.Value)).ToArray();

                    //if the value has changed, update the value in the MAP
                    switch (SaveType)
                    {
                        case ModificationSaveType.Save:
                            for (var i = 0; i < calItemOwning.Count; i++)
                            {
                                if (ForceLoadAsSaveType || owningCalColumnValues[i] != sourceCalColumnValues[i])
                                    calibrationItem.TunableCalItem.ValueColumn[i] = owningCalColumnValues[i];
                            }
                            break;
                        case ModificationSaveType.PreserveDifference:
                            for (var i = 0; i < calItemOwning.Count; i++)
                            {
                                if (owningCalColumnValues[i] != sourceCalColumnValues[i])
                                {
                                    var valueToSet = ((double)calibrationItem.TunableCalItem.ValueColumn[i]) + (owningCalColumnValues[i] - sourceCalColumnValues[i]);
                                    calibrationItem.TunableCalItem.ValueColumn[i] = valueToSet;
                                }
                            }
                            break;
                        case ModificationSaveType.PreserveChange:
                            for (var i = 0; i < calItemOwning.Count; i++)
                            {
                                if (owningCalColumnValues[i] != sourceCalColumnValues[i] && sourceCalColumnValues[i] != 0 && owningCalColumnValues[i] != 0)
                                {
                                    var valueToSet = ((double)calibrationItem.TunableCalItem.ValueColumn[i]) * (owningCalColumnValues[i] / sourceCalColumnValues[i]);
                                    calibrationItem.TunableCalItem.ValueColumn[i] = valueToSet;
                                }
                            }
                            break;
                    }
                }
            }
            finally
            {
                // Closes the undo transaction before the display mode is restored.
                calibrationItem.EndUndoTransaction();
                calibrationItem.CurrentDisplayMode = originalDisplayMode;
            }
        }

        /// <summary>
        /// Walks the view model's cells and looks up file values by each cell's own Row and Column,
        /// so a reversed on-screen row order still lines up with the stored grid. Updates are
        /// suppressed for the whole loop.
        /// </summary>
        public void ApplyChange(MapTuneItemViewModel calibrationItem)
        {
            if (!ValidateCanApplyChange(calibrationItem))
            {
                return;
            }

            var calItemOwning = (Map)TuneItem;
            var calItemSource = (Map)FixedItem;

            var originalDisplayMode = calibrationItem.CurrentDisplayMode;
            //set target mode to native when applying cal file; required for correct operation of item modifier.
            calibrationItem.CurrentDisplayMode = Ixravo.PowerCal.ViewModels.Enums.CalibrationDisplayMode.Tune;

            calibrationItem.SuppressUpdates();
            try
            {
                //Convert units if needed. 
                if (SetUnitCompatibility(calibrationItem.TunableCalItem))
                {
                    //each cell knows its row in the calibration item (upside-down maps are shown reversed)
                    foreach (var cell in calibrationItem.Values.Enumerate<MapValueViewModel>())
                    {
                        // Both lookups index the file grids by the view model's cell positions;
                        // the map validation required the row and column counts to match.
                        var owningValue = (double)calItemOwning.Values.Rows[cell.Row][cell.Column];
                        var sourceValue = (double)calItemSource.Values.Rows[cell.Row][cell.Column];
                        //if the value has changed or forceLoad is true, update the value in the MAP
                        if (ForceLoadAsSaveType || owningValue != sourceValue)
                        {
                            // Example with file 8, reference 4 and cell 6: Save gives 8,
                            // PreserveDifference gives 10 and PreserveChange gives 12. A
                            // PreserveChange with a zero value falls to the default and keeps the
                            // current value, and an undo action is still recorded.
                            var valueToSet = SaveType switch
                            {
                                ModificationSaveType.Save => owningValue,
                                ModificationSaveType.PreserveDifference => cell.CurrentValue + (owningValue - sourceValue),
                                ModificationSaveType.PreserveChange when sourceValue != 0 && owningValue != 0 => cell.CurrentValue * (owningValue / sourceValue),
                                _ => cell.CurrentValue,
                            };
                            // The undo action captures the old value, so it must come before the
                            // assignment; swapping the two would record the new value as the old
                            // one.
                            calibrationItem.AddUndoRedoActions(cell, cell.CurrentValue, valueToSet);
                            cell.CurrentValue = valueToSet;
                        }
                    }
                }
            }
            finally
            {
                // Unsuppress runs in the finally block, so the view model resumes updates even
                // after an exception.
                calibrationItem.Unsuppress();
                calibrationItem.CurrentDisplayMode = originalDisplayMode;
            }
        }

        /// <summary>
        /// Requires a Scalar TuneItem and a modifiable target. When units are present and the
        /// current units are not equivalent, the target's unit must appear in the file's
        /// ConvertibleOptions. A null file unit makes the null-conditional comparison come out
        /// null, which is not false, so it passes.
        /// </summary>
        private bool ValidateCanApplyChange(ScalarTuneItemViewModel calibrationItem)
        {
            var canContinue = false;
            if (TuneItem is Scalar && calibrationItem.TunableCalItem.CanBeModified())
            {
                if ((TuneItem.Units != null) || (calibrationItem.TunableCalItem.Units != null))
                {
                    //test the unit abbreviations first
                    if (TuneItem.Units?.CurrentUnit.IsEquivalent(calibrationItem.TunableCalItem.Units?.CurrentUnit) == false)
                    {
                        //Check that the calFile item unit is convertible to th currently selected unit for the calibrationItem
                        if ((TuneItem.Units?.ConvertibleOptions?.Contains(calibrationItem.TunableCalItem.Units?.CurrentUnit)) != true)
                        {
                            return false;
                        }
                    }
                }
                canContinue = true;
            }
            return canContinue;
        }

        /// <summary>
        /// Requires equal counts. Either column can make the result true, but a failed unit check
        /// on either column returns false at once. A column that cannot be modified only withholds
        /// its own vote.
        /// </summary>
        private bool ValidateCanApplyChange(FunctionTuneItemViewModelEx calibrationItem)
        {
            var canContinue = false;
            if (TuneItem is Function)
            {
                var fileItem = (Function)TuneItem;
                if (calibrationItem.TunableCalItem.Count == fileItem.Count)
                {
                    if (calibrationItem.TunableCalItem.ValueColumn.CanBeModified())
                    {
                        if ((fileItem.ValueColumn.Units != null) || (calibrationItem.TunableCalItem.ValueColumn.Units != null))
                        {
                            //test the unit abbreviations first
                            if (fileItem.ValueColumn.Units?.CurrentUnit.IsEquivalent(calibrationItem.TunableCalItem.ValueColumn.Units?.CurrentUnit) == false)
                            {
                                //Check that the calFile item unit is convertible to th currently selected unit for the calibrationItem
                                if ((fileItem.ValueColumn.Units?.ConvertibleOptions?.Contains(calibrationItem.TunableCalItem.ValueColumn.Units?.CurrentUnit)) != true)
                                {
                                    return false;
                                }
                            }
                        }
                        canContinue = true;
                    }
                    // The key column is checked only if the file has one and the view model has no
                    // DummyColumn.
                    if ((fileItem.KeyColumn != null) && (calibrationItem.DummyColumn == null) && calibrationItem.TunableCalItem.KeyColumn.CanBeModified())
                    {
                        if ((fileItem.KeyColumn.Units != null) || (calibrationItem.TunableCalItem.KeyColumn.Units != null))
                        {
                            //test the unit abbreviations first
                            if (fileItem.KeyColumn.Units?.CurrentUnit.IsEquivalent(calibrationItem.TunableCalItem.KeyColumn.Units?.CurrentUnit) == false)
                            {
                                //Check that the calFile item unit is convertible to th currently selected unit for the calibrationItem
                                if ((fileItem.KeyColumn.Units?.ConvertibleOptions?.Contains(calibrationItem.TunableCalItem.KeyColumn.Units?.CurrentUnit)) != true)
                                {
                                    return false;
                                }
                            }
                        }
                        canContinue = true;
                    }
                }
            }
            return canContinue;
        }

        /// <summary>
        /// Requires a Map with the same row and column count as the view model's grid.
        /// Modifiability is not checked here; SetUnitCompatibility checks it before any write.
        /// </summary>
        private bool ValidateCanApplyChange(MapTuneItemViewModel calibrationItem)
        {
            var canContinue = false;
            if (TuneItem is Map)
            {
                var fileItem = (Map)TuneItem;
                if ((fileItem.RowCount == calibrationItem.Values.Rows.Count) && (fileItem.ColumnCount == calibrationItem.Values.Columns.Count))
                {
                    if ((TuneItem.Units != null) || (calibrationItem.TunableCalItem.Units != null))
                    {
                        //test the unit abbreviations first
                        if (TuneItem.Units?.CurrentUnit.IsEquivalent(calibrationItem.TunableCalItem.Units?.CurrentUnit) == false)
                        {
                            //Check that the calFile item unit is convertible to th currently selected unit for the calibrationItem
                            if ((TuneItem.Units?.ConvertibleOptions?.Contains(calibrationItem.TunableCalItem.Units?.CurrentUnit)) != true)
                            {
                                return false;
                            }
                        }
                    }
                    canContinue = true;
                }
            }
            return canContinue;
        }

        /// <summary>
        /// Returns false for a target that cannot be modified. If either side lacks a current unit,
        /// it returns true without converting anything. Units count as different when the
        /// measurement system or the abbreviation differs; they are converted when the target's
        /// unit is among the file's ConvertibleOptions, and the method returns false otherwise.
        /// </summary>
        private bool SetUnitCompatibility(ICalibrationItem pCalibrationItem)
        {
            if (!pCalibrationItem.CanBeModified())
            {
                return false;
            }
            bool retValue = true;
            //check unit compatibility
            if (TuneItem.Units?.CurrentUnit != null)
            {
                //test the unit abbreviations first
                if (pCalibrationItem.Units?.CurrentUnit != null)
                {
                    if ((TuneItem.Units.CurrentUnit.MeasurementSystem != pCalibrationItem.Units.CurrentUnit.MeasurementSystem) ||
                        (TuneItem.Units.CurrentUnit.UnitAbbreviation != pCalibrationItem.Units.CurrentUnit.UnitAbbreviation))
                    {
                        //Check that the calFile item unit is convertible to th currently selected unit for the calibrationItem
                        if (TuneItem.Units.ConvertibleOptions?.Exists(x => (x.MeasurementSystem == pCalibrationItem.Units.CurrentUnit.MeasurementSystem) && (x.UnitAbbreviation == pCalibrationItem.Units.CurrentUnit.UnitAbbreviation)) == true)
                        {
                            // Both items are converted so that their difference and ratio are
                            // taken in the target's unit; the conversion stays on the held items
                            // after the call.
                            TuneItem.ConvertUnits(pCalibrationItem.Units.CurrentUnit);
                            FixedItem.ConvertUnits(pCalibrationItem.Units.CurrentUnit);
                        }
                        else
                        {
                            retValue = false;
                        }
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// The same rules as the item overload, applied to one column of the target and the
        /// matching columns of the file and reference items.
        /// </summary>
        private bool SetUnitCompatibility(IColumn pCalibrationItemColumn, IColumn pCalFileTuneItemColumn, IColumn pCalFileFixedItemColumn)
        {
            if (!pCalibrationItemColumn.CanBeModified())
            {
                return false;
            }
            bool retValue = true;
            //check unit compatibility
            if (pCalFileTuneItemColumn.Units?.CurrentUnit != null)
            {
                //test the unit abbreviations first
                if (pCalibrationItemColumn.Units?.CurrentUnit != null)
                {
                    if ((pCalFileTuneItemColumn.Units.CurrentUnit.MeasurementSystem != pCalibrationItemColumn.Units.CurrentUnit.MeasurementSystem) ||
                        (pCalFileTuneItemColumn.Units.CurrentUnit.UnitAbbreviation != pCalibrationItemColumn.Units.CurrentUnit.UnitAbbreviation))
                    {
                        //Check that the calFile item unit is convertible to th currently selected unit for the calibrationItem
                        if (pCalFileTuneItemColumn.Units.ConvertibleOptions?.Exists(x => (x.MeasurementSystem == pCalibrationItemColumn.Units.CurrentUnit.MeasurementSystem) && (x.UnitAbbreviation == pCalibrationItemColumn.Units.CurrentUnit.UnitAbbreviation)) == true)
                        {
                            pCalFileTuneItemColumn.ConvertUnits(pCalibrationItemColumn.Units.CurrentUnit);
                            pCalFileFixedItemColumn.ConvertUnits(pCalibrationItemColumn.Units.CurrentUnit);
                        }
                        else
                        {
                            retValue = false;
                        }
                    }
                }
            }
            return retValue;
        }
        #endregion

        #region Serialization Logic

        /// <summary>
        /// Key names must match those read by the deserialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CalItemId", CalItemId);
            info.AddValue("SaveType", SaveType);
            info.AddValue("TuneItem", TuneItem);
            info.AddValue("FixedItem", FixedItem);
            info.AddValue("ForceLoadAsSaveType", ForceLoadAsSaveType);
        }

        #endregion      
    }
}
