/*
 * Playback button strip whose buttons run commands taken from a LogPlaybackViewModel. Assigning
 * the typed DataContext copies the view model's six commands into six dependency properties. Each
 * property setter replaces null with a shared never-executable command, pushes the result onto the
 * matching template button once that button has been found, and raises CommandChanged if the
 * reference changed. OnApplyTemplate looks up the buttons by PART_ name, detaches the previous
 * ones and attaches the current commands, so a command set before or after the template is applied
 * reaches its button either way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixravo.PowerCal.ViewModels;
using Primitives = System.Windows.Controls.Primitives;

namespace DataAcquisition.Controls.Views
{
    public class LogPlaybackControl : ContentControl
    {
        /// <summary>
        /// Shared by every instance and used in place of a missing command: its CanExecute always
        /// returns false, so a button bound to it shows as disabled and clicking does nothing.
        /// </summary>
        protected static ICommand _disabledCommand;

        /// <summary>
        /// Raised by the command setters when a command reference changes, and by OnApplyTemplate
        /// with equal old and new values; listeners tell the commands apart by the event's
        /// Property.
        /// </summary>
        public event DependencyPropertyChangedEventHandler CommandChanged;

        private Panel _container;
        private Primitives.ButtonBase _playButton;
        private Primitives.ButtonBase _pauseButton;
        private Primitives.ButtonBase _fastForwardButton;
        private Primitives.ButtonBase _rewindButton;
        private Primitives.ButtonBase _jumpToStartButton;
        private Primitives.ButtonBase _jumpToEndButton;

        static LogPlaybackControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LogPlaybackControl), new FrameworkPropertyMetadata(typeof(LogPlaybackControl)));
            _disabledCommand = new WindowsCommon.RelayCommand(_ => { }, _ => false);
        }

        public LogPlaybackControl()
        {
            _container = null;
            _playButton = null;
            _pauseButton = null;
            _jumpToStartButton = null;
            _jumpToEndButton = null;
            _fastForwardButton = null;
            _rewindButton = null;
        }

        /// <summary>
        /// Only assignments through this typed property copy the commands; a DataContext set
        /// through the base FrameworkElement property or inherited from a parent leaves the command
        /// properties as they were.
        /// </summary>
        public new LogPlaybackViewModel DataContext
        {
            // Direct cast: throws InvalidCastException when the base DataContext holds another
            // type, and returns null when it is null.
            get { return (LogPlaybackViewModel)base.DataContext; }
            set
            {
                // Assigning null here makes each value?. read below yield null, which the setters
                // turn into _disabledCommand, so all six buttons end up disabled.
                base.DataContext = value;

                JumpToStartCommand = value?.JumpToStartCommand;
                PlayCommand = value?.PlayCommand;
                PauseCommand = value?.PauseCommand;
                FastForwardCommand = value?.FastForwardCommand;
                RewindCommand = value?.RewindCommand;
                JumpToEndCommand = value?.JumpToEndCommand;
            }
        }

        public static readonly DependencyProperty PlayCommandProperty = DependencyProperty.Register("PlayCommand", typeof(ICommand), typeof(LogPlaybackControl));

        public ICommand PlayCommand
        {
            // Never returns null: an unset property, whose default is null, reads as
            // _disabledCommand.
            get { return GetValue(PlayCommandProperty) as ICommand ?? _disabledCommand; }
            set
            {
                // oldValue is read through the getter, so an unset property counts as
                // _disabledCommand; for example, assigning null to an unset PlayCommand gives old
                // and new both equal to _disabledCommand and raises no CommandChanged.
                ICommand oldValue = PlayCommand, newValue = value ?? _disabledCommand;
                // Bindings, styles and direct SetValue calls write the dependency property without
                // passing through this setter, so they neither update the button nor raise
                // CommandChanged.
                SetValue(PlayCommandProperty, newValue);

                // The button field stays null until OnApplyTemplate finds it; OnApplyTemplate then
                // attaches the command itself.
                if (_playButton != null)
                    _playButton.Command = newValue;

                TriggerCommandChanged(PlayCommandProperty, oldValue, newValue);
            }
        }

        public static readonly DependencyProperty PauseCommandProperty = DependencyProperty.Register("PauseCommand", typeof(ICommand), typeof(LogPlaybackControl));

        public ICommand PauseCommand
        {
            get { return GetValue(PauseCommandProperty) as ICommand ?? _disabledCommand; }
            set
            {
                ICommand oldValue = PauseCommand, newValue = value ?? _disabledCommand;
                SetValue(PauseCommandProperty, newValue);

                if (_pauseButton != null)
                    _pauseButton.Command = newValue;

                TriggerCommandChanged(PauseCommandProperty, oldValue, newValue);
            }
        }

        /// <summary>
        /// Registered with type object rather than ICommand, so a value that is not an ICommand can
        /// be stored; the getter's as-cast then reads it back as _disabledCommand.
        /// </summary>
        public static readonly DependencyProperty JumpToStartCommandProperty = DependencyProperty.Register("JumpToStartCommand", typeof(object), typeof(LogPlaybackControl));

        public ICommand JumpToStartCommand
        {
            get { return GetValue(JumpToStartCommandProperty) as ICommand ?? _disabledCommand; }
            set
            {
                ICommand oldValue = JumpToStartCommand, newValue = value ?? _disabledCommand;
                SetValue(JumpToStartCommandProperty, newValue);

                if (_jumpToStartButton != null)
                    _jumpToStartButton.Command = newValue;

                TriggerCommandChanged(JumpToStartCommandProperty, oldValue, newValue);
            }
        }

        /// <summary>
        /// Object-typed registration like JumpToStartCommandProperty, with the same read-back
        /// through the getter.
        /// </summary>
        public static readonly DependencyProperty JumpToEndCommandProperty = DependencyProperty.Register("JumpToEndCommand", typeof(object), typeof(LogPlaybackControl));

        public ICommand JumpToEndCommand
        {
            get { return GetValue(JumpToEndCommandProperty) as ICommand ?? _disabledCommand; }
            set
            {
                ICommand oldValue = JumpToEndCommand, newValue = value ?? _disabledCommand;
                SetValue(JumpToEndCommandProperty, newValue);

                if (_jumpToEndButton != null)
                    _jumpToEndButton.Command = newValue;

                TriggerCommandChanged(JumpToEndCommandProperty, oldValue, newValue);
            }
        }

        public static readonly DependencyProperty FastForwardCommandProperty = DependencyProperty.Register("FastForwardCommand", typeof(ICommand), typeof(LogPlaybackControl));

        public ICommand FastForwardCommand
        {
            get { return GetValue(FastForwardCommandProperty) as ICommand ?? _disabledCommand; }
            set
            {
                ICommand oldValue = FastForwardCommand, newValue = value ?? _disabledCommand;
                SetValue(FastForwardCommandProperty, newValue);

                if (_fastForwardButton != null)
                    _fastForwardButton.Command = newValue;

                TriggerCommandChanged(FastForwardCommandProperty, oldValue, newValue);
            }
        }

        public static readonly DependencyProperty RewindCommandProperty = DependencyProperty.Register("RewindCommand", typeof(ICommand), typeof(LogPlaybackControl));

        public ICommand RewindCommand
        {
            get { return GetValue(RewindCommandProperty) as ICommand ?? _disabledCommand; }
            set
            {
                ICommand oldValue = RewindCommand, newValue = value ?? _disabledCommand;
                SetValue(RewindCommandProperty, newValue);

                if (_rewindButton != null)
                    _rewindButton.Command = newValue;

                TriggerCommandChanged(RewindCommandProperty, oldValue, newValue);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each button goes through three steps: clear the Command of the button found in the
            // previous template so it no longer runs this control's command, look up the new PART_
            // element, and attach the current command. A part that is missing or is not a
            // ButtonBase leaves its field null.
            if (Template != null)
            {
                _container = Template.FindName("PART_container", this) as Panel;

                if (_playButton != null)
                    _playButton.Command = null;

                _playButton = Template.FindName("PART_playButton", this) as Primitives.ButtonBase;

                if (_playButton != null)
                    _playButton.Command = PlayCommand;

                if (_pauseButton != null)
                    _pauseButton.Command = null;

                _pauseButton = Template.FindName("PART_pauseButton", this) as Primitives.ButtonBase;

                if (_pauseButton != null)
                    _pauseButton.Command = PauseCommand;

                if (_fastForwardButton != null)
                    _fastForwardButton.Command = null;

                _fastForwardButton = Template.FindName("PART_fastForwardButton", this) as Primitives.ButtonBase;

                if (_fastForwardButton != null)
                    _fastForwardButton.Command = FastForwardCommand;

                if (_rewindButton != null)
                    _rewindButton.Command = null;

                _rewindButton = Template.FindName("PART_rewindButton", this) as Primitives.ButtonBase;

                if (_rewindButton != null)
                    _rewindButton.Command = RewindCommand;

                if (_jumpToStartButton != null)
                    _jumpToStartButton.Command = null;

                _jumpToStartButton = Template.FindName("PART_jumpToStartButton", this) as Primitives.ButtonBase;

                if (_jumpToStartButton != null)
                    _jumpToStartButton.Command = JumpToStartCommand;

                if (_jumpToEndButton != null)
                    _jumpToEndButton.Command = null;

                _jumpToEndButton = Template.FindName("PART_jumpToEndButton", this) as Primitives.ButtonBase;

                if (_jumpToEndButton != null)
                    _jumpToEndButton.Command = JumpToEndCommand;

                // Announces the play, pause, jump-to-start, jump-to-end and fast-forward commands
                // with old and new set to the same value, so listeners can resync with the new
                // template's buttons; TriggerCommandChanged would drop these because it ignores
                // equal values.
                CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(PlayCommandProperty, PlayCommand, PlayCommand));
                CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(PauseCommandProperty, PauseCommand, PauseCommand));
                CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(JumpToStartCommandProperty, JumpToStartCommand, JumpToStartCommand));
                CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(JumpToEndCommandProperty, JumpToEndCommand, JumpToEndCommand));
                CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(FastForwardCommandProperty, FastForwardCommand, FastForwardCommand));
            }
        }

        private void TriggerCommandChanged(DependencyProperty property, ICommand oldValue, ICommand newValue)
        {
            // != on ICommand compares references, so assigning the same command object again
            // raises nothing.
            if (oldValue != newValue)
            {
                CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(property, oldValue, newValue));
            }
        }
    }
}
