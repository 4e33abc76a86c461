using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;

namespace dalvetra.Models
{
    /// <summary>
    /// Represents a comment for a product.
    /// </summary>
    public class Comment : DalveTraObject
    {
        /// <summary>
        /// The text of the comment.
        /// </summary>
        [MapTo("text"), Required]
        [BsonElement("text")]
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
