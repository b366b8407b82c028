/*
 * Loads a log file into an ObservableDaqBuffer. It builds a replay channel chosen by the file's
 * extension, enumerates its PIDs into a DaqBuffer, feeds every sample into that buffer, and wraps
 * the result once the channel reports completion. OpenFile then starts the buffer's observable and
 * reports and rethrows any failure.
 */
using Common;
using Common.Interfaces;
using DataAcquisition.Models;
using DataAcquisition.Common.Message;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DataAcquisition.Interfaces;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DataAcquisition.Common
{
    public class LogFileOpener
    {
        #region actions

        public static async Task<ObservableDaqBuffer> OpenFile(string logFile, IDataAcquisition dataAcquisition)

        {
            ObservableDaqBuffer newBuffer;
            try
            {
                // The observable starts only after loading finishes. A failure in either step is
                // reported through the located ILog with the file path, then rethrown to the
                // caller.
                newBuffer = await LoadLogFile(logFile, dataAcquisition);
                newBuffer.DaqObservable.Start();
            }
            catch (Exception e)

            {
                DILocator.Instance.One<ILog>().ExceptionReport(e, "Opening file " + logFile + " failed");
                throw e;
            }
            return newBuffer;
        }

        private static async Task<ObservableDaqBuffer> LoadLogFile(string filePath, IDataAcquisition dataAcquisition)
        {
            ObservableDaqBuffer observableDaqBuffer = null;
            DataAcquisition.Models.DaqBuffer interim = null;
            IDaqChannel chan = null;
            IDaqObservable observable = null;
            
            // Channel setup and replay run on a thread-pool task; the result is whatever the
            // completion callback stored, and it is null until that callback runs.
            await Task.Run(() =>
            {
                (chan, observable) = CreateLogFileChannel(filePath, () =>
                    {
                        // The null check lets the completion callback wrap the collected data only
                        // once; after that the channel is disposed.
                        if (chan != null)
                        {
                            observableDaqBuffer = new ObservableDaqBuffer(observable, interim.Pids, interim);
                            chan.Dispose();
                            chan = null;
                        }
                    }, dataAcquisition);

                chan.EnumeratePids((IEnumerable<IPid> pids, Exception e) =>
                {
                    // ApplyChanges and the sample callback below rely on interim having been set
                    // here.
                    interim = new DaqBuffer(pids.ToArray());
                });
                chan.ApplyChanges(PidChangeset.Start(interim.Pids));
                chan.Start((IDaqSample[] samples) =>
                {
                    foreach (var sample in samples)
                    {
                        // Each sample is cast to a double-valued sample. StartTime takes the first
                        // timestamp and EndTime the latest one seen.
                        DaqSample<double> pidSample = (DaqSample<double>) sample;
                        interim.AddEntry(new DaqBuffer.Elem(pidSample.Pid, pidSample.Timestamp, pidSample.Value, false, null));
                        if (interim.StartTime == null) interim.StartTime = pidSample.Timestamp;
                        interim.EndTime = pidSample.Timestamp;
                    }
                });
            });

            return observableDaqBuffer;
        }

        public static (IDaqChannel chan, IDaqObservable observable) CreateLogFileChannel(string filePath, Action onCompleted, IDataAcquisition dataAcquisition)
        {
            string extension = Path.GetExtension(filePath);

            var openLogArguments = OpenLogArguments.FromFile(filePath, OpenLogArguments.Playback.DumpWholeFile, true, onCompleted);
            // The file extension, with its leading dot, selects the provider, and the Replayer
            // stage is appended. The same builder then yields both the channel and the observable.
            IDaqChannelBuilder chanbuild = dataAcquisition.Locate(extension, openLogArguments)
                .Append(DataAcquisitionActorNames.Replayer, new object());

            return (chanbuild.Build(), new DaqObservable(chanbuild, "Log_File_Channel", "Log_File_Observer", false));
            
        }

#endregion actions
}
}
