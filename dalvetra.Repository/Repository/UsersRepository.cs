/*
 * Manages user accounts across the Realm app's email/password authentication and the "users"
 * collection, and links users to profile images held by ImagesRepository. Registration creates the
 * auth account, logs in to get its id, stores a user document with a hashed password, then reloads
 * it by email. Lookups by email or id run an aggregation that joins "images" twice and picks the
 * profile image and thumbnail out of the joined arrays. UpdateUserAsync reloads the stored user to
 * decide whether the password changed and whether to swap images, then writes a fixed set of
 * fields with $set.
 */
using MongoDB.Bson;
using Newtonsoft.Json;
using Realms.Sync;
using Realms.Sync.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using dalvetra.Helpers;
using dalvetra.Models;
using dalvetra.Repository.Responses;
using User = dalvetra.Models.User;

namespace dalvetra.Repository
{
    public class UsersRepository : BaseMongoDbRepository
    {
        private readonly ImagesRepository imageRepository;
        private MongoClient.Collection<User> _usersCollection;

        /// <summary>
        /// Looks up and caches the users collection lazily; it returns null while Database is null,
        /// which makes any call through it throw.
        /// </summary>
        private MongoClient.Collection<User> usersCollection
        {
            get
            {
                if (this._usersCollection == null && this.Database != null)
                {
                    this._usersCollection = Database.GetCollection<User>("users");
                }

                return this._usersCollection;
            }
            set { this._usersCollection = value; }
        }

        public UsersRepository(Microsoft.Extensions.Configuration.IConfiguration configuration, Realms.Sync.App realmApp, ImagesRepository imagesRepository) : base(configuration, realmApp)
        {
            this.imageRepository = imagesRepository;
        }

        /// <summary>
        /// Returns null when no document has this email; with several matches, the first one
        /// returned by the aggregation is used.
        /// </summary>
        public async Task<User> GetUserAsync(string email, CancellationToken cancellationToken = default(CancellationToken))
        {
            User user = null;

            try
            {
                // Each $lookup fills an array with the image documents whose _id equals imageId or
                // thumbnailId, so each array holds the matching image or is empty.
                var aggregationPipeline = new BsonDocument[]
                {
                    new BsonDocument("$match", new BsonDocument("email", email)),
                    new BsonDocument("$lookup", new BsonDocument()
                    {
                        { "from", "images" },
                        { "localField", "imageId" },
                        { "foreignField", "_id" },
                        { "as", "images" }
                    }),
                     new BsonDocument("$lookup", new BsonDocument()
                    {
                        { "from", "images" },
                        { "localField", "thumbnailId" },
                        { "foreignField", "_id" },
                        { "as", "thumbnails" }
                    })
                };

                var usersRange = await usersCollection.AggregateAsync<User>(aggregationPipeline);

                if (usersRange.Length > 0)
                {
                    user = usersRange[0];

                    // Copies the joined image whose Id equals ImageId into Image; an empty array
                    // leaves Image unset.
                    foreach (Image image in user.Images)
                    {
                        if (image.Id == user.ImageId)
                        {
                            user.Image = image;
                            break;
                        }
                    }

                    // Same selection for the thumbnail, taken from the separate thumbnails array.
                    foreach (Image image in user.Thumbnails)
                    {
                        if (image.Id == user.ThumbnailId)
                        {
                            user.ThumbnailImage = image;
                            break;
                        }
                    }
                }

                return user;
            }
            catch (Exception exception)
            {
                // Errors from the aggregation are rethrown to the caller rather than turned into a
                // response.
                throw exception;
            }
        }

        /// <summary>
        /// Same pipeline as GetUserAsync but matched on _id; an id string that is not a valid
        /// ObjectId makes the ObjectId constructor throw before any query runs.
        /// </summary>
        public async Task<User> GetUserByIdAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            User user = null;

