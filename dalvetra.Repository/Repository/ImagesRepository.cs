/*
 * Stores, reads, counts and deletes documents in the images collection of the inherited database,
 * addressing each by an ObjectId parsed from a string id. The collection is looked up lazily on
 * first use. Adding turns any exception into a failed ImageResponse. Reading, counting and
 * deleting let exceptions propagate, including the format error from an id that is not a valid
 * ObjectId. Updating first checks existence through GetImageAsync and then rewrites only the image
 * data.
 */
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using Realms.Sync;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using dalvetra.Models;
using dalvetra.Repository.Responses;

namespace dalvetra.Repository
{
    public class ImagesRepository : BaseMongoDbRepository
    {
        public ImagesRepository(IConfiguration configuration, App realmApp) : base(configuration, realmApp)
        {
        }

        private MongoClient.Collection<Image> _imagesCollection;
        private MongoClient.Collection<Image> imagesCollection
        {
            get
            {
                // The collection stays null while Database is still null, so the lookup is
                // repeated on the next access.
                if (_imagesCollection == null)
                {
                    if (Database != null)
                    {
                        _imagesCollection = Database.GetCollection<Image>("images");
                    }
                }

                return _imagesCollection;
            }
            set
            {
                _imagesCollection = value;
            }
        }

        public async Task<ImageResponse> AddImageAsync(Image image, CancellationToken cancellationToken = default)
        {
            try
            {
                await this.imagesCollection.InsertOneAsync(image);
                // The response wraps the same image instance that was inserted; failures return
                // the exception message instead of throwing.
                return new ImageResponse(image);
            }
            catch (Exception ex)
            {
                return new ImageResponse(false, ex.Message);
            }
        }

        public async Task<ImageResponse> UpdateImageAsync(Image image, CancellationToken cancellationToken = default)
        {
            // GetImageAsync converts the Id to a string and back to an ObjectId; a null result
            // means no document has that id.
            var existingImage = await this.GetImageAsync(image.Id.ToString(), cancellationToken);
            if (existingImage == null)
            {
                return new ImageResponse(false, "No image found. Please check the id.");
            }

            var filter = new BsonDocument("_id", image.Id);

            IDictionary<string, object> values = new Dictionary<string, object>();
            // Only imageData is set, so other stored fields keep their values.
            values.Add("imageData", image.ImageData);

            var update = new BsonDocument("$set", new BsonDocument(values));

            // Exceptions from this call propagate to the caller, unlike in AddImageAsync.
            await this.imagesCollection.UpdateOneAsync(filter, update);
            return new ImageResponse(image);
        }

        public async Task<Image> GetImageAsync(string id, CancellationToken cancellationToken = default)
        {
            try
            {
                ObjectId imageId = new ObjectId(id);
                BsonDocument filter = new BsonDocument("_id", imageId);
                return await this.imagesCollection.FindOneAsync(filter);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<bool> GetImageExists(string id, CancellationToken cancellationToken = default)
        {
            try
            {
                ObjectId imageId = new ObjectId(id);
                BsonDocument filter = new BsonDocument("_id", imageId);
                var imageCount = await this.imagesCollection.CountAsync(filter);

                // A nonzero count becomes true, so a count of 1 gives true and 0 gives false.
                return Convert.ToBoolean(imageCount);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<int> DeleteImageAsync(string id, CancellationToken cancellationToken = default)
        {
            try
            {
                ObjectId imageId = new ObjectId(id);
                BsonDocument filter = new BsonDocument("_id", imageId);
                var response = await this.imagesCollection.DeleteOneAsync(filter);

                // DeletedCount is 0 when no document had this id and 1 when one was removed.
                return response.DeletedCount;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
