using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;

namespace dalvetra.Models
{
    /// <summary>
    /// Represents a saved version of a product.
    /// </summary>
    public class ProductVersion : DalveTraObject
    {
        /// <summary>
        /// Used by deserializers; Sources and Reviewers are getter-only, so on this path they are
        /// left null.
        /// </summary>
        public ProductVersion()
        {
        }

        /// <summary>
        /// Snapshots the product's fields at this moment so later edits to the product leave this
        /// version unchanged.
        /// </summary>
        public ProductVersion(Product product, User owner) : base(owner)
        {
            // A fresh id is needed, otherwise the version would share the product's id and collide
            // with it in storage.
            Id = ObjectId.GenerateNewId();
            // Only the id string is kept, which links the version back to its product without
            // embedding the product.
            ProductId = product.Id.ToString();
            Brand = product.Brand;
            Name = product.Name;
            IsVerified = product.IsVerified;
            // Takes the product's version string, replacing the assembly version set by the base
            // constructor.
            Version = product.Version;
            // The list is new but its items are the same User objects, so editing a reviewer shows
            // through in both.
            Reviewers = new List<User>();
            // Throws if product.Reviewers is null; both Product constructors set it to an empty
            // list.
            foreach (var reviewer in product.Reviewers)
            {
                Reviewers.Add(reviewer);
            }
            // Copies the list while sharing the Source objects, just as with the reviewers.
            Sources = new List<Source>();
            foreach (var source in product.Sources)
            {
                Sources.Add(source);
            }
            Description = product.Description;
            Notes = product.Notes;
            IsKosher = product.IsKosher;
            IsUnclean = product.IsUnclean;
            IsVegetarian = product.IsVegetarian;
            IsVegan = product.IsVegan;
            // IsFlagged is not copied, so a new version always starts unflagged.
            IsVerified = product.IsVerified;
            ImageId = product.ImageId;
            // Only the image ids are copied; the loaded Image objects on the product are not
            // carried over.
            ThumbnailId = product.ThumbnailId;
        }

        /// <summary>
        /// Product Id.
        /// </summary>
        [BsonRequired]
        [JsonProperty("productId")]
        [BsonElement("productId")]
        [MapTo("productId"), Required]
        public string ProductId { get; set; }

        /// <summary>
        /// Brand of the product.
        /// </summary>
        [BsonRequired]
        [BsonElement("brand")]
        [JsonProperty("brand")]
        [MapTo("brand"), Required]
        public string Brand { get; set; }

        /// <summary>
        /// Product name.
        /// </summary>
        [BsonRequired]
        [BsonElement("name")]
        [JsonProperty("name")]
        [MapTo("name"), Required]
        public string Name { get; set; }

        /// <summary>
        /// Source of the product, i.e., what is the document URI supporting this classification.
        /// </summary>
        [BsonElement("source")]
        [JsonProperty("source")]
        [MapTo("sources")]
        public IList<Source> Sources { get; }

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
        [MapTo("description")]
        public string Description { get; set; }

        /// <summary>
        /// Free-text notes.
        /// </summary>
        [BsonElement("notes")]
        [JsonProperty("notes")]
        [MapTo("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Comments for a review.
        /// </summary>
        [BsonElement("comments")]
        [JsonProperty("comments")]
        [MapTo("comments"), Ignored]
        [BsonIgnore]
        public ObjectId[] Comments { get; }

        /// <summary>
        /// List of users that have added to the reviews of this product.
        /// </summary>
        [BsonElement("reviewers")]
        [JsonProperty("reviewers")]
        [MapTo("reviewers")]
        public IList<User> Reviewers { get; }

        /// <summary>
        /// The default image id.
        /// </summary>
        [BsonElement("imageId")]
        [MapTo("imageId")]
        public ObjectId ImageId { get; set; }

        /// <summary>
        /// Id for default thumbnail image.
        /// </summary>
        [BsonElement("thumbnailId")]
        [MapTo("thumbnailId")]
        public ObjectId ThumbnailId { get; set; }
    }
}
