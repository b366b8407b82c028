using Common.Interfaces;
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// The program's log: hands on to Serilog's global logger, which the program's start sets up.
    /// </summary>
    [IOCBinder(typeof(ILog))]
    public class SerilogLog : ILog
    {
        public void Diag(string category, string format, params object[] args)
        {
            Serilog.Log.Debug("[{Category}] {Message}", category, Format(format, args));
        }

        public void Debug(string format, params object[] args)
        {
            Serilog.Log.Debug("{Message}", Format(format, args));
        }

        public void Warn(string source, string message)
        {
            Serilog.Log.Warning("[{Category}] {Message}", source, message);
        }

        public void ExceptionReport(Exception exception, string message = null)
        {
            Serilog.Log.Error(exception, "{Message}", message ?? exception.Message);
        }

        private static string Format(string format, object[] args)
        {
            return args.Length == 0 ? format : string.Format(format, args);
        }
    }

    /// <summary>
    /// The program's application settings: the appSettings of its configuration file.
    /// </summary>
    [IOCBinder(typeof(IAppSettingsReaderWriter))]
    public class AppSettingsReaderWriter : IAppSettingsReaderWriter
    {
        public string GetSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }

    /// <summary>
    /// Opens the data files that ship in the program's Files folder, by name.
    /// </summary>
    [IOCBinder(typeof(IStreamManager))]
    public class FileStreamManager : IStreamManager
    {
        public static string FilesFolder => Path.Combine(AppContext.BaseDirectory, "Files");

        public Stream OpenReadStream(string name)
        {
            var path = Path.Combine(FilesFolder, name);
            return File.Exists(path) ? File.OpenRead(path) : null;
        }
    }

    /// <summary>
    /// Runs an update loop on a worker thread, about every <see cref="Period"/>.
    /// </summary>
    [IOCBinder(typeof(IAsyncStub), IOCBinderPolicy.Transient)]
    public class TaskAsyncStub : IAsyncStub
    {
        public static readonly TimeSpan Period = TimeSpan.FromMilliseconds(20);

        public void UpdateLoop(Func<float, bool> update)
        {
            Task.Run(() =>
            {
                var last = DateTime.UtcNow;
                do
                {
                    Thread.Sleep(Period);
                    var now = DateTime.UtcNow;
                    var delta = (float)(now - last).TotalSeconds;
                    last = now;
                    if (!update(delta))
                    {
                        break;
                    }
                }
                while (true);
            });
        }
    }
}
