/*
 * Reads IColumn values from JSON as Column<T>. The object is loaded into a JObject and converted
 * with a serializer this converter builds once. Then the "Values" array is read as T[] and copied
 * into the column slot by slot. Writing is not supported: CanWrite is false, so Json.NET writes
 * columns without this converter.
 */
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;

namespace PowerCal.Tunes
{
    public class JsonTuneColumnConverter1<T> : JsonConverter<IColumn> where T : IEquatable<T>, IComparable<T>
    {
        /// <summary>
        /// Used in place of the serializer that Json.NET passes to ReadJson. Its provider creates a
        /// new reference resolver each time one is requested.
        /// </summary>
        private JsonSerializer _serializer;

        public JsonTuneColumnConverter1()
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new JsonCalibration.CalibrationSerializationBinder(),
                ContractResolver = new CalibrationContractResolver(),
                ReferenceResolverProvider = () => new CalItemReferenceResolver(),
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            };
            _serializer = JsonSerializer.Create(settings);
        }

        private IColumn ReadColumn(JsonReader reader, Type objectType, JsonSerializer serializer)
        {
            IColumn lColumn = null;

            JObject lColumnJObject = JObject.Load(reader);
            lColumn = lColumnJObject?.ToObject<Column<T>>(_serializer);
            if (lColumn is not null)
            {
                // The copy runs over the column's Count, so Values needs at least that many
                // entries. For example, with Count 3 and Values [4, 5, 6], slots 0 to 2 receive 4,
                // 5 and 6.
                T[] lData = (T[])lColumnJObject.Property("Values").Value.ToObject(typeof(T[]));
                for (int i = 0; i < lColumn.Count; i++)
                {
                    lColumn[i] = lData[i];
                }
            }

            return lColumn;
        }

        public override void WriteJson(JsonWriter writer, IColumn value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override IColumn ReadJson(JsonReader reader, Type objectType, IColumn existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return ReadColumn(reader, objectType, serializer);
        }

        public override bool CanWrite => false;
    }
}
