using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;

namespace dalvetra.Models
{
    /// <summary>
    /// Represents an image.
    /// </summary>
    public class Image : DalveTraObject
    {
        /// <summary>
        /// Parameterless constructor leaves ParentId and ImageData null, though both are marked
        /// required for storage.
        /// </summary>
        public Image()
        {
        }

        /// <summary>
        /// Sets owner and creator through the base class; ImageData must still be assigned before
        /// the image is stored.
        /// </summary>
        public Image(User owner, string parentId) : base(owner)
        {
            // The parent is referenced by string id, so one Image type can hang off a product, a
            // user or any other entity.
            ParentId = parentId;
        }

        /// <summary>
        /// Byte data of the image.
        /// </summary>
        [BsonRequired]
        [BsonElement("imageData")]
        [MapTo("imageData"), Required]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// Id of the parent entity.
        /// </summary>
        [BsonRequired]
        [MapTo("parentId"), Required]
        [BsonElement("parentId")]
        [JsonProperty("parentId")]
        public string ParentId { get; set; }
    }
}
