/*
 * Wraps one datalog file path with its chart data, and copies the file elsewhere on save.
 */
namespace DataAcquisition.Pritatia.Log
{
	using System;
	using global::Pritatia.Efi.Datalog.Charts;
	using PowerCal.Interfaces;
	using System.IO;
	using Ixravo.Utils;

	public class PritatiaDataLogFile : IDataLogFile
	{
		public string FilePath { get; private set; }
		public ChartData ChartData { get; private set; }

		public PritatiaDataLogFile(string filePath)
		{
			this.FilePath = filePath;
			// Relative paths resolve against the current directory before becoming the chart
			// data's URI.
			this.ChartData = new ChartData(new Uri(System.IO.Path.GetFullPath(this.FilePath)));
		}

		public object GetData()
		{
			return ChartData;
		}

		/// <summary>
		/// The file name argument is not used; data loads from the path given at construction.
		/// </summary>
		public void Open(string psFileName)
		{
			ChartData.Load(null);
		}

		public void Save(string psFileName)
		{
			string sourceLogPath = NetworkDrives.GetUNCPath(this.FilePath);
			string destLogPath = NetworkDrives.GetUNCPath(psFileName);

			// Paths are compared after UNC mapping, so a mapped drive and its network path count
			// as one file and nothing is copied. Otherwise an existing destination is overwritten.
			if (sourceLogPath != destLogPath)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(destLogPath));
				// Save a copy of the log file to the new datalog folder
				File.Copy(sourceLogPath, destLogPath, true);
			}
		}
	}
}
