using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;
using System;
using System.Reflection;

namespace dalvetra.Models
{
    /// <summary>
    /// Base class for NoSQL objects.
    /// </summary>
    public class DalveTraObject
    {
        /// <summary>
        /// Every object gets a fresh id, its creation time in UTC and the models assembly version
        /// when it is built.
        /// </summary>
        public DalveTraObject()
        {
            // Deserializers overwrite these defaults, so loaded objects keep their stored values.
            Id = ObjectId.GenerateNewId();
            CreateDate = DateTimeOffset.UtcNow;
            // Stamps objects with the version of the models assembly, so objects built by
            // different builds can be told apart.
            Version = typeof(DalveTraObject).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Throws if owner is null. OwnerId is copied from the owner's OwnerId, not from the
        /// owner's Id, so ownership follows the owner's own owner.
        /// </summary>
        public DalveTraObject(User owner) : this()
        {
            // The creator is stored as the id string, not as a reference to the user.
            CreatedBy = owner.Id.ToString();
            OwnerId = owner.OwnerId;
        }

        /// <summary>
        /// Unique identifier for this object.
        /// </summary>
        [PrimaryKey]
        [BsonId]
        [BsonElement("_id")]
        [JsonProperty("_id")]
        public ObjectId Id { get; set; }

        /// <summary>
        /// Current version.
        /// </summary>
        [BsonRequired]
        [BsonElement("version")]
        [JsonProperty("version")]
        [MapTo("version"), Required]
        public string Version { get; set; }

        /// <summary>
        /// Identifies the user who created this object.
        /// </summary>
        [BsonRequired]
        [BsonElement("createdBy")]
        [JsonProperty("createdBy")]
        [MapTo("createdBy"), Required]
        public string CreatedBy { get; set; }

        /// <summary>
        /// The date that this object was created on.
        /// </summary>
        [BsonRequired]
        [BsonElement("createDate")]
        [JsonProperty("createDate")]
        [MapTo("createDate")]
        [BsonRepresentation(BsonType.String)]
        public DateTimeOffset CreateDate { get; set; }

        /// <summary>
        /// Owner id.
        /// </summary>
        [BsonRequired]
        [BsonElement("ownerId")]
        [MapTo("ownerId"), Required, Indexed]
        public string OwnerId { get; set; }
    }
}
