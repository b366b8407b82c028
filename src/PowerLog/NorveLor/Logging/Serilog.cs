/*
 * Builds the global Serilog logger, which writes to one file under a directory whose environment
 * variables are expanded. Log.Logger is assigned in every case, and if the file setup throws, the
 * Debug output sink is added so some logging remains.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;
using Ixravo.Utils;

namespace NorveLor.Logging
{
    public static class Serilog
    {
        /// <summary>
        /// Initializes the Serilog logger defaults
        /// </summary>
        public static void SetupFileLogger(string directoryPath, string fileName, LogEventLevel initialMinimumLogEventLevel, bool includeDebugConsoleLogging = true)
        {
            var loggerConfiguration = new LoggerConfiguration();
            try
            {
                var logPath = Path.Combine(Environment.ExpandEnvironmentVariables(directoryPath), fileName);
                // The switch only sets the starting minimum level; it is kept in this local alone,
                // so that level cannot be changed once the method returns.
                var levelSwitch = new LoggingLevelSwitch(initialMinimumLogEventLevel);

                // One file that never rolls; 1 * 1024 * 1024 * 1024 is 1,073,741,824 bytes, which
                // still fits in an int, and with size rolling off Serilog stops writing to the
                // file once it reaches that size.
                loggerConfiguration
                    .MinimumLevel.ControlledBy(levelSwitch)
                    .WriteTo.File(logPath,
                                  rollingInterval: RollingInterval.Infinite,
                                  outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                  rollOnFileSizeLimit: false,
                                  fileSizeLimitBytes: 1 * 1024 * 1024 * 1024, //1GB Limit
                                  hooks: new LogEncryptor(),
                                  flushToDiskInterval: TimeSpan.FromMilliseconds(100),
                                  retainedFileCountLimit: 31);
                    
            }
            catch (Exception)
            {
                includeDebugConsoleLogging = true; //If there was a problem setting up the primary logger, at least create a fallback debug log
            }
            finally
            {

                if (includeDebugConsoleLogging) 
                    loggerConfiguration.WriteTo.Debug();    //Also log to the Visual Studio Output/Debug window
                    
                // Runs whether or not setup threw, so the logger is always replaced and the entry
                // below goes to whichever sinks were configured.
                Log.Logger = loggerConfiguration.CreateLogger();
                Log.Information("Logger initialized");
            }
        }
    }
}
