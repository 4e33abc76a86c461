/*
 * Reports the result of user operations such as login, registration and profile updates: either
 * success with the User, or a flag and a message routed to SuccessMessage or ErrorMessage.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using dalvetra.Models;

namespace dalvetra.Repository.Responses
{
    public class UserResponse
    {
        public UserResponse(User user)
        {
            this.Success = true;
            this.User = user;
        }

        public UserResponse(bool success, string message)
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
        /// Neither constructor sets this; unless a caller assigns it, it serializes as null under
        /// "auth_token".
        /// </summary>
        [JsonProperty("auth_token")]
        public string AuthToken { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }
    }
}
