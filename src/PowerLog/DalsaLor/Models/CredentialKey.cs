using Newtonsoft.Json;

namespace DalsaLor.Models
{
    [JsonObject]
    public class CredentialKey
    {
        [JsonProperty("keySize")]
        public int keySize { get; set; }
        [JsonProperty("key")]
        public string key { get; set; }
    }
}
