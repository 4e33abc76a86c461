/*
 * Carries one Rating back as a DalveTraResponse, which Newtonsoft.Json writes out under the
 * "rating" key.
 */
using dalvetra.Models;
using Newtonsoft.Json;
using MongoDB.Bson;

namespace dalvetra.Responses
{
    public class RatingResponse : DalveTraResponse
    {
        #region CONSTRUCTORS

        public RatingResponse(Rating rating)
        {
            Success = true;
            Rating = rating;
        }

        /// <summary>
        /// The flag and message go to the base constructor, and Rating stays null whatever success
        /// value is passed.
        /// </summary>
        public RatingResponse(bool success, string message) : base(success, message) { }

        #endregion

        #region PROPERTIES

        [JsonProperty("rating")]
        public Rating Rating { get; set; }

        #endregion
    }
}
