using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Ixravo.Utils
{
    /// <summary>
    /// A display of this computer: its name and the area that windows may take (without the task bar).
    /// </summary>
    public class Monitor
    {
        public static IEnumerable<Monitor> AllMonitors =>
            Screen.AllScreens.Select(s => new Monitor
            {
                Name = s.DeviceName,
                WorkingArea = new Rect(s.WorkingArea.X, s.WorkingArea.Y, s.WorkingArea.Width, s.WorkingArea.Height)
            }).ToList();

        public string Name { get; private set; }

        public Rect WorkingArea { get; private set; }
    }
}
