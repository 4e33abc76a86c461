/*
 * Carries one Review back as a DalveTraResponse, which Newtonsoft.Json writes out under the
 * "review" key.
 */
using dalvetra.Models;
using Newtonsoft.Json;
using MongoDB.Bson;

namespace dalvetra.Responses
{
    public class ReviewResponse : DalveTraResponse
    {
        #region CONSTRUCTORS

        public ReviewResponse(Review review)
        {
            Success = true;
            Review = review;
        }

        /// <summary>
        /// The flag and message go to the base constructor, and Review stays null whatever success
        /// value is passed.
        /// </summary>
        public ReviewResponse(bool success, string message) : base(success, message) { }

        #endregion

        #region PROPERTIES

        [JsonProperty("review")]
        public Review Review { get; set; }

        #endregion
    }
}