            try
            {
                var parsedId = new ObjectId(id);

                var aggregationPipeline = new BsonDocument[]
                {
                    new BsonDocument("$match", new BsonDocument("_id", parsedId)),
                    new BsonDocument("$lookup", new BsonDocument()
                    {
                        { "from", "images" },
                        { "localField", "imageId" },
                        { "foreignField", "_id" },
                        { "as", "images" }
                    }),
                     new BsonDocument("$lookup", new BsonDocument()
                    {
                        { "from", "images" },
                        { "localField", "thumbnailId" },
                        { "foreignField", "_id" },
                        { "as", "thumbnails" }
                    })
                };

                var usersRange = await usersCollection.AggregateAsync<User>(aggregationPipeline);

                if (usersRange.Length > 0)
                {
                    user = usersRange[0];

                    foreach (Image image in user.Images)
                    {
                        if (image.Id == user.ImageId)
                        {
                            user.Image = image;
                            break;
                        }
                    }

                    foreach (Image image in user.Thumbnails)
                    {
                        if (image.Id == user.ThumbnailId)
                        {
                            user.ThumbnailImage = image;
                            break;
                        }
                    }
                }

                return user;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        private async Task<Image> GetUserProfileImage(User user)
        {
            if (this.configuration == null)
            {
                return null;
            }

            return user.Image = await imageRepository.GetImageAsync(user.ImageId.ToString());
        }

        /// <summary>
        /// Returns a failure response only for a duplicate account; every other error propagates.
        /// </summary>
        public async Task<UserResponse> RegisterUserAsync(string displayName, string email, string password, bool terms, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // The auth account is created first, so a duplicate email stops here before any
                // user document is inserted.
                await this.realmApp.EmailPasswordAuth.RegisterUserAsync(email, password);

                // The login supplies the Realm user whose Id becomes OwnerId and whose profile
                // email becomes UserName.
                var userToRegister = await realmApp.LogInAsync(Credentials.EmailPassword(email, password));

                // Only the hash of the password is stored, and the role starts as "user".
                var user = new User()
                {
                    DisplayName = displayName,
                    Email = email,
                    Password = PasswordHashOMatic.Hash(password),
                    OwnerId = userToRegister.Id,
                    UserName = userToRegister.Profile.Email,
                    Role = "user",
                    Terms = terms
                };

                await usersCollection.InsertOneAsync(user);

                // Reloading by email returns the stored document, whose Id the confirmation URL
                // needs.
                var newUser = await GetUserAsync(email, cancellationToken);

                if (newUser != null && this.configuration != null)
                {
                    using var httpClient = new HttpClient();
                    // The URL is AppUrl followed by ConfirmationEmailPath with its {0} placeholder
                    // filled by the new user's id; the reply is disposed without being read, so
                    // its status does not affect the result.
                    var url = new StringBuilder(this.configuration["AppUrl"]);
                    url.Append(string.Format(this.configuration["ConfirmationEmailPath"], newUser.Id.ToString()));

                    using var confirmationEmailResponse = await httpClient.GetAsync(url.ToString());
                }

                return new UserResponse(newUser);
            }
            catch (AppException exception)
            {
                // The duplicate check needs both the Conflict status and the "accountnameinuse"
                // text, compared in lower case; anything else is rethrown.
                if(exception.StatusCode == HttpStatusCode.Conflict && exception.Message.ToLower().Contains("accountnameinuse"))
                {
                    return new UserResponse(false, "Username is already in use.");
                }

                throw;
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        /// <summary>
        /// With no try block here, an id that is not a valid ObjectId makes GetUserByIdAsync throw
        /// to the caller instead of producing a failure response.
        /// </summary>
        public async Task<UserResponse> UpdateUserAsync(User user, CancellationToken cancellationToken = default(CancellationToken))
        {
            User storedUser = await GetUserByIdAsync(user.Id.ToString(), cancellationToken);

            if (storedUser == null)
            {
                return new UserResponse(false, "No user found. Please check the email address.");
            }

            // A password equal to the stored hash, or one that verifies against it, counts as
            // unchanged; anything else is treated as a new plain-text password, passed to the
            // Realm reset function with the old hash as an argument, then hashed for storage.
            if (user.Password != storedUser.Password && !PasswordHashOMatic.Verify(user.Password, storedUser.Password))
            {
                await this.realmApp.EmailPasswordAuth.CallResetPasswordFunctionAsync(storedUser.Email, user.Password, storedUser.Password);
                user.Password = PasswordHashOMatic.Hash(user.Password);
            }
            else
            {
                // The stored hash stays when the current password is typed again.
                user.Password = storedUser.Password;
            }

            // Images are handled only when configuration is present and the image carries bytes;
            // an image whose Id already exists in storage is left as it is.
            if (this.configuration != null && user.Image != null && user.Image.ImageData != null && user.Image.ImageData.Length > 0)
            {
                if (!await imageRepository.GetImageExists(user.Image.Id.ToString()))
                {
                    // The new image and its thumbnail are both inserted, and their returned ids
                    // replace ImageId and ThumbnailId before the update is written.
                    var imageResponse = await imageRepository.AddImageAsync(user.Image, cancellationToken);
                    user.ImageId = imageResponse.Image.Id;

                    var thumbnailImageResponse = await imageRepository.AddImageAsync(user.ThumbnailImage, cancellationToken);
                    user.ThumbnailId = thumbnailImageResponse.Image.Id;

                    // Old images are deleted only after the replacements are stored; the old
                    // thumbnail is removed only when an old main image id was also set.
                    if (storedUser.ImageId != ObjectId.Empty)
                    {
                        await imageRepository.DeleteImageAsync(storedUser.ImageId.ToString(), cancellationToken);

                        if (storedUser.ThumbnailId != ObjectId.Empty)
                        {
                            await imageRepository.DeleteImageAsync(storedUser.ThumbnailId.ToString(), cancellationToken);
                        }
                    }
                }
            }

            // The $set touches only the listed fields, so stored fields absent from the list, such
            // as the owner id or user name, keep their values, while Score and RatingsCount are
            // replaced by whatever the passed user holds.
            var filter = new BsonDocument("_id", user.Id);

            // A null Location is written as BSON null, clearing any stored location.
            IDictionary<string, object> updateProperties = new Dictionary<string, object>
            {
                { "displayName", user.DisplayName },
                { "email", user.Email },
                { "password", user.Password },
                { "bio", user.Bio },
                { "imageId", user.ImageId },
                { "thumbnailId", user.ThumbnailId },
                { "role", user.Role },
                { "score", user.Score },
                { "ratingsCount", user.RatingsCount },
                { "location", user.Location?.ToBsonDocument() }
            };

            var updateDocument = new BsonDocument("$set", new BsonDocument(updateProperties));

            await this.usersCollection.UpdateOneAsync(filter, updateDocument);

            // The response carries the passed user, whose password field now holds the hash.
            return new UserResponse(user);
        }

        /// <summary>
        /// Credentials are checked twice, first by the Realm login, which throws on a bad pair,
        /// then against the stored hash; every exception becomes a failure response carrying its
        /// message.
        /// </summary>
        public async Task<UserResponse> LoginUserAsync(string email, string password, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                var login = await this.realmApp.LogInAsync(Credentials.EmailPassword(email, password));
                var user = await GetUserAsync(email, cancellationToken);

                // A successful Realm login with no matching user document still fails here.
                if (user == null)
                {
                    return new UserResponse(false, "No user found. Please check the email address.");
                }

                if (!PasswordHashOMatic.Verify(password, user.Password))
                {
                    return new UserResponse(false, "The password provided is not valid");
                }

                return new UserResponse(user);
            }
            catch (Exception exception)
            {
                return new UserResponse(false, exception.Message);
            }
        }

        /// <summary>
        /// Reports success whether or not a Realm user was logged in.
        /// </summary>
        public async Task<UserResponse> LogoutUserAsync()
        {
            if (this.realmApp.CurrentUser != null)
            {
                await this.realmApp.CurrentUser.LogOutAsync();
            }

            return new UserResponse(true, "User logged out.");
        }

        /// <summary>
        /// Calls the Realm app's reset-password function for the email with a fixed password
        /// argument; nothing is returned, so failures surface only as exceptions.
        /// </summary>
        public async Task ResetPassword(string email, CancellationToken cancellationToken = default(CancellationToken))
        {
            await this.realmApp.EmailPasswordAuth.CallResetPasswordFunctionAsync(email, "fakePassword");
        }
    }
}
