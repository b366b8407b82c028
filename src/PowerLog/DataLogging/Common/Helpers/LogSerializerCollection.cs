/*
 * Keeps serializers in a dictionary keyed by string and joins each serializer's Filter text into
 * one pipe-separated string.
 */
using DataLogging.Common.Interfaces;
using System.Collections.Generic;

namespace DataLogging.Common.Helpers
{
    public class LogSerializerCollection
    {
        public Dictionary<string, IDataLogSerializer> Serializers { get; set; }
        public string Filters
        {
            get
            {
                if (Serializers.Count > 0)
                {
                    // Two filters "A|*.a" and "B|*.b" build "A|*.a|B|*.b|", and the trim drops the
                    // final pipe; with no serializers the result is null, not an empty string.
                    string filters = string.Empty;
                    foreach (var serializer in Serializers)
                        filters += serializer.Value.Filter + "|";

                    return filters.Trim('|');
                }
                else return null;
            }
        }

        public LogSerializerCollection()
        {
            Serializers = new Dictionary<string, IDataLogSerializer>();
        }
    }
}
