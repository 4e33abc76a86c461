/*
 * Carries a product list and an optional aggregation list, each mapped under one name for Realm,
 * BSON and JSON. No constructor fills Aggregation, so it stays null unless assigned; each
 * Aggregation entry holds a single count.
 */
using dalvetra.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MongoDB.Bson.Serialization.Attributes;
using Realms;
using Newtonsoft.Json;

namespace dalvetra.Repository.Responses
{
    public class ProductCollectionResponse
    {
        /// <summary>
        /// Leaves Success false and both lists null.
        /// </summary>
        public ProductCollectionResponse() { }

        public ProductCollectionResponse(Collection<Product> products)
        {
            this.Success = true;
            this.Products = products;
        }

        public ProductCollectionResponse(bool success, string message)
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

            // Flag-and-message responses get an empty product list, so Products can be iterated
            // without a null check.
            this.Products = new Collection<Product>();
        }

        public bool Success { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }

        [MapTo("products")]
        [BsonElement("products")]
        [JsonProperty("products")]
        public IList<Product> Products { get; set; }


        [MapTo("aggregation")]
        [BsonElement("aggregation")]
        [JsonProperty("aggregation")]
        public IList<Aggregation> Aggregation { get; set; }
    }


    public class Aggregation
    {
        /// <summary>
        /// Count stays 0 until it is set or deserialized.
        /// </summary>
        public Aggregation() {}

        [BsonElement("count")]
        [JsonProperty("count")]
        public int Count { get; set; }
    }


}
