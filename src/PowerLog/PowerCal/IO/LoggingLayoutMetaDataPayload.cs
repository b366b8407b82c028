/*
 * Stores a vehicle metadata block with a log layout and converts the pair to and from indented
 * JSON using one shared settings object. On reading, a nested binder vets every type name in the
 * JSON. Deserialize turns any serialization failure, including a rejected type, into a null
 * result.
 */
using System;
using System.Linq;
using DataLogging.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PowerCal.IO
{
    public class LoggingLayoutMetaDataPayload : IMetaDataPayload<VehicleGenerationMetaData, PowerCalLogLayout>
    {
        private static JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new LayoutTypesBinder(),
            Formatting = Formatting.Indented,
        };

        private sealed class LayoutTypesBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// Resolves the type by the default rules, then throws unless IsAllowed accepts it.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                    throw new JsonSerializationException($"Type '{typeName}' is not permitted in a logging layout.");
                return type;
            }

            private static bool IsTrusted(Type type)
                => type.Assembly == typeof(LoggingLayoutMetaDataPayload).Assembly;

            /// <summary>
            /// Arrays are judged by their element type. A generic type must come from this assembly
            /// or from the one defining object, and each type argument is checked recursively, so
            /// List&lt;int&gt; passes but a List of a type from another library fails.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                    return (IsTrusted(type) || type.Assembly == typeof(object).Assembly)
                        && type.GetGenericArguments().All(IsAllowed);
                return IsTrusted(type) || type.IsPrimitive || type.IsEnum
                    || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
            }
        }

        [JsonRequired]
        public VehicleGenerationMetaData MetaData { get; }

        [JsonRequired]
        public PowerCalLogLayout Payload { get; }

        public LoggingLayoutMetaDataPayload(VehicleGenerationMetaData metaData, PowerCalLogLayout payload)
        {
            MetaData = metaData;
            Payload = payload;
        }

        public static string Serialize(LoggingLayoutMetaDataPayload loggingLayoutMetaDataPayload) => JsonConvert.SerializeObject(loggingLayoutMetaDataPayload, _jsonSerializerSettings);
        public static LoggingLayoutMetaDataPayload Deserialize(string source)
        {
            try
            {
                return JsonConvert.DeserializeObject<LoggingLayoutMetaDataPayload>(source, _jsonSerializerSettings);
            }
            catch (JsonSerializationException) { return null; }
        }

        /// <summary>
        /// Replaces the settings that both Serialize and Deserialize use, binder included, for all
        /// later calls.
        /// </summary>
        public static void UpdateSerializerSettings(JsonSerializerSettings jsonSerializerSettings)
            => _jsonSerializerSettings = jsonSerializerSettings;
    }
}
