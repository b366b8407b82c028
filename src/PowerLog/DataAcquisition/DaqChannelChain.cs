namespace DataAcquisition
{
    using DataAcquisition.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class DaqChannelChain : IDaqChannel
    {
        public string Name { get; set; }

        private List<IDaqActor> Nodes;
        /// <summary>
        /// One entry per provider. Start subscribes each entry and Stop unsubscribes the same
        /// delegate instance.
        /// </summary>
        private Dictionary<IDaqProvider, ChannelDaqDelegate> DataLambdas;
        private DaqDelegate PrincipalCallback;
        private DaqChannelState ChannelState;

        public event EventHandler OnDispose;

        public DaqChannelChain(IEnumerable<IDaqActor> nodes)
        {
            Nodes = nodes.ToList();
            DataLambdas = new Dictionary<IDaqProvider, ChannelDaqDelegate>();
            ChannelState = new DaqChannelState();
            CreateDataPipeline();
        }

        /// <summary>
        /// Builds one delegate shared by every provider. Samples flow cache, then transformers in
        /// list order, then filter, then the callback. For nodes [T0, P, T1] that is CacheSamples,
        /// T0, T1, FilterDaq. A provider listed twice makes the dictionary Add throw.
        /// </summary>
        private void CreateDataPipeline()
        {
            ChannelDaqDelegate principalLambda = (CachedSample[] x) => FilterDaq(x);
            //Indexing the nodes in reverse order allows us to enforce creation of higher order lambdas which capture the lower order lambdas.
            for (int i = Nodes.Count - 1; i >= 0; i--)
            {
                // Only transformers join the data path. Providers and other nodes are skipped
                // here.
                if (Nodes[i] is IDaqTransformer richNode)
                {
                    // Capture higher order lambdas to create a reverse chain
                    ChannelDaqDelegate lambda = principalLambda;
                    principalLambda = (CachedSample[] x) =>
                    {
                        lambda(richNode.TransformSamples(x));
                    };
                }
            }

            ChannelDaqDelegate cacheLambda = principalLambda;
            // The top level call receives data from the provider and first passes it into the channel state cache.
            principalLambda = (CachedSample[] x) => cacheLambda(ChannelState.CacheSamples(x));

            // Every IDaqProvider in our chain gets the cache injection lambda, which is hooked to its data pipeline on Start.
            foreach (var provider in Nodes.Where((n) => n is IDaqProvider))
                DataLambdas.Add((IDaqProvider)provider, principalLambda);


        }

        /// <summary>
        /// Each node's EnumeratePids is passed the next node's continuation, so Nodes[0] runs first
        /// and onEnumeration receives the final list. The first non-null error skips every
        /// remaining node and is reported with a null list.
        /// </summary>
        public void EnumeratePids(EnumerationDelegate onEnumeration)
        {
            // This process is happening in reverse since we iterate from the provider to the consumer/channel. each one adding it's set of PIDs on the way there.
            // Consumers may or may not modify PID information.
            EnumerationDelegate lambda = (p, e) => onEnumeration(p, e);
            for (int i = Nodes.Count - 1; i >= 0; i--)
            {
                IDaqActor daqNode = Nodes[i];
                EnumerationDelegate temp = lambda;
                lambda = (p, e) =>
                {
                    if (e != null)
                    {
                        onEnumeration(null, e);
                        return;
                    }
                    daqNode.EnumeratePids(p, temp);
                };
            }
            // Enumeration starts from an empty list with no error.
            lambda(new List<IPid>(), null);
        }

        /// <summary>
        /// Attempt to change the sampling operations of the entire <see cref="DaqChannelChain"/>.
        /// </summary>
        /// <param name="changeset"> New PIDs to start or stop sampling from. </param>
        public void ApplyChanges(PidChangeset changeset)
        {
            // fill changeset with empty arrays if they are null
            if (changeset.PidsToStart == null)
                changeset.PidsToStart = new List<IPid>();

            // These fills modify the caller's object, including the shared StopAll instance.
            if (changeset.PidsToStop == null)
                changeset.PidsToStop = new List<IPid>();

            // apply filter parameters first
            ChannelState.UpdateFilter(changeset);

            // PID changes pass through the transformers from last to first, the reverse of the
            // order data flows through them.
            PidChangeset cs = changeset;
            // provoke any discriptors to change their pid values accordingly, if a discriptor removes a pid, we accept this fact as a challenge to our expectations and will act as if the discriptor pid start/stop
            // includes the PID.
            for (int i = Nodes.Count - 1; i >= 0; i--)
            {
                IDaqTransformer desc = Nodes[i] as IDaqTransformer;
                if (desc != null)
                {
                    cs = desc.TransformPids(cs);
                }
            }

            // Providers receive the aggregated changeset from the channel state, not the
            // transformer output directly.
            cs = ChannelState.ProcessAggregateChangeset(cs);

            foreach (var provider in Nodes.Where((n) => n is IDaqProvider))
            {
                // Each provider gets its own list copies, so one provider changing its lists
                // cannot affect another.
                PidChangeset providerPidset = new PidChangeset();
                providerPidset.PidsToStart = cs.PidsToStart.ToList();
                providerPidset.PidsToStop = cs.PidsToStop.ToList();
                ((IDaqProvider)provider).ApplyChanges(this, providerPidset);
            }
        }


        public void Start(DaqDelegate onNext)
        {
            // Set before subscribing, because FilterDaq invokes it as soon as a provider raises
            // data.
            PrincipalCallback = onNext;
            foreach (IDaqActor node in Nodes)
            {
                IDaqProvider provider = node as IDaqProvider;
                if (provider != null && DataLambdas.ContainsKey(provider) && DataLambdas[provider] != null)
                {
                    provider.DataAvailable += DataLambdas[provider];
                }
            }

            // Providers are started only after every provider has been subscribed.
            foreach (IDaqProvider provider in DataLambdas.Keys)
            {
                provider.Start();
            }
        }

        public void Stop()
        {
            foreach (var node in Nodes)
                if (node is IDaqProvider provider)
                    provider.DataAvailable -= DataLambdas[provider];

            // An empty delegate rather than null lets a late FilterDaq call discard samples
            // instead of throwing.
            PrincipalCallback = (IDaqSample[] dsKeyValues) => { };
        }

        public void SendMessage(IDaqActorMessage message)
        {
            foreach (IDaqActor node in Nodes)
            {
                if (node is IDaqMessageHandler)
                {
                    ((IDaqMessageHandler)node).OnMessage(message);
                }
            }
        }

        public override string ToString()
            => Name;


        protected void FilterDaq(CachedSample[] samples)
            => PrincipalCallback(ChannelState.FilterSamples(samples));

        public IEnumerable<IPid> GetActivePids()
            => ChannelState.GetActivePids();


        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Exceptions are swallowed so the fields are still cleared and the object is
                    // still marked disposed.
                    try
                    {
                        OnDispose?.Invoke(this, null);
                        ApplyChanges(PidChangeset.StopAll);
                        Stop();
                    }
                    catch (Exception) { }
                    Nodes = null;
                    DataLambdas = null;
                    PrincipalCallback = null;
                    ChannelState = null;

                }

                IsDisposed = true;
            }
        }

        bool IsDisposed = false;
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
