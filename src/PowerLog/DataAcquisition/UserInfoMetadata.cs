/*
 * Metadata that attaches a long name and a description to a PID, both set only by the constructor.
 */
using System.ComponentModel.Composition;
using System.Timers;

using DataAcquisition.Interfaces;
using Common;

using System.Collections.Concurrent;


namespace DataAcquisition
{
    public class UserInfoMetadata : PidMetadata
    {
        public string LongName { get; private set; }
        public string Description { get; private set; }

        public UserInfoMetadata(string longName, string description)
        {
            LongName = longName;
            Description = description;
        }
    }
}
