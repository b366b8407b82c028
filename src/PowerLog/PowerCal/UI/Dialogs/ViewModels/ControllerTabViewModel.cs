using System;
using System.ComponentModel;
using System.Windows.Input;
using System.IO;
using System.Linq;
using WindowsCommon;
using Calibrations;

namespace PowerCal.UI.Dialogs.ViewModels
{
	///<summary>
	/// Used to store the files needed for an open tuning.
	///</summary>
	public class ControllerTabViewModel : INotifyPropertyChanged, IDataErrorInfo
	{
		private string _CalibrationFile;

		/// <summary>
		/// Calibration file (DED) or Project file (ctunex) to load
		/// </summary>
		public string CalibrationFile
		{
			get { return _CalibrationFile; }
			set
			{
				_CalibrationFile = value;
				OnPropertyChanged("CalibrationFile");
			}
		}

		private string _FixedFile;
		/// <summary>
		/// Fixed file associated with calibration to load (if any)
		/// </summary>
		public string FixedFile
		{
			get { return _FixedFile; }
			set
			{
				// value.ToString() throws on null, so callers must pass string.Empty to clear.
				// Both flags are notified before the backing field changes, so their handlers
				// still see the old FixedFile.
				if (!String.IsNullOrWhiteSpace(value.ToString()))
				{
					IsUsingFixedFile = true;
					IsFixedFileFilled = true;
				}
				else
				{
					IsUsingFixedFile = false;
					IsFixedFileFilled = false;
				}
				_FixedFile = value;
				OnPropertyChanged("FixedFile");
			}
		}

		private string _TemplateFile;

		/// <summary>
		/// Template file associated with calbration to load (if any)
		/// </summary>
		public string TemplateFile
		{
			get { return _TemplateFile; }
			set
			{
				// Same rules as FixedFile: the value must not be null, and the template flags are
				// notified before TemplateFile itself changes.
				if (!String.IsNullOrWhiteSpace(value.ToString()))
				{
					IsUsingTemplateFile = true;
					IsTemplateFileFilled = true;
				}
				else
				{
					IsUsingTemplateFile = false;
					IsTemplateFileFilled = false;
				}
				_TemplateFile = value;
				OnPropertyChanged("TemplateFile");
			}
		}

		private bool _IsUsingFixedFile;

		/// <summary>
		/// True if fixed file is to be loaded with the tune
		/// </summary>
		public bool IsUsingFixedFile
		{
			get { return _IsUsingFixedFile; }
			set
			{
				_IsUsingFixedFile = value;
				OnPropertyChanged("IsUsingFixedFile");
			}
		}

		private bool _IsUsingTemplateFile;

		/// <summary>
		/// True if template file is to be loaded with the tune
		/// </summary>
		public bool IsUsingTemplateFile
		{
			get { return _IsUsingTemplateFile; }
			set
			{
				_IsUsingTemplateFile = value;
				OnPropertyChanged("IsUsingTemplateFile");
			}
		}

		private bool _IsCalibrationFileFilled;

		/// <summary>
		/// True if a calibration file has been selected
		/// </summary>
		public bool IsCalibrationFileFilled
		{
			// Read-only and never notifies; only ClearText and the validation indexer write the
			// backing field.
			get { return _IsCalibrationFileFilled; }
		}

		private bool _IsFixedFileFilled;
		/// <summary>
		/// True if a fixed file is to be used with the tune
		/// </summary>
		public bool IsFixedFileFilled
		{
			get { return _IsFixedFileFilled; }
			set
			{
				_IsFixedFileFilled = value;
				OnPropertyChanged("IsFixedFileFilled");
			}
		}

		private bool _IsTemplateFileFilled;

		/// <summary>
		/// True if a template file is to be used with the tune
		/// </summary>
		public bool IsTemplateFileFilled
		{
			get { return _IsTemplateFileFilled; }
			set
			{
				_IsTemplateFileFilled = value;
				OnPropertyChanged("IsTemplateFileFilled");
			}
		}

		private bool _IsLoaded;
		/// <summary>
		/// True if the tune has been loaded
		/// </summary>
		public bool IsLoaded
		{
			get { return _IsLoaded; }
			set
			{
				_IsLoaded = value;
				OnPropertyChanged("IsLoaded");
			}
		}

		/// <summary>
		/// Clear a file selection for the tune
		/// </summary>
		public ICommand ClearTextCommand
		{
			get { return new RelayCommand(ClearText); }
		}

		string allowedFileExtensions;
		/// <summary>
		/// Create tune tab for the open tuning dialog from Tabs
		/// </summary>
		/// <param name="tabName">Tune name</param>
		/// <param name="allowedFileExtensions">Allowed tune file extensions</param>
		public ControllerTabViewModel(string tabName, string allowedFileExtensions)
		{
			Header = tabName;
			this.allowedFileExtensions = allowedFileExtensions;
		}

		/// <summary>
		/// Tune name
		/// </summary>
		public string Header { get; }

		/// <summary>
		/// Clear files selected for the tune
		/// </summary>
		/// <param name="tabItem">Clear tune, template, fixed file selections</param>
		public void ClearText(object tabItem)
		{
			// The command parameter must be exactly "Calibration", "Fixed" or "Template"; any
			// other value is ignored.
			switch (tabItem.ToString())
			{
				case "Calibration":
					CalibrationFile = string.Empty;
					// The field is written directly because the property has no setter, so
					// bindings on IsCalibrationFileFilled are not told of this change.
					_IsCalibrationFileFilled = false;
					break;
				case "Fixed":
					FixedFile = string.Empty;
					IsFixedFileFilled = false;
					IsUsingFixedFile = false;
					break;
				case "Template":
					TemplateFile = string.Empty;
					IsTemplateFileFilled = false;
					IsUsingTemplateFile = false;
					break;
			}
		}
#region Property Changed handling
		/// <summary>
		/// Support for PropertyChanged event
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raise property changed event for property in model.
		/// </summary>
		/// <param name="name">Property name</param>
		public void OnPropertyChanged(string name)
		{
			// Copying to a local means an unsubscribe between the null check and the call cannot
			// leave a null handler.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
#endregion
#region IDataErrorInfo
		public string Error
		{
			get
			{
				// Only per-property errors are reported; the object-level error is always empty.
				return String.Empty;
			}
		}

		public string this[string columnName]
		{
			get
			{
				if (columnName == "CalibrationFile")
				{
					var badFileExtensionVerbiage = "Invalid file extension for calibration file";

				// Validation has a side effect: the flag starts true, so an empty path or an
				// existing file counts as filled, and each failed check resets it.
				_IsCalibrationFileFilled=true;
				if (!String.IsNullOrEmpty(CalibrationFile))
				{
					if (!File.Exists(CalibrationFile))
					{
						var fileName = Path.GetFileName(CalibrationFile);
						if (CalibrationFile.Any(c => Path.GetInvalidFileNameChars().Any((invalid) => { return invalid == c; })))
						{
							_IsCalibrationFileFilled = false;
							return "File name contains invalid characters";
						}
						var extension = Path.GetExtension(CalibrationFile);
						if (String.IsNullOrEmpty(extension))
						{
							_IsCalibrationFileFilled = false;
							return badFileExtensionVerbiage;
						}
						// Path.GetExtension keeps the leading dot ("name.ded" gives ".ded"), and
						// this is a case-sensitive substring search in the allowed extensions
						// string.
						if (!allowedFileExtensions.Contains(extension))
						{
							_IsCalibrationFileFilled = false; return badFileExtensionVerbiage;
						}
					}
				}
				}
				return String.Empty;
			}
		}

#endregion IDataErrorInfo
	}
}
