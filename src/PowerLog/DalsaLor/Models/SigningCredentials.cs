using Newtonsoft.Json;

namespace DalsaLor.Models
{
    [JsonObject]
    public class SigningCredentials
    {
        [JsonProperty("algorithm")]
        public string algorithm { get; set; }
        [JsonProperty("digest")]
        public string digest { get; set; }
        [JsonProperty("cryptoProviderFactory")]
        public string cryptoProviderFactory { get; set; }
        [JsonProperty("key")]
        public CredentialKey key { get; set; }
        [JsonProperty("kid")]
        public object kid { get; set; }
    }



}
