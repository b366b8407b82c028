/*
 * Writes a DaqBuffer to a CSV file with one column per PID. The first row holds PID names and the
 * second holds units. Then there is one row for each distinct sample timestamp across all PIDs, in
 * ascending order. Each cell holds the buffer's closest entry for that PID at that time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using DataAcquisition.Lorsatix;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using DataLogging.Common.Interfaces;

namespace DataAcquisition.Lorsatix.Serialization
{
    public class CsvSerializer : IDataLogSerializer
    {
        public string Extension { get { return ".csv"; } }
        public string Filter { get { return "CSV (*.csv;)|*.csv;"; } }



        /// <summary>
        /// Accepts any non-null buffer without checking its contents.
        /// </summary>
        public bool CanSerialize(DaqBuffer buffer)
        {
            if (buffer == null)
                return false;

            return true;
        }

        public void Serialize(DaqBuffer buffer, string outPath)
        {
            try
            {
                var pids = buffer.Pids;

                using (StreamWriter sw = new StreamWriter(outPath))
                {
                    sw.WriteLine(CreateFirstLine(pids));
                    sw.WriteLine(CreateSecondLine(pids));

                    // The SortedSet merges equal timestamps and orders them. So PID A sampled at
                    // t1 and t3, plus PID B at t2, gives three rows, each filled for both PIDs.
                    var allPossibleTimes = GatherAllTimeStamps(buffer); 
                    var thisTSData = new StringBuilder();

                    foreach (var timeStamp in allPossibleTimes)
                    {
                        // The format has no date and an unpadded hour, as in 9:05:03:007, so rows
                        // from different days can print the same time text.
                        thisTSData.Append(timeStamp.ToString("H:mm:ss:fff"));
                        foreach (var pid in pids)
                        {
                            var pidIndex = buffer.PidIndices[pid];
                            // A null closest entry leaves the cell empty, with just the comma.
                            thisTSData.Append("," + buffer.ClosestEntry(pidIndex, timeStamp)?.Value);
                        }
                        sw.WriteLine(thisTSData.ToString());
                        // The builder is reused for every row, so it must be cleared after each
                        // write.
                        thisTSData.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private string CreateFirstLine(IPid[] pids)
        {
            var firstLine = new StringBuilder();
            firstLine.Append("Time");

            foreach (var pid in pids)
            {
                firstLine.Append("," + pid.Name);
            }

            return firstLine.ToString();
        }

        private string CreateSecondLine(IPid[] pids)
        {
            var secondLine = new StringBuilder();
            secondLine.Append("Units");

            foreach (var pid in pids)
            {
                secondLine.Append("," + pid.GetUnit());
            }

            return secondLine.ToString();
        }

        private SortedSet<DateTime> GatherAllTimeStamps(DaqBuffer buffer)
        {
            var allPossibleTimes = new SortedSet<DateTime>();

            foreach (var pid in buffer.Pids)
            {
                buffer.GetSortedDataSnapshot(pid).ForEach(x => { allPossibleTimes.Add(x.Timestamp); });
            }

            return allPossibleTimes;
        }
    }
}
