namespace DalsaLor.Models
{
    using Newtonsoft.Json;

    public class Header
    {
        [JsonProperty("alg")]
        public string Alg { get; set; }

        [JsonProperty("typ")]
        public string Typ { get; set; }
    }

}
