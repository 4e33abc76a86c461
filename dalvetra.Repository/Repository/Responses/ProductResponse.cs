/*
 * Reports the result of a single-product operation: the product constructor marks success, and the
 * flag-and-message constructor routes the message to SuccessMessage or ErrorMessage according to
 * the flag. In the second form Product stays null.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Realms;
using MongoDB.Bson.Serialization.IdGenerators;
using MongoDB.Bson.Serialization;
using dalvetra.Models;

namespace dalvetra.Repository.Responses
{
    public class ProductResponse
    {
        public ProductResponse(Product product)
        {
            this.Success = true;
            this.Product = product;
        }

        public ProductResponse(bool success, string message)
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
        }

        public bool Success { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Serialized under "product"; the other properties keep their C# names.
        /// </summary>
        [JsonProperty("product")]
        public Product Product { get; set; }
    }
}
