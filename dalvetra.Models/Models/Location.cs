/*
 * Holds an optional latitude and longitude pair; either may be null, as nullable doubles allow.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace dalvetra.Models
{
    public class Location
    {
        [BsonElement("latitude")]
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [BsonElement("longitude")]
        [JsonProperty("longitude")]
        public double? Longitude { get; set; }
    }
}
