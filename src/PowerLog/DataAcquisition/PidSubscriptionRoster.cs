using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using DataAcquisition.Interfaces;

namespace DataAcquisition
{
    internal class PidDaqState
    {
        public int ReferenceCount 
        { 
            get; 
            set; 
        }

        public int Index
        {
            get;
            set;
        }

        public bool Passthrough 
        { 
            get; 
            set; 
        }
    }

    /// <summary>
    /// Tracks which subscribers (channels) aare subscribed to which PIDs.
    /// Clients register and unregister PIDs by owning channel, and we
    /// determine when they should turn on or off.
    /// </summary>
    public class PidSubscriptionRoster 
    {
        // Who is interested in the PID's value? When we go from 0->1, 
        // we should start; when we go from 1->0, we should stop.
        // This is tracked in a dictionary of PIDs -> subscribers.
        private Dictionary<IPid, HashSet<IDaqChannel>> SubscribersByPid;

        public PidSubscriptionRoster() 
        {
            SubscribersByPid = new Dictionary<IPid, HashSet<IDaqChannel>>();
        }

        public IEnumerable<IPid> GetActivePids() 
        {
            // StopAll leaves empty sets in the dictionary, so the count check is what keeps those
            // PIDs out.
            return SubscribersByPid.Where(a => a.Value.Count > 0).Select(b => b.Key);
        }

        public IEnumerable<IPid> GetActivePidsInChannel(IDaqChannel channel)
        {
            // This is evaluated lazily over the live dictionary. Changing subscriptions while it
            // is being enumerated throws InvalidOperationException.
            return SubscribersByPid.Where(a => a.Value.Contains(channel)).Select(b => b.Key);
        }

        public void UpdateSubscriptions(IDaqChannel forWhom, PidChangeset changeset) 
        {
            if (changeset == PidChangeset.StopAll) {
                // Removes the channel from every PID but keeps the empty sets. GetActivePids
                // filters them out.
                foreach (var set in SubscribersByPid.Values) {
                    set.Remove(forWhom);
                }
            } else {
                // Starts are applied before stops. A PID listed in both therefore ends up not
                // subscribed for this channel.
                if (changeset.PidsToStart != null) {
                    changeset.PidsToStart.ForEach((pid) => {
                        AddSubscriberEntry(pid, forWhom);
                    });
                }

                if (changeset.PidsToStop != null) {
                    changeset.PidsToStop.ForEach((pid) => {
                        RemoveSubscriberEntry(pid, forWhom);
                    });
                }
            }
        }

        private void AddSubscriberEntry(IPid pid, IDaqChannel channel) 
        {
            HashSet<IDaqChannel> list = null;
            // The set makes a repeated start by the same channel a no-op. There is no per-channel
            // count, so one stop undoes any number of starts.
            if (SubscribersByPid.TryGetValue(pid, out list)) {
                // This PID has been seen before, and someone registered as 
                // interested in that PID. There is no further work.
                list.Add(channel);
            } else {
                // This is the first time we've seen a ref on this PID
                SubscribersByPid.Add(pid, new HashSet<IDaqChannel>() { channel });
            }
        }

        private void RemoveSubscriberEntry(IPid pid, IDaqChannel channel) 
        {
            // We should not (in theory) encounter a situation where we remove
            // one more than we've added for any particular PID. 

            // If we do anyway, it probably means that we killed the channel but it has
            // somehow come back to life (it does lazy disposal) and wants to update the
            // registration.

            // In theory we shouldn't have to check the entry for null (because if something was
            // added, it should be there) but best to be safe
            HashSet<IDaqChannel> list = null;
            if (SubscribersByPid.TryGetValue(pid, out list)) {
                list.Remove(channel);
            }
            // Dropping an empty entry keeps the dictionary from growing. list is still null when
            // the PID was never added.
            if (list != null && list.Count == 0) SubscribersByPid.Remove(pid);
        }
    }
}
