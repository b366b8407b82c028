/*
 * A long name, short name, description and validity flag, with a deep copy that preserves nulls
 * and a value comparison.
 */
using System;

namespace Devices.Communication.Cerberus.Models.EAS
{
    public class StringSet
    {
        public StringSet(string longName, string shortName, string description, bool valid)
        {
            LongName = longName;
            ShortName = shortName;
            Description = description;
            Valid = valid;
        }

        public string LongName { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public bool Valid { get; set; }

        public StringSet DeepCopy()
        {
            return new StringSet(LongName == null ? null : String.Copy(LongName), ShortName == null ? null : String.Copy(ShortName), Description == null ? null : String.Copy(Description), this.Valid);
        }

        /// <summary>
        /// Uses C# string ==, which compares contents ordinally and treats two nulls as equal, so
        /// sets that differ only in letter case are not equivalent. set must be non-null.
        /// </summary>
        public bool IsEquivalent(StringSet set)
        {
            return set.LongName == this.LongName &&
            set.ShortName == this.ShortName &&
            set.Description == this.Description &&
            set.Valid == this.Valid;
        }
    }
}
