/*
 * Builds a serializable summary of configuration info, copying the authenticated user roles and
 * deriving a single Role string from them.
 */
using System.Dynamic;
using MongoDB.Bson;
using Newtonsoft.Json;
using dalvetra.Models.Projections;

namespace dalvetra.Repository.Responses
{
    public class ConfigResponse
    {
        public ConfigResponse(ConfigInfo configInfo)
        {
            this.AuthenticatedUserRoles = configInfo.AuthInfo.AuthenticatedUserRoles;
            // Role is the first value inside the first roles entry, which AsString requires to be
            // a BSON string; an empty roles array gives an empty string.
            this.Role = configInfo.AuthInfo.AuthenticatedUserRoles.Count > 0 ? configInfo.AuthInfo.AuthenticatedUserRoles[0][0].AsString : string.Empty;
        }

        [JsonProperty("pool_size", NullValueHandling = NullValueHandling.Ignore)]
        public int MaxPoolSize { get; set; }

        [JsonProperty("wtimeout", NullValueHandling = NullValueHandling.Ignore)]
        public double WriteTimeout { get; set; }

        [JsonProperty("auth_info", NullValueHandling = NullValueHandling.Ignore)]
        public BsonArray AuthenticatedUserRoles { get; set; }

        public string Role { get; set; }
    }
}
