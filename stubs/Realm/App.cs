// Stand-in for the Realm SDK's App (Realms.Sync.App) together with the App Services server's
// e-mail/password sign-in behind it. The sign-in users live in "__auth_users.json" in the data
// folder (REALM_DATA_DIR, default <local application data>/<appId>), passwords salted and hashed
// with SHA-256. Only the members that the app calls.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MongoDB.Bson;
using Realms.Sync.Exceptions;

namespace Realms.Sync
{
    public class App
    {
        private App(string appId, string dataFolder)
        {
            Id = appId;
            Store = new DataStore(dataFolder);
            EmailPasswordAuth = new EmailPasswordClient(this);
        }

        /// <summary>
        /// Creates the app; its data folder is REALM_DATA_DIR, read now, or else
        /// &lt;local application data&gt;/&lt;appId&gt;.
        /// </summary>
        public static App Create(string appId)
        {
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentException("An app id is needed.", nameof(appId));
            }

            var folder = Environment.GetEnvironmentVariable("REALM_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appId);
            }

            return new App(appId, Path.GetFullPath(folder));
        }

        internal string Id { get; }

        internal DataStore Store { get; }

        /// <summary>The user logged in last, or null when nobody is (or after LogOutAsync).</summary>
        public User CurrentUser { get; private set; }

        public EmailPasswordClient EmailPasswordAuth { get; }

        public async Task<User> LogInAsync(Credentials credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            lock (DataStore.Gate)
            {
                var account = FindAccount(credentials.Email);
                if (account == null || !PasswordMatches(account, credentials.Password ?? string.Empty))
                {
                    throw new AppException("invalid username/password", HttpStatusCode.Unauthorized);
                }

                CurrentUser = new User(this, account["_id"].ToString(), account["email"].AsString);
                return CurrentUser;
            }
        }

        internal void LoggedOut(User user)
        {
            if (ReferenceEquals(CurrentUser, user))
            {
                CurrentUser = null;
            }
        }

        private string AuthFile => Path.Combine(Store.Root, "__auth_users.json");

        private BsonDocument FindAccount(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return null;
            }

            return Store.Load(AuthFile).FirstOrDefault(a =>
                a.TryGetValue("email", out var stored) && stored.IsString &&
                string.Equals(stored.AsString, email, StringComparison.OrdinalIgnoreCase));
        }

        private static string Hash(string password, string salt)
        {
            using var sha = SHA256.Create();
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
        }

        private static bool PasswordMatches(BsonDocument account, string password)
        {
            return account.TryGetValue("salt", out var salt) && salt.IsString &&
                   account.TryGetValue("passwordHash", out var hash) && hash.IsString &&
                   Hash(password, salt.AsString) == hash.AsString;
        }

        /// <summary>The e-mail/password provider of the app.</summary>
        public class EmailPasswordClient
        {
            private readonly App app;

            internal EmailPasswordClient(App app)
            {
                this.app = app;
            }

            public async Task RegisterUserAsync(string email, string password)
            {
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                {
                    throw new AppException("an e-mail and a password are needed", HttpStatusCode.BadRequest);
                }

                lock (DataStore.Gate)
                {
                    if (app.FindAccount(email) != null)
                    {
                        throw new AppException("AccountNameInUse: name already in use", HttpStatusCode.Conflict);
                    }

                    var salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
                    var accounts = app.Store.Load(app.AuthFile);
                    accounts.Add(new BsonDocument
                    {
                        { "_id", ObjectId.GenerateNewId() },
                        { "email", email },
                        { "salt", salt },
                        { "passwordHash", Hash(password, salt) },
                        { "createDate", DateTime.UtcNow },
                        { "passwordResetRequests", new BsonArray() }
                    });
                    app.Store.Save(app.AuthFile, accounts);
                }
            }

            /// <summary>
            /// Runs the app's reset function. As the server's function does, an argument that is the
            /// password hash stored in that e-mail's users document proves that the caller holds the
            /// member's own record, and the password is reset at once; otherwise the request is
            /// recorded in the account and said on the console (a reset e-mail), and the password
            /// is not changed.
            /// </summary>
            public async Task CallResetPasswordFunctionAsync(string email, string password, params object[] functionArgs)
            {
                lock (DataStore.Gate)
                {
                    var accounts = app.Store.Load(app.AuthFile);
                    var account = app.FindAccount(email);
                    if (account == null)
                    {
                        throw new AppException("user not found", HttpStatusCode.NotFound);
                    }

                    if (Directory.GetDirectories(app.Store.Root).Any(database => app.Store.Load(app.Store.CollectionFile(Path.GetFileName(database), "users"))
                        .Any(user => user.GetValue("email", BsonNull.Value) == email && functionArgs.Any(arg => arg is string hash && user.GetValue("password", BsonNull.Value) == hash))))
                    {
                        account["salt"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
                        account["passwordHash"] = Hash(password, account["salt"].AsString);
                        app.Store.Save(app.AuthFile, accounts);
                        return;
                    }

                    if (!account.TryGetValue("passwordResetRequests", out var requests) || !requests.IsBsonArray)
                    {
                        requests = new BsonArray();
                        account["passwordResetRequests"] = requests;
                    }

                    requests.AsBsonArray.Add(DateTime.UtcNow);
                    app.Store.Save(app.AuthFile, accounts);
                }

                Console.WriteLine($"[Realm stand-in] A password reset was asked for {email}.");
            }
        }
    }

    /// <summary>Sign-in credentials; only e-mail and password here.</summary>
    public class Credentials
    {
        private Credentials(string email, string password)
        {
            Email = email;
            Password = password;
        }

        internal string Email { get; }

        internal string Password { get; }

        public static Credentials EmailPassword(string email, string password)
        {
            return new Credentials(email, password);
        }
    }
}
