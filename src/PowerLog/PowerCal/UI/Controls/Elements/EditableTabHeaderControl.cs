/*
 * Lets the user rename a docked pane's tab in place, using a TextBox that the control template
 * must supply as PART_TabHeader. A left double-click enters edit mode, except inside a split pane
 * named ParameterPane or on a pane whose SerializationId is "this.LiveBoard". It then starts a
 * one-shot timer that focuses and selects the text, and hooks the active window's PreviewMouseDown
 * so a click elsewhere commits. Enter commits through UpdateText, which writes the text to the
 * pane's Header, while Escape restores the saved text. The field oldText is shared by these paths:
 * every write to IsInEditMode refreshes it.
 */
using Infragistics.Windows.DockManager;
using Ixravo.PowerCal.ViewModels;
using Ixravo.UI.Utils;
using PowerCal.UI.Controls.Maps.Extensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PowerCal.UI.Controls.Elements
{
    [TemplatePart(Name = "PART_TabHeader", Type = typeof(TextBox))]
    public class EditableTabHeaderControl : ContentControl
    {
        /// <summary>
        /// Registered without metadata, so the mode starts as false.
        /// </summary>
        private static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTabHeaderControl));

        public bool IsInEditMode
        {
            get
            {
                return (bool) this.GetValue(IsInEditModeProperty);
            }
            // The setter reads textBox, so it may only run after OnApplyTemplate has found the
            // template part.
            set
            {
                // An emptied box is refilled from the saved text, and oldText then records the
                // current text as the value Escape will restore.
                if (string.IsNullOrEmpty(textBox.Text)) textBox.Text = oldText;
                oldText = textBox.Text;
                this.SetValue(IsInEditModeProperty, value);
            }
        }

        private TextBox textBox;
        private string oldText;
        private DispatcherTimer timer;

        private delegate void FocusTextBox();

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName yields null when the template has no such part, and in that case no timer
            // or handlers are wired.
            textBox = this.Template.FindName("PART_TabHeader", this) as TextBox;
            if (textBox != null)
            {
                timer = new DispatcherTimer();
                timer.Tick += TimerTick;
                // With a 1 ms interval, focusing waits until the dispatcher reaches the tick
                // instead of running inside the input handler that requested it.
                timer.Interval = TimeSpan.FromMilliseconds(1);
                // The handler runs on key release, so commit and cancel happen when Enter or
                // Escape comes up.
                textBox.PreviewKeyUp += TextBoxKeyDown;
                this.MouseDoubleClick += EditableTabHeaderControlMouseDoubleClick;
            }
        }

        /// <summary>
        /// Hooked only while editing; a press anywhere in the window that is not over the text box
        /// commits the current text.
        /// </summary>
        private void CurrentWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!textBox.IsMouseOver && IsInEditMode)
            {
                UpdateText(textBox);
            }
        }

        public void SetEditMode(bool value)
        {
            IsInEditMode = value;
            // The timer starts for both values, so the focus step also runs when edit mode is
            // switched off.
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each SetEditMode produce exactly one focus attempt.
            timer.Stop();
            MoveTextBoxInFocus();
        }

        private void MoveTextBoxInFocus()
        {
            // Off the UI thread, the method reposts itself at Render priority through the
            // FocusTextBox delegate; with empty text it focuses nothing.
            if (textBox.CheckAccess())
            {
                if (!string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.CaretIndex = 0;
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }
            else
            {
                textBox.Dispatcher.BeginInvoke(DispatcherPriority.Render, new FocusTextBox(MoveTextBoxInFocus));
            }
        }

        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            var sen = sender as TextBox;
            if (e.Key == Key.Escape)
            {
                // The text is restored before the mode changes, so the setter sees the old value
                // and keeps it as oldText.
                textBox.Text = oldText;
                SetEditMode(false);

            }
            else if (e.Key == Key.Return)
            {
                UpdateText(sen);
            }
        }

        private void EditableTabHeaderControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var tabItem = (sender as FrameworkElement).FindParent<PaneTabItem>();
            var cp = tabItem?.Pane;
            // This looks two SplitPane levels up: the split pane that encloses the one holding
            // this header.
            var splitPane = ((sender as FrameworkElement).FindParent<SplitPane>()).FindParent<SplitPane>();

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!(splitPane is null) && splitPane.Name == "ParameterPane")
                {
                    return;
                }
                else if (cp.SerializationId != "this.LiveBoard")
                {
                    SetEditMode(true);
                    // Trap mouse clicks not on the tab label
                    var win = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                    if (win != null)
                    {
                        win.PreviewMouseDown += CurrentWindow_PreviewMouseDown;
                    }
                }
            }
        }

        private void UpdateText(TextBox userInput)
        {
            var cp = (userInput as FrameworkElement).FindParent<PaneTabItem>()?.Pane;

            if (cp != null)
            {
                // Blank or whitespace-only input leaves the header at the saved text rather than
                // clearing it.
                if (string.IsNullOrWhiteSpace(userInput.Text))
                    cp.Header = oldText;
                else
                    cp.Header = userInput.Text;
            }
            // Edit mode is left only after Header is written, because the setter overwrites
            // oldText with whatever the box then holds.
            SetEditMode(false);
            // No longer need to trap mouse clicks on the tab
            var win = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            if (win != null)
            {
                win.PreviewMouseDown -= CurrentWindow_PreviewMouseDown;
            }
        }
    }
}
