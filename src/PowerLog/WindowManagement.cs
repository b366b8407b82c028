/*
 * Decides whether a WPF window is at least partly inside the working area of any monitor. It logs
 * which monitor the window was found on, and on any exception it logs a warning and returns false.
 */
using System;
using System.Windows;
using Ixravo.Utils;
using Serilog;
using System.Linq;

namespace NorveLor.PowerLog;
public class WindowManagement
{
    private readonly ILogger _logger;

    public WindowManagement(ILogger logger)
    {
        _logger = logger;
    }

    public bool IsVisibleOnScreen(Window window)
    {
        try
        {
            // Position and size are truncated toward zero to whole numbers before the intersection
            // test.
            Rect formRectangle = new(
                Convert.ToInt32(Math.Truncate(window.Left)),
                Convert.ToInt32(Math.Truncate(window.Top)),
                Convert.ToInt32(Math.Truncate(window.Width)),
                Convert.ToInt32(Math.Truncate(window.Height))
                );

            Monitor? intersectingMonitor = null;
            // Any stops at the first monitor that intersects, so the recorded monitor is that
            // first one. Overlapping only part of a working area counts as visible.
            var isContained = Monitor.AllMonitors.Any(m =>
            {
                var isIntersecting = m.WorkingArea.IntersectsWith(formRectangle);
                if (isIntersecting)
                {
                    intersectingMonitor = m;
                }
                return isIntersecting;
            });

            var windowName = string.IsNullOrWhiteSpace(window.Name) ? "Window" : window.Name;
            if (isContained)
            {
                var monitorName = string.IsNullOrWhiteSpace(intersectingMonitor?.Name) ? "unnamed monitor" : intersectingMonitor?.Name;
                _logger?.Debug("{WindowName} found on monitor {MonitorName}", windowName, monitorName);
            }
            else
            {
                _logger?.Debug("{WindowName} was not found to be on any monitors", windowName);
            }
            return isContained;
        }
        catch (System.Exception e)
        {
            // Exceptions are swallowed, so callers get false, the same answer as for an off-screen
            // window.
            _logger?.Warning(e, "Failed to determine if application window {MethodName}", nameof(IsVisibleOnScreen));
        }

        return false;
    }
}
