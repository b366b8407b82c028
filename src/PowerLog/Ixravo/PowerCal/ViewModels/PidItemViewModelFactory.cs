/*
 * Builds PID item view models by the PID's runtime type: scalar PIDs get a ScalarPidItemViewModel
 * with unit preferences, enum PIDs an EnumeratedPidItemViewModel, and both start visible.
 */
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Interfaces;
using NorveLor.Preferences.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace Ixravo.PowerCal.ViewModels
{
    public static class PidItemViewModelFactory
    {
        public static IBasePidItemViewModel New(IPid pid, PidColorViewModel color, IPreferencesUnits preferencesUnits)
        {
            // Delegates to the type switch below; an unsupported PID type gives null, which is
            // returned as-is without assigning the color.
            var result = PidItemViewModelFactory.New(pid, preferencesUnits); 
            if (result == null)
                return null;
            result.PidColor = color;
            return result;
        }

        public static IBasePidItemViewModel New(IPid pid, IPreferencesUnits preferencesUnits = null)
        {
            switch(pid)
            {
                case LorsatixScalarPid scalarPid when pid is LorsatixScalarPid:
                    return new ScalarPidItemViewModel(scalarPid, preferencesUnits) { IsVisible = true };
                case LorsatixEnumPid enumPid when pid is LorsatixEnumPid:
                    return new EnumeratedPidItemViewModel(enumPid) { IsVisible = true };
            }

            // Any PID type not matched above is logged as a warning and null is returned, so
            // callers must handle null.
            Log.Warning(string.Format("Cannot create {0} from {1}", nameof(IBaseItemViewModel), pid.GetType()));
            return null;
        }

        public static SelectablePidItemViewModel NewSelectable(IPid pid)
        {
            var result = new SelectablePidItemViewModel(pid);
            if (result != null)
                result.IsVisible = true;
            return result;
        }
    }
}
