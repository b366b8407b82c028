/*
 * Holds the template name, the template version and the load errors, taken either from a
 * Calibration or passed in directly. It offers them sorted for display and writes them out as
 * text. SaveLog asks the user for a file and writes a readable summary with a header through
 * WriteErrorSummaryToStream. WriteErrorsToStream writes a tab-separated form with no header. Both
 * writers leave the stream open, so whoever opened it must close it.
 */
using PowerCal.Model;

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Calibrations;
using Calibrations.Exceptions;


using Microsoft.Win32;


// This file contains the view model used to display and save errors that occured when loading a tune in the PCM


namespace PowerCal.UI.Dialogs.TuneLoadErrors
{
    public class TuneLoadErrorsViewModel
    {
        #region ctor
        public TuneLoadErrorsViewModel(Calibration calibration)
        {
            Template = calibration.TemplateName;
            TemplateRev = calibration.TemplateVersion;
            _errors = calibration.LoadErrors;
        }
        public TuneLoadErrorsViewModel(string template, string templateVersion, IList<CalibrationItemException> errors)
        {
            Template = template;
            TemplateRev = templateVersion;
            _errors = errors;
        }
        #endregion

        #region properties
        public string Template { get; private set; }
        public string TemplateRev { get; private set; }

        private IEnumerable<CalibrationItemException> _errors;
        public IEnumerable<CalibrationItemException> Errors
        {
            get
            {
                // Sorted again on every read. Higher ItemErrorType values come first, and ties are
                // ordered by item name, so "Alpha" comes before "Beta".
                return _errors.OrderByDescending(x => x.ItemErrorType).ThenBy(x => x.CalibrationItemName);
            }
        }
        #endregion

        /// <summary>
        /// Writes out the list of file errors to a text file chosen by the user. Currently this method does not support 
        /// canceling messages while writing out the file.
        /// </summary>
        public async void SaveLog()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                string currentDate = DateTime.Now.ToString("yyyyMMdd");
                // A template named T1 gives a default of "T1_" followed by an eight-digit
                // year-month-day stamp and "_errorlog.txt".
                dialog.FileName = Template + "_" + currentDate + "_errorlog.txt"; // Default file name
                dialog.DefaultExt = ".txt"; // Default file extension
                dialog.Filter = "Text documents (.txt)|*.txt"; // Filter files by extension

                // Show save file dialog box
                bool? result = dialog.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    // Save document
                    var path = dialog.FileName;

                    // An existing file is emptied before writing; otherwise a new one is created.
                    FileMode fileMode =
                        File.Exists(path) ?
                            FileMode.Truncate :
                            FileMode.CreateNew;

                    // Disposing this stream after the awaited write closes the file, since the
                    // writer inside does not.
                    using (Stream stream = new FileStream(path, fileMode))
                    {
                        await WriteErrorSummaryToStream(stream);
                    }
                }

            }
            catch
            {
                // Any failure, from the dialog or the file, becomes a TuneException with this
                // fixed text, and the original exception is not attached.
                throw new TuneException("Could not save log file.");
            }
        }
        public async Task WriteErrorSummaryToStream(Stream stream)
        {
            // A null or empty error list writes nothing at all, not even the header.
            if(_errors != null && _errors.Count() > 0)
            {
                // Create Header
                string revStr = string.IsNullOrWhiteSpace(TemplateRev) ? "" : " - Version " + TemplateRev;
                // The "g" format gives the short date and time in the current culture.
                string logDateStr = "Log created: " + DateTime.Now.ToString("g");
                string fileDescription = Template + revStr + "\n" + logDateStr + "\n\n";

                // Write Header
                using(StreamWriter writer = new StreamWriter(stream, Encoding.ASCII, bufferSize: 512, leaveOpen: true))
                {
                    // The header uses "\n" breaks, while the lines below use the writer's default
                    // newline. ASCII encoding writes any non-ASCII character as '?'.
                    await writer.WriteAsync(fileDescription);

                    // Write each error with tabs
                    foreach (var error in Errors)
                    {
                        // Each item prints as "Name:", then one "\t- detail" line per internal
                        // detail, then a blank line.
                        await writer.WriteLineAsync(error.CalibrationItemName + ":");
                        foreach (var issue in error.InternalDetails)
                        {
                            await writer.WriteLineAsync("\t- " + issue);
                        }
                        await writer.WriteLineAsync();
                    }
                    // Flushing before the writer is disposed makes sure the buffered text reaches
                    // the stream, which is left open.
                    await writer.FlushAsync();
                }

            }
        }

        /// <summary>
        /// Synchronous form with no header: "name\ttype\tmessage" on one line, then each detail on
        /// its own tab-indented line, with no blank separators.
        /// </summary>
        public void WriteErrorsToStream(Stream stream)
        {
            if (_errors != null && _errors.Count() > 0)
            {
                using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII, bufferSize: 512, leaveOpen: true))
                {
                    foreach (var error in Errors)
                    {
                        writer.Write(error.CalibrationItemName + "\t" + error.ItemErrorType.ToString() + "\t");
                        if (!string.IsNullOrWhiteSpace(error.Message))
                        {
                            writer.WriteLine(error.Message);
                        }
                        else
                        {
                            writer.WriteLine();
                        }
                        foreach (var issue in error.InternalDetails)
                        {
                            writer.WriteLine("\t" + issue);
                        }
                    }
                    writer.Flush();
                }
            }
        }
    }
}
