using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;

namespace dalvetra.Models
{
    /// <summary>
    /// Represents a product.
    /// </summary>
    public class Product : DalveTraObject
    {
        /// <summary>
        /// Both constructors start every collection empty so callers can add items without null
        /// checks; Images and Thumbnails are the exception and stay null.
        /// </summary>
        public Product()
        {
            // ProductVersion copies this list by enumerating it, so it must never be null when a
            // version is taken.
            Reviewers = new List<User>();
            // ProductVersion enumerates this list as well, so it must not be null at that point.
            Sources = new List<Source>();
            // Comments are not persisted to BSON or Realm, so this list only lives on the
            // in-memory object.
            Comments = new List<Comment>();
            // Set at construction only; code that edits a product has to refresh UpdateDate
            // itself.
            UpdateDate = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, plus the creator and owner taken from
        /// the given user.
        /// </summary>
        public Product(User owner) : base(owner)
        {
            // Must stay non-null for the same reason as in the parameterless constructor.
            Reviewers = new List<User>();
            Sources = new List<Source>();
            Comments = new List<Comment>();
            UpdateDate = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Brand of the product.
        /// </summary>
        [Required, Indexed]
        [BsonRequired]
        [BsonElement("brand")]
        [JsonProperty("brand")]
        [MapTo("brand")]
        public string Brand { get; set; }

        /// <summary>
        /// Product name.
        /// </summary>
        [BsonRequired]
        [BsonElement("name")]
        [JsonProperty("name")]
        [MapTo("name"), Required, Indexed]
        public string Name { get; set; }

        /// <summary>
        /// List of sources linked to this product.
        /// </summary>
        [BsonElement("sources")]
        [JsonProperty("sources")]
        [MapTo("sources")]
        public IList<Source> Sources { get; set; }

        /// <summary>
        /// Denotes a verified product.
        /// </summary>
        [BsonElement("isVerified")]
        [JsonProperty("isVerified")]
        [MapTo("isVerified")]
        public bool IsVerified { get; set; }

        /// <summary>
        /// Denotes a flagged product, i.e., something dubious was noted.
        /// </summary>
        [BsonElement("isFlagged")]
        [JsonProperty("isFlagged")]
        [MapTo("isFlagged")]
        public bool IsFlagged { get; set; }

        /// <summary>
        /// Denotes a Kosher Parve or typical kosher product.
        /// </summary>
        [BsonElement("isKosher")]
        [JsonProperty("isKosher")]
        [MapTo("isKosher")]
        public bool IsKosher { get; set; }

        /// <summary>
        /// Denotes a vegetarian (non-kosher) product.
        /// </summary>
        [BsonElement("isVegetarian")]
        [JsonProperty("isVegetarian")]
        [MapTo("isVegetarian")]
        public bool IsVegetarian { get; set; }

        /// <summary>
        /// Denotes a vegan (non-kosher) product.
        /// </summary>
        [BsonElement("isVegan")]
        [JsonProperty("isVegan")]
        [MapTo("isVegan")]
        public bool IsVegan { get; set; }

        /// <summary>
        /// Denotes a none of the above product.
        /// </summary>
        [BsonElement("isUnclean")]
        [JsonProperty("isUnclean")]
        [MapTo("isUnclean")]
        public bool IsUnclean { get; set; }

        /// <summary>
        /// Standard rabbinic description/classification of the product
        /// </summary>
        [BsonElement("description")]
        [JsonProperty("description")]
        [MapTo("description"), Indexed]
        public string Description { get; set; }

        /// <summary>
        /// Free-text notes.
        /// </summary>
        [BsonElement("notes")]
        [JsonProperty("notes")]
        [MapTo("notes"), Indexed]
        public string Notes { get; set; }

        /// <summary>
        /// Comments for a review.
        /// </summary>
        [BsonElement("comments")]
        [JsonProperty("comments")]
        [MapTo("comments"), Ignored]
        [BsonIgnore]
        public IList<Comment> Comments { get; set; }

        /// <summary>
        /// List of users that have added to the reviews of this product.
        /// </summary>
        [BsonElement("reviewers")]
        [JsonProperty("reviewers")]
        [MapTo("reviewers")]
        public IList<User> Reviewers { get; set; }

        /// <summary>
        /// The default image id.
        /// </summary>
        [BsonElement("imageId")]
        [MapTo("imageId")]
        public ObjectId ImageId { get; set; }

        /// <summary>
        /// Image object for the default image.
        /// </summary>
        [BsonIgnore, Ignored, BsonElement("image")]
        [MapTo("image")]
        public Image Image { get; set; }

        /// <summary>
        /// List of images for this product.
        /// </summary>
        [BsonElement("images")]
        [JsonProperty("images")]
        [MapTo("images"), Ignored]
        public IList<Image> Images { get; set; }

        /// <summary>
        /// Id for default thumbnail image.
        /// </summary>
        [BsonElement("thumbnailId")]
        [MapTo("thumbnailId")]
        public ObjectId ThumbnailId { get; set; }

        /// <summary>
        /// Thumbnail object for default thumbnail image.
        /// </summary>
        [BsonIgnore, Ignored, BsonElement("thumbnail")]
        [MapTo("thumbnail")]
        public Image ThumbnailImage { get; set; }

        /// <summary>
        /// List of thumbnails for this product.
        /// </summary>
        [BsonElement("thumbnails")]
        [JsonProperty("thumbnails")]
        [MapTo("thumbnails"), Ignored]
        public IList<Image> Thumbnails { get; set; }

        /// <summary>
        /// Gets or sets the date that the product was last updated.
        /// </summary>
        /// <value>The date that the product was last updated.</value>
        [BsonElement("updateDate"), MapTo("updateDate")]
        [JsonProperty("updateDate")]
        [BsonRepresentation(BsonType.String)]
        public DateTimeOffset UpdateDate { get; set; }
    }
}
