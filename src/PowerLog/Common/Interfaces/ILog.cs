using System;

namespace Common.Interfaces
{
    /// <summary>
    /// The program's diagnostic log.
    /// </summary>
    public interface ILog
    {
        void Diag(string category, string format, params object[] args);

        void Debug(string format, params object[] args);

        void Warn(string source, string message);

        void ExceptionReport(Exception exception, string message = null);
    }
}
