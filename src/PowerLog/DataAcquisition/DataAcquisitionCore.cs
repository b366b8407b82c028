/*
 * Central registry for acquisition. Actors come from imported injectable components, and Locate
 * starts channel builders that register their channels back here. Channels and observables are
 * kept in lists guarded by locks. Each registered item removes itself when it raises OnDispose.
 * Dispose disposes every actor that is an IDaqProvider.
 */
using DataAcquisition.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace DataAcquisition
{
    [IOCBinder(typeof(IDataAcquisition))]
    [IOCBinder(typeof(IRegisterDaqObservable))]
    public class DataAcquisitionCore : IDataAcquisition, IRegisterDaqObservable
    {
        [IOCImportMany]
        internal IEnumerable<IDaqInjectableComponent> Injectables { get; set; }
        private IEnumerable<IDaqActor> _actors;
        internal IEnumerable<IDaqActor> Actors
        {
            get
            {
                // Caches a deferred LINQ query rather than a list, so each enumeration re-filters
                // Injectables; the import must be set before first access.
                return _actors ?? (_actors = Injectables.Where((i) => i is IDaqActor).Cast<IDaqActor>());
            }
        }

        IList<IDaqChannel> MasterChannelList;
        IList<IDaqObservable> MasterDaqObservableList;

        /// <summary>
        /// Both properties copy the list under its lock, so callers can iterate while channels
        /// register or remove themselves.
        /// </summary>
        public IDaqChannel[] Channels { get { lock (MasterChannelList) return MasterChannelList.ToArray(); } }
        public IDaqObservable[] DaqObservables { get { lock (MasterDaqObservableList) return MasterDaqObservableList.ToArray(); } }
        public DataAcquisitionCore()
        {
            MasterChannelList = new List<IDaqChannel>();
            MasterDaqObservableList = new List<IDaqObservable>();
        }

        public void Dispose()
        {
            // Dispose all providers
            foreach (IDaqActor node in Actors)
                if (node is IDaqProvider)
                    ((IDaqProvider)node).Dispose();
        }

        public IDaqChannelBuilder Locate(string regex)
        {
            return Locate(regex, null);
        }

        public IDaqChannelBuilder Locate(string regex, object arguments)
        {
            var match = DaqChannelBuilder.LocateStatic(regex, arguments, Actors);
            if (match == null) return null;
            return new DaqChannelBuilder(new List<IDaqActor>() { match }, Actors, this);
        }



        internal void RegisterDaqChannel(IDaqChannel daqChannel)
        {
            // The removal handler uses the same lock as the add, so disposal on another thread
            // cannot interleave with list changes.
            daqChannel.OnDispose += (s, e) => { lock (MasterChannelList) MasterChannelList.Remove(daqChannel); };
            lock (MasterChannelList) MasterChannelList.Add(daqChannel);
        }

        void IRegisterDaqObservable.RegisterDaqObservable(IDaqObservable daqObservable)
        {
            daqObservable.OnDispose += (s, e) => { lock (MasterDaqObservableList) MasterDaqObservableList.Remove(daqObservable); };
            lock (MasterDaqObservableList) MasterDaqObservableList.Add(daqObservable);
        }
    }
}
