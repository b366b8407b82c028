namespace DalsaLor.Models
{
    using Newtonsoft.Json;

    public class Key
    {
        [JsonProperty("keySize")]
        public long KeySize { get; set; }

        [JsonProperty("key")]
        public string KeyKey { get; set; }
    }

}
