/*
 * Extends the WPF text box so that listeners get a bubbling SearchTextChanged routed event
 * carrying the current text, raised once typing pauses rather than on every keystroke. Each text
 * change restarts a DispatcherTimer whose interval comes from SearchTimerDelay, and the timer's
 * tick stops it and raises the event. Pressing Enter, or clearing more than one character at once,
 * raises the event immediately instead. Escape and a click on the template's PART_SearchIconBorder
 * empty the text through the same text-change path.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


namespace PowerCal.UI.Controls
{
    public class SearchTextBox : TextBox
    {
        /// <summary>
        /// Defaults to the 100 ms debounce constant; changes go through OnSearchTimerDelayChanged
        /// so an already built timer picks up the new interval.
        /// </summary>
        public static readonly DependencyProperty SearchTimerDelayProperty =
            DependencyProperty.Register(nameof(SearchTimerDelay), typeof(Duration),
                typeof(SearchTextBox), new FrameworkPropertyMetadata(new Duration(new TimeSpan(0, 0, 0, 0, SearchInputDebounceDelayInMs)), OnSearchTimerDelayChanged));

        public static readonly DependencyProperty WatermarkTextProperty =
             DependencyProperty.Register(nameof(WatermarkText), typeof(string), typeof(SearchTextBox));

        public static readonly DependencyProperty WatermarkTextColorProperty =
             DependencyProperty.Register(nameof(WatermarkTextColor), typeof(Brush), typeof(SearchTextBox));

        /// <summary>
        /// Outside code can only read HasText, because only this class holds the key; OnTextChanged
        /// is where it is set.
        /// </summary>
        private static readonly DependencyPropertyKey HasTextPropertyKey =
          DependencyProperty.RegisterReadOnly(nameof(HasText), typeof(bool),
            typeof(SearchTextBox), new PropertyMetadata());

        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(SearchTextBox));

        public static readonly RoutedEvent SearchTextChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SearchTextChanged), RoutingStrategy.Bubble, typeof(SearchTextChangedHandler), typeof(SearchTextBox));

        

        /// <summary>
        /// The amount of time in milliseconds to wait after the text typed into the
        /// search box to give the Author time to type the search word.
        /// </summary>
        private const Int32 SearchInputDebounceDelayInMs = 100;
        private DispatcherTimer _searchTextChangedEventDelayTimer;

        static SearchTextBox()
        {
            // Points the default style key at this type so WPF looks up a style keyed by
            // SearchTextBox instead of the plain TextBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }


        public SearchTextBox()
        {
            // Reads SearchTimerDelay here, which at construction is normally the 100 ms default; a
            // value set later in markup reaches the timer through OnSearchTimerDelayChanged.
            _searchTextChangedEventDelayTimer = new DispatcherTimer { Interval = SearchTimerDelay.TimeSpan };
            _searchTextChangedEventDelayTimer.Tick += OnSearchTextChangedEventTimerTick;
        }

        public event SearchTextChangedHandler SearchTextChanged
        {
            add => AddHandler(SearchTextChangedEvent, value);
            remove => RemoveHandler(SearchTextChangedEvent, value);
        }


        public Brush WatermarkTextColor
        {
            get => GetValue(WatermarkTextColorProperty) as Brush;
            set => SetValue(WatermarkTextColorProperty, value);
        }

        /// <summary>
        /// Gets whether or not this control has text.
        /// </summary>
        public bool HasText
        {
            [AttachedPropertyBrowsableForType(typeof(SearchTextBox))]
            get => (bool)GetValue(HasTextProperty);
            private set => SetValue(HasTextPropertyKey, value);
        }

        public string WatermarkText
        {
            get => GetValue(WatermarkTextProperty) as string;
            set => SetValue(WatermarkTextProperty, value);
        }

        public Duration SearchTimerDelay
        {
            get => (Duration)GetValue(SearchTimerDelayProperty);
            set => SetValue(SearchTimerDelayProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the mouse button was pressed over the inner search icon.
        /// This flag is used to determine if a "click" occurred on the search icon.
        /// </summary>
        private Boolean IsMouseLeftButtonDown { get; set; }

        private static void OnSearchTimerDelayChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The null check covers a change arriving before the constructor has created the
            // timer; stopping drops any pending tick, so the next text change starts it with the
            // new interval.
            if (sender is SearchTextBox tb && tb._searchTextChangedEventDelayTimer != null)
            {
                tb._searchTextChangedEventDelayTimer.Interval = ((Duration)e.NewValue).TimeSpan;
                tb._searchTextChangedEventDelayTimer.Stop();
            }
        }

        private void RaiseSearchTextChangedEvent()
        {
            var lEventArgs = new SearchTextChangedEventArgs(Text, SearchTextChangedEvent);
            RaiseEvent(lEventArgs);
        }

        /// <summary>
        /// This handler is called when the delay event timer has ticked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSearchTextChangedEventTimerTick(Object sender, EventArgs e)
        {
            // Stopped first so one pause in typing yields one event; a DispatcherTimer would
            // otherwise keep ticking every interval.
            _searchTextChangedEventDelayTimer.Stop();
            RaiseSearchTextChangedEvent();
        }

        /// <summary>
        ///     Search Icon:
        ///     Handles the Mouse Down event on the search icon.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleIconBorder_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            IsMouseLeftButtonDown = true;
        }

        /// <summary>
        ///     Search Icon:
        ///     Handles the mouse left-button-up event on the search icon and clears the text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleIconBorder_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            // Only a release that follows a press on the icon, with no MouseLeave in between,
            // counts as a click.
            if (!IsMouseLeftButtonDown)
            {
                return;
            }

            IsMouseLeftButtonDown = false;

            if (HasText)
            {
                // Setting Text runs OnTextChanged, which updates HasText and raises or schedules
                // the search event.
                Text = "";
            }
        }

        private void HandleIconBorder_MouseLeave(Object sender, MouseEventArgs e)
        {
            IsMouseLeftButtonDown = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no Border with this name, the icon click does nothing while
            // typing, Escape and Enter still work.
            if (GetTemplateChild("PART_SearchIconBorder") is Border tb)
            {
                tb.MouseLeftButtonDown += HandleIconBorder_MouseLeftButtonDown;
                tb.MouseLeftButtonUp += HandleIconBorder_MouseLeftButtonUp;
                tb.MouseLeave += HandleIconBorder_MouseLeave;
            }


        }


        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            HasText = Text.Length != 0;

            // Restarting the timer on each change is the debounce: typing "abc" quickly with a 100
            // ms delay gives one event carrying "abc" 100 ms after the last key.
            _searchTextChangedEventDelayTimer.Stop();

            // Clearing several characters at once, such as Escape or the icon on "abc"
            // (RemovedLength 3), reports the empty search immediately; backspacing a single
            // remaining character (RemovedLength 1), or an empty change list, falls through to the
            // timer.
            if (!HasText && e != null && e.Changes?.FirstOrDefault()?.RemovedLength > 1)
            {
                RaiseSearchTextChangedEvent();
            }
            else
            {
                _searchTextChangedEventDelayTimer.Start();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape empties the box through the Text setter and returns without passing the
                // key on to the base TextBox.
                Text = "";
                return;
            }

            if ((e.Key == Key.Return) || (e.Key == Key.Enter))
            {
                // Enter cancels any pending tick so the search is raised once now, not again when
                // the timer fires; the key is not passed to the base TextBox.
                _searchTextChangedEventDelayTimer.Stop();
                RaiseSearchTextChangedEvent();
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        public delegate void SearchTextChangedHandler(object sender, SearchTextChangedEventArgs e);
    }
}
