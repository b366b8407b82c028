namespace DalsaLor.Models
{
    using Newtonsoft.Json;

    public class Payload
    {
        [JsonProperty("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")]
        public string HttpSchemasXmlsoapOrgWs200505IdentityClaimsName { get; set; }

        [JsonProperty("Approved")]
        public string Approved { get; set; }

        [JsonProperty("Active")]
        public string Active { get; set; }

        [JsonProperty("CARBCertified")]
        public string CarbCertified { get; set; }

        [JsonProperty("OfflineLoginDays")]
        public int OfflineLoginDays { get; set; }

        [JsonProperty("LastLoggedIn")]
        public string LastLoggedIn { get; set; }

        [JsonProperty("PasswordHash")]
        public string PasswordHash { get; set; }

        [JsonProperty("exp")]
        public long Exp { get; set; }

        [JsonProperty("iss")]
        public string Iss { get; set; }

        [JsonProperty("aud")]
        public string Aud { get; set; }
    }


}
