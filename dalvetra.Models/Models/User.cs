using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;
using System.Collections.Generic;

namespace dalvetra.Models
{
    /// <summary>
    /// Represents a user that has authority to add or edit a product or review of a product.
    /// </summary>
    public class User : DalveTraObject
    {
        /// <summary>
        /// Every new user starts with a score of 5 and no ratings counted toward it.
        /// </summary>
        public User() : base()
        {
            // Starting value for Score before any ratings come in; RatingsCount stays at 0.
            Score = 5;
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [BsonElement("userName"), Indexed, Required]
        [JsonProperty("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the user.
        /// </summary>
        /// <value>The name of the display.</value>
        [BsonRequired]
        [BsonElement("displayName")]
        [MapTo("displayName"), Required]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        [BsonRequired]
        [BsonElement("email")]
        [MapTo("email"), Required, Indexed]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [BsonRequired]
        [BsonElement("password")]
        [MapTo("password"), Required]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the bio/description of the user.
        /// </summary>
        /// <value>The bio.</value>
        [BsonElement("bio")]
        [MapTo("bio")]
        public string Bio { get; set; }

        /// <summary>
        /// Denotes if the user has confirmed their email.
        /// </summary>
        [BsonElement("emailConfirmed")]
        [MapTo("emailConfirmed")]
        public bool EmailConfirmed { get; set; }

        /// <summary>
        /// Denotes if the user has accepted the terms.
        /// </summary>
        [BsonElement("terms")]
        [JsonProperty("terms")]
        public bool Terms { get; set; }

        /// <summary>
        /// Id for image.
        /// </summary>
        [BsonElement("imageId")]
        [MapTo("imageId")]
        public ObjectId ImageId { get; set; }

        /// <summary>
        /// Image object for this user.
        /// </summary>
        [BsonElement("image")]
        [BsonIgnore]
        [MapTo("image"), Ignored]
        public Image Image { get; set; }

        /// <summary>
        /// List of images for this user.
        /// </summary>
        [BsonElement("images")]
        [JsonProperty("images")]
        [MapTo("images"), Ignored]
        public IList<Image> Images { get; set; }

        /// <summary>
        /// Gets or sets the role.
        /// </summary>
        /// <value>The role.</value>
        [BsonRequired]
        [BsonElement("role")]
        [MapTo("role")]
        public string Role { get; set; }

        /// <summary>
        /// The user's score.
        /// </summary>
        [BsonElement("score")]
        [MapTo("score")]
        public double Score { get; set; }

        /// <summary>
        /// The count of ratings that the user's score was derived from.
        /// </summary>
        [BsonElement("ratingsCount")]
        [MapTo("ratingsCount")]
        public int RatingsCount { get; set; }

        /// <summary>
        /// Gets or sets the products.
        /// </summary>
        /// <value>The products.</value>
        [BsonIgnore, Ignored, BsonElement("products")]
        [MapTo("products")]
        public List<Product> Products { get; }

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
        /// List of thumbnails for this user.
        /// </summary>
        [BsonElement("thumbnails")]
        [JsonProperty("thumbnails")]
        [MapTo("thumbnails"), Ignored]
        public IList<Image> Thumbnails { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        [BsonElement("location")]
        [JsonProperty("location")]
        public Location Location { get; set; }
    }
}
