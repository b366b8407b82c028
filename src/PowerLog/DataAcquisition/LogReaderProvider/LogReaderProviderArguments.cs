/*
 * Carries the file to play, plus the callback the log reader calls with null at end of log or with
 * the exception thrown while opening the file.
 */
using System;

namespace DataAcquisition.LogReaderProvider
{
    public class LogReaderProviderArguments
    {
        public string FileName
        {
            get;
            set;
        }
        public Action<Exception> EndOfLogCallback
        {
            get;
            set;
        }
        public LogReaderProviderArguments(string fileaName, Action<Exception> endOfLogCallback)
        {
            FileName = fileaName;
            EndOfLogCallback = endOfLogCallback;
        }
    }
}
