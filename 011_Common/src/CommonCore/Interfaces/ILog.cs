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

        void ExceptionReport(Exception exception, string message = null);
    }
}
