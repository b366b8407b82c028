/*
 * Reads IColumn objects from JSON and refuses to write them. ReadJson loads the object into a
 * JObject and builds the column through a private serializer. That serializer uses type names, the
 * calibration binder, CalibrationContractResolver and the caller's reference resolver. ReadJson
 * then copies the JSON "Values" array into the column index by index, as double or as string.
 */
using System;
using Calibrations.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace PowerCal.Tunes
{
    public class JsonTuneColumnConverter : JsonConverter
    {
        JsonSerializer _serializer;

        public JsonTuneColumnConverter(IReferenceResolver pReferenceResolver)
        {
            // The private serializer does not include this converter, so the ToObject call in
            // ReadJson does not call back into it.
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Objects,
                SerializationBinder = new JsonCalibration.CalibrationSerializationBinder(),
                ContractResolver = new CalibrationContractResolver(),
                ReferenceResolverProvider = () => pReferenceResolver,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            };

            _serializer = JsonSerializer.Create(settings);
        }

        /// <summary>
        /// Copies exactly Count entries; a null column or a missing "Values" property returns the
        /// column unchanged. Extra JSON entries are ignored, and fewer than Count entries make the
        /// indexing throw.
        /// </summary>
        private IColumn ReadColumn<T>(IColumn pColumn, JObject pJsonObject) where T : IEquatable<T>, IComparable<T>
        {
            if ((pColumn != null) && (pJsonObject.Property("Values") != null))
            {
                T[] values = (T[])pJsonObject.Property("Values").Value.ToObject(typeof(T[]));
                for (int i = 0; i < (pColumn).Count; i++)
                {
                    pColumn[i] = values[i];
                }
            }
            return pColumn;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            IColumn calItem = jsonObject?.ToObject<IColumn>(_serializer);
            // The element type comes from the column's first generic argument; double uses
            // ReadColumn<double> and every other type is read as string.
            var valueType = calItem.GetType().GenericTypeArguments[0];
            if (valueType == typeof(double))
            {
                return ReadColumn<double>(calItem, jsonObject);
            }        
            return ReadColumn<string>(calItem, jsonObject);
        }

        public override bool CanConvert(Type objectType)
        {
            if (objectType == typeof(IColumn))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returning false makes Json.NET write with its default logic, so WriteJson is not reached
        /// through the serializer.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
    }
}
