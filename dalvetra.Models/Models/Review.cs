using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;

namespace dalvetra.Models
{
    /// <summary>
    /// Represents a review of a product.
    /// </summary>
    public class Review : DalveTraObject
    {
        /// <summary>
        /// Parameterless constructor for deserializers; CreatedBy and OwnerId stay null.
        /// </summary>
        public Review()
        {
        }

        /// <summary>
        /// Records the author as creator and takes the author's OwnerId as the owner.
        /// </summary>
        public Review(User owner) : base(owner)
        {
        }

        /// <summary>
        /// The text of the review.
        /// </summary>
        [BsonElement("text")]
        [JsonProperty("text")]
        [MapTo("text"), Required]
        public string Text { get; set; }

        /// <summary>
        /// Denotes if the reviewer likes the product (as is)
        /// </summary>
        [BsonElement("like")]
        [JsonProperty("like")]
        [MapTo("like"), Required]
        public bool Like { get; set; }
    }
}
