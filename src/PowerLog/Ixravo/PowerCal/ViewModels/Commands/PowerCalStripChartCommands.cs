/*
 * Holds one shared set of strip chart commands: static routed UI commands that XAML menus bind to,
 * plus one instance command, DeletePIDFromStripChart, which code replaces to attach real
 * behaviour. The single instance is created on the first read of Instance. Its constructor calls
 * ClearCommands, so the instance command is never null. Because the class derives from
 * ObservableRecipient, assigning a new command raises PropertyChanged, and bindings to
 * Instance.DeletePIDFromStripChart pick up the new command.
 */
using System;
using System.Windows.Input;
using Microsoft.Toolkit.Mvvm.ComponentModel;

using WindowsCommon;

namespace Ixravo.PowerCal.ViewModels.Commands
{
    /// <summary>
    /// This class consolidates all of the strip chart commands used in the PowerCal UI
    /// </summary>
    public class PowerCalStripChartCommands : ObservableRecipient
    {
        #region Singleton

        /// <summary>
        /// Stays null until Instance is first read. The private constructor leaves that getter as
        /// the only way an instance is made.
        /// </summary>
        private static PowerCalStripChartCommands instance;

        #region properties

        public static PowerCalStripChartCommands Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PowerCalStripChartCommands();
                }

                return instance;
            }
        }

        #endregion properties

        #endregion Singleton

        #region StaticCommandMembers - used to wire up context menus and such in XAML

        /// <summary>
        /// Each routed UI command pairs display text, the first argument, with a name, the second.
        /// Their handlers are supplied through CommandBindings, not by this class.
        /// </summary>
        public static readonly RoutedUICommand CloseStripChart = new RoutedUICommand("Close Strip Chart", "CloseStripChart", typeof(PowerCalStripChartCommands));
        public static readonly RoutedUICommand CloseAllStripCharts = new RoutedUICommand("Close All Strip Charts", "CloseAllStripCharts", typeof(PowerCalStripChartCommands));
        public static readonly RoutedUICommand CloseAllButThisStripCharts = new RoutedUICommand("Close All But This Strip Charts", "CloseAllButThisStripCharts", typeof(PowerCalStripChartCommands));

        public static readonly RoutedUICommand DeleteSeries = new RoutedUICommand("Delete Graph", "DeleteSeries", typeof(PowerCalStripChartCommands));
        public static readonly RoutedUICommand DeleteAllSeries = new RoutedUICommand("Delete All Graphs", "DeleteAllSeries", typeof(PowerCalStripChartCommands));
        public static readonly RoutedUICommand DeleteAllSeriesButThis = new RoutedUICommand("Delete All Graphs But This", "DeleteAllSeriesButThis", typeof(PowerCalStripChartCommands));

        public static readonly RoutedUICommand SetSingleYAxis = new RoutedUICommand("Set Single Y Axis", "SetSingleYAxis", typeof(PowerCalStripChartCommands));
        /// <summary>
        /// The name string here is SetMultipleAxes rather than the field name, so anything matching
        /// this command by name must use that string.
        /// </summary>
        public static readonly RoutedUICommand SetMultipleYAxes = new RoutedUICommand("Set Multiple Y Axes", "SetMultipleAxes", typeof(PowerCalStripChartCommands));
        public static readonly RoutedUICommand SetStripChartMinMax = new RoutedUICommand("Set Min/Max", "SetStripChartMinMax", typeof(PowerCalStripChartCommands));
        public static readonly RoutedUICommand ResetScale = new RoutedUICommand("Reset Scale", "ResetScale", typeof(PowerCalStripChartCommands));

        #endregion StaticCommandMembers - used to wire up context menus and such in XAML

        #region CommandMembers - used in code in conjunction with properties to define relays for devices

        private ICommand _deletePIDFromStripChartCommand;

        public ICommand DeletePIDFromStripChart
        {
            get { return _deletePIDFromStripChartCommand; }
            // SetProperty compares the old and new references and raises PropertyChanged only when
            // they differ.
            set { SetProperty(ref _deletePIDFromStripChartCommand, value); }
        }

        #endregion CommandMembers - used in code in conjunction with properties to define relays for devices

        #region Constructor

        /// <summary>
        /// Creates a new instance of this class whose values are set to 
        /// default values.
        /// </summary>
        private PowerCalStripChartCommands()
        {
            ClearCommands();
        }

        /// <summary>
        /// Initializes / re-initializes the commands to point to
        /// methods with empty implementations in order to make them
        /// safe to use.
        /// </summary>
        public void ClearCommands()
        {
            // A new command object is built on every call. The reference therefore always changes,
            // and listeners are notified even when one placeholder replaces another.
            this.DeletePIDFromStripChart = new RelayCommand
                ( a => { }
                , a => false
            );
        }

        #endregion Constructor
    }
}
