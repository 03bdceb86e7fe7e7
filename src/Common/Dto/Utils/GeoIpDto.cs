/*
 * Geolocation lookup result read with Newtonsoft.Json, whose JsonProperty attributes map the
 * lowercase keys onto these properties. ContinentCodeToPhotonRegion turns the continent code into
 * a Photon region name.
 */
using Newtonsoft.Json;

namespace Common.Dto.Utils {
    public class GeoIpDto {
        [JsonProperty("status")]
        public string Status { get; set; }
        
        [JsonProperty("message")]
        public string Message { get; set; }
        
        [JsonProperty("continent")]
        public string Continent { get; set; }
        
        [JsonProperty("continentCode")]
        public string ContinentCode { get; set; }
        
        [JsonProperty("country")]
        public string Country { get; set; }
        
        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }
        
        [JsonProperty("region")]
        public string Region { get; set; } // shorter
        
        [JsonProperty("regionName")]
        public string RegionName { get; set; } // longer
        
        [JsonProperty("city")]
        public string City { get; set; }
        
        [JsonProperty("lat")]
        public float Latitude { get; set; }
        
        [JsonProperty("lon")]
        public float Longitude { get; set; }

        /// <summary>
        /// Africa shares eu and Oceania shares asia. For example, ContinentCode "OC" yields "asia"
        /// and "SA" yields "us". Any other code, including null, falls through to the discard case
        /// and yields "eu".
        /// </summary>
        public string ContinentCodeToPhotonRegion() {
            return ContinentCode switch {
                "NA" => "us",
                "EU" => "eu",
                "AF" => "eu",
                "AS" => "asia",
                "OC" => "asia",
                "SA" => "us",
                _    => "eu"
            };
        }

        /* // Islands
        *  Oceania - combined with Asia ("OC")
        */
    }
}
