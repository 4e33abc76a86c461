/*
 * Lazily opens a MongoDB client through the Realm app's current user and selects a database,
 * taking the service and database names from the ServiceName and DatabaseName configuration keys.
 * Reading either Client or Database creates and caches both together once a user is logged in.
 * Before that, both return null and creation is tried again on the next read. The setters
 * overwrite the cached values directly.
 */
using Microsoft.Extensions.Configuration;
using Realms.Sync;
using Realms.Sync.Exceptions;

namespace dalvetra.Repository
{
    public class BaseMongoDbRepository
    {
        protected App realmApp;
        protected IConfiguration configuration;

        public BaseMongoDbRepository(IConfiguration configuration, App realmApp)
        {
            this.configuration = configuration;
            this.realmApp = realmApp;
        }

        private MongoClient _client;
        protected MongoClient Client
        {
            get
            {
                // A null result is not cached as final, so a read before login returns null and a
                // later read after login succeeds.
                if (_client == null && this.realmApp != null && this.realmApp.CurrentUser != null && this.configuration != null)
                {
                    _client = this.realmApp.CurrentUser.GetMongoClient(this.configuration["ServiceName"]);

                    if (_client != null)
                    {
                        _database = Client.GetDatabase(this.configuration["DatabaseName"]);
                    }
                }

                return _client;
            }
            set
            {
                _client = value;
            }
        }

        private MongoClient.Database _database;
        protected MongoClient.Database Database
        {
            get
            {
                if (_database == null && this.realmApp != null && this.realmApp.CurrentUser != null && this.configuration != null)
                {
                    // This rebuilds the client as well, replacing any cached one.
                    _client = this.realmApp.CurrentUser.GetMongoClient(this.configuration["ServiceName"]);

                    if (_client != null)
                    {
                        _database = Client.GetDatabase(this.configuration["DatabaseName"]);
                    }
                }

                return _database;
            }
            set
            {
                _database = value;
            }
        }
    }
}
