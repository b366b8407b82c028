/*
 * Presents one numeric calibration scalar for editing and pairs its tuned value with the value
 * from a fixed reference calibration. Every edit goes through the Value setter, whether it is
 * typed, stepped or made by a command. The setter clamps to the item's limits, rounds through the
 * raw conversion, records an undo/redo pair and stores the result. It then reruns
 * ScanForDifferences, which refreshes IsChangedFromFixed and refreshes IsDirty against
 * LastSavedValue. The public constructor loads the drop-down option lists and runs a first scan,
 * and SetSavePoint later moves the dirty baseline.
 */
namespace Ixravo.PowerCal.ViewModels.Scalars
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Ixravo.Math.Types;
    using PowerCal.ViewModels.Enums;
    using Serilog;
    using Ixravo.UI.Utils;
    using Calibrations.Exceptions;
    using Calibrations.CalibrationItems;
    using UnitConversion.Interfaces;
    using Calibrations.Interfaces;
    using ViewModels.TuneItemDataModels;
    using System.Runtime.InteropServices;
    using Microsoft.Toolkit.Mvvm.Input;

    /// <summary>
    /// An ITuneItemViewModel implementation for a <see cref="Calibrations.CalibrationItems.Scalar"/>.
    /// The purpose of this implementation is to act as a ViewModel for an independent scalar and as
    /// a child of a Structure TuneItemViewModel.
    /// </summary>
    public class ScalarTuneItemViewModel : BaseScalarTuneItemViewModel
    {
        /// <summary>
        /// Used to store the last saved value when a tune was opened.
        /// 
        /// Originally, we had to roundtrip everything to the Fixed Cal for comparison on the next
        /// save but that wasn't working properly. We need the last saved values to determine if we've changed since the last save,
        /// but we also need to know what the actual changes were (i.e. our fixed start point) to determine
        /// the highlight color.
        /// 
        /// What this matters most since ECM36+ table data will no longer be rounded to the Min Increment. This matters in Structures like
        /// Shift Model Tables where we don't want to highlight them if we've simply loaded a tune but the rounding of the fixed file is
        /// happening on the way in.
        /// </summary>
        private double LastSavedValue;

        /// <summary>
        /// Set only while the restore-fixed command runs. CalculateScalarValue reads it to skip
        /// clamping, so a fixed value outside MinValue/MaxValue can still be restored.
        /// </summary>
        private bool IsValueBeingRestoredToFixed;

        /// <summary>
        /// The tuned value's bytes as stored in the file, recomputed on each read from the item's
        /// current physical value. The Value setter raises a change notice for it after each edit.
        /// </summary>
        public byte[] RawTunedValue
        {
            get => GetRawFileValue((Scalar)this.TunableCalItem);
        }

        /// <summary>
        /// The fixed value's bytes, built the same way as RawTunedValue. FixedCalItem must hold a
        /// Scalar when this is read.
        /// </summary>
        public byte[] RawFixedValue
        {
            get => GetRawFileValue((Scalar)this.FixedCalItem);
        }

        /// <summary>
        /// Always an empty string for this scalar view model.
        /// </summary>
        public string Group
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Leaves LastSavedValue as NaN, which ScanForDifferences treats as no save point. An
        /// instance built this way never reports dirty until SetSavePoint runs.
        /// </summary>
        protected ScalarTuneItemViewModel()
        {
            this.LastSavedValue = double.NaN;
            this.undoCommand = new RelayCommand(() => { UndoManager.GlobalUndoManager.Undo(this); });
            this.redoCommand = new RelayCommand(() => { UndoManager.GlobalUndoManager.Redo(this); });
        }

        public ScalarTuneItemViewModel(ScalarData data) : base(data)
        {
            // The item's value at load time is the first save point. A freshly loaded tune
            // therefore shows as clean even where it differs from the fixed file.
            this.LastSavedValue = data.TuneItem.Value;
            this.IsBeingModified = false;
            this.undoCommand = new RelayCommand(() => { UndoManager.GlobalUndoManager.Undo(this); });
            this.redoCommand = new RelayCommand(() => { UndoManager.GlobalUndoManager.Redo(this); });

            // Load must run before the scan so the drop-down lists exist. The scan then sets the
            // starting IsChangedFromFixed and IsDirty.
            this.Load();
            this.ScanForDifferences();
        }

        #region Scalar Properties

        public ObservableCollection<DropDownData> DropDownDataOptions
        {
            get;
            set;
        }

        public ObservableCollection<DropDownData> FixedDropDownDataOptions
        {
            get;
            set;
        }

        public new ScalarData Data
        {
            get => base.Data as ScalarData;
            protected set
            {
                base.Data = value;
            }
        }

        /// <summary>
        /// Any display mode other than Fixed gets the tuned option list.
        /// </summary>
        public ObservableCollection<DropDownData> DisplayDropDownDataOptions
        {
            get
            {
                if (this.CurrentDisplayMode == CalibrationDisplayMode.Fixed)
                {
                    return this.FixedDropDownDataOptions;
                }
                else
                {
                    return this.DropDownDataOptions;
                }
            }
        }

        public double Value
        {
            get => Data.Value.TuneValue;
            set
            {
                _ = this.TunableCalItem;
                // Prevents feedback value loops
                if (this.WatchForChanges == true && Data.Value.TuneValue != value)
                {
                    // Clamping and rounding happen only on this watched path. When WatchForChanges
                    // is false, as during undo/redo, or the value equals the current one, the
                    // value is stored as given.
                    double ldOldValue = Data.Value.TuneValue;
                    // value is reassigned before the lambdas are created, and both lambdas capture
                    // the variable, so redo reapplies the corrected value and not the raw input.
                    // Example: with MaxValue 100, entering 120 stores 100, and redo also restores
                    // 100.
                    value = this.CalculateScalarValue(value);
                    Action undoAction = () =>
                    {
                        // WatchForChanges is turned off so the nested Value assignment neither
                        // clamps nor records another undo entry. It is turned back on afterwards.
                        this.WatchForChanges = false;
                        this.Value = ldOldValue;
                        this.NotifyPropertyChanged(nameof(Value));
                        this.NotifyPropertyChanged(nameof(RawTunedValue));
                        this.ScanForDifferences();
                        this.WatchForChanges = true;
                    };
                    Action redoAction = () =>
                    {
                        this.WatchForChanges = false;
                        this.Value = value;
                        this.NotifyPropertyChanged(nameof(Value));
                        this.NotifyPropertyChanged(nameof(RawTunedValue));
                        this.ScanForDifferences();
                        this.WatchForChanges = true;
                    };
                    this.UpdateUndoManager(new CalUndoableAction(redoAction, undoAction, this.TunableCalItem.Name));
                }

                // Stored whether or not an undo entry was recorded.
                Data.Value.TuneValue = value;

                // For on/off scalars, exactly 1.0 shows dependent items and exactly 0.0 hides
                // them. Any other value leaves their visibility as it was.
                if (Data.TuneItem.EditorType == Scalar.ScalarEditorType.OnOff)
                {
                    if (value == 1.0)
                    {
                        this.Data.TuneItem.UpdateDependentCalItemVisibility(true);
                    }
                    else if (value == 0.0)
                    {
                        this.Data.TuneItem.UpdateDependentCalItemVisibility(false);
                    }
                }

                this.NotifyPropertyChanged(nameof(Value));
                // Rescans and raises the tune-changed event only after the new value is stored, so
                // listeners see IsDirty and IsChangedFromFixed already updated.
                this.TunableValueChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Value)));
                this.NotifyPropertyChanged(nameof(this.RawTunedValue));
            }
        }

        public double FixedValue
        {
            get => Data.Value.FixedValue;
        }

        public override bool HasFixedCalItemErrors 
        { 
            // True exactly when no fixed item is loaded.
            get => this.FixedCalItem == null;
        }

        ICommand undoCommand;
        public ICommand UndoCommand
        {
            get => undoCommand;
            private set
            {
                undoCommand = value;
            }
        }

        ICommand redoCommand;
        public ICommand RedoCommand
        {
            get => redoCommand;
            private set
            {
                redoCommand = value;
            }
        }
        #endregion Scalar Properties

        #region Conversion Validity Properties

        protected bool? _HasTunedConversionErrors;
        /// <summary>
        /// Computed lazily: null means not yet checked, so the first read runs
        /// CheckTunedConversionErrors, which sets the flag to true or false.
        /// </summary>
        public override bool HasTunedConversionErrors
        {
            get
            {
                if (_HasTunedConversionErrors == null)
                {
                    this.CheckTunedConversionErrors();
                }

                return _HasTunedConversionErrors.Value;
            }
            protected set
            {
                _HasTunedConversionErrors = value;
            }
        }

        // Does our fixed scalar have issues when converted from Physical to Raw Values?
        protected bool? _HasFixedConversionErrors;
        /// <summary>
        /// Same lazy scheme as the tuned flag, using CheckFixedConversionErrors.
        /// </summary>
        public override bool HasFixedConversionErrors
        {
            get
            {
                if (_HasFixedConversionErrors == null)
                {
                    this.CheckFixedConversionErrors();
                }

                return _HasFixedConversionErrors.Value;
            }
            protected set
            {
                _HasFixedConversionErrors = value;
            }
        }
        #endregion Conversion Validity Properties

        /// <summary>
        /// Arguments that are not doubles are ignored. Doubles go through the Value setter with all
        /// its clamping and undo handling.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value is double val)
            {
                this.Value = val;
            }
        }

        public override object GetValue()
        {
            return this.Value;
        }

        protected override void SetUpTuningCommands()
        {
            base.SetUpTuningCommands();
        }

        /// <summary>
        /// Clamps the value, then snaps it to what the item's raw data type can hold by converting
        /// to raw and back to physical.
        /// </summary>
        private double CalculateScalarValue(double value)
        {
            double correctedValue = value;

            // Bound out tune value to item limits
            if (!this.IsValueBeingRestoredToFixed)
            {
                if (correctedValue > this.TunableCalItem.MaxValue)
                {
                    correctedValue = this.TunableCalItem.MaxValue;
                }
                else if (correctedValue < this.TunableCalItem.MinValue)
                {
                    correctedValue = this.TunableCalItem.MinValue;
                }
            }

            try
            {
                // Round to Scalar Min Increment
                correctedValue = this.TunableCalItem.Conversion.ToRaw(this.TunableCalItem.DataType, correctedValue);
                correctedValue = this.TunableCalItem.Conversion.ToPhysical(correctedValue);
            }
            catch(UnsupportedConversionException)
            {
                // If the value cannot be converted, this falls back to the physical value of the
                // data type's largest raw value. If that also fails, the result is NaN and the
                // tuned conversion error flag is set.
                try
                {
                    correctedValue = this.TunableCalItem.Conversion.ToPhysical(GetMaxValueForDataType(this.TunableCalItem.DataType));
                }
                catch(UnsupportedConversionException ex)
                {
                    Log.Error(ex, $"Error converting {value} in {this.Name}");
                    correctedValue = double.NaN;
                    this.HasTunedConversionErrors = true;
                }
            }

            return correctedValue;
        }

        private void Load()
        {
            // Builds the tuned and fixed drop-down lists from the items' display options and skips
            // entries whose value is NaN.
            List<DropDownData> tuneDDList = new();

            IList<Scalar.ScalarDisplayValue> ddList = this.Data.Value.TuneValueInfo.DisplayValueOptions;
            for (int i = 0; i < ddList.Count; i++)
            {
                if (!double.IsNaN(ddList[i].Value))
                {
                    tuneDDList.Add(new DropDownData()
                    {
                        Value = ddList[i].Value,
                        Description = ddList[i].Label
                    });
                }
            }

            // The ObservableCollection constructor copies the list, so clearing tuneDDList and
            // refilling it for the fixed options does not touch this collection.
            this.DropDownDataOptions = new ObservableCollection<DropDownData>(tuneDDList);

            tuneDDList.Clear();

            // A missing fixed value info leaves the fixed list empty rather than null.
            ddList = this.Data.Value.FixedValueInfo?.DisplayValueOptions;
            if(ddList != null)
            {
                for (int i = 0; i < ddList.Count; i++)
                {
                    if (!double.IsNaN(ddList[i].Value))
                    {
                        tuneDDList.Add(new DropDownData()
                        {
                            Value = ddList[i].Value,
                            Description = ddList[i].Label
                        });
                    }
                }
            }
            
            this.FixedDropDownDataOptions = new ObservableCollection<DropDownData>(tuneDDList);
        }

        /// <summary>
        /// An error is recorded only when GetRawValue throws UnsupportedConversionException. A
        /// TunableCalItem that is not a Scalar counts as error-free, because the null-conditional
        /// call then does nothing.
        /// </summary>
        protected void CheckTunedConversionErrors()
        {
            try
            {
                _ = (this.TunableCalItem as Scalar)?.GetRawValue();

                this._HasTunedConversionErrors = false;
            }
            catch (UnsupportedConversionException ex)
            {
                Log.Error(ex, $"Scalar {this.TunableCalItem.Name} contains errors with inverse formula");

                this.HasTunedConversionErrors = true;
            }
        }

        /// <summary>
        /// A missing fixed item, or one that is not a Scalar, counts as free of conversion errors.
        /// </summary>
        protected void CheckFixedConversionErrors()
        {
            try
            {
                _ = (this.FixedCalItem as Scalar)?.GetRawValue();

                this._HasFixedConversionErrors = false;
            }
            catch (UnsupportedConversionException ex)
            {
                Log.Error(ex, $"Fixed scalar {this.TunableCalItem.Name} contains errors with inverse formula");

                this.HasFixedConversionErrors = true;
            }
        }

        private void TunableValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.ScanForDifferences();
            this.FireTuneValueChanged(this, e);
        }

        #region Tuning Methods

        /// <summary>
        /// Steps through the Value setter, so the result is clamped, rounded and undoable, and
        /// IsBeingModified is raised only around the step. Any IncrementType other than Minor or
        /// Major changes nothing.
        /// </summary>
        public void Increment(IncrementType incrementType)
        {
            this.IsBeingModified = true;

            switch (incrementType)
            {
                case IncrementType.Minor:
                    this.Value += this.TunableCalItem.MinorAdjustIncrement;
                    break;
                case IncrementType.Major:
                    this.Value += this.TunableCalItem.MajorAdjustIncrement;
                    break;
            }

            this.IsBeingModified = false;
        }

        /// <summary>
        /// Mirror of Increment: subtracts the item's minor or major adjust increment through the
        /// same setter.
        /// </summary>
        public void Decrement(IncrementType incrementType)
        {
            this.IsBeingModified = true;

            switch (incrementType)
            {
                case IncrementType.Minor:
                    this.Value -= this.TunableCalItem.MinorAdjustIncrement;
                    break;
                case IncrementType.Major:
                    this.Value -= this.TunableCalItem.MajorAdjustIncrement;
                    break;
            }

            this.IsBeingModified = false;
        }


        /// <summary>
        /// IsChangedFromFixed compares the two scalars' current values with exact double equality.
        /// A missing item on one side compares as null, so it counts as changed while the other
        /// side exists.
        /// </summary>
        public override void ScanForDifferences()
        {
            Scalar fixedScalar = (Scalar)this.FixedCalItem;

            Scalar tunedScalar = (Scalar)this.TunableCalItem;

            this.IsChangedFromFixed = fixedScalar?.Value != tunedScalar?.Value;

            // NaN marks no save point. NaN never equals any value, so without this check a scalar
            // built by the protected constructor would always read as dirty.
            if (!double.IsNaN(this.LastSavedValue))
            {
                if (tunedScalar?.Value == this.LastSavedValue)
                {
                    this.IsDirty = false;
                }
                else
                {
                    this.IsDirty = true;
                }
            }
            else
            {
                this.IsDirty = false;
            }
        }

        /// <summary>
        /// Takes the current tuned value as the new baseline for IsDirty. It does not rescan, so
        /// IsChangedFromFixed is left as it was.
        /// </summary>
        public override void SetSavePoint()
        {
            this.LastSavedValue = this.Data.Value.TuneValue;
            this.IsDirty = false;
        }

        /// <summary>
        /// A null unit is a no-op. The save point is converted using the units the tunable item
        /// reports at this moment, before the base conversion, so later dirty checks compare like
        /// units.
        /// </summary>
        public override void ConvertUnits(IUnit toUnit)
        {
            if (toUnit == null)
            {
                return;
            }

            this.LastSavedValue = this.TunableCalItem.Units.Convert(toUnit, this.LastSavedValue);

            base.ConvertUnits(toUnit);
        }

        protected override void SetDataDisplay(CalibrationDisplayMode displayMode)
        {
            
        }

        /// <summary>
        /// Accepts the new fixed reference only if it is non-null and has exactly the same runtime
        /// type as the tunable item. Passing the same object again skips the Data update, but
        /// conversion errors are still rechecked and notifications raised.
        /// </summary>
        public override bool UpdateFixedCalItem(ICalibrationItem pNewFixedCalItem, out CalibrationItemException error)
        {
            error = null;
            string errorMessage = string.Empty;
            bool success = false;

            if (pNewFixedCalItem != null)
            {
                if (pNewFixedCalItem.GetType() == this.TunableCalItem?.GetType())
                {
                    try
                    {
                        if (this.Data.FixedItem != pNewFixedCalItem)
                        {
                            this.Data.UpdateFixedScalarItem((Scalar)pNewFixedCalItem);
                        }

                        this.CheckFixedConversionErrors();

                        NotifyPropertyChanged(nameof(this.FixedValue));
                        NotifyPropertyChanged(nameof(this.HasFixedCalItemErrors));

                        success = true;
                    }
                    catch (Exception ex)
                    {
                        // Thankfully, setting the new calibration item does very little computation unless this is
                        // a multi-dimensional item so getting here is not as bad a problem as it might seem.
                        Log.Error(ex, $"Scalar {this.FixedCalItem?.Name} contains errors.");
                        errorMessage = $"There was an error loading fixed scalar.";
                    }
                }
                else
                {
                    errorMessage = $"Fixed Item is not a Scalar.";
                }
            }
            else
            {
                errorMessage = $"Fixed Scalar is missing";
            }

            // Every failure path sets a message, so a false result always comes with an Unusable
            // exception for the caller and invalidated fixed data.
            if (success == false && !string.IsNullOrEmpty(errorMessage))
            {
                error = new CalibrationItemException(this.TunableCalItem.Name, CalibrationItemException.ErrorType.Unusable);
                error.AddInternalMessage(errorMessage);

                this.InvalidateFixedCalItem();
            }

            return success;
        }

        /// <summary>
        /// Clears the fixed data only if some is present, but always re-announces FixedValue and
        /// HasFixedCalItemErrors so bindings refresh.
        /// </summary>
        protected override void InvalidateFixedCalItem()
        {
            if (this.Data.FixedItem != null)
            {
                this.Data.InvalidateFixedData();
            }

            this.NotifyPropertyChanged(nameof(this.FixedValue));
            this.NotifyPropertyChanged(nameof(this.HasFixedCalItemErrors));
        }

        /// <summary>
        /// Converts the physical value to raw for the item's data type and copies its bytes into a
        /// buffer sized by Marshal.SizeOf for that type.
        /// </summary>
        protected virtual Byte[] GetRawFileValue(Scalar pScalarItem)
        {
            double rawVal = pScalarItem.Conversion.ToRaw(pScalarItem.DataType, pScalarItem.Value);
            Byte[] fileBytes = new Byte[Marshal.SizeOf(pScalarItem.DataType)];
            NumericTypeConversion.GetBytesAsType(rawVal, pScalarItem.DataType).CopyTo(fileBytes, 0);
            return fileBytes;
        }
        #endregion Tuning Methods

        #region Command Hooks

        //
        // Summary:
        //     Called to set up the RelayCommand for the increment command.
        protected override void SetUpIncrementCommand()
        {
            // Increment and decrement commands can run only while IsEnabled is true.
            CalibrationCommands.IncrementCommand = new RelayCommand<IncrementType>
            (
                incrementType =>
                {
                    this.Increment(incrementType);
                },
                canExecute => this.IsEnabled
            );
        }

        //
        // Summary:
        //     Called to set up the RelayCommand for the decrement command.
        protected override void SetUpDecrementCommand()
        {
            CalibrationCommands.DecrementCommand = new RelayCommand<IncrementType>
            (
                decrementType =>
                {
                    this.Decrement(decrementType);
                },
                canExectue => this.IsEnabled
            );
        }

        //
        // Summary:
        //     Called to set up the restore fixed command.
        protected override void SetupRestoreFixedValuesCommand()
        {
            // Enabled only when a fixed item is loaded and the tuned value differs from it. The
            // bool argument is ignored.
            CalibrationCommands.RestoreFixedValuesCommand = new RelayCommand<bool>
            (
                restoreFixed =>
                {
                    // Both flags are raised so the setter skips clamping. The fixed value is still
                    // rounded and recorded for undo.
                    this.IsValueBeingRestoredToFixed = this.IsBeingModified = true;

                    this.Value = this.FixedValue;

                    this.IsValueBeingRestoredToFixed = this.IsBeingModified = false;
                },
                canExecute => !(this.HasFixedCalItemErrors) && this.IsChangedFromFixed
            );
        }

        //
        // Summary:
        //     Called to set up the SetValue command.
        protected override void SetupSetValueCommand()
        {
            // The arithmetic commands share one guard: an enabled item, a non-NaN argument and
            // Tune display mode. They are therefore disabled while the fixed value is shown.
            CalibrationCommands.SetValueCommand = new RelayCommand<double>
            (
                newValue =>
                {
                    this.Value = newValue;
                },
                canExecute => this.IsEnabled && !double.IsNaN(canExecute) && this.CurrentDisplayMode == CalibrationDisplayMode.Tune
            );
        }

        //
        // Summary:
        //     Called to set up the RelayCommand for the AddCommand.
        protected override void SetupAddCommand()
        {
            CalibrationCommands.AddCommand = new RelayCommand<double>
            (
                newValue =>
                {
                    this.Value += newValue;
                },
                canExecute => this.IsEnabled && !double.IsNaN(canExecute) && this.CurrentDisplayMode == CalibrationDisplayMode.Tune
            );
        }

        //
        // Summary:
        //     Called to set up the RelayCommand for the SubtractCommand.
        protected override void SetupSubtractCommand()
        {
            CalibrationCommands.SubtractCommand = new RelayCommand<double>
            (
                newValue =>
                {
                    this.Value -= newValue;
                },
                canExecute => this.IsEnabled && !double.IsNaN(canExecute) && this.CurrentDisplayMode == CalibrationDisplayMode.Tune
            );
        }

        //
        // Summary:
        //     Called to set up the RelayCommand for the MultiplyCommand.
        protected override void SetupMultiplyCommand()
        {
            CalibrationCommands.MultiplyCommand = new RelayCommand<double>
            (
                newValue =>
                {
                    this.Value *= newValue;
                },
                canExecute => this.IsEnabled && !double.IsNaN(canExecute) && this.CurrentDisplayMode == CalibrationDisplayMode.Tune
            );
        }

        //
        // Summary:
        //     Called to set up the RelayCommand for the DivideCommand.
        protected override void SetupDivideCommand()
        {
            CalibrationCommands.DivideCommand = new RelayCommand<double>
            (
                newValue =>
                {
                    // An argument of 0 disables this command, so division by zero cannot be issued
                    // through it.
                    this.Value /= newValue;
                },
                canExecute => this.IsEnabled && !double.IsNaN(canExecute) && canExecute != 0.0 && this.CurrentDisplayMode == CalibrationDisplayMode.Tune
            );
        }

        //
        // Summary:
        //     Called to set up the RelayCommand for the AddPercentageCommand.
        protected override void SetupAddPercentageCommand()
        {
            CalibrationCommands.AddPercentCommand = new RelayCommand<double>
            (
                newValue =>
                {
                    // Example: value 50 with argument 10 becomes 50 + 50 × 0.1 = 55 before
                    // clamping and rounding. An argument of 0 disables the command.
                    this.Value += this.Value * (newValue / 100.0);
                },
                canExecute => this.IsEnabled && !double.IsNaN(canExecute) && canExecute != 0.0 && this.CurrentDisplayMode == CalibrationDisplayMode.Tune
            );
        }

        //
        // Summary:
        //     Called to set up the RelayCommand for the SubtractPercentageCommand.
        protected override void SetupSubtractPercentageCommand()
        {
            CalibrationCommands.SubtractPercentCommand = new RelayCommand<double>
            (
                newValue =>
                {
                    // The percentage is taken of the value before the change. Example: value 50
                    // with argument 10 becomes 45.
                    this.Value -= this.Value * (newValue / 100.0);
                },
                canExecute => this.IsEnabled && !double.IsNaN(canExecute) && canExecute != 0.0 && this.CurrentDisplayMode == CalibrationDisplayMode.Tune
            );
        }
        #endregion Command Hooks
    }
}
