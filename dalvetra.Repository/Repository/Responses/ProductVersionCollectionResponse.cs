/*
 * Carries a list of product versions and an optional aggregation list for one query, reusing the
 * Aggregation type declared beside the product collection response. The lists are named
 * "productVersions" and "aggregation" across Realm, BSON and JSON.
 */
using dalvetra.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MongoDB.Bson.Serialization.Attributes;
using Realms;
using Newtonsoft.Json;

namespace dalvetra.Repository.Responses
{
    public class ProductVersionCollectionResponse
    {
        /// <summary>
        /// Leaves Success false and both lists null.
        /// </summary>
        public ProductVersionCollectionResponse() { }

        public ProductVersionCollectionResponse(Collection<ProductVersion> productVersions)
        {
            this.Success = true;
            this.ProductVersions = productVersions;
        }

        public ProductVersionCollectionResponse(bool success, string message)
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

            // A flag-and-message response gets an empty list, so ProductVersions can be read
            // without a null check; Aggregation stays null.
            this.ProductVersions = new Collection<ProductVersion>();
        }

        public bool Success { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }

        [MapTo("productVersions")]
        [BsonElement("productVersions")]
        [JsonProperty("productVersions")]
        public IList<ProductVersion> ProductVersions { get; set; }


        [MapTo("aggregation")]
        [BsonElement("aggregation")]
        [JsonProperty("aggregation")]
        public IList<Aggregation> Aggregation { get; set; }
    }
}
