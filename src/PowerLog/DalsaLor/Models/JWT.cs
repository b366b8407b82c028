using System;
using Newtonsoft.Json;

namespace DalsaLor.Models
{
    [JsonObject]
    public class JWT
    {
        [JsonProperty("actor")]
        public object Actor { get; set; }

        [JsonProperty("audiences")]
        public string[] Audiences { get; set; }

        [JsonProperty("claims")]
        public Claim[] Claims { get; set; }

        [JsonProperty("encodedHeader")]
        public string EncodedHeader { get; set; }

        [JsonProperty("encodedPayload")]
        public string EncodedPayload { get; set; }

        [JsonProperty("header")]
        public Header Header { get; set; }

        [JsonProperty("id")]
        public object Id { get; set; }

        [JsonProperty("issuer")]
        public string Issuer { get; set; }

        [JsonProperty("payload")]
        public Payload Payload { get; set; }

        [JsonProperty("innerToken")]
        public object InnerToken { get; set; }

        [JsonProperty("rawAuthenticationTag")]
        public object RawAuthenticationTag { get; set; }

        [JsonProperty("rawCiphertext")]
        public object RawCiphertext { get; set; }

        [JsonProperty("rawData")]
        public object RawData { get; set; }
        [JsonProperty("rawEncryptedKey")]
        public object RawEncryptedKey { get; set; }

        [JsonProperty("rawInitializationVector")]
        public object RawInitializationVector { get; set; }

        [JsonProperty("rawHeader")]
        public object RawHeader { get; set; }

        [JsonProperty("rawPayload")]
        public object RawPayload { get; set; }

        [JsonProperty("rawSignature")]
        public string RawSignature { get; set; }

        [JsonProperty("securityKey")]
        public object SecurityKey { get; set; }

        [JsonProperty("signatureAlgorithm")]
        public string SignatureAlgorithm { get; set; }

        [JsonProperty("signingCredentials")]
        public SigningCredentials SigningCredentials { get; set; }

        [JsonProperty("encryptingCredentials")]
        public object EncryptingCredentials { get; set; }

        [JsonProperty("signingKey")]
        public object SigningKey { get; set; }

        [JsonProperty("subject")]
        public object Subject { get; set; }

        [JsonProperty("validFrom")]
        public DateTimeOffset ValidFrom { get; set; }

        [JsonProperty("validTo")]
        public DateTimeOffset ValidTo { get; set; }
    }


}
