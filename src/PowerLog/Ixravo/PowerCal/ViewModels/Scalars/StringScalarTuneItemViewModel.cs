/*
 * Presents one text calibration scalar for editing alongside its fixed reference value. Every
 * assignment to Value passes through ValidateNewValue, which enforces the item's length limits,
 * valid-string list and allowed characters, and falls back to the current value when the input is
 * rejected. A real change then records an undo/redo pair, is stored, and triggers
 * ScanForDifferences and the tune-changed event. Drop-down option lists are built only for
 * drop-down editors, and raw file bytes are the ASCII encoding of the text.
 */
namespace Ixravo.PowerCal.ViewModels.Scalars
{
    using Calibrations.Interfaces;
    using Calibrations.Exceptions;
    using System.Text;
    using Calibrations.CalibrationItems;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System;
    using ViewModels.TuneItemDataModels;
    using Ixravo.PowerCal.ViewModels.Enums;
    using Ixravo.UI.Utils;
    using Microsoft.Toolkit.Mvvm.Input;
    using System.Windows.Input;
    public class StringScalarTuneItemViewModel : BaseScalarTuneItemViewModel
    {
        /// <summary>
        /// Baseline for IsDirty, where null disables dirty tracking. The empty string set by the
        /// protected constructor makes any non-empty tuned value read as dirty.
        /// </summary>
        private string LastSavedValue;

        /// <summary>
        /// Raised and lowered around the restore command's assignment.
        /// </summary>
        private bool IsValueBeingRestoredToFixed;

        public new StringScalarData Data
        {
            get => base.Data as StringScalarData;
            protected set
            {
                base.Data = value;
            }
        }

