/*
 * Makes one window the owner of another and has the owned window open centred over it.
 */
using System.Windows;

namespace WindowsCommon.Extensions
{
    public static class WindowExtensions
    {
        public static void CenterOnOwner(this Window popUp, Window owner)
        {
            popUp.Owner = owner;
            popUp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
