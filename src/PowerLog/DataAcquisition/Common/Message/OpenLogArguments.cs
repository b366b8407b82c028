using System;
using System.IO;

namespace DataAcquisition.Common.Message
{
    public class OpenLogArguments
    {
        public enum Playback
        {
            /// <summary>
            /// This is the only playback style defined.
            /// </summary>
            DumpWholeFile
        }

        /// <summary>
        /// Creates the arguments to open a file from file path.
        /// </summary>
        public static object FromFile(string filePath, Playback playbackStyle, bool discardRedundantSamples, Action onComplete)
        {
            // Returned as object, so callers must cast to reach the message's members.
            return new OpenDaqLogFileMessage(filePath, playbackStyle, onComplete)
            {
                DiscardRedundantSamples = discardRedundantSamples
            };
        }

        /// <summary>
        /// leaveOpen is stored as LeaveStreamOpen and defaults to false when omitted.
        /// </summary>
        public static object FromStream(Stream stream, Playback playbackStyle, bool discardRedundantSamples, Action onComplete, bool leaveOpen = false)
        {
            return new OpenDaqLogFileMessage(stream, playbackStyle, onComplete, leaveOpen)
            {
                DiscardRedundantSamples = discardRedundantSamples
            };
        }
    }

    /// <summary>
    /// Use "OpenLogArguments.FromFile" or "OpenLogArguments.FromStream" to create an instance of OpenDaqLogFileMessage.
    /// </summary>
    public class OpenDaqLogFileMessage
    {
        private Stream ReadyStream;

        /// <summary>
        /// If we open the file from a shared drive, and it's on a cycle of over 20ms, we need to 
        /// avoid an excessive consumption of memory.
        /// </summary>
        public bool DiscardRedundantSamples { get; set; } = false;

        /// <summary>
        /// The file path to open.
        /// </summary>
        public string FilePath { get; private set; }

        public bool LeaveStreamOpen { get; private set; }

        /// <summary>
        /// How to manage the DAQ bufer when opening the file.
        /// </summary>
        public OpenLogArguments.Playback PlaybackStyle { get; private set; }

        /// <summary>
        /// What to do when the file has finished opening in Logging.
        /// </summary>
        public Action OnComplete { get; private set; }

        /// <summary>
        /// Stream-based messages return the same supplied stream on every call. Path-based ones
        /// open a new read-only stream each time, so every call yields a separate stream to
        /// dispose.
        /// </summary>
        public Stream GetStream() => ReadyStream ?? File.OpenRead(FilePath);

        internal OpenDaqLogFileMessage(Stream stream, OpenLogArguments.Playback playbackStyle, Action onComplete, bool leaveOpen)
        {
            ReadyStream = stream;
            PlaybackStyle = playbackStyle;
            OnComplete = onComplete;
            LeaveStreamOpen = leaveOpen;
        }
        /// <summary>
        /// Path-based messages always report LeaveStreamOpen as false. FilePath stays null for
        /// stream-based ones.
        /// </summary>
        internal OpenDaqLogFileMessage(string filePath, OpenLogArguments.Playback playbackStyle, Action onComplete)
        {
            FilePath = filePath;
            PlaybackStyle = playbackStyle;
            OnComplete = onComplete;
            LeaveStreamOpen = false;
        }
    }
}
