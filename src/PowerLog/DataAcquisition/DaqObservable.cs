namespace DataAcquisition
{
    using global::Common;
    using global::Common.Interfaces;
    using DataAcquisition.Interfaces;
    using DataAcquisition.Message;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Implementation of the daq observable interface, this owns the daq session and represents the outer domain of the daq network
    /// </summary>
    public class DaqObservable : IDaqObservable, IDisposable
    {
        protected bool _IsBatchMode;
        protected string _CurrentChannelName;

        #region S U B S C R I P T I O N   G R A P H   O U T R I G H T   S T O R A G E

        //Daq observable tracks subscriptions keyed by PID
        protected Dictionary<IPid, List<System.IObserver<bool>>> BooleanSubscriptions;
        protected Dictionary<IPid, List<System.IObserver<string>>> EnumSubscriptions;
        protected Dictionary<IPid, List<System.IObserver<double>>> NumericSubscriptions;
        protected Dictionary<string, IDaqChannel> Channels;
        protected string DefaultChannelName;
        #endregion

        #region I M P L E M E N T S   I D A Q   O B S E R V A B L E

        /// <summary>
        /// Get of the fully qualified name of the daq observable, unique per session
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Get a local cache of the available data acquisition PIDs
        /// </summary>
        public IPid[] Pids { get; protected set; }

        /// <summary>
        /// Get/set whether the current channel delivers subscriptions in batch mode
        /// </summary>
        public bool IsBatchMode
        {
            get
            {
                return this._IsBatchMode;
            }
            set
            {
                this._IsBatchMode = value;
                Channels[CurrentChannel].SendMessage(new SetDaqSubscriptionMode(_IsBatchMode));
            }
        }

        public bool IsDataStreamingActive
        {
            get
            {
                GetStreamingStatusMessage msg = new GetStreamingStatusMessage();
                this.SendMessage(msg);
                return msg.DataStreamingIsActive;
            }
        }

        /// <summary>
        /// Gets and sets the data channel
        /// </summary>
        public string CurrentChannel
        {
            get
            {
                return this._CurrentChannelName;
            }
            set
            {
                if (!Channels.ContainsKey(value))
                {
                    throw new Exception("Attempted to set an unavailable channel");
                }

                this.Log.Diag("DaqObservable", "{0} is switching channels From: {1}, To: {2}", Name, _CurrentChannelName, value);
                //Gonna tell the channel all the active pids on the current channel
                IEnumerable<IPid> pidsToRecreate = Channels[CurrentChannel].GetActivePids();

                //Need to stop the current channel in order to switch to the next one
                Channels[CurrentChannel].ApplyChanges(PidChangeset.StopAll);
                Channels[CurrentChannel].Stop();

                this._CurrentChannelName = value;

                //Connect the observable to the new channel
                Channels[CurrentChannel].ApplyChanges(PidChangeset.Start(pidsToRecreate));
                Channels[CurrentChannel].Start(this.OnNextDaqFrame);
                
                //Need to update the PID enumeration accounting for the selected channel
                Channels[CurrentChannel].EnumeratePids((p, e) =>
                {
                    if (e != null)
                    {
                        Log.ExceptionReport(e);
                        return;
                    }

                    Pids = p.ToArray();
                });
            }
        }
        #endregion

        /// <summary>
        /// Gets the names of the data bus channels available to this daq observable
        /// </summary>
        public string[] NamesOfAvailableChannels
        {
            get
            {
                return Channels.Keys.ToArray();
            }
        }

        /// <summary>
        /// Logger
        /// </summary>
        private ILog Log { get; set; }

        /// <summary>
        /// Initializes members of the <see cref="DaqObservable"/> class
        /// </summary>
        /// <param name="channel">Initial data channel</param>
        /// <param name="channelName">Name of the initial data channel</param>
        /// <param name="observableName">Name of this daq observable</param>
        /// <param name="autoStart">Whether to start the channel immediately</param>
        public DaqObservable(IDaqChannel channel, string channelName = "default", string observableName = "default", bool autoStart = true)
        {
            this.Log = DILocator.Instance.One<ILog>();
            this.DefaultChannelName = channelName;

            this.Name = observableName;
            this.Pids = new IPid[0];
            this.Channels = new Dictionary<string, IDaqChannel>();
            this.Channels[channelName] = channel;
            this._CurrentChannelName = channelName;

            this.BooleanSubscriptions = new Dictionary<IPid, List<IObserver<bool>>>();
            this.EnumSubscriptions = new Dictionary<IPid, List<IObserver<string>>>();
            this.NumericSubscriptions = new Dictionary<IPid, List<IObserver<double>>>();

            if (autoStart)
            {
                Channels[CurrentChannel].Start(this.OnNextDaqFrame);
            }

            DILocator.Instance.One<IRegisterDaqObservable>().RegisterDaqObservable(this);

            this.IsBatchMode = false;
        }

        /// <summary>
        /// Initializes members of the <see cref="DaqObservable"/> class
        /// </summary>
        /// <param name="channelBuilder">Builder of the initial data channel</param>
        /// <param name="channelName">Name of the initial data channel</param>
        /// <param name="observableName">Name of this daq observable</param>
        /// <param name="autoStart">Whether to start the channel immediately</param>
        public DaqObservable(IDaqChannelBuilder channelBuilder, string channelName = "default", string observableName = "default", bool autoStart = true)
            :this(channelBuilder.Build(), channelName, observableName, autoStart)
        {}

        /// <summary>
        /// Start sampling subscribed data
        /// </summary>
        public void Start()
        {
            Channels[CurrentChannel].Start(OnNextDaqFrame);
        }

        /// <summary>
        /// Trigger the enumeration of PIDs, which requires start/stop
        /// </summary>
        public void Enumerate(EnumerationDelegate onEnumerationCallback)
        {
            Channels[CurrentChannel].EnumeratePids((p, e) =>
            {
                if (e != null)
                {
                    Log.ExceptionReport(e);
                    onEnumerationCallback(p, e);
                    return;
                }
                Pids = p.ToArray();
                onEnumerationCallback(p, e);
            });
        }

        #region I M P L E M E N T S  I O B S E R V A B L E

        public IDisposable SubscribeBoolean(IPid pid, IObserver<bool> observer)
        {
            UpdateSubscriptionDictionaries(pid);
            BooleanSubscriptions[pid].Add(observer);
            if(BooleanSubscriptions[pid].Count == 1)
            {
                //Request to start sample tracking
                Channels[CurrentChannel].ApplyChanges(PidChangeset.Start(new IPid[] { pid }));
            }

            return new DaqObservable.BooleanUnsubscriber(this.BoolUnsubscribe, observer, pid);
        }

        public IDisposable SubscribeBoolean(IPid pid, Action<bool> onNextCallback)
        {
            UpdateSubscriptionDictionaries(pid);
            IObserver<bool> observer = new DaqObservable.BooleanActionObserver(onNextCallback);
            BooleanSubscriptions[pid].Add(observer);
            if (BooleanSubscriptions[pid].Count == 1)
            {
                //Request to start sample tracking
                Channels[CurrentChannel].ApplyChanges(PidChangeset.Start(new IPid[] { pid }));
            }

            return new DaqObservable.BooleanUnsubscriber(this.BoolUnsubscribe, observer, pid);
        }

        public IDisposable SubscribeEnumerated(IPid pid, IObserver<string> observer)
        {
            UpdateSubscriptionDictionaries(pid);
            EnumSubscriptions[pid].Add(observer);
            if(EnumSubscriptions[pid].Count == 1)
            {
                Channels[CurrentChannel].ApplyChanges(PidChangeset.Start(new IPid[] { pid }));
            }

            return new DaqObservable.EnumUnsubscriber(this.EnumUnsubscribe, observer, pid);
        }

        public IDisposable SubscribeEnumerated(IPid pid, Action<string> onNextCallback)
        {
            UpdateSubscriptionDictionaries(pid);
            IObserver<string> observer = new DaqObservable.EnumActionObserver(onNextCallback);
            EnumSubscriptions[pid].Add(observer);
            if(EnumSubscriptions[pid].Count == 1)
            {
                Channels[CurrentChannel].ApplyChanges(PidChangeset.Start(new IPid[] { pid }));
            }

            return new DaqObservable.EnumUnsubscriber(this.EnumUnsubscribe, observer, pid);
        }

        public IDisposable SubscribeNumeric(IPid pid, IObserver<double> observer)
        {
            UpdateSubscriptionDictionaries(pid);
            NumericSubscriptions[pid].Add(observer);
            if(NumericSubscriptions[pid].Count == 1)
            {
                Channels[CurrentChannel].ApplyChanges(PidChangeset.Start(new IPid[] { pid }));
            }

            return new DaqObservable.NumericUnsubscriber(this.NumericUnsubscribe, observer, pid);
        }

        public IDisposable SubscribeNumeric(IPid pid, Action<double> onNextCallback)
        {
            UpdateSubscriptionDictionaries(pid);
            IObserver<double> observer = new DaqObservable.NumericActionObserver(onNextCallback);
            NumericSubscriptions[pid].Add(observer);
            if (NumericSubscriptions[pid].Count == 1)
            {
                Channels[CurrentChannel].ApplyChanges(PidChangeset.Start(new IPid[] { pid }));
            }

            return new DaqObservable.NumericUnsubscriber(this.NumericUnsubscribe, observer, pid);
        }

        public void Dispose()
        {
            OnDispose?.Invoke(this, null);
            foreach (var list in BooleanSubscriptions.Values)
            {
                if (list.Count > 0)
                {
                    foreach (var observer in list)
                    {
                        observer.OnCompleted();
                    }
                }
            }

            foreach (var list in EnumSubscriptions.Values)
            {
                if (list.Count > 0)
                {
                    foreach (var observer in list)
                    {
                        observer.OnCompleted();
                    }
                }
            }

            foreach (var list in NumericSubscriptions.Values)
            {
                if (list.Count > 0)
                {
                    foreach (var observer in list)
                    {
                        observer.OnCompleted();
                    }
                }
            }

            Pids = null;
            BooleanSubscriptions = null;
            EnumSubscriptions = null;
            NumericSubscriptions = null;

            foreach (var channel in Channels.Values)
            {
                channel.Dispose();
            }
            Channels = null;
        }
        #endregion

        #region T E S T I N G   H O O K S

        /// <summary>
        /// Probe mainly for debugging and test verification purposes, indicates the 
        /// pids, which have reference counts greater than zero in the cache Dictionary
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IPid> GetActivePids()
        {
            return Channels[CurrentChannel].GetActivePids();
        }

        public event EventHandler OnDispose;
        #endregion

        #region C H A N N E L   M A N A G E M E N T

        /// <summary>
        /// Add a channel to the list of available channels with given name without switching to the 
        /// new channel
        /// </summary>
        /// <param name="name"></param>
        public void AddChannel(IDaqChannelBuilder builder, string name)
        {
            Channels[name] = builder.Build();
        }

        /// <summary>
        /// Tell the daq observable that it can dispose a channel of a given name
        /// </summary>
        /// <param name="name"></param>
        public void DisposeChannel(string name)
        {
            if (!Channels.ContainsKey(name) || (CurrentChannel == name && name == DefaultChannelName))
            {
                return;
            }
            if (CurrentChannel == name)
            {
                CurrentChannel = DefaultChannelName;
            }
            this.Channels[name].Dispose();
            Channels.Remove(name);
        }

        /// <summary>
        /// Send a message (similar to arrow message between actors on a sequence diagram)
        /// of the current channel
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(IDaqActorMessage message)
        {
            this.Channels[CurrentChannel].SendMessage(message);
        }

        /// <summary>
        /// Send message to a specific channel
        /// </summary>
        /// <param name="message"></param>
        /// <param name="channel"></param>
        public void SendMessage(IDaqActorMessage message, string channel)
        {
            IDaqChannel daqChannel = null;
            if (this.Channels.TryGetValue(channel, out daqChannel))
            {
                daqChannel.SendMessage(message);
            }
        }
        #endregion

        #region P R O T E C T E D   M E T H O D S
        protected void BoolUnsubscribe(IObserver<bool> observer, IPid pid)
        {
            if (BooleanSubscriptions[pid].Contains(observer))
            {
                BooleanSubscriptions[pid].Remove(observer);
                if(BooleanSubscriptions[pid].Count == 0)
                {
                    Channels[CurrentChannel].ApplyChanges(PidChangeset.Stop(new IPid[] { pid }));
                }
            }
        }

        protected void EnumUnsubscribe(IObserver<string> observer, IPid pid)
        {
            if (EnumSubscriptions[pid].Contains(observer))
            {
                EnumSubscriptions[pid].Remove(observer);
                if(EnumSubscriptions[pid].Count == 0)
                {
                    Channels[CurrentChannel].ApplyChanges(PidChangeset.Stop(new IPid[] { pid }));
                }
            }
        }

        protected void NumericUnsubscribe(IObserver<double> observer, IPid pid)
        {
            if (NumericSubscriptions[pid].Contains(observer))
            {
                NumericSubscriptions[pid].Remove(observer);
                if(NumericSubscriptions[pid].Count == 0)
                {
                    this.Channels[CurrentChannel].ApplyChanges(PidChangeset.Stop(new IPid[] { pid }));
                }
            }
        }

        protected void OnNextDaqFrame(IDaqSample[] samples)
        {
            foreach (var sample in samples)
            {
                //Process boolean subscribers
                if (BooleanSubscriptions[sample.Pid].Count > 0)
                {
                    bool value = ConvertBooleanSample(sample);
                    foreach (var observer in BooleanSubscriptions[sample.Pid])
                    {
                        observer.OnNext(value);
                    }
                }

                //Process enum subscribers
                if (EnumSubscriptions[sample.Pid].Count > 0)
                {
                    var value = ConvertEnumSample(sample);
                    foreach (var observer in EnumSubscriptions[sample.Pid])
                    {
                        observer.OnNext(value);
                    }
                }

                //Process numeric subscribers
                if (NumericSubscriptions[sample.Pid].Count > 0)
                {
                    double value = ((DaqSample<double>)sample).Value;
                    foreach (var observer in NumericSubscriptions[sample.Pid])
                    {
                        observer.OnNext(value);
                    }
                }
            }
        }

        /// <summary>
        /// Look at the PID's metadata, and return the correct display for this enum based on 
        /// its source value
        /// </summary>
        /// <param name="sample"></param>
        /// <returns></returns>
        protected string ConvertEnumSample(IDaqSample sample)
        {
            string returnVal = null;

            EnumPidMetadata enumMeta = sample.Pid.GetMetadataOfBaseType<EnumPidMetadata>();
            if (enumMeta != null)
            {
                returnVal = enumMeta.OutOfBoundsValue;

                var states = enumMeta.PidStates;
                foreach(var state in states){
                    int val = (int)((DaqSample<double>)sample).Value;
                    if(val >= 0 && val < states.Length)
                    {
                        returnVal = states[val];
                    }
                }
            }

            return returnVal;
        }

        protected bool ConvertBooleanSample(IDaqSample sample)
        {
            return (((DaqSample<double>)sample).Value == 0) ? false : true;
        }

        protected void UpdateSubscriptionDictionaries(IPid pid)
        {
            //Make sure all require subscription state hold the pid key
            UpdateBooleanDictionary(pid);
            UpdateEnumDictionary(pid);
            UpdateNumericDictionary(pid);
        }

        protected void UpdateBooleanDictionary(IPid pid)
        {
            if (!BooleanSubscriptions.ContainsKey(pid))
            {
                BooleanSubscriptions[pid] = new List<IObserver<bool>>();
            }
        }

        protected void UpdateEnumDictionary(IPid pid)
        {
            if (!EnumSubscriptions.ContainsKey(pid))
            {
                EnumSubscriptions[pid] = new List<IObserver<string>>();
            }
        }

        protected void UpdateNumericDictionary(IPid pid)
        {
            if (!NumericSubscriptions.ContainsKey(pid))
            {
                NumericSubscriptions[pid] = new List<IObserver<double>>();
            }
        }
        #endregion

        #region P R I V A T E   C L A S S E S
        /// <summary>
        /// Class to represent dispose-able handle on daq bus for boolean data
        /// </summary>
        private class BooleanUnsubscriber : IDisposable
        {
            /// <summary>
            /// Callback to the containing DaqObservable.Unsubscribe method
            /// </summary>
            Action<IObserver<bool>, IPid> UnsubscribeCallback;

            /// <summary>
            /// The observer being unsubscribed
            /// </summary>
            IObserver<bool> Observer;

            /// <summary>
            /// The pid that the observer is subscribed to
            /// </summary>
            IPid Pid;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="unsubscribeCallback">Daq observalbe subscription dictionary management is handled via the unsubscribe callback</param>
            public BooleanUnsubscriber(Action<IObserver<bool>, IPid> unsubscribeCallback, IObserver<bool> observer, IPid pid)
            {
                UnsubscribeCallback = unsubscribeCallback;
                Observer = observer;
                Pid = pid;
            }

            /// <summary>
            /// IDispose method, calls unsubscribe
            /// </summary>
            public void Dispose()
            {
                if (Observer != null)
                {
                    UnsubscribeCallback(Observer, Pid);
                }
            }
        }

        /// <summary>
        /// Class to represent dispose-able handle on daq bus for enum(string) data
        /// </summary>
        private class EnumUnsubscriber : IDisposable
        {
            /// <summary>
            /// Callback to the containing DaqObservable.Unsubscribe method
            /// </summary>
            Action<IObserver<string>, IPid> UnsubscribeCallback;

            /// <summary>
            /// The observer being unsubscribed
            /// </summary>
            IObserver<string> Observer;

            /// <summary>
            /// The pid that the observer is subscribed to
            /// </summary>
            IPid Pid;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="unsubscribeCallback">Daq observalbe subscription dictionary management is handled via the unsubscribe callback</param>
            public EnumUnsubscriber(Action<IObserver<string>, IPid> unsubscribeCallback, IObserver<string> observer, IPid pid)
            {
                UnsubscribeCallback = unsubscribeCallback;
                Observer = observer;
                Pid = pid;
            }

            /// <summary>
            /// IDispose method, calls unsubscribe
            /// </summary>
            public void Dispose()
            {
                if (Observer != null)
                {
                    UnsubscribeCallback(Observer, Pid);
                }
            }
        }

        /// <summary>
        /// Class to represent dispose-able handle on daq bus for double data
        /// </summary>
        private class NumericUnsubscriber : IDisposable
        {
            /// <summary>
            /// Callback to the containing DaqObservable.Unsubscribe method
            /// </summary>
            Action<IObserver<double>, IPid> UnsubscribeCallback;

            /// <summary>
            /// The observer being unsubscribed
            /// </summary>
            IObserver<double> Observer;

            /// <summary>
            /// The pid that the observer is subscribed to
            /// </summary>
            IPid Pid;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="unsubscribeCallback">Daq observalbe subscription dictionary management is handled via the unsubscribe callback</param>
            public NumericUnsubscriber(Action<IObserver<double>, IPid> unsubscribeCallback, IObserver<double> observer, IPid pid)
            {
                UnsubscribeCallback = unsubscribeCallback;
                Observer = observer;
                Pid = pid;
            }

            /// <summary>
            /// IDispose method, calls unsubscribe
            /// </summary>
            public void Dispose()
            {
                if (Observer != null)
                {
                    UnsubscribeCallback(Observer, Pid);
                }
            }
        }

        /// <summary>
        /// An IObserver implementation which calls its constructor-defined callback
        /// when OnNext is called. Implemented for convenience.
        /// </summary>
        private class NumericActionObserver : IObserver<double>
        {
            private Action<double> onNextCallback;
            public NumericActionObserver(Action<double> callback)
            {
                onNextCallback = callback;
            }
            public void OnNext(double value)
            {
                if (onNextCallback != null)
                {
                    onNextCallback(value);
                }
            }

            public void OnError(Exception error) { }

            public void OnCompleted() { }
        }

        /// <summary>
        /// An IObserver implementation which calls its constructor-defined callback
        /// when OnNext is called. Implemented for convenience.
        /// </summary>
        private class BooleanActionObserver : IObserver<bool>
        {
            private Action<bool> onNextCallback;
            public BooleanActionObserver(Action<bool> callback)
            {
                onNextCallback = callback;
            }
            public void OnNext(bool value)
            {
                if (onNextCallback != null)
                {
                    onNextCallback(value);
                }
            }

            public void OnError(Exception error) { }

            public void OnCompleted() { }
        }

        /// <summary>
        /// An IObserver implementation which calls its constructor-defined callback
        /// when OnNext is called. Implemented for convenience.
        /// </summary>
        private class EnumActionObserver : IObserver<string>
        {
            private Action<string> onNextCallback;
            public EnumActionObserver(Action<string> callback)
            {
                onNextCallback = callback;
            }
            public void OnNext(string value)
            {
                if (onNextCallback != null)
                {
                    onNextCallback(value);
                }
            }

            public void OnError(Exception error) { }

            public void OnCompleted() { }
        }
        #endregion
    }
}
