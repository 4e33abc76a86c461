using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;

namespace dalvetra.Models
{
    /// <summary>
    /// Represents a rating for a user.
    /// </summary>
    public class Rating : DalveTraObject
    {
        /// <summary>
        /// A user rates another user; the ratee is kept only by id so the rating does not embed
        /// that user.
        /// </summary>
        public Rating(User owner, User ratee) : base(owner)
        {
            // Throws if ratee is null; the id is stored as a string rather than as an ObjectId.
            UserId = ratee.Id.ToString();
        }

        /// <summary>
        /// Gets or sets the user ID of the person being rated.
        /// </summary>
        /// <value>The identifier.</value>
        [BsonElement("userId")]
        [JsonProperty("userId")]
        [MapTo("userId"), Required]
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the score.
        /// </summary>
        /// <value>The score.</value>
        [BsonElement("score")]
        [JsonProperty("score")]
        [MapTo("score"), Required]
        public int Score { get; set; }
    }
}
