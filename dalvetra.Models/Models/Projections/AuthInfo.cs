using MongoDB.Bson;

namespace dalvetra.Models.Projections
{
    /// <summary>
    /// Each list is left as a raw BsonArray so its entries can be read without declaring a typed
    /// model for them.
    /// </summary>
    public class AuthInfo
    {
        /// <summary>
        /// List of authenticated users.
        /// </summary>
        public BsonArray AuthenticatedUsers { get; set; }

        /// <summary>
        /// List of athenticated user roles.
        /// </summary>
        public BsonArray AuthenticatedUserRoles { get; set; }

        /// <summary>
        /// List of authenticated user privileges.
        /// </summary>
        public BsonArray AuthenticatedUserPrivileges { get; set; }
    }
}
