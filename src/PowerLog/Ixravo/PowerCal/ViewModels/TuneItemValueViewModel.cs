using Calibrations.Exceptions;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;
using Ixravo.Math.Types;
using SciChart.Core.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Calibrations;

namespace Ixravo.PowerCal.ViewModels
{
	/// <summary>
	/// Represents a tunable item which encapsulates a METADATA object, and logic for interacting with this tunable item and formatting/converting data for display.
	/// </summary>
	public abstract class TuneItemValueViewModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
	{
		private readonly ITuneItemValueInfo TuneValueData;

		private readonly ITuneItemValueInfo FixedValueData;

		private bool? _HasTunedConversionErrors;

		private bool? _HasFixedConversionErrors;

		private bool _IsValueBeingRestoredToFixed;

		private double _lastCurrentValueStateField;

		private double _LastSavedValue;

		private CalibrationDisplayMode _DisplayMode;

		private bool _disposed;

		public TuneItemMetaData TuneMetaData => TuneValueData.MetaData;

		public TuneItemMetaData FixedMetaData => FixedValueData.MetaData;

		public long TuneAddress => TuneValueData.Address;

		public long FixedAddress => FixedValueData.Address;

		public byte[] RawFixedValue => GetRawFixedValue(FixedValue);

		public byte[] RawTunedValue => GetRawTuneValue(CurrentValue);

		public bool HasTunedConversionErrors
		{
			get
			{
				if (!_HasTunedConversionErrors.HasValue)
				{
					CheckTunedValueConversionErrors();
				}
				return _HasTunedConversionErrors.Value;
			}
			internal set
			{
				_HasTunedConversionErrors = value;
			}
		}

		public bool HasFixedConversionErrors
		{
			get
			{
				if (!_HasFixedConversionErrors.HasValue)
				{
					CheckFixedValueConversionErrors();
				}
				return _HasFixedConversionErrors.Value;
			}
			internal set
			{
				if (value != _HasFixedConversionErrors)
				{
					_HasFixedConversionErrors = value;
					OnPropertyChanged("HasFixedConversionErrors");
				}
			}
		}

		public double DisplayValue => DisplayMode switch
		{
			CalibrationDisplayMode.Fixed => FixedValue,
			CalibrationDisplayMode.Diff => DiffValue,
			CalibrationDisplayMode.PercentageChanged => PercentageChangedValue,
			_ => CurrentValue,
		};

		public string DisplayValueFormattedString
		{
			get
			{
				return DisplayValue.ToString(DisplayFormat);
			}
			set
			{
				if (double.TryParse(value, out var result))
				{
					CurrentValue = result;
				}
			}
		}

		public double CurrentValue
		{
			get
			{
				return TuneValueData.Value;
			}
			set
			{
				if (_lastCurrentValueStateField != value)
				{
					_lastCurrentValueStateField = UpdateCurrentValue(value);
					TuneValueData.SetValue(_lastCurrentValueStateField);
				}
			}
		}

		public double LastSavedValue
		{
			get
			{
				return _LastSavedValue;
			}
			set
			{
				if(value != _LastSavedValue)
				{
					_LastSavedValue = value;
					OnPropertyChanged("LastSavedValue");
				}
				
			}
		}

		public double FixedValue
		{
			get
			{
				return FixedValueData.Value;
			}
			set
			{
				if (FixedValueData.Value != value)
				{
					FixedValueData.SetValue(value);
				}
			}
		}

		public double DiffValue => CurrentValue - FixedValue;

		public double PercentageChangedValue => CalculatePercentageChange();

		public bool IsDirty => LastSavedValue != CurrentValue;

		public bool IsModified => FixedValue != CurrentValue;

		public string DisplayFormat => DisplayMode switch
		{
			CalibrationDisplayMode.Fixed => FixedMetaData?.DisplayFormat, 
			CalibrationDisplayMode.Tune => TuneMetaData?.DisplayFormat,
			_ => TuneMetaData?.DisplayFormat,
		};

		public IBaseTuneItemViewModel Parent { get; protected set; }

