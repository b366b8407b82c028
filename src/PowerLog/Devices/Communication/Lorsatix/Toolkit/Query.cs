/*
 * A named query whose attribute dictionary starts empty, so callers can add entries without
 * creating it first.
 */
using System.Collections.Generic;

namespace Devices.Communication.Lorsatix.Toolkit
{
    public class Query
    {
        public string Name { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
    }
}
