/*
 * Code-behind for a cell that shows a value and swaps it for an editable TextBox on double-click,
 * but only while the bound CellViewModel is in Tune display mode. Both elements are found by
 * position in their shared parent Grid: child 0 is the display ContentControl and child 1 is the
 * text box, so the XAML must keep that order. Losing focus or pressing Enter swaps the two back.
 */
using PowerCal.UI.Controls.Enums;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PowerCal.UI.Controls.Elements
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock
    {
        /// <summary>
        /// All four properties use empty metadata, so each starts null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(EditableTextBlock),
            new UIPropertyMetadata());

        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register(
            "DisplayFormat",
            typeof(string),
            typeof(EditableTextBlock),
            new UIPropertyMetadata());

        public static readonly DependencyProperty CellViewModelProperty = DependencyProperty.Register(
            nameof(CellViewModel),
            typeof(ICellValueViewModel),
            typeof(EditableTextBlock),
            new UIPropertyMetadata());

        public static readonly DependencyProperty OriginalValueProperty = DependencyProperty.Register(
            nameof(OriginalValue),
            typeof(string),
            typeof(EditableTextBlock),
            new UIPropertyMetadata());

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string DisplayFormat
        {
            get => (string) GetValue(DisplayFormatProperty);
            set => SetValue(DisplayFormatProperty, value);
        }

        public ICellValueViewModel CellViewModel
        {
            get => (ICellValueViewModel) GetValue(CellViewModelProperty);
            set => SetValue(CellViewModelProperty, value);
        }

        public string OriginalValue
        {
            get => (string)GetValue(OriginalValueProperty);
            set => SetValue(OriginalValueProperty, value);
        }

        public EditableTextBlock()
        {
            InitializeComponent();
        }
        private void ContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // CellViewModel must be set; in any mode other than Tune, a double-click does nothing.
            if (CellViewModel.CurrentDisplayMode == CalibrationDisplayMode.Tune)
            {
                // The sender's parent is taken to be a Grid, and its second child is the edit box.
                var parent = (Grid) ((FrameworkElement) sender).Parent;
                TextBox textBox = (TextBox) parent.Children[1]; //numericTextBox
                ((FrameworkElement)sender).Visibility = Visibility.Hidden;
                textBox.Visibility = Visibility.Visible;
                // Keyboard focus is posted at Render priority so that it runs after the visibility
                // change has been handled, not inside the click handler.
                Dispatcher.BeginInvoke(new System.Action(() => { Keyboard.Focus(textBox); }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        private void numericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // This reverses the double-click swap; Hidden rather than Collapsed keeps each
            // element's layout space.
            ContentControl content = (ContentControl) ((Grid) ((TextBox) sender).Parent).Children[0];
            content.Visibility = Visibility.Visible;
            ((TextBox) sender).Visibility = Visibility.Hidden;
        }

        private void numericTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
                return;

            if (e.Key == Key.Return)
            {
                // Enter reuses the lost-focus swap, passing null arguments, which that handler
                // never reads.
                numericTextBox_LostFocus(sender, null);
            }
        }

    }
}
