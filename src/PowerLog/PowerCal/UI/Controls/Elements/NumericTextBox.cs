/*
 * Filters keystrokes to digits, sign, decimal point, Return and Tab, and mirrors the text as a
 * parsed double. OnKeyDown rejects keys before the base TextBox sees them, and OnTextChanged
 * parses the result into CurrentValue and ContainsValidNumber. The focus and mouse overrides
 * select the whole text, so typing replaces the old number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PowerCal.UI.Controls.Elements
{
	public class NumericTextBox : TextBox
	{
		private static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register(
			 nameof(CurrentValue),
			 typeof(double),
			 typeof(NumericTextBox),
			 new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.None));
		public double CurrentValue
		{
			get => (double)GetValue(CurrentValueProperty);
			set => SetValue(CurrentValueProperty, value);
		}

		private static readonly DependencyProperty ContainsValidNumberProperty = DependencyProperty.Register(
			 nameof(ContainsValidNumber),
			 typeof(bool),
			 typeof(NumericTextBox),
			 new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.None));

		public static readonly DependencyProperty IsDecimalAllowedProperty = DependencyProperty.Register(
					 nameof(IsDecimalAllowed),
					 typeof(bool),
					 typeof(NumericTextBox),
					 new PropertyMetadata(true));

		public static readonly DependencyProperty IsNegativeAllowedProperty = DependencyProperty.Register(
			nameof(IsNegativeAllowed),
			typeof(bool),
			typeof(NumericTextBox),
			new PropertyMetadata(true));
		public bool ContainsValidNumber
		{
			get => (bool)GetValue(ContainsValidNumberProperty);
			set => SetValue(ContainsValidNumberProperty, value);
		}

		public bool IsDecimalAllowed
		{
			get => (bool)GetValue(IsDecimalAllowedProperty);
			set => SetValue(IsDecimalAllowedProperty, value);
		}

		public bool IsNegativeAllowed
		{
			get => (bool)GetValue(IsNegativeAllowedProperty);
			set => SetValue(IsNegativeAllowedProperty, value);
		}

		/// <summary>
		/// These keys are accepted besides digits. The period and minus keys are further limited in
		/// OnKeyDown by the allow flags and the current text.
		/// </summary>
		private static IList<Key> AllowedSpecialKeys;

		static NumericTextBox()
		{
			AllowedSpecialKeys = new List<Key>();
			AllowedSpecialKeys.Add(Key.OemPeriod);
			AllowedSpecialKeys.Add(Key.Decimal);
			AllowedSpecialKeys.Add(Key.OemMinus);
			AllowedSpecialKeys.Add(Key.Subtract);
			AllowedSpecialKeys.Add(Key.Return);
			AllowedSpecialKeys.Add(Key.Tab);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			var key = e.Key;
			var currentText = Text;

			// The period and minus checks are skipped when the selection contains either
			// character, since typing overwrites it. With "-1.5" fully selected, for example,
			// pressing minus is let through.
			if (this.SelectedText.All(c => c != '.' && c != '-'))
			{
				if (key == Key.Decimal || key == Key.OemPeriod)
				{
					if (!IsDecimalAllowed || currentText.Any(c => c == '.'))
					{
						e.Handled = true; return;
					}
				}

				if (key == Key.OemMinus || key == Key.Subtract)
				{
					// A minus is accepted only once and only at caret position 0, so "12" with the
					// caret at the end rejects it.
					if (!IsNegativeAllowed || currentText.Any(c => c == '-') || this.SelectionStart != 0)
					{
						e.Handled = true; return;
					}
				}
			}

			// Any other key, such as a letter, is marked handled and never reaches the base
			// TextBox.
			if (!IsNumericKeyPress(key) && !IsAllowedSpecialKey(key))
			{
				e.Handled = true; return;
			}

			base.OnKeyDown(e);
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			// Empty text resets the number to 0 and returns before base.OnTextChanged, so
			// TextChanged is not raised in this case.
			if (string.IsNullOrEmpty(Text))
			{
				ContainsValidNumber = false;
				CurrentValue = 0;
				return;
			}

			// A trailing period is dropped before parsing when the text is longer than two
			// characters, so "12." parses as 12.
			if (double.TryParse(
				Text.Last() == '.' && Text.Length > 2
				? Text.Substring(0, Text.Length - 1)
				: Text, out double value))
			{
				// When parsing fails, as for a lone "-", both properties keep their previous
				// values.
				ContainsValidNumber = true;
				CurrentValue = value;
			}
			base.OnTextChanged(e);
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			SelectAll();
		}

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			SelectAll();
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			SelectAll();
		}

		private bool IsNumericKeyPress(Key key)
		{
			return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
		}

		private bool IsAllowedSpecialKey(Key key)
		{
			return AllowedSpecialKeys.Any(k => k == key);
		}
	}
}
