/*
 * Offers two kinds of file helper: one trims a folder down to its newest files, and the others
 * work on file dialogs. FilteredExtensions pulls the extensions out of a dialog's filter string,
 * which is the kind of list ShowDialog takes as its valid extensions when it forces a confirmed
 * save name onto an allowed extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Serilog;

namespace NorveLor.Utilities.FileSystem
{
    public class FileManagement
    {
        private readonly ILogger _logger;

        public FileManagement(ILogger logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// Only files directly in the folder count, not subfolders. For example, 35 files with
        /// totalFilesToKeep 31 gives 4, so the 4 with the earliest creation times are deleted; 31
        /// or fewer files removes nothing.
        /// </summary>
        public void PruneOldFiles(string path, int totalFilesToKeep)
        {
            var expandedPath = Environment.ExpandEnvironmentVariables(path);
            var logFolder = new DirectoryInfo(expandedPath);
            var files = logFolder.EnumerateFiles();
            var numberOfFilesToDelete = files.Count() - totalFilesToKeep;
            if (numberOfFilesToDelete < 1)
            {
                _logger?.Debug("No files to prune from {FilePath}", expandedPath);
                return;
            }
            var oldestFiles = files.OrderBy(i => i.CreationTime).Take(numberOfFilesToDelete);
            _logger?.Debug("Pruning {FilesToRemove} from {FilePath}", oldestFiles, expandedPath);
            foreach (var file in oldestFiles)
            {
                _logger?.Verbose("Deleting file {FileToDelete}", file);
                File.Delete(file.FullName);
            }
            _logger?.Verbose("Pruning complete");
        }
    }

    public static class FileDialogExtensions
    {
        /// <summary>
        /// Returns the dialog's own result and checks the name only after the user confirms. The
        /// match is case sensitive, so .CSV fails when only .csv is listed. For example, typing
        /// report with fallback .csv gives an empty extension, and the name becomes report.csv.
        /// </summary>
        public static bool? ShowDialog(this SaveFileDialog saveFileDialog, IEnumerable<string> validExtensions, string fallbackExtension, ILogger logger = null)
        {
            if (validExtensions == null || !validExtensions.Any())
            {
                throw new System.ArgumentException($"'{nameof(validExtensions)}' cannot be null or empty.", nameof(validExtensions));
            }

            if (fallbackExtension == null)
            {
                throw new System.ArgumentNullException();
            }

            var result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                string ext = Path.GetExtension(saveFileDialog.FileName);

                // This will happen if a user manually enters a filename in the save file dialog without an extension
                if (!(validExtensions.Contains(ext)))
                {
                    logger?.Warning("User entered an invalid file extension {Extension}, overriding with the fallback {FallbackExtension}", ext, fallbackExtension);
                    saveFileDialog.FileName = Path.ChangeExtension(saveFileDialog.FileName, fallbackExtension);
                }
            }

            return result;
        }

        public static IEnumerable<string> FilteredExtensions(this FileDialog saveFileDialog)
        {
            // For example, the filter CSV|*.csv;*.txt|All|*.* keeps *.csv;*.txt and *.*, splits
            // them at the semicolons and strips the asterisks, giving .csv, .txt and a lone dot.
            return saveFileDialog.Filter.Split('|')
                .Where(fileType => fileType.StartsWith("*."))
                .SelectMany(delimitedExtensions => delimitedExtensions.Split(';'))
                .Select(extension => extension.Replace("*", ""));
        }

    }

}
