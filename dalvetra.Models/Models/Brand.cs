/*
 * Holds a brand's id and name, mapped to the same keys in MongoDB and JSON.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace dalvetra.Models
{
    public class Brand
    {
        [BsonElement("_id")]
        [JsonProperty("_id")]
        public string Id { get; set; }

        [BsonElement("name")]
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
