/*
 * A templated control that forwards two command and parameter pairs to the buttons named
 * PART_graphButton and PART_swapButton in its template. The values live in dependency properties.
 * The CLR setters, a changed callback for the two commands and OnApplyTemplate each push current
 * values onto whichever buttons the template supplied. A null or unset command is replaced by one
 * shared command whose predicate returns false. CommandChanged and CommandParameterChanged report
 * changes to other code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WindowsCommon;

namespace PowerCal.UI.Controls.Elements
{
	public class SwapPanelButtonsControl : ContentControl
	{
		public event DependencyPropertyChangedEventHandler CommandChanged;
		public event DependencyPropertyChangedEventHandler CommandParameterChanged;

		static SwapPanelButtonsControl()
		{
			GraphCommandProperty = DependencyProperty.Register("GraphCommand", typeof(ICommand), typeof(SwapPanelButtonsControl), new PropertyMetadata(OnCommandPropertyChanged));
			SwapCommandProperty = DependencyProperty.Register("SwapCommand", typeof(ICommand), typeof(SwapPanelButtonsControl), new PropertyMetadata(OnCommandPropertyChanged));
			GraphCommandParameterProperty = DependencyProperty.Register("GraphCommandParameter", typeof(object), typeof(SwapPanelButtonsControl));
			SwapCommandParameterProperty = DependencyProperty.Register("SwapCommandParameter", typeof(object), typeof(SwapPanelButtonsControl));

			// Points the default style lookup at this type, so the control's look comes from a
			// theme style keyed by SwapPanelButtonsControl.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SwapPanelButtonsControl), new FrameworkPropertyMetadata(typeof(SwapPanelButtonsControl)));

			// This command is shared by every instance: a do-nothing action with a predicate that
			// always returns false, used wherever a command is missing.
			_disabledCommand = new RelayCommand(_ => { }, _ => false);
		}

		public SwapPanelButtonsControl()
		{
			_graphButton = null;
			_swapButton = null;
			_container = null;
		}

		public ICommand GraphCommand
		{
			// The getter never returns null, so a missing or cleared command reads back as
			// _disabledCommand.
			get => GetValue(GraphCommandProperty) as ICommand ?? _disabledCommand;
			set
			{
				// The old value is read before SetValue so the event can report it. Storing the
				// same instance again raises nothing.
				var oldValue = GraphCommand;
				if (value == null) value = _disabledCommand;
				SetValue(GraphCommandProperty, value);
				if(_graphButton != null) _graphButton.Command = value;
				TriggerCommandChanged(GraphCommandProperty, oldValue, value);
			}
		}

		public ICommand SwapCommand
		{
			get => GetValue(SwapCommandProperty) as ICommand ?? _disabledCommand;
			set
			{
				var oldValue = SwapCommand;
				if (value == null) value = _disabledCommand;
				SetValue(SwapCommandProperty, value);
				if (_swapButton != null) _swapButton.Command = value;
				TriggerCommandChanged(SwapCommandProperty, oldValue, value);
			}
		}

		public object GraphCommandParameter
		{
			get => GetValue(GraphCommandParameterProperty);
			set
			{
				var oldValue = GraphCommandParameter;
				// Parameters have no changed callback, so a parameter set through a binding rather
				// than this setter reaches the button only when a template is next applied.
				SetValue(GraphCommandParameterProperty, value);
				if (_graphButton != null) _graphButton.CommandParameter = value;
				TriggerCommandParameterChanged(GraphCommandParameterProperty, oldValue, value);
			}
		}

		public object SwapCommandParameter
		{
			get => GetValue(SwapCommandParameterProperty);
			set
			{
				var oldValue = SwapCommandParameter;
				SetValue(SwapCommandParameterProperty, value);
				if (_swapButton != null) _swapButton.CommandParameter = value;
				TriggerCommandParameterChanged(SwapCommandParameterProperty, oldValue, value);
			}

		}

		public static readonly DependencyProperty GraphCommandProperty;
		public static readonly DependencyProperty SwapCommandProperty;
		public static readonly DependencyProperty GraphCommandParameterProperty;
		public static readonly DependencyProperty SwapCommandParameterProperty;

		private Panel _container;
		private ButtonBase _graphButton;
		private ButtonBase _swapButton;
		protected static ICommand _disabledCommand;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (Template != null)
			{
				_container = Template.FindName("PART_container", this) as Panel;
				if (_graphButton != null)
				{
					_graphButton.Command = null;
					_graphButton.CommandParameter = null;
				}
				_graphButton = Template.FindName("PART_graphButton", this) as ButtonBase;
				if (_graphButton != null)
				{
					_graphButton.Command = GraphCommand;
					_graphButton.CommandParameter = GraphCommandParameter;
				}
				if (_swapButton != null)
				{
					_swapButton.Command = null;
					_swapButton.CommandParameter = null;
				}
				_swapButton = Template.FindName("PART_swapButton", this) as ButtonBase;
				if (_swapButton != null)
				{
					_swapButton.Command = SwapCommand;
					_swapButton.CommandParameter = SwapCommandParameter;
				}

				// Raises CommandChanged for all four properties with equal old and new values, so
				// listeners can sync to the new template. The two parameter properties are
				// reported through CommandChanged here too.
				CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(SwapCommandProperty, SwapCommand, SwapCommand));
				CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(GraphCommandProperty, GraphCommand, GraphCommand));
				CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(SwapCommandParameterProperty, SwapCommandParameter, SwapCommandParameter));
				CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(GraphCommandParameterProperty, GraphCommandParameter, GraphCommandParameter));
			}
		}

		private void TriggerCommandChanged(DependencyProperty property, ICommand oldValue, ICommand newValue)
		{
			// This is a reference comparison: the event fires only when a different instance is
			// stored.
			if (oldValue != newValue)
			{
				CommandChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(property, oldValue, newValue));
			}
		}

		private void TriggerCommandParameterChanged(DependencyProperty property, object oldValue, object newValue)
		{
			// Parameters also compare as references, so setting 5 again, boxed anew, still raises
			// the event.
			if (oldValue != newValue)
			{
				CommandParameterChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(property, oldValue, newValue));
			}
		}

		/// <summary>
		/// Runs for both command properties, including changes made by bindings, and refreshes both
		/// buttons whichever one changed.
		/// </summary>
		private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (SwapPanelButtonsControl)d;
			if (control._graphButton != null) control._graphButton.Command = control.GraphCommand;
			if (control._swapButton != null) control._swapButton.Command = control.SwapCommand;
		}
	}
}
