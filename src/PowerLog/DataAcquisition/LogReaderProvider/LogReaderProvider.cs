/*
 * Plays a log file back as live acquisition data. CreateWithArguments opens the file through
 * StreamLoader and builds a LogParser. Start then registers a per-tick callback with AsyncsStub,
 * which adds up elapsed time, asks the parser for the samples at that time and raises
 * DataAvailable. Pause, seek, reset and end-of-log all go through Cancel. When playback is
 * stopped, Cancel runs its follow-up at once; otherwise it sets CancelPlayBack and defers the
 * follow-up to the next tick, where OnCanceled fires it. The flags CancelPlayBack, PlayBackStopped
 * and Initialized are the only coordination between the message handler and the tick callback.
 */
using Common;
using Common.Interfaces;
using DataAcquisition.Interfaces;
using DataAcquisition.Message;
using DataAcquisition.PidLoader;
using Devices.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DataAcquisition.LogReaderProvider
{
    [IOCBinder(typeof(IDaqInjectableComponent), IOCBinderPolicy.Transient)]
    public class LogReaderProvider: IDaqProvider, IDaqParameterizedActor, IDaqMessageHandler
    {
        public event ChannelDaqDelegate DataAvailable;

        private IEnumerable<IPid> _EnumeratedPids = null;
        public IEnumerable<IPid> EnumeratedPids
        {
            get
            {
                // Loaded lazily on first read by the loader located for "LogReader". That loader
                // needs a LogParser, and LogFileParser is null before a file is open, so a null
                // result leaves the field null and the next read tries again.
                if (_EnumeratedPids == null)
                {
                    var pidLoader = pidLoaderLocator.Locate("LogReader");
                    _EnumeratedPids = pidLoader.LoadOrSupplementPids(this.LogFileParser, null);
                }
                return _EnumeratedPids;
            }
            set => _EnumeratedPids = value;
        }

        private string _Name = "LogReader";
        public string Name
        {
            get => _Name;
            private set => _Name = value;
        }

        [IOCProperty()]
        protected IPidLoaderLocator pidLoaderLocator { get; set; }

        [IOCProperty()]
        protected IStreamManager StreamLoader { get; set; }

        protected IPidLoader PidLoader { get; set; }

        [IOCProperty()]
        protected IAsyncStub AsyncsStub { get; set; }

        [IOCProperty()]
        protected ILog Log { get; set; }

        private LogParser _LogFileParser = null;
        protected LogParser LogFileParser
        {
            get => _LogFileParser;
            set => _LogFileParser = value;
        }

        protected PidSubscriptionRoster Roster;

        /// <summary>
        /// CancelPlayBack asks the running tick callback to stop. PlayBackStopped stays true until
        /// Start schedules a loop, and becomes true again once the callback has seen the cancel.
        /// Initialized becomes true only when a file stream was opened.
        /// </summary>
        protected bool CancelPlayBack = false;
        protected bool PlayBackStopped = true;
        protected bool Initialized = false;

        /// <summary>
        /// Receives null at a normal end of log. When the provider was created from
        /// LogReaderProviderArguments, it instead receives the exception thrown while opening the
        /// file.
        /// </summary>
        protected Action<Exception> EndOfLogCallback
        {
            get;
            set;
        } = null;

        public LogReaderProvider()
        {
            Roster = new PidSubscriptionRoster();
        }
        public void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration)
        {
            pids = EnumeratedPids;
            // Until a file has been opened, the callback is not called at all.
            if (Initialized && onEnumeration != null)
            {
                onEnumeration(EnumeratedPids, null)
                ;
            }
        }

        public void ApplyChanges(IDaqChannel channel, PidChangeset changeset)
        {
            // Records the channel's subscription changes in Roster. Playback itself sends every
            // sample to DataAvailable.
            Roster.UpdateSubscriptions(channel, changeset);
        }

        /// <summary>
        /// Holds one-shot follow-ups queued by Cancel; OnCanceled fires them on the tick that
        /// notices CancelPlayBack.
        /// </summary>
        protected event Action PlaybackCanceled = null;
        public void Start()
        {
            // Does nothing before a file is open or while a loop is already running, so a repeated
            // Play message doesn't start a second loop. Each Start restarts the clock at zero.
            if (Initialized && PlayBackStopped)
            {
                float totalTime = 0;
                AsyncsStub.UpdateLoop((deltaTime) =>
                {
                    totalTime += deltaTime;
                    // totalTime is treated as seconds. It becomes whole milliseconds and then
                    // ticks at 10,000 per millisecond, e.g. 1.5 → 1500 ms → 15,000,000 ticks.
                    var daqTime = new TimeSpan((int)(totalTime * 1000) * 10000L);
                    if (CancelPlayBack)
                    {
                        // The provider is marked stopped before OnCanceled runs the queued
                        // follow-ups, so seek or reset work happens while playback counts as
                        // stopped. The callback returns false only here.
                        PlayBackStopped = true;
                        OnCanceled();
                        return false;
                    }
                    IDaqSample[] samples = null;
                    if (LogFileParser.TrySampleAtTime(daqTime, ref samples))
                    {
                        if (samples != null)
                        {
                            // Each sample is wrapped in a CachedSample with passThrough false
                            // before listeners see it.
                            var cachedSamples = samples.Select(pid => new CachedSample(pid, passThrough: false)).ToArray();
                            DataAvailable?.Invoke(cachedSamples);
                        }
                    }
                    else
                    {
                        // A failed lookup counts as the end of the log. This tick still returns
                        // true, and the stop takes effect on the next tick.
                        OnEndOfLog();
                    }
                    return true;
                });
                PlayBackStopped = false;
            }
        }

        private void OnEndOfLog()
        {
            // Stops playback, then reports a normal end by passing null to EndOfLogCallback.
            Cancel(() =>
            {
                EndOfLogCallback?.Invoke(null);
            });

        }

        #region IDisposable Support
        
        public void Dispose()
        {
            if (LogFileParser != null)
            {
                LogFileParser.Dispose();
            }
        }
        #endregion

        public void OnMessage(IDaqActorMessage message)
        {
            if (message is PlayDaqStreamMessage)
            {
                Start();
            }
            else if (message is PauseDaqStreamMessage)
            {
                Cancel();
            }
            else if (message is SeekDaqStreamMessage)
            {
                // Seek and reset are deferred until the tick callback has stopped, so they don't
                // run while playback is active. Playback stays paused afterwards until a Play
                // message arrives.
                Cancel(() =>
                {
                    this.LogFileParser.Seek((message as SeekDaqStreamMessage).seekTime);
                });
            }
            else if(message is ResetDaqStreamMessage)
            {
                Cancel(() =>
                {
                    this.LogFileParser.Reset();
                });
            }
        }

        private void Cancel()
        {
            Cancel(null);
        }

        private void Cancel(Action callOnCancelled)
        {
            // When stopped, the follow-up runs now. When running, it is queued as a handler that
            // removes itself after one call, and then the flag the tick callback checks is raised.
            if (PlayBackStopped)
            {
                callOnCancelled?.Invoke();
            }
            else
            {
                if(callOnCancelled != null)
                {
                    Action CancelAction = null;
                    CancelAction = () =>
                    {
                        callOnCancelled();
                        this.PlaybackCanceled -= CancelAction;
                    };
                    this.PlaybackCanceled += CancelAction;
                }
                CancelPlayBack = true;
                
            }
        }

        private void OnCanceled()
        {
            // The flag is cleared before the handlers run, so a later Start begins with no pending
            // cancel.
            CancelPlayBack = false;
            PlaybackCanceled?.Invoke();
        }

        #region IDaqInjectableComponent
        
        public IDaqActor CreateWithArguments(object arguments)
        {
            // A plain path clears any earlier EndOfLogCallback and lets open errors reach the
            // caller. LogReaderProviderArguments sets the callback first, so an open error is
            // handed to it instead of thrown. Any other argument type throws. The provider is
            // returned even when the file could not be opened, leaving Initialized false.
            if (arguments is string)
            {
                string filePath = arguments as string;
                this.InitializeDaqStream(filePath);
                EndOfLogCallback = null;
            }
            else if (arguments is LogReaderProviderArguments)
            {
                var lrArgs = arguments as LogReaderProviderArguments;
                EndOfLogCallback = lrArgs.EndOfLogCallback;
                try
                {
                    InitializeDaqStream(lrArgs.FileName);
                }
                catch(Exception ex)
                {
                    EndOfLogCallback?.Invoke(ex);
                }
            }
            else throw new Exception("Incorrect Argument Type");
            return this;
        }

        private void InitializeDaqStream(string filePath)
        {
            var stream = StreamLoader.OpenReadStream(filePath);
            // A null stream leaves the provider uninitialised, so Start and EnumeratePids then do
            // nothing.
            if(stream != null)
            {
                this.LogFileParser = new LogParser(stream);
                Initialized = true;
            }
            else
            {
                Log.Debug("Could not open file {0}", filePath);
            }
        }

        #endregion
    }
}