        public string Value
        {
            get => Data.Value.TuneValue; 
            set
            {
                _ = this.TunableCalItem;

                //Validate Value. Make length less than max char and make sure its in set string
                string correctValue = ValidateNewValue(value);

                // Validation runs before this check, so input rejected back to the current value
                // records no undo entry.
                if (WatchForChanges == true && Data.Value.TuneValue != correctValue)
                {
                    string ldOldValue = Data.Value.TuneValue;
                    // Undo and redo write Data.Value.TuneValue directly. They skip validation and
                    // the tune-changed event and do their own notifications and rescan.
                    Action undoAction = () =>
                    {
                        this.WatchForChanges = false;
                        this.Data.Value.TuneValue = ldOldValue;
                        this.NotifyPropertyChanged(nameof(Value));
                        this.NotifyPropertyChanged(nameof(RawTunedValue));
                        this.ScanForDifferences();
                        this.WatchForChanges = true;
                    };
                    Action redoAction = () =>
                    {
                        this.WatchForChanges = false;
                        this.Data.Value.TuneValue = correctValue;
                        this.NotifyPropertyChanged(nameof(Value));
                        this.NotifyPropertyChanged(nameof(RawTunedValue));
                        this.ScanForDifferences();
                        this.WatchForChanges = true;
                    };
                    this.UpdateUndoManager(new CalUndoableAction(redoAction, undoAction, this.TunableCalItem.Name));
                }

                // Stored whether or not an undo entry was recorded.
                this.Data.Value.TuneValue = correctValue;

                this.NotifyPropertyChanged(nameof(Value));
                // Rescans and raises the tune-changed event only after the new text is stored.
                this.TunableValueChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Value)));
                this.NotifyPropertyChanged(nameof(this.RawTunedValue));
            }
        }

        public string FixedValue
        {
            get => Data.Value.FixedValue;
        }

        private ICommand _UndoCommand;
        public ICommand UndoCommand
        {
            get => _UndoCommand;
            private set
            {
                _UndoCommand = value;
            }
        }

        private ICommand _RedoCommand;
        public ICommand RedoCommand
        {
            get => _RedoCommand;
            private set
            {
                _RedoCommand = value;
            }
        }

        public byte[] RawTunedValue
        {
            // The tuned text's bytes as written to the file, using the same encoding as
            // GetRawFileValue.
            get => GetRawFileValue((StringScalar)this.TunableCalItem);
        }

        public byte[] RawFixedValue
        {
            get => GetRawFileValue((StringScalar)this.FixedCalItem);
        }

        public ObservableCollection<StringDropDownData> DropDownDataOptions
        {
            get;
            set;
        }

        public ObservableCollection<StringDropDownData> FixedDropDownDataOptions
        {
            get;
            set;
        }

        /// <summary>
        /// Any display mode other than Fixed gets the tuned option list.
        /// </summary>
        public ObservableCollection<StringDropDownData> DisplayDropDownDataOptions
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

        public override void SetValue(object value)
        {
            if (value is string textValue)
            {
                this.Value = textValue;
            }
        }

        public override object GetValue()
        {
            return this.Value;
        }

        /// <summary>
        /// Encoding.ASCII replaces characters outside the ASCII range with '?'.
        /// </summary>
        private Byte[] GetRawFileValue(StringScalar stringScalarItem)
        {
            return Encoding.ASCII.GetBytes(stringScalarItem.Value);
        }

        /// <summary>
        /// LastSavedValue starts as empty text rather than null, so dirty tracking stays active.
        /// </summary>
        protected StringScalarTuneItemViewModel()
        {
            this.LastSavedValue = string.Empty;
            this._UndoCommand = new RelayCommand(() => { UndoManager.GlobalUndoManager.Undo(this); });
            this._RedoCommand = new RelayCommand(() => { UndoManager.GlobalUndoManager.Redo(this); });
        }

        public StringScalarTuneItemViewModel(StringScalarData data) : base(data)
        {
            // The loaded text is the first save point, so a freshly opened tune shows as clean.
            this.LastSavedValue = data.TuneItem.Value;
            this.IsBeingModified = false;
            this._UndoCommand = new RelayCommand(() => { UndoManager.GlobalUndoManager.Undo(this); });
            this._RedoCommand = new RelayCommand(() => { UndoManager.GlobalUndoManager.Redo(this); });

            // Load must run before the scan so the option lists exist when the first state is
            // computed.
            this.Load();
            this.ScanForDifferences();
        }

        private void Load()
        {
            // Only drop-down editors get option lists. For other editor types both lists stay
            // null, and so does DisplayDropDownDataOptions.
            if (this.Data.TuneItem.EditorType == Scalar.ScalarEditorType.DropDown)
            {
                List<StringDropDownData> tuneDDList = new List<StringDropDownData>();
                // Each option text serves as both the stored value and the label.
                foreach (var strng in this.Data.Value.TuneValueInfo.DisplayValueOptions )
                {
                    tuneDDList.Add(new StringDropDownData()
                    {
                        Value = strng,
                        Description = strng
                    });
                }
                this.DropDownDataOptions = new ObservableCollection<StringDropDownData>(tuneDDList);
                // The ObservableCollection constructor copies the list, so reusing tuneDDList for
                // the fixed options leaves the tuned collection intact.
                tuneDDList.Clear();
                // Only the fixed options list is null-checked here, so FixedValueInfo itself must
                // be present.
                if (this.Data.Value.FixedValueInfo.DisplayValueOptions is not null)
                {
                    foreach (string value in this.Data.Value.FixedValueInfo.DisplayValueOptions)
                    {
                        tuneDDList.Add(new StringDropDownData()
                        {
                            Value = value,
                            Description = value
                        });
                    }
                }                
                this.FixedDropDownDataOptions = new ObservableCollection<StringDropDownData>(tuneDDList);
            }
        }

        private void TunableValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.ScanForDifferences();
            this.FireTuneValueChanged(this, e);
        }

        #region Tuning Methods

        public override void ScanForDifferences()
        {
            StringScalar fixedScalar = (StringScalar)this.FixedCalItem;

            StringScalar   tunedScalar = (StringScalar)this.TunableCalItem;

            // Uses ordinal string equality. A missing item on one side counts as changed while the
            // other side has a value.
            this.IsChangedFromFixed = fixedScalar?.Value != tunedScalar?.Value;

            if (this.LastSavedValue != null)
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
        /// Rebases IsDirty on the current text without rescanning, so IsChangedFromFixed is left as
        /// it was.
        /// </summary>
        public override void SetSavePoint()
        {
            this.LastSavedValue = this.Data.Value.TuneValue;
            this.IsDirty = false;
        }

        /// <summary>
        /// Accepts the new fixed item only if it is non-null and has the same runtime type as the
        /// tunable item, and makes no conversion check for text. Any failure yields an Unusable
        /// exception and invalidates the fixed data.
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
                            this.Data.UpdateFixedScalarItem((StringScalar)pNewFixedCalItem);
                        }

                        NotifyPropertyChanged(nameof(this.FixedValue));
                        NotifyPropertyChanged(nameof(this.HasFixedCalItemErrors));

                        success = true;
                    }
                    catch (Exception ex) 
                    { 
                        // Thankfully, setting the new calibration item does very little computation unless this is
                        // a multi-dimensional item so getting here is not as bad a problem as it might seem.
                        Serilog.Log.Error(ex, $"Scalar {this.FixedCalItem?.Name} contains errors.");
                        errorMessage = "There was an error loading fixed scalar.";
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

            if (success == false && !string.IsNullOrEmpty(errorMessage))
            {
                error = new CalibrationItemException(this.TunableCalItem.Name, CalibrationItemException.ErrorType.Unusable);
                error.AddInternalMessage(errorMessage);

                this.InvalidateFixedCalItem();
            }

            return success;
        }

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
        /// Routes the fixed text through the Value setter, so it is validated and undoable. If the
        /// fixed text fails validation, the tuned value stays as it was. Enabled only with a loaded
        /// fixed item that differs from the tuned text.
        /// </summary>
        protected override void SetupRestoreFixedValuesCommand()
        {
            CalibrationCommands.RestoreFixedValuesCommand = new RelayCommand<bool>
            (
                _ =>
                {
                    this.IsValueBeingRestoredToFixed = this.IsBeingModified = true;

                    this.Value = this.FixedValue;

                    this.IsValueBeingRestoredToFixed = this.IsBeingModified = false;
                },
                _ => !(this.HasFixedCalItemErrors) && this.IsChangedFromFixed
            );
        }

        /// <summary>
        /// Example: with MaximumLength 4, "ABCDEF" is cut to "ABCD" and then checked. Input shorter
        /// than MinimumLength, or text outside the valid set or with a disallowed character, is
        /// replaced by the current tuned value.
        /// </summary>
        protected string ValidateNewValue(string newValue)
        {
            // newValue must be non-null and TunableCalItem must be a StringScalar, since both are
            // dereferenced without checks.
            StringScalar stringScalar = this.TunableCalItem as StringScalar;
            string correctValue = newValue;
            // Holds the current tuned value, not the LastSavedValue field, so rejected input
            // leaves Value unchanged.
            string lastSavedValue = this.Value;

            if (newValue.Length < stringScalar.MinimumLength) 
            {
                correctValue = lastSavedValue;
            }
            else if (newValue.Length > stringScalar.MaximumLength)
            {
                correctValue = correctValue.Substring(0, (int)stringScalar.MaximumLength);
            }

            if (!stringScalar.StringMatchesValidStrings(correctValue) || 
                !stringScalar.AllCharactersAreAllowed(correctValue) )
            {
                correctValue = lastSavedValue;
            }

            return correctValue;
        }

        protected override void SetDataDisplay(CalibrationDisplayMode displayMode)
        {
            return;
        }

        //
        // Summary:
        //     Called to set up the RelayCommand for the AddCommand.
        protected override void SetupAddCommand()
        {return;}
        //
        // Summary:
        //     Called to set up the RelayCommand for the AddPercentageCommand.
        protected override void SetupAddPercentageCommand()
        {return;}
        //
        // Summary:
        //     Called to setu up the RelayCommand for the CopyCommand.
        protected override void SetupCopyCommand()
        {return;}
        //
        // Summary:
        //     Called to set up the RelayCommand for the decrement command.
        protected override void SetUpDecrementCommand()
        {return;}
        //
        // Summary:
        //     Called to set up the RelayCommand for the DivideCommand.
        protected override void SetupDivideCommand()
        {return;}
        //
        // Summary:
        //     Called to set up the RelayCommand for the IncrementCommand.
        protected override void SetUpIncrementCommand()
        {return;}
        //
        // Summary:
        //     Called to set up the RelayCommand for the MultiplyCommand.
        protected override void SetupMultiplyCommand()
        {return;}

        //
        // Summary:
        //     Called to set up the SetValue command.
        protected override void SetupSetValueCommand()
        {return;}
        //
        // Summary:
        //     Called to set up the RelayCommand for the SubtractCommand.
        protected override void SetupSubtractCommand()
        {return;}
        //
        // Summary:
        //     Called to set up the RelayCommand for the SubtractPercentageCommand.
        protected override void SetupSubtractPercentageCommand()
        {return;}
        #endregion Tuning Methods
    }
}
