/*
 * Gathers the commands a calibration editor view binds to: twenty-six relay commands held in
 * settable properties, and six static routed commands, four of them with Ctrl key gestures. The
 * constructor fills every relay property with a placeholder that does nothing and reports that it
 * cannot run, so each command starts disabled until its owner assigns a real one. After any state
 * that a real command's can-execute check reads has changed, the owner calls
 * RaiseAllCanExecuteChangedEvents so that bound controls re-query their enabled state.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Toolkit.Mvvm.Input;

namespace Ixravo.PowerCal.ViewModels.Commands
{
    public class CalibrationCommands
    {
        #region Relays

        /// <summary>
        /// Setters are public so an owner can swap a placeholder for a working command. Any value
        /// assigned must be non-null, because RaiseAllCanExecuteChangedEvents calls a method on
        /// every one of these properties.
        /// </summary>
        public IRelayCommand RestoreFixedValuesCommand { get; set; }
        public IRelayCommand IncrementCommand { get; set; }
        public IRelayCommand DecrementCommand { get; set; }
        public IRelayCommand SmoothingCommand { get; set; }
        public IRelayCommand LinearBlendCommand { get; set; }
        public IRelayCommand UndoCommand { get; set; }
        public IRelayCommand RedoCommand { get; set; }
        public IRelayCommand AddCommand { get; set; }
        public IRelayCommand SubtractCommand { get; set; }
        public IRelayCommand MultiplyCommand { get; set; }
        public IRelayCommand DivideCommand { get; set; }
        public IRelayCommand AddPercentCommand { get; set; }
        public IRelayCommand SubtractPercentCommand { get; set; }
        public IRelayCommand SetValueCommand { get; set; }
        public IRelayCommand CopyCommand { get; set; }
        public IRelayCommand PasteCommand { get; set; }
        public IRelayCommand PasteAndAddCommand { get; set; }
        public IRelayCommand PasteAndSubtractCommand { get; set; }
        public IRelayCommand PasteAndOffsetPctCommand { get; set; }
        public IRelayCommand PasteAndOffset50PctCommand { get; set; }
        public IRelayCommand PasteAndMultiplyCommand { get; set; }
        public IRelayCommand PasteMultiply10PctCommand { get; set; }
        public IRelayCommand PasteMultiply50PctCommand { get; set; }
        public IRelayCommand PasteMultiplyCustomPctCommand { get; set; }
        public IRelayCommand CopyInvertedCommand { get; set; }
        public IRelayCommand PasteInvertedCommand { get; set; }

        #endregion

        /// <summary>
        /// Each placeholder pairs an empty action with a can-execute delegate that returns false. A
        /// button bound before wiring therefore shows as disabled, and a forced Execute changes
        /// nothing.
        /// </summary>
        public CalibrationCommands()
        {
            IncrementCommand = new RelayCommand(() => { }, () => false);
            DecrementCommand = new RelayCommand(() => { }, () => false);
            SmoothingCommand = new RelayCommand(() => { }, () => false);
            LinearBlendCommand = new RelayCommand(() => { }, () => false);
            UndoCommand = new RelayCommand(() => { }, () => false);
            RedoCommand = new RelayCommand(() => { }, () => false);
            AddCommand = new RelayCommand(() => { }, () => false);
            SubtractCommand = new RelayCommand(() => { }, () => false);
            MultiplyCommand = new RelayCommand(() => { }, () => false);
            DivideCommand = new RelayCommand(() => { }, () => false);
            AddPercentCommand = new RelayCommand(() => { }, () => false);
            SubtractPercentCommand = new RelayCommand(() => { }, () => false);
            SetValueCommand = new RelayCommand(() => { }, () => false);
            RestoreFixedValuesCommand = new RelayCommand(() => { }, () => false);
            CopyCommand = new RelayCommand(() => { }, () => false);
            PasteCommand = new RelayCommand(() => { }, () => false);
            PasteAndAddCommand = new RelayCommand(() => { }, () => false);
            PasteAndSubtractCommand = new RelayCommand(() => { }, () => false);
            PasteAndOffsetPctCommand = new RelayCommand(() => { }, () => false);
            PasteAndOffset50PctCommand = new RelayCommand(() => { }, () => false);
            PasteAndMultiplyCommand = new RelayCommand(() => { }, () => false);
            PasteMultiply10PctCommand = new RelayCommand(() => { }, () => false);
            PasteMultiply50PctCommand = new RelayCommand(() => { }, () => false);
            PasteMultiplyCustomPctCommand = new RelayCommand(() => { }, () => false);
            CopyInvertedCommand = new RelayCommand(() => { }, () => false);
            PasteInvertedCommand = new RelayCommand(() => { }, () => false);
        }

        /// <summary>
        /// Touches the same twenty-six properties that the constructor sets. The toolkit's
        /// RelayCommand does not re-check its can-execute delegate by itself, so without this call
        /// a control keeps the enabled state it was first given. A relay property added to the
        /// class needs a line here and one in the constructor.
        /// </summary>
        public void RaiseAllCanExecuteChangedEvents()
        {
            IncrementCommand.NotifyCanExecuteChanged();
            DecrementCommand.NotifyCanExecuteChanged();
            SmoothingCommand.NotifyCanExecuteChanged();
            LinearBlendCommand.NotifyCanExecuteChanged();
            UndoCommand.NotifyCanExecuteChanged();
            RedoCommand.NotifyCanExecuteChanged();
            AddCommand.NotifyCanExecuteChanged();
            SubtractCommand.NotifyCanExecuteChanged();
            MultiplyCommand.NotifyCanExecuteChanged();
            DivideCommand.NotifyCanExecuteChanged();
            AddPercentCommand.NotifyCanExecuteChanged();
            SubtractPercentCommand.NotifyCanExecuteChanged();
            SetValueCommand.NotifyCanExecuteChanged();
            RestoreFixedValuesCommand.NotifyCanExecuteChanged();
            CopyCommand.NotifyCanExecuteChanged();
            PasteCommand.NotifyCanExecuteChanged();
            PasteAndAddCommand.NotifyCanExecuteChanged();
            PasteAndSubtractCommand.NotifyCanExecuteChanged();
            PasteAndOffsetPctCommand.NotifyCanExecuteChanged();
            PasteAndOffset50PctCommand.NotifyCanExecuteChanged();
            PasteAndMultiplyCommand.NotifyCanExecuteChanged();
            PasteMultiply10PctCommand.NotifyCanExecuteChanged();
            PasteMultiply50PctCommand.NotifyCanExecuteChanged();
            PasteMultiplyCustomPctCommand.NotifyCanExecuteChanged();
            CopyInvertedCommand.NotifyCanExecuteChanged();
            PasteInvertedCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Unlike the relay properties, the routed commands are static and shared by all instances.
        /// They carry no handler here; pressing Ctrl+F routes through the element tree to whatever
        /// CommandBinding handles this command.
        /// </summary>
        public static RoutedCommand ToggleFixedMode = new RoutedCommand(
            nameof(ToggleFixedMode),
            typeof(CalibrationCommands),
            new InputGestureCollection(new List<InputGesture> {new KeyGesture(Key.F, ModifierKeys.Control)})
        );

        /// <summary>
        /// Follows the same pattern as ToggleFixedMode, using Ctrl+D. The four gestures use
        /// distinct keys (F, D, P and H), so no two of these commands compete for one shortcut.
        /// </summary>
        public static RoutedCommand ToggleDiffMode = new RoutedCommand(
            nameof(ToggleDiffMode),
            typeof(CalibrationCommands),
            new InputGestureCollection(new List<InputGesture> {new KeyGesture(Key.D, ModifierKeys.Control)})
        );

        public static RoutedCommand TogglePercentageDiffMode = new RoutedCommand(
            nameof(TogglePercentageDiffMode),
            typeof(CalibrationCommands),
            new InputGestureCollection(
                new List<InputGesture> {new KeyGesture(Key.P, ModifierKeys.Control)}
            )
        );

        public static RoutedCommand ToggleHeatMap = new RoutedCommand(
            nameof(ToggleHeatMap),
            typeof(CalibrationCommands),
            new InputGestureCollection(
                new List<InputGesture> {new KeyGesture(Key.H, ModifierKeys.Control)}
            )
        );

        /// <summary>
        /// Created with no input gestures, so this command and AddQuickHistogramCommand run only
        /// when a command source, such as a menu item, names them.
        /// </summary>
        public static RoutedCommand AddNewHistogramCommand = new RoutedCommand(nameof(AddNewHistogramCommand),
            typeof(CalibrationCommands));

        public static RoutedCommand AddQuickHistogramCommand = new RoutedCommand(nameof(AddQuickHistogramCommand),
            typeof(CalibrationCommands));
    }
}
