using DataLogging.Common;
using Newtonsoft.Json;

namespace PowerCal.IO
{
    public class LoggingLayoutMetaDataPayload : IMetaDataPayload<VehicleGenerationMetaData, PowerCalLogLayout>
    {
        private static JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
        };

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

        public static void UpdateSerializerSettings(JsonSerializerSettings jsonSerializerSettings)
            => _jsonSerializerSettings = jsonSerializerSettings;
    }
}
