using System;

namespace DalsaLor.Models
{
    using Newtonsoft.Json;

    public class Claim
    {
        [JsonProperty("issuer")]
        public string Issuer { get; set; }

        [JsonProperty("originalIssuer")]
        public string OriginalIssuer { get; set; }

        [JsonProperty("properties")]
        public Properties Properties { get; set; }

        [JsonProperty("subject")]
        public object Subject { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("valueType")]
        public string ValueType { get; set; }
    }

}
