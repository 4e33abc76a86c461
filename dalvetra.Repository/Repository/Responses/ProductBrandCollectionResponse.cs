/*
 * Carries a list of brands plus success state, using the name "brands" for Realm, BSON and JSON
 * mapping alike.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using dalvetra.Models;

namespace dalvetra.Repository.Responses
{
    public class ProductBrandCollectionResponse
    {
        /// <summary>
        /// Leaves Success false and Brands null.
        /// </summary>
        public ProductBrandCollectionResponse() { }

        public ProductBrandCollectionResponse(Collection<Brand> brands)
        {
            this.Success = true;
            this.Brands = brands;
        }

        /// <summary>
        /// The message goes to SuccessMessage or ErrorMessage according to the flag.
        /// </summary>
        public ProductBrandCollectionResponse(bool success, string message)
        {
            this.Success = success;

            if (success)
            {
                this.SuccessMessage = message;
            }
            else
            {
                this.ErrorMessage = message;
            }

            // A flag-and-message response gets an empty brand list, so readers can iterate Brands
            // without a null check.
            this.Brands = new Collection<Brand>();
        }

        public bool Success { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }

        [MapTo("brands")]
        [BsonElement("brands")]
        [JsonProperty("brands")]
        public IList<Brand> Brands { get; set; }

    }
}
