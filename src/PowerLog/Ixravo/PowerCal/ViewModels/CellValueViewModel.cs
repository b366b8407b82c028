/*
 * Wraps one calibration cell: a tune value and an optional fixed value, each a notifiable
 * primitive. Value shows one of them, or their difference, or the percentage change, according to
 * CurrentDisplayMode. Writes reach only the tune value, and only in Tune mode when the tune
 * calibration item can be modified; doubles are clamped to the item's range and passed through its
 * raw conversion. A change in either primitive raises the derived properties. IsDirty compares the
 * tune value against a save point taken at construction and by SetSavePoint.
 */
using System;
using System.ComponentModel;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.Utils;
using Ixravo.Utils.Interfaces;

namespace Ixravo.PowerCal.ViewModels
{
 public class CellValueViewModel<T> : ICellValueViewModel, INotifyPropertyChanged where T : IEquatable<T>, IConvertible, IComparable<T>
 {
  public ICalibrationItem TuneCalibrationItemRef { get; }
  public ICalibrationItem FixedCalibrationItemRef { get; }
  public IBaseTuneItemViewModel ParentViewModel { get; }

  private INotifiablePrimitive<T> _tuneValue;
  private INotifiablePrimitive<T> _fixedValue;
  /// <summary>
  /// The tune value as of the last save point; IsDirty compares against it.
  /// </summary>
  private T _lastSavedValue;

  private CalibrationDisplayMode _currentDisplayMode;

  private long _address;

  private bool _bIsSelected;

  /// <summary>
  /// pTuneValue is dereferenced at once and must be non-null, while pFixedValue may be null, which
  /// turns the fixed, diff and percent views into default(T).
  /// </summary>
  public CellValueViewModel( IBaseTuneItemViewModel pParent
   , ICalibrationItem pTunableCalibrationItem
   , ICalibrationItem pFixedCalibrationItem
   , NotifiablePrimitive<T> pTuneValue
   , NotifiablePrimitive<T> pFixedValue
   , long pnAddress = -1
   , CalibrationDisplayMode pCurrentDisplayMode = CalibrationDisplayMode.Tune
   )
  {
   this._tuneValue = pTuneValue;
   this._fixedValue = pFixedValue;
   // Taking the initial value as the save point means a new cell starts clean.
   this._lastSavedValue = this._tuneValue.Value;
   this.TuneCalibrationItemRef = pTunableCalibrationItem;
   this.FixedCalibrationItemRef = pFixedCalibrationItem;
   this.ParentViewModel = pParent;
   this._address = pnAddress;
   this._currentDisplayMode = pCurrentDisplayMode;

   this._tuneValue.ValueChanged += HandleValueChanged;
   if (_fixedValue != null)
   {
    this._fixedValue.ValueChanged += HandleValueChanged;
   }
  }

  public INotifiablePrimitive TuneValue => _tuneValue;
  public INotifiablePrimitive FixedValue => _fixedValue;

  public CalibrationDisplayMode CurrentDisplayMode
  {
   get => _currentDisplayMode;
   set
   {
    if (_currentDisplayMode != value)
    {
     _currentDisplayMode = value;
     NotifyPropertyChanged("CurrentDisplayMode");
     NotifyPropertyChanged("DisplayValue");
     NotifyPropertyChanged("Value");
    }
   }
  }

  public T Value
  {
   get
   {
    T _return = default(T);
    // Diff and PercentageChanged are recomputed on every read; Fixed with no fixed value gives
    // default(T).
    switch ( CurrentDisplayMode )
    {
     case CalibrationDisplayMode.Tune:
     {
      _return = _tuneValue.Value;
     }
      break;

     case CalibrationDisplayMode.Fixed:
     {
      _return = _fixedValue != null ? _fixedValue.Value : default(T);
     }
      break;
     case CalibrationDisplayMode.Diff:
     {
      _return = GetDiffValue();
     }
      break;
     case CalibrationDisplayMode.PercentageChanged:
     {
      _return = GetPercentDiffValue();
     }
      break;
    }
    return _return;
   }
   set
   {
    // Outside Tune mode, or when the item cannot be modified, a differing value only re-raises
    // Value, so a bound editor re-reads the unchanged value.
    if ( ( CurrentDisplayMode == CalibrationDisplayMode.Tune )
      && TuneCalibrationItemRef.CanBeModified() )
    {
     if ( typeof( T ) == typeof( double ) )
     {
      try
      {
       var doubleValue = Convert.ToDouble( value );

       // Clamp example: with MaxValue 100, an input of 120 is stored as 100.
       if ( doubleValue > TuneCalibrationItemRef.MaxValue )
       {
        doubleValue = TuneCalibrationItemRef.MaxValue;
       }else if ( doubleValue < TuneCalibrationItemRef.MinValue )
       {
        doubleValue = TuneCalibrationItemRef.MinValue;
       }

       // A round trip through the raw representation and back, so the stored value is one the raw
       // form can hold; with no Conversion the value passes through unchanged.
       double toRaw = TuneCalibrationItemRef.Conversion?.ToRaw(TuneCalibrationItemRef.DataType, doubleValue) ?? doubleValue;
       double toPhysical = TuneCalibrationItemRef.Conversion?.ToPhysical(toRaw) ?? toRaw;

       if ( !_tuneValue.Value.Equals( toPhysical ) )
       {
        _tuneValue.Value = ConvertFrom( toPhysical );
       }
      }
      catch ( Exception ex )
      {
       // A failed conversion re-raises Value, so the view shows the current value again.
       NotifyPropertyChanged( "Value" );
      }
     }
     else if ( !value.Equals( _tuneValue.Value ) )
     {
      _tuneValue.Value = value;
     }
    }
    else if ( !value.Equals( _tuneValue.Value ) )
    {
     NotifyPropertyChanged( "Value" );
    }
   }
  }

