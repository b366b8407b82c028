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
                    tcs.SetException(exception);
                    return;
                }

                tcs.SetResult(pids);
                return;
            }));
            return tcs.Task;
        }

    }
}