		public CalibrationDisplayMode DisplayMode
		{
			get
			{
				return _DisplayMode;
			}
			set
			{
				_DisplayMode = value;
				OnPropertyChanged("DisplayMode");
				OnPropertyChanged("DisplayValueFormattedString");
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected TuneItemValueViewModel(ITuneItemValueInfo tuneItem, ITuneItemValueInfo fixedItem)
		{
			FixedValueData = fixedItem;
			TuneValueData = tuneItem;
			_LastSavedValue = tuneItem.Value;
			_IsValueBeingRestoredToFixed = false;
			FixedValueData.ValueInfoChanged += FixedValueData_ValueInfoChanged;
			TuneValueData.ValueInfoChanged += TuneValueData_ValueInfoChanged;
			_lastCurrentValueStateField = TuneValueData.Value;
		}

		private void TuneValueData_ValueInfoChanged(object sender, System.EventArgs e)
		{
			_lastCurrentValueStateField = TuneValueData.Value;
			RefreshTune();
		}

		private void FixedValueData_ValueInfoChanged(object sender, System.EventArgs e)
		{
			RefreshFixed();
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		public override string ToString()
		{
			return DisplayValueFormattedString;
		}

		private void CheckFixedValueConversionErrors()
		{
			try
			{
				if (!FixedValue.IsNaN())
				{
					GetRawFixedValue(FixedValue);
					HasFixedConversionErrors = false;
				}
				else
				{
					HasFixedConversionErrors = true;
				}
			}
			catch (Exception)
			{
				HasFixedConversionErrors = true;
			}
		}

		private void CheckTunedValueConversionErrors()
		{
			try
			{
				if (!CurrentValue.IsNaN())
				{
					GetRawTuneValue(CurrentValue);
					HasTunedConversionErrors = false;
				}
				else
				{
					HasTunedConversionErrors = true;
				}
			}
			catch (Exception)
			{
				HasTunedConversionErrors = true;
			}
		}

		protected virtual double UpdateCurrentValue(double value)
		{
			double result = double.NaN;
			if (!_IsValueBeingRestoredToFixed)
			{
				if (value < TuneMetaData.MinimumValue)
				{
					value = TuneMetaData.MinimumValue;
				}
				else if (value > TuneMetaData.MaximumValue)
				{
					value = TuneMetaData.MaximumValue;
				}
			}
			try
			{
				result = TuneMetaData.Conversion.ToRaw(TuneMetaData.DataType, value);
				result = TuneMetaData.Conversion.ToPhysical(result);
			}
			catch (UnsupportedConversionException)
			{
				try
				{
					result = TuneMetaData.Conversion.ToPhysical(BaseTuneItemViewModel.GetMaxValueForDataType(TuneMetaData.DataType));
				}
				catch (UnsupportedConversionException ex)
				{
					Log.Error(ex, TuneMetaData.Name + " has an invalid inverse or physical formula");
					HasTunedConversionErrors = true;
					result = double.NaN;
				}
			}
			return result;
		}

		public double GetDisplayValue(CalibrationDisplayMode mode)
		{
			return mode switch
			{
				CalibrationDisplayMode.Fixed => FixedValue,
				CalibrationDisplayMode.Diff => DiffValue,
				CalibrationDisplayMode.PercentageChanged => PercentageChangedValue,
				_ => CurrentValue,
			};
		}

		protected virtual byte[] GetRawTuneValue(double pValue)
		{
			return GetRawFileValue(pValue);
		}

		protected virtual byte[] GetRawFixedValue(double pValue)
		{
			return GetRawFileValue(pValue, isGetFixed: true);
		}

		protected virtual byte[] GetRawFileValue(double value, bool isGetFixed = false)
		{
			TuneItemMetaData tuneItemMetaData = isGetFixed ? FixedMetaData : TuneMetaData;
			double rawValue = tuneItemMetaData.Conversion.ToRaw(tuneItemMetaData.DataType, value);
			byte[] bytes = new byte[Marshal.SizeOf(tuneItemMetaData.DataType)];
			NumericTypeConversion.GetBytesAsType(rawValue, tuneItemMetaData.DataType).CopyTo(bytes, 0);
			return bytes;
		}

		public double CalculatePercentageChange()
		{
			double difference = CurrentValue - FixedValue;
			if (FixedValue != 0.0)
			{
				return difference / FixedValue * 100.0;
			}
			return 0.0;
		}

		public void RefreshTune()
		{
			OnPropertyChanged("CurrentValue");
			OnPropertyChanged("DisplayValue");
			OnPropertyChanged("DisplayValueFormattedString");
			OnPropertyChanged("IsDirty");
			OnPropertyChanged("IsModified");
			OnPropertyChanged("RawTunedValue");
			OnPropertyChanged("DiffValue");
		}

		private void RefreshFixed()
		{
			CheckFixedValueConversionErrors();
			OnPropertyChanged("FixedValue");
			OnPropertyChanged("IsModified");
			OnPropertyChanged("DisplayValue");
			OnPropertyChanged("DisplayValueFormattedString");
			OnPropertyChanged("DiffValue");
		}

		/// <summary>
		/// Restore the current tuned calibration value back to prior fixed imported value.
		/// </summary>
		/// <param name="fixedValue">Fixed value to reference when restoring.</param>
		public void RestoreToFixedValue(double fixedValue)
		{
			_IsValueBeingRestoredToFixed = true;
			CurrentValue = fixedValue;
			_IsValueBeingRestoredToFixed = false;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					PropertyChanged = null;
					FixedValueData.ValueInfoChanged -= FixedValueData_ValueInfoChanged;
					TuneValueData.ValueInfoChanged -= TuneValueData_ValueInfoChanged;
				}
			}
			_disposed = true;
		}
	}
}
