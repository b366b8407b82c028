/*
 * Maps a split panel position to a display slot and to its mirror position.
 */
namespace PowerCal.UI.Controls.Enums
{
    public static class SplitPanelPositionExtensions
    {
        /// <summary>
        /// Right and Bottom map to 2, Left and Top to 0, and Unassigned or any other value to -1; 1
        /// is never returned.
        /// </summary>
        public static int ToDisplayIndex(this SplitPanelPosition value)
        {
            switch (value)
            {
                case SplitPanelPosition.Right:
                case SplitPanelPosition.Bottom:
                    return 2;
                case SplitPanelPosition.Left:
                case SplitPanelPosition.Top:
                    return 0;
                case SplitPanelPosition.Unassigned:
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Applying this twice returns any of the four sides unchanged, while every other value
        /// becomes Unassigned.
        /// </summary>
        public static SplitPanelPosition Opposite(this SplitPanelPosition value)
        {
            switch (value)
            {
                case SplitPanelPosition.Left:
                    return SplitPanelPosition.Right;
                case SplitPanelPosition.Right:
                    return SplitPanelPosition.Left;
                case SplitPanelPosition.Top:
                    return SplitPanelPosition.Bottom;
                case SplitPanelPosition.Bottom:
                    return SplitPanelPosition.Top;
                default:
                    return SplitPanelPosition.Unassigned;
            }
        }
    }
}
