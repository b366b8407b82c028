// Stand-in for SerilogMetrics' timed operation (the library is not served here): logs the beginning of an
// operation, and on Dispose its completion with the elapsed time, at the warning level when it took too long.
using System;
using System.Diagnostics;
using Serilog;
using Serilog.Events;

namespace SerilogMetrics
{
    public static class LoggerExtensions
    {
        public static IDisposable BeginTimedOperation(this ILogger logger, string description, string identifier,
            LogEventLevel level, TimeSpan? warnIfExceeds, LogEventLevel levelExceeds,
            string beginningMessage, string completedMessage, string exceededOnCompletionMessage)
        {
            return new TimedOperation(logger, description, identifier ?? Guid.NewGuid().ToString(), level, warnIfExceeds,
                levelExceeds, beginningMessage, completedMessage, exceededOnCompletionMessage);
        }
    }

    public sealed class TimedOperation : IDisposable
    {
        private readonly ILogger logger;
        private readonly LogEventLevel level;
        private readonly TimeSpan? warnIfExceeds;
        private readonly LogEventLevel levelExceeds;
        private readonly string completedMessage;
        private readonly string exceededMessage;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public TimedOperation(ILogger logger, string description, string identifier, LogEventLevel level, TimeSpan? warnIfExceeds,
            LogEventLevel levelExceeds, string beginningMessage, string completedMessage, string exceededMessage)
        {
            this.logger = logger.ForContext("TimedOperationId", identifier).ForContext("TimedOperationDescription", description);
            this.level = level;
            this.warnIfExceeds = warnIfExceeds;
            this.levelExceeds = levelExceeds;
            this.completedMessage = completedMessage;
            this.exceededMessage = exceededMessage;
            this.logger.Write(level, beginningMessage);
        }

        public void Dispose()
        {
            stopwatch.Stop();
            var elapsed = stopwatch.Elapsed;
            var timed = logger.ForContext("TimedOperationElapsed", elapsed).ForContext("TimedOperationElapsedInMs", (long)elapsed.TotalMilliseconds);
            if (warnIfExceeds.HasValue && elapsed > warnIfExceeds.Value)
                timed.ForContext("WarningLimit", warnIfExceeds.Value).Write(levelExceeds, exceededMessage);
            else
                timed.Write(level, completedMessage);
        }
    }
}
