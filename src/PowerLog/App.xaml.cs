using System.Reflection;
using System.Windows;
using PowerCal.UI.Controls;
using Serilog;
using Serilog.Events;

namespace NorveLor.PowerLog {
	/// <summary>
	/// PowerLog's start: sets up the file logger, loads the default theme (the controls' default styles) and opens the
	/// main window, which opens the log file named first on the command line.
	/// </summary>
	public partial class App : Application {
		public static string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

		protected override void OnStartup(StartupEventArgs e) {
			base.OnStartup(e);
			Logging.Serilog.SetupFileLogger(@"%LOCALAPPDATA%\PowerLog\Logs", "PowerLog.log", LogEventLevel.Information);
			Log.Information("PowerLog {Version} starting", Version);
			new ResourceSupplier().SetTheme(ResourceSupplier.Theme.Default);
			new MainWindow(Log.Logger, e.Args).Show();
		}

		protected override void OnExit(ExitEventArgs e) {
			Log.CloseAndFlush();
			base.OnExit(e);
		}
	}
}
