/*
 * Pairs a user id, stored as user_id, with a JWT string.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace dalvetra.Models
{
    public class Session
    {
        [BsonElement("user_id")]
        public string UserId { get; set; }

        public string Jwt { get; set; }
    }
}
