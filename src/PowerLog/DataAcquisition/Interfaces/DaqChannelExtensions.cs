/*
 * Wraps the callback-based EnumeratePids in a Task that completes with the pids, or faults with
 * the exception the callback reports.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataAcquisition.Message;
using DataAcquisition.Models;

namespace DataAcquisition.Interfaces
{
    public static class DaqChannelExtensions
    {
        public static Task<IEnumerable<IPid>> EnumeratePidsAsync(this IDaqChannel self, TimeSpan? timeout)
        {
            var tcs = new TaskCompletionSource<IEnumerable<IPid>>();
            self.EnumeratePids(new EnumerationDelegate((pids, exception) =>
            {
                if(exception != null)
                {
                    tcs.TrySetException(exception);
                    return;
                }

                tcs.TrySetResult(pids);
                return;
            }));
            // With a timeout, the task faults with TimeoutException if the callback has not
            // completed it first; the TrySet calls make whichever comes second a no-op. A null
            // timeout waits indefinitely.
            if (timeout.HasValue)
            {
                Task.Delay(timeout.Value).ContinueWith(_ => tcs.TrySetException(new TimeoutException()));
            }
            return tcs.Task;
        }

    }
}
