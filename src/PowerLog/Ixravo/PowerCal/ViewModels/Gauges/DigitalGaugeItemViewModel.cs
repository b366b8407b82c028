using System.Windows.Input;
using DataAcquisition.Lorsatix.Pid;
using DataLogging.Common;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Microsoft.Toolkit.Mvvm.Input;

namespace Ixravo.PowerCal.ViewModels.Gauges
{
    /// <summary>
    /// A digital gauge showing one PID's value; it can be toggled between the graphical and the legacy look.
    /// </summary>
    public class DigitalGaugeItemViewModel : BaseGaugeItemViewModel, ILegacyGaugeToggle
    {
        private bool? _isLegacyGauge;

        public DigitalGaugeItemViewModel(IBasePidItemViewModel basePidItemViewModel, PidData.ChartTypes chartType) : base(basePidItemViewModel)
        {
            _isLegacyGauge = chartType == PidData.ChartTypes.LegacyDigitalGauge;
            ToggleLegacyGaugeCommand = new RelayCommand(() => IsLegacyGauge = IsLegacyGauge != true);
        }

        public bool? IsLegacyGauge { get => _isLegacyGauge; private set => SetProperty(ref _isLegacyGauge, value); }

        public ICommand ToggleLegacyGaugeCommand { get; }

        public override LorsatixPidData GetObjectData()
        {
            if (PidItem.Pid is LorsatixPid lorsatixPid)
            {
                return new LorsatixPidData
                {
                    Name = lorsatixPid.Name,
                    Address = lorsatixPid.ParamAddr.GetValueOrDefault(),
                    Serial = lorsatixPid.SerialNumber,
                    SetName = lorsatixPid.SetName,
                    ColorHex = ToHtml(PidItem),
                    ChartType = IsLegacyGauge == true ? PidData.ChartTypes.LegacyDigitalGauge : PidData.ChartTypes.DigitalGauge
                };
            }
            return null;
        }

        private static string ToHtml(IBasePidItemViewModel pidItem)
        {
            var color = pidItem.PidColor.Color;
            return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
