using System.Windows;
using System.Windows.Controls;
using Calibrations;
using PowerCal.UI.Dialogs.ViewModels;

namespace PowerCal.UI.Dialogs
{
	/// <summary>
	/// Coordinated calibration, template and checksum fixing file parameters 
	/// typically used to open a new tuning
	/// </summary>
	public class OpenCalibrationTuneFile
	{
		/// <summary>
		/// Selected calibration tune information 
		/// </summary>
		public Tune Tune { get; set; }

		/// <summary>
		/// Loaded calibration tune data
		/// </summary>
		public TuneData TuneData { get; set; }

		/// <summary>
		/// Controller Tab information for this tuning
		/// </summary>
		public ControllerTabViewModel ControllerViewModel { get; set; }
	}
}
