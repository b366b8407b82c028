using Ixravo.Utils;
using NorveLor.PowerLog.ViewModels;
using Serilog;
using Serilog.Events;
using System.IO;
using System.Text;
using Xunit;

namespace PowerLog.Tests
{
    public class LoggingAndUpdateTests
    {
        [Fact]
        public void LogFileIsEncryptedAndReadsBackAcrossSessions()
        {
            var folder = Directory.CreateTempSubdirectory("log").FullName;
            var previous = Log.Logger;
            try
            {
                NorveLor.Logging.Serilog.SetupFileLogger(folder, "PowerLog.log", LogEventLevel.Debug, false);
                Log.Debug("Opened {File}", "run1.csv");
                Log.CloseAndFlush();
                NorveLor.Logging.Serilog.SetupFileLogger(folder, "PowerLog.log", LogEventLevel.Information, false);
                Log.Debug("Hidden below the level");
                Log.Information("Opened {File}", "run2.csv");
                Log.CloseAndFlush();
            }
            finally
            {
                Log.Logger = previous;
            }

            var path = Path.Combine(folder, "PowerLog.log");
            var bytes = File.ReadAllBytes(path);
            Assert.DoesNotContain("Opened", Encoding.UTF8.GetString(bytes));
            var plain = new MemoryStream();
            using (var decrypting = new LogEncryptor().OnFileOpened(path, plain, Encoding.UTF8))
            {
                decrypting.Write(bytes, 0, bytes.Length);
            }
            var text = Encoding.UTF8.GetString(plain.ToArray());
            Assert.Contains("[DBG] Opened run1.csv", text);
            Assert.Contains("[INF] Opened run2.csv", text);
            Assert.DoesNotContain("Hidden", text);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UpdateCheckFindsTheProgramUpToDate()
        {
            using var updater = new UpdaterLogicViewModel();

            Assert.Equal(UpdaterLogicViewModel.ResultTypes.AlreadyUpToDate, updater.GetAvailableUpdate(true).Result);
            Assert.Throws<System.InvalidOperationException>(() => updater.ApplyUpdate());
        }
    }
}
