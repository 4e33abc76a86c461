// Stand-in for the Realm SDK's User (Realms.Sync.User): the logged-in sign-in user, its profile,
// its MongoDB client and the server functions it may call. Only the members that the app calls.
using System;
using System.Threading.Tasks;
using MongoDB.Bson;

namespace Realms.Sync
{
    public class User
    {
        private readonly App app;

        internal User(App app, string id, string email)
        {
            this.app = app;
            Id = id;
            Profile = new UserProfile(email);
            Functions = new FunctionsClient(app);
        }

        /// <summary>The sign-in user's id (an ObjectId string made at registration).</summary>
        public string Id { get; }

        public UserProfile Profile { get; }

        public FunctionsClient Functions { get; }

        /// <summary>The client of the linked data source; the service name is not checked.</summary>
        public MongoClient GetMongoClient(string serviceName)
        {
            return new MongoClient(app, serviceName);
        }

        public async Task LogOutAsync()
        {
            app.LoggedOut(this);
        }
    }

    public class UserProfile
    {
        internal UserProfile(string email)
        {
            Email = email;
        }

        public string Email { get; }
    }

    /// <summary>Calls the app's server functions (only "deleteProduct" exists).</summary>
    public class FunctionsClient
    {
        private readonly App app;

        internal FunctionsClient(App app)
        {
            this.app = app;
        }

        public async Task<BsonValue> CallAsync(string name, params object[] args)
        {
            return ServerFunctions.Call(app, name, args ?? Array.Empty<object>());
        }
    }
}