  public string DisplayValue
  {
   get
   {
    // Builds the format at run time: a DisplayFormat of "F2" gives "{0:F2}", so 3.14159 shows as
    // "3.14".
    return string.Format( string.Format( "{{0:{0}}}", TuneCalibrationItemRef.DisplayFormat ), Value );
   }
   set
   {
    if ( ( CurrentDisplayMode == CalibrationDisplayMode.Tune )
       && TuneCalibrationItemRef.CanBeModified() )
    {
     try
     {
      // Parsing uses the invariant culture, so "1.5" reads as one and a half whatever the locale;
      // unparsable text is caught below.
      T newValue = Parse( value );
      if ( !newValue.Equals( _tuneValue.Value ) )
      {
       Value = newValue;
      }
     }
     catch ( Exception ex )
     {
      NotifyPropertyChanged( "DisplayValue" );
     }
    }
    // If the text entered differs from the display after the write, for example clamped or
    // reformatted, DisplayValue is raised so the view shows the normalized text.
    if ( !value.Equals( DisplayValue ) )
    {
     NotifyPropertyChanged( "DisplayValue" );
    }
   }
  }

  public T DiffValue => GetDiffValue();

  object ICellValueViewModel.DiffValue => GetDiffValue();

  public bool IsDirty
  {
   get
   {
    var value = _tuneValue.Value;
    // IsDirty means the tune value differs from the save point.
    return value != null && !( value.Equals( _lastSavedValue ) );
   }
  }

  public bool IsModified
  {
   get
   {
    if ( _fixedValue == null )
    {
     return false;
    }
    var value = _tuneValue.Value;
    if ( value == null )
    {
     return !object.Equals( _tuneValue.Value, _fixedValue.Value );
    }
    return !( value.Equals( _fixedValue.Value ) );
   }
  }

  object ICellValueViewModel.Value
  {
   get
   {
    return Value;
   }
   set
   {
    // This is an unboxing cast, so the object must be exactly a T.
    Value = (T)value;
   }
  }

  public long Address
  {
   get => _address;
   set
   {
    if ( _address != value )
    {
     _address = value;
     NotifyPropertyChanged( "Address" );
    }
   }
  }

  public bool IsSelected
  {
   get => _bIsSelected;
   set
   {
    if ( _bIsSelected != value )
    {
     _bIsSelected = value;
     NotifyPropertyChanged( "IsSelected" );
    }
   }
  }

  private void HandleValueChanged(object sender, ValueChangedEventArgs e)
  {
   NotifyPropertyChanged("Value");
   NotifyPropertyChanged("DisplayValue");
   NotifyPropertyChanged( "IsDirty" );
   NotifyPropertyChanged("IsModified");
   NotifyPropertyChanged("DiffValue");
  }

  private T GetDiffValue()
  {
   T _return = default(T);
   // Only a double T gets a difference, and the other types give default(T). Example: tune 12.5
   // and fixed 10 give 2.5, and either value being NaN gives default.
   if ( ( _fixedValue != null )
     && typeof(double).IsAssignableFrom(typeof(T))
     && ( !( _tuneValue.Value is string ))
   )
   {
    try
    {
     var fixedValue = Convert.ToDouble( _fixedValue.Value );
     var tuneValue = Convert.ToDouble( _tuneValue.Value );

      if ( double.IsNaN(fixedValue)
          || double.IsNaN(tuneValue) )
      {
          _return = default( T );
      }
      else {
          var difference = tuneValue - fixedValue;
          _return = ConvertFrom( difference );
      }
    }
    catch ( FormatException ex )
    {
    }
   }
   return _return;
  }

  private T GetPercentDiffValue()
  {
   T _return = default(T);
   if ((_fixedValue != null )
     && typeof(double).IsAssignableFrom(typeof(T)) &&
     ( !( _tuneValue.Value is string ) )
   )
   {
    try
    {
     var fixedValue = Convert.ToDouble( _fixedValue.Value );
     var difference = Convert.ToDouble( _tuneValue.Value ) - fixedValue;

     // A fixed value of zero gives 0 rather than dividing by it; otherwise tune 11 and fixed 10
     // give 10.
     if ( fixedValue == 0 )
     {
      _return = ConvertFrom( 0 );
     }
     else
     {
      double percentChange = ( difference / fixedValue ) * 100;
      _return = ConvertFrom( percentChange );
     }
    }
    catch ( FormatException ex )
    {
    }
   }
   return _return;
  }

  public static T Parse(string psValue)
  {
   var converter = TypeDescriptor.GetConverter(typeof(T));
   return (T)converter.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, psValue);
  }

  public static T ConvertFrom( double pdValue )
  {
   var converter = TypeDescriptor.GetConverter( typeof( T ) );
   if ( typeof( T ).Equals( typeof( double ) ) )
   {
    // A double goes through an invariant-culture string, which the converter parses back with the
    // same culture.
    return (T)converter.ConvertFrom( null, System.Globalization.CultureInfo.InvariantCulture, pdValue.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
   }
   else
   {
    return (T)converter.ConvertFrom( null, System.Globalization.CultureInfo.InvariantCulture, pdValue );
   }
  }

  /// <summary>
  /// Call after saving, so IsDirty and IsModified are re-read against the new save point.
  /// </summary>
  public void SetSavePoint()
  {
   _lastSavedValue = _tuneValue.Value;
   NotifyPropertyChanged( "IsDirty" );
   NotifyPropertyChanged( "IsModified" );
  }

  public event PropertyChangedEventHandler PropertyChanged;

  public void NotifyPropertyChanged(string psPropName)
  {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(psPropName));
  }
 }
}
