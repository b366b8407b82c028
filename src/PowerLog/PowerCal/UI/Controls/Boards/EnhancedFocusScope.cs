using System.Windows;
using System.Windows.Input;

namespace PowerCal.UI.Controls.Boards
{
    /// <summary>
    /// Keyboard focus within a focus scope (CanvasBoardContrainer: a board item that is clicked gets the keyboard
    /// back to the element that last had focus inside it).
    /// </summary>
    public static class EnhancedFocusScope
    {
        public static void SetFocusOnActiveElementInScope(UIElement element)
        {
            if (element == null)
                return;
            var scope = FocusManager.GetFocusScope(element);
            var active = scope != null ? FocusManager.GetFocusedElement(scope) : null;
            Keyboard.Focus(active ?? element);
        }
    }
}
