using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;

namespace dalvetra.Models
{
    /// <summary>
    /// Represents a source document to backup a product classification.
    /// </summary>
    public class Source : DalveTraObject
    {
        /// <summary>
        /// Parameterless constructor for deserializers; Uri still has to be set before the source
        /// is stored.
        /// </summary>
        public Source()
        {
        }

        /// <summary>
        /// Records who added the supporting document.
        /// </summary>
        public Source(User user) : base(user)
        {
        }

        /// <summary>
        /// Source URI.
        /// </summary>
        [BsonRequired]
        [BsonElement("uri")]
        [JsonProperty("uri")]
        [MapTo("uri"), Required]
        public string Uri { get; set; }
    }
}
