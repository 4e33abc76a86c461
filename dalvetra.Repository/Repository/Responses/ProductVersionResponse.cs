/*
 * Reports the result of a product-version operation such as the insert in
 * ProductVersionsRepository: either success with the stored object, or a flag and a message routed
 * to SuccessMessage or ErrorMessage.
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
    public class ProductVersionResponse
    {
        public ProductVersionResponse(ProductVersion productVersion)
        {
            this.Success = true;
            this.ProductVersion = productVersion;
        }

        public ProductVersionResponse(bool success, string message)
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
        /// Null in responses built from a flag and message; serialized as "productVersion".
        /// </summary>
        [JsonProperty("productVersion")]
        public ProductVersion ProductVersion { get; set; }
    }
}
