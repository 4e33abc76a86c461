/*
 * Holds an average and a count for one id, mapped to the fields _id, avg and count for both BSON
 * and JSON serialization.
 */
namespace dalvetra.Responses
{
    using MongoDB.Bson.Serialization.Attributes;
    using Newtonsoft.Json;

    public class RatingsAverage
    {
        public RatingsAverage()
        { }

        [BsonElement("_id")]
        [JsonProperty("_id")]
        public string Id { get; set; }

        [BsonElement("avg")]
        [JsonProperty("avg")]
        public double Average { get; set; }

        [BsonElement("count")]
        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
