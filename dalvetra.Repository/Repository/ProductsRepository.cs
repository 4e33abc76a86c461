/*
 * Stores, updates, deletes and searches product documents in a MongoDB "products" collection
 * reached through a Realm app, and joins image documents from an "images" collection. Add and
 * update write the product first, then pass its main image and thumbnail to ImagesRepository, and
 * store the returned image ids back on the product document with $set. Reads use aggregation
 * pipelines. One looks up a single product and joins its main image; the paged searches use a
 * $facet stage that returns one page of products plus a total count, after which each product's
 * thumbnail is picked out of its joined array. Private builders assemble those pipelines from
 * case-insensitive regex matches on name, brand, description and notes, combined with a per-search
 * filter on flag, verification or creator. All data access goes through a lazily fetched
 * collection property, which stays null while the base class Database is null.
 */
using MongoDB.Bson;
using Realms.Sync;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using dalvetra.Models;
using dalvetra.Repository.Responses;
using System.Threading;
using System.ComponentModel;
using Microsoft.Extensions.Configuration;

namespace dalvetra.Repository
{
    /// <summary>
    /// Reads Database, configuration and realmApp from the base class. The members below use them
    /// but never assign them.
    /// </summary>
    public class ProductsRepository : BaseMongoDbRepository
    {
        /// <summary>
        /// Cached collection handle, filled on the first read of productsCollection that finds a
        /// non-null Database.
        /// </summary>
        private MongoClient.Collection<Models.Product> _productsCollection = null;
        /// <summary>
        /// Every query and write in this class goes through this property. If it returns null, the
        /// awaited call throws NullReferenceException inside the calling method's try block.
        /// </summary>
        private MongoClient.Collection<Models.Product> productsCollection
        {
            get
            {
                // A cache hit skips the lookup. When Database is null, nothing is cached, so the
                // next read tries again instead of keeping a permanent null.
                if (_productsCollection == null && Database != null)
                {
                    _productsCollection = Database.GetCollection<Models.Product>("products");
                }

                return _productsCollection;
            }
            set
            {
                // A value assigned here is returned by later reads without consulting Database, as
                // long as it is non-null.
                _productsCollection = value;
            }
        }

        /// <summary>
        /// Image storage collaborator, used by AddProductAsync and UpdateProductAsync to upload and
        /// delete image documents.
        /// </summary>
        private ImagesRepository imageRepository;

        public ProductsRepository(IConfiguration configuration, App realmApp, ImagesRepository imagesRepository) : base(configuration, realmApp)
        {
            // The repository keeps the instance it is handed. It does not create its own.
            imageRepository = imagesRepository;
        }

        /// <summary>
        /// Runs four writes in order: insert the product, upload the main image, upload the
        /// thumbnail, then $set the returned image ids on the inserted document. The cancellation
        /// token reaches only the two image uploads; the insert and update calls do not receive it.
        /// The caller gets back the same product object, with ImageId and ThumbnailId filled in for
        /// each upload that succeeded.
        /// </summary>
        public async Task<ProductResponse> AddProductAsync(Models.Product product, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Add Product to the DataBase to Get Product ObjectID.
                await productsCollection.InsertOneAsync(product);

                // The main image is uploaded only after the insert succeeded. A failed insert
                // therefore throws before any image document is created.
                var response = await imageRepository.AddImageAsync(product.Image, cancellationToken);

                // Both checks are needed before reading Image.Id. A successful response with a
                // null Image leaves ImageId as it was on the incoming product.
                if (response.Success && response.Image != null)
                {
                    product.ImageId = response.Image.Id;
                }

                // The thumbnail upload does not depend on the main image result. One can succeed
                // while the other fails, and each outcome is handled separately below.
                var thumbnailImageResponse = await imageRepository.AddImageAsync(product.ThumbnailImage, cancellationToken);

                if (thumbnailImageResponse.Success && thumbnailImageResponse.Image != null)
                {
                    product.ThumbnailId = thumbnailImageResponse.Image.Id;
                }

                // Update the Product ImageId and ThumbnailId
                IDictionary<string, object> productUpdateDictionary = new Dictionary<string, object>();

                // The key is added whenever the upload reports success, even when Image was null.
                // In that case it writes whatever ImageId the product already carried.
                if (response.Success)
                {
                    productUpdateDictionary.Add("imageId", product.ImageId);
                }

                if (thumbnailImageResponse.Success)
                {
                    productUpdateDictionary.Add("thumbnailId", product.ThumbnailId);
                }

                // If both uploads failed, no second write happens and the stored document keeps
                // the field values from the insert.
                if (response.Success || thumbnailImageResponse.Success)
                {
                    // Matching on product.Id makes this update rely on the Id the product object
                    // carries after InsertOneAsync above.
                    var filter = new BsonDocument("_id", product.Id);

                    // $set changes only the one or two keys collected above. Every other field of
                    // the inserted document stays as written by the insert.
                    var update = new BsonDocument("$set", new BsonDocument(productUpdateDictionary));
                    await productsCollection.UpdateOneAsync(filter, update);
                }


                // The response wraps the caller's own product instance, not a copy reloaded from
                // the database.
                return new ProductResponse(product);
            }
            catch (Exception ex)
            {
                // Any exception becomes a failure response carrying only its message. If the
                // insert had already succeeded, that document stays in the collection, because
                // nothing here removes it.
                return new ProductResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Reloads the stored product, optionally swaps in newly uploaded images, then overwrites a
        /// fixed list of fields with one $set. Exceptions are not turned into failure responses
        /// here. They propagate to the caller, unlike in AddProductAsync.
        /// </summary>
        public async Task<ProductResponse> UpdateProductAsync(Models.Product product, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // The reload provides the stored image and thumbnail ids needed to delete the old
                // images below. GetProductAsync throws when Id does not format as a valid ObjectId
                // string.
                Product storedProduct = await GetProductAsync(product.Id.ToString(), cancellationToken);

                // A missing product returns a failure response before anything is written.
                if (storedProduct == null)
                {
                    return new ProductResponse(false, "No product found. Please check the email address.");
                }

                // New images are considered only when configuration is set and the incoming image
                // has at least one byte of data. Otherwise the incoming ImageId and ThumbnailId
                // are written back unchanged by the $set below.
                if (configuration != null && product.Image != null && product.Image.ImageData != null && product.Image.ImageData.Length > 0)
                {
                    // Check if Image already exists and if only the other data changed.
                    // An image id that already exists means only other fields changed, so no new
                    // image documents are created.
                    if (!await imageRepository.GetImageExists(product.Image.Id.ToString()))
                    {
                        // Success is not checked here. A response with a null Image throws
                        // NullReferenceException, which escapes through the rethrowing catch.
                        ImageResponse response = await imageRepository.AddImageAsync(product.Image, cancellationToken);

                        product.ImageId = response.Image.Id;

                        // The thumbnail is uploaded whenever a new main image was uploaded. The
                        // new ids replace the product's ids before the $set is built.
                        var thumbnailImageResponse = await imageRepository.AddImageAsync(product.ThumbnailImage, cancellationToken);

                        product.ThumbnailId = thumbnailImageResponse.Image.Id;

                        // Delete old Image
                        if (storedProduct.Image != null && storedProduct.Image.ImageData != null && storedProduct.Image.ImageData.Length != 0)
                        {
                            // Both deletes are started but not awaited, so they run alongside the
                            // rest of this method. Their failures never reach this catch, and the
                            // update below proceeds whatever they do. The old thumbnail is removed
                            // under the same condition as the old main image: the stored Image has
                            // non-empty data.
                            _ = imageRepository.DeleteImageAsync(storedProduct.Image.Id.ToString(), cancellationToken);
                            _ = imageRepository.DeleteImageAsync(storedProduct.ThumbnailId.ToString(), cancellationToken);
                        }
                    }
                }

                // The filter uses the caller's product Id, which is the same id used to load
                // storedProduct above.
                var filter = new BsonDocument("_id", product.Id);

                // Each source becomes its own sub-document. A null Sources or Reviewers collection
                // throws from Select before any write happens.
                var sourcesBsonArray = new BsonArray(product.Sources.Select(s => s.ToBsonDocument()));

                var reviewersBsonArray = new BsonArray(product.Reviewers.Select(s => s.ToBsonDocument()));

                // $set replaces each listed field as a whole. The arrays are overwritten, not
                // merged, and fields not in this list keep their stored values.
                IDictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary.Add("brand", product.Brand);
                dictionary.Add("name", product.Name);
                dictionary.Add("description", product.Description);
                dictionary.Add("notes", product.Notes);
                dictionary.Add("imageId", product.ImageId);
                dictionary.Add("thumbnailId", product.ThumbnailId);
                dictionary.Add("sources", sourcesBsonArray);
                dictionary.Add("isKosher", product.IsKosher);
                dictionary.Add("isUnclean", product.IsUnclean);
                dictionary.Add("isVegan", product.IsVegan);
                dictionary.Add("isVegetarian", product.IsVegetarian);
                dictionary.Add("isVerified", product.IsVerified);
                dictionary.Add("isFlagged", product.IsFlagged);
                dictionary.Add("reviewers", reviewersBsonArray);
                // updateDate is stored as a string built with the invariant culture. The FFFFFF
                // part drops trailing zeros from the fraction. The K part appends Z for a UTC
                // value, a numeric offset for a local value, and nothing when the kind is
                // unspecified.
                dictionary.Add("updateDate", product.UpdateDate.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFK", System.Globalization.DateTimeFormatInfo.InvariantInfo));

                var update = new BsonDocument("$set", new BsonDocument(dictionary));

                // The matched count is not inspected. If the document disappeared after the
                // reload, nothing is updated and the method still returns a success response.
                await productsCollection.UpdateOneAsync(filter, update);


                return new ProductResponse(product);
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so this catch passes every
                // exception through unchanged.
                throw;
            }
        }

        /// <summary>
        /// Deletes by calling a server-side Realm function named "deleteProduct" with the product
        /// id. It returns the caller's product whatever the function reports.
        /// </summary>
        public async Task<ProductResponse> DeleteProductAsync(Models.Product product, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Call Delete Product Image Realm Function to Delete Product Data and Image Data
                var response = await realmApp.CurrentUser.Functions.CallAsync("deleteProduct", product.Id);
            }
            catch (Exception ex)
            {
                // throw ex rethrows the same exception object but restarts its stack trace at this
                // method.
                throw ex;
            }

            // The function's return value is not inspected, so success here only means the call
            // did not throw.
            return new ProductResponse(product);
        }

        /// <summary>
        /// Returns the single product with this id, with its main image joined from the images
        /// collection. Returns null for a null or empty id, or when no document matches.
        /// </summary>
        public async Task<Models.Product> GetProductAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // This check runs before parsing, so null and empty ids never reach the ObjectId
                // constructor.
                if (string.IsNullOrEmpty(id))
                {
                    return null;
                }

                // Any string that does not parse as an ObjectId makes this constructor throw, and
                // the exception propagates through the rethrowing catch.
                ObjectId productId = new ObjectId(id);
                // Two stages. $match keeps the one document with this _id. $lookup then adds an
                // "images" array holding the images whose _id equals the product's imageId.
                var pipeline = new BsonDocument[]{
                    new BsonDocument("$match", new BsonDocument("_id", productId)),
                    new BsonDocument("$lookup",
                        new BsonDocument
                            {
                                { "from", "images" },
                                { "localField", "imageId" },
                                { "foreignField", "_id" },
                                { "as", "images" }
                            })
                };

                // The aggregation returns an array. Because _id is unique, it holds zero or one
                // product.
                Product[] results = await productsCollection.AggregateAsync<Product>(pipeline);

                Product product = null;

                if (results.Length > 0)
                {
                    // Only the first result is used. By the _id uniqueness above, this is the only
                    // possible result.
                    product = results[0];

                    // Add the property Image based upon the ImageId
                    foreach (var image in product.Images)
                    {
                        // The joined array has at most one entry, because images are matched on
                        // their unique _id. If it is empty, Image is left as deserialized.
                        if (image.Id == product.ImageId)
                        {
                            product.Image = image;
                            break;
                        }
                    }
                }


                return product;

            }
            catch (Exception)
            {
                // Passes every exception, including the ObjectId parse failure, to the caller
                // unchanged.
                throw;
            }
        }

        /// <summary>
        /// Searches products by a case-insensitive pattern and returns one page plus the total
        /// match count. Admin callers see all matches; other callers see only products whose
        /// isFlagged is false. The result's Products hold at most pageSize entries, each with
        /// ThumbnailImage set from its joined thumbnails when one matches ThumbnailId.
        /// </summary>
        public async Task<ProductCollectionResponse> SearchProductsAsync(string search, int page = 1, int pageSize = 20, bool isAdminUser = false, CancellationToken cancellationToken = default)
        {
            try
            {
                // Stop if cancellation was requested.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation is checked before any pipeline is built. A token that is
                    // already cancelled throws OperationCanceledException here.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // The trimmed text is used as a raw regular expression, so characters such as "."
                // or "(" keep their regex meaning. A null search throws NullReferenceException.
                search = search.Trim();

                BsonDocument pipeline;
                // The two pipelines differ only in the extra isFlagged condition. The paging
                // values are passed through unchanged.
                if (isAdminUser)
                {
                    pipeline = GetAllProducts(search, page: page, pageSize: pageSize);
                }
                else
                {
                    pipeline = GetUnflaggedProducts(search, page: page, pageSize: pageSize);
                }

                ProductCollectionResponse[] response = null;

                // Task.Run receives the token. If cancellation happens before the task starts, the
                // await throws OperationCanceledException. The aggregation call itself is not
                // given the token, so it runs to completion once started.
                await Task.Run(async () =>
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                        }

                        // Both branches issue the same call. Which products come back depends on
                        // the pipeline chosen above, not on this condition.
                        if (isAdminUser)
                        {
                            response = await productsCollection.AggregateAsync<ProductCollectionResponse>(pipeline);
                        }
                        else
                        {
                            response = await productsCollection.AggregateAsync<ProductCollectionResponse>(pipeline);
                        }
                    }, cancellationToken);


                

                // The $facet stage yields one document holding both the "products" page and the
                // "aggregation" count array. That document is deserialized as a single
                // ProductCollectionResponse.
                if (response != null && response.Length > 0)
                {
                    ProductCollectionResponse results = response[0];
                    // Success is set here because it is not a field produced by the pipeline.
                    results.Success = true;


                    // Add the property Image based upon the ImageId
                    foreach (var product in results.Products)
                    {
                        // The thumbnails array comes from the $lookup on thumbnailId. A product
                        // whose thumbnail was not found keeps ThumbnailImage unset.
                        foreach (var image in product.Thumbnails)
                        {
                            if (image.Id == product.ThumbnailId)
                            {
                                product.ThumbnailImage = image;
                                break;
                            }
                        }
                    }

                    return results;
                }

                // Reached only when the aggregation returned no document. The caller still gets a
                // success response, with no products attached.
                return new ProductCollectionResponse(true, "success");
            }
            catch (OperationCanceledException operationException)
            {
                // Check if the thrown exception is the expected cancellation
                if (operationException.CancellationToken == cancellationToken)
                {
                    // Both branches rethrow, so a cancellation from this token or from any other
                    // source reaches the caller unchanged.
                    throw;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow as SearchProductsAsync. Its single pipeline keeps only products whose
        /// createdBy field equals userId, for admin and non-admin callers alike.
        /// </summary>
        public async Task<ProductCollectionResponse> SearchUserProductsAsync(string search, string userId, int page = 1, int pageSize = 20, bool isAdminUser = false, CancellationToken cancellationToken = default)
        {
            try
            {
                // Stop if cancellation was requested.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // As in SearchProductsAsync, a null search throws here. The trimmed text then acts
                // as a regex pattern.
                search = search.Trim();

                BsonDocument pipeline;

                // The page formula is the same as in the other searches. For example, page 2 with
                // pageSize 20 skips 20 matches and returns up to the next 20.
                pipeline = GetUserProducts(search, userId, page: page, pageSize: pageSize);

                ProductCollectionResponse[] response = null;

                // If the token is cancelled before the task starts, the await throws
                // OperationCanceledException. The aggregation call itself does not receive the
                // token.
                await Task.Run(async () =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // Awaiting this inside Task.Run stores the result in the captured response
                    // variable, which is read after the outer await.
                    response = await productsCollection.AggregateAsync<ProductCollectionResponse>(pipeline);
                }, cancellationToken);

                if (response != null && response.Length > 0)
                {
                    ProductCollectionResponse results = response[0];
                    // The deserialized facet document has no success field of its own, so it is
                    // marked successful here.
                    results.Success = true;


                    // Add the property Image based upon the ImageId
                    foreach (var product in results.Products)
                    {
                        // Picks the joined thumbnail whose Id equals ThumbnailId. With no match,
                        // ThumbnailImage stays unset.
                        foreach (var image in product.Thumbnails)
                        {
                            if (image.Id == product.ThumbnailId)
                            {
                                product.ThumbnailImage = image;
                                break;
                            }
                        }
                    }

                    return results;
                }

                // No facet document came back, so an empty success response is returned.
                return new ProductCollectionResponse(true, "success");
            }
            catch (OperationCanceledException operationException)
            {
                // Check if the thrown exception is the expected cancellation
                if (operationException.CancellationToken == cancellationToken)
                {
                    // Both branches rethrow, so the caller sees the original cancellation
                    // exception.
                    throw;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                // Rethrows every other exception unchanged, for example the null-search failure.
                throw;
            }
        }

        /// <summary>
        /// Lists products whose isVerified field is false, searched and paged the same way as the
        /// other searches. The default empty search matches every product with a string value in at
        /// least one of the four searched fields.
        /// </summary>
        public async Task<ProductCollectionResponse> SearchProductsForReviewAsync(string search = "", int page = 1, int pageSize = 20, bool isAdminUser = false, CancellationToken cancellationToken = default)
        {
            try
            {
                // Stop if cancellation was requested.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Passing null explicitly, instead of relying on the empty default, throws
                // NullReferenceException here.
                search = search.Trim();



                BsonDocument pipeline;
                // Admin callers see every unverified match. Other callers also have flagged
                // products removed, because their pipeline adds isFlagged false to the condition.
                if (isAdminUser)
                {
                    pipeline = GetAllProductsForReview(search, page: page, pageSize: pageSize);
                }
                else
                {
                    pipeline = GetUnflaggedProductsForReview(search, page: page, pageSize: pageSize);
                }

                ProductCollectionResponse[] response = null;

                // Cancellation is honoured only up to the task's start. The running aggregation
                // does not observe the token.
                await Task.Run(async () =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // The chosen $facet pipeline runs as a single stage against the products
                    // collection.
                    response = await productsCollection.AggregateAsync<ProductCollectionResponse>(pipeline);
                }, cancellationToken);




                if (response != null && response.Length > 0)
                {
                    ProductCollectionResponse results = response[0];
                    // The pipeline output has no success field, so it is set on the result here.
                    results.Success = true;


                    // Add the property Image based upon the ImageId
                    foreach (var product in results.Products)
                    {
                        // Same thumbnail selection as the other searches, by matching ThumbnailId
                        // against the joined array.
                        foreach (var image in product.Thumbnails)
                        {
                            if (image.Id == product.ThumbnailId)
                            {
                                product.ThumbnailImage = image;
                                break;
                            }
                        }
                    }

                    return results;
                }

                // When the aggregation returns nothing, an empty success response is returned.
                return new ProductCollectionResponse(true, "success");
            }
            catch (OperationCanceledException operationException)
            {
                // Check if the thrown exception is the expected cancellation
                if (operationException.CancellationToken == cancellationToken)
                {
                    // Both branches rethrow, so the caller always receives the original
                    // cancellation exception.
                    throw;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists only products whose isFlagged field is true, searched and paged the same way as
        /// the other searches. The same flagged pipeline is built for admin and non-admin callers.
        /// </summary>
        public async Task<ProductCollectionResponse> SearchFlaggedProductsAsync(string search, int page, int pageSize, bool isAdmin, CancellationToken cancellationToken = default)
        {
            try
            {
                // Stop if cancellation was requested.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Trimming a null search throws NullReferenceException before any query runs.
                search = search.Trim();

                BsonDocument pipeline;

                // page below 1 gives a negative $skip, which the server rejects when the
                // aggregation runs.
                pipeline = GetFlaggedProducts(search, page: page, pageSize: pageSize);

                ProductCollectionResponse[] response = null;

                await Task.Run(async () =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // The single $facet stage is the whole pipeline sent to the server.
                    response = await productsCollection.AggregateAsync<ProductCollectionResponse>(pipeline);
                }, cancellationToken);


                if (response != null && response.Length > 0)
                {
                    ProductCollectionResponse results = response[0];
                    // The pipeline output has no success field, so the result is marked successful
                    // here.
                    results.Success = true;


                    // Add the property Image based upon the ImageId
                    foreach (var product in results.Products)
                    {
                        // Attaches the thumbnail whose Id equals ThumbnailId, if the lookup found
                        // one.
                        foreach (var image in product.Thumbnails)
                        {
                            if (image.Id == product.ThumbnailId)
                            {
                                product.ThumbnailImage = image;
                                break;
                            }
                        }
                    }

                    return results;
                }

                // Reached only when no facet document was returned.
                return new ProductCollectionResponse(true, "success");
            }
            catch (OperationCanceledException operationException)
            {
                // Check if the thrown exception is the expected cancellation
                if (operationException.CancellationToken == cancellationToken)
                {
                    // Both branches rethrow, leaving cancellation handling to the caller.
                    throw;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a one-stage $facet pipeline. "products" applies $match, then $skip and $limit for
        /// the page, then joins thumbnails. "aggregation" applies the same $match followed by
        /// $count. For example, page 3 with pageSize 20 gives $skip 40 and $limit 20, which is
        /// matches 41 to 60.
        /// </summary>
        private BsonDocument GetAllProducts(string search, int page = 1, int pageSize = 20)
        {
            // The $lookup sits after $skip and $limit, so thumbnails are joined only for the
            // documents on this page. When nothing matches, "aggregation" is an empty array,
            // because $count emits no document for empty input.
            return new BsonDocument{
                        { "$facet",
                            new BsonDocument{
                                {"products", new BsonArray{
                                        GetProductsSearchMatchBson(search),
                                        new BsonDocument ("$skip", pageSize * (page - 1)),
                                        new BsonDocument ("$limit", pageSize),
                                        new BsonDocument{
                                            {"$lookup",
                                                new BsonDocument{
                                                    {"from", "images"},
                                                    {"localField","thumbnailId"},
                                                    {"foreignField","_id"},
                                                    {"as", "thumbnails"}
                                                }
                                            }
                                        }
                                    }},
                                {"aggregation", new BsonArray{
                                        GetProductsSearchMatchBson(search),
                                        new BsonDocument("$count", "count"),
                                    }}
                            }}
                    };
        }

        /// <summary>
        /// Same shape as GetAllProducts, with an isFlagged false condition added to both facets'
        /// $match.
        /// </summary>
        private BsonDocument GetUnflaggedProducts(string search, int page = 1, int pageSize = 20)
        {
            // The same andList instance is placed into both facets. Changing it after this method
            // returns would affect both.
            BsonArray andList = new BsonArray();
            // Equality with false does not match documents that lack an isFlagged field, so those
            // are excluded.
            andList.Add(new BsonDocument("isFlagged", false));

            // As in GetAllProducts, paging happens before the thumbnail $lookup. The count facet
            // uses the identical match.
            return new BsonDocument{
                        { "$facet",
                            new BsonDocument{
                                {"products", new BsonArray{
                                        GetProductsSearchMatchAndBson(search, andList),
                                        new BsonDocument ("$skip", pageSize * (page - 1)),
                                        new BsonDocument ("$limit", pageSize),
                                        new BsonDocument{
                                            {"$lookup",
                                                new BsonDocument{
                                                    {"from", "images"},
                                                    {"localField","thumbnailId"},
                                                    {"foreignField","_id"},
                                                    {"as", "thumbnails"}
                                                }
                                            }
                                        }
                                    }},
                                {"aggregation", new BsonArray{
                                        GetProductsSearchMatchAndBson(search, andList),
                                        new BsonDocument("$count", "count"),
                                    }}
                            }}
                    };
        }

        /// <summary>
        /// Flagged-only search pipeline. The $or regex match on the four fields is written inline
        /// rather than built by GetProductSearchOr, and an $and requires isFlagged to be true.
        /// </summary>
        private BsonDocument GetFlaggedProducts(string search = "", int page = 1, int pageSize = 20)
        {
            // Here $lookup runs before $skip and $limit, so every matching product is joined
            // before paging. The page contents are the same as when paging first.
            return new BsonDocument{
                { "$facet",
                    new BsonDocument{
                        {"products", new BsonArray{
                                new BsonDocument{{"$match",
                                    new BsonDocument{
                                        {"$or", new BsonArray{
                                                new BsonDocument{{ "name",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "brand",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "description",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "notes",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}}
                                            }},
                                        {"$and",
                                         new BsonArray{
                                            new BsonDocument("isFlagged", true)
                                         }
                                        }
                                    }}},
                                new BsonDocument{{"$lookup",
                                    new BsonDocument{
                                        {"from", "images"},
                                        {"localField","thumbnailId"},
                                        {"foreignField","_id"},
                                        {"as", "thumbnails"}
                                }}},
                                new BsonDocument ("$skip", pageSize * (page - 1)),
                                new BsonDocument ("$limit", pageSize),
                            }},
                        {"aggregation", new BsonArray{
                                new BsonDocument{{"$match",
                                    new BsonDocument{
                                        {"$or", new BsonArray{
                                                new BsonDocument{{ "name",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "brand",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "description",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "notes",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}}
                                            }},
                                        {"$and",
                                         new BsonArray{
                                            new BsonDocument("isFlagged", true)
                                         }
                                        }
                                    }}},
                                new BsonDocument("$count", "count"),
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Review pipeline for admins: the four-field regex $or plus isVerified false. It is paged
        /// after the thumbnail $lookup, with a matching count facet.
        /// </summary>
        private BsonDocument GetAllProductsForReview(string search = "", int page = 1, int pageSize = 20)
        {
            // Documents without an isVerified field do not equal false, so they never appear in
            // the review list.
            return new BsonDocument{
                        { "$facet",
                            new BsonDocument{
                                {"products", new BsonArray{
                                        new BsonDocument{{"$match",
                                            new BsonDocument{
                                                {"$or", new BsonArray{
                                                        new BsonDocument{{ "name",
                                                            new BsonDocument{
                                                                {"$regex", search},
                                                                {"$options", "i"}
                                                            }}},

                                                        new BsonDocument{{ "brand",
                                                            new BsonDocument{
                                                                {"$regex", search},
                                                                {"$options", "i"}
                                                            }}},

                                                        new BsonDocument{{ "description",
                                                            new BsonDocument{
                                                                {"$regex", search},
                                                                {"$options", "i"}
                                                            }}},

                                                        new BsonDocument{{ "notes",
                                                            new BsonDocument{
                                                                {"$regex", search},
                                                                {"$options", "i"}
                                                            }}}
                                                    }},
                                                {"$and",
                                                 new BsonArray{
                                                    new BsonDocument("isVerified", false)
                                                 }
                                                }
                                            }}},
                                        new BsonDocument{{"$lookup",
                                            new BsonDocument{
                                                {"from", "images"},
                                                {"localField","thumbnailId"},
                                                {"foreignField","_id"},
                                                {"as", "thumbnails"}
                                        }}},
                                        new BsonDocument ("$skip", pageSize * (page - 1)),
                                        new BsonDocument ("$limit", pageSize),
                                        
                                    }},
                                {"aggregation", new BsonArray{
                                    new BsonDocument{{"$match",
                                            new BsonDocument{
                                                {"$or", new BsonArray{
                                                        new BsonDocument{{ "name",
                                                            new BsonDocument{
                                                                {"$regex", search},
                                                                {"$options", "i"}
                                                            }}},

                                                        new BsonDocument{{ "brand",
                                                            new BsonDocument{
                                                                {"$regex", search},
                                                                {"$options", "i"}
                                                            }}},

                                                        new BsonDocument{{ "description",
                                                            new BsonDocument{
                                                                {"$regex", search},
                                                                {"$options", "i"}
                                                            }}},

                                                        new BsonDocument{{ "notes",
                                                            new BsonDocument{
                                                                {"$regex", search},
                                                                {"$options", "i"}
                                                            }}}
                                                    }},
                                                {"$and",
                                                 new BsonArray{
                                                    new BsonDocument("isVerified", false)
                                                 }
                                                }
                                            }}},
                                        new BsonDocument("$count", "count"),
                                    }
                                    }
                            }}
                    };
        }

        /// <summary>
        /// Review pipeline for non-admins. The $and holds two conditions, isVerified false and
        /// isFlagged false, and a product must satisfy both besides matching the search.
        /// </summary>
        private BsonDocument GetUnflaggedProductsForReview(string search = "", int page = 1, int pageSize = 20)
        {
            // Both facets repeat the same $match so that "aggregation" counts exactly the set that
            // "products" pages through.
            return new BsonDocument{
                { "$facet",
                    new BsonDocument{
                        {"products", new BsonArray{
                                new BsonDocument{{"$match",
                                    new BsonDocument{
                                        {"$or", new BsonArray{
                                                new BsonDocument{{ "name",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "brand",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "description",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "notes",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}}
                                            }},
                                        {"$and",
                                         new BsonArray{
                                            new BsonDocument("isVerified", false),
                                            new BsonDocument("isFlagged", false)
                                         }
                                        }
                                    }}},
                                new BsonDocument{{"$lookup",
                                    new BsonDocument{
                                        {"from", "images"},
                                        {"localField","thumbnailId"},
                                        {"foreignField","_id"},
                                        {"as", "thumbnails"}
                                }}},
                                new BsonDocument ("$skip", pageSize * (page - 1)),
                                new BsonDocument ("$limit", pageSize),
                            }},
                        {"aggregation", new BsonArray{
                                new BsonDocument{{"$match",
                                    new BsonDocument{
                                        {"$or", new BsonArray{
                                                new BsonDocument{{ "name",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "brand",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "description",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}},

                                                new BsonDocument{{ "notes",
                                                    new BsonDocument{
                                                        {"$regex", search},
                                                        {"$options", "i"}
                                                    }}}
                                            }},
                                        {"$and",
                                         new BsonArray{
                                            new BsonDocument("isVerified", false),
                                            new BsonDocument("isFlagged", false)
                                         }
                                        }
                                    }}},
                                new BsonDocument("$count", "count"),
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Per-user search pipeline: the four-field regex $or plus createdBy equal to the given
        /// userId, joined with thumbnails before paging.
        /// </summary>
        private BsonDocument GetUserProducts(string search, string userId, int page = 1, int pageSize = 20)
        {
            // createdBy is compared as an exact value, so the stored field must hold the same
            // string as userId.
            return new BsonDocument{
        { "$facet",
            new BsonDocument{
                {"products", new BsonArray{
                        new BsonDocument{{"$match",
                            new BsonDocument{
                                {"$or", new BsonArray{
                                        new BsonDocument{{ "name",
                                            new BsonDocument{
                                                {"$regex", search},
                                                {"$options", "i"}
                                            }}},

                                        new BsonDocument{{ "brand",
                                            new BsonDocument{
                                                {"$regex", search},
                                                {"$options", "i"}
                                            }}},

                                        new BsonDocument{{ "description",
                                            new BsonDocument{
                                                {"$regex", search},
                                                {"$options", "i"}
                                            }}},

                                        new BsonDocument{{ "notes",
                                            new BsonDocument{
                                                {"$regex", search},
                                                {"$options", "i"}
                                            }}}
                                    }},
                                {"$and",
                                 new BsonArray{
                                    new BsonDocument("createdBy", userId)
                                 }
                                }
                            }}},
                        new BsonDocument{{"$lookup",
                            new BsonDocument{
                                {"from", "images"},
                                {"localField","thumbnailId"},
                                {"foreignField","_id"},
                                {"as", "thumbnails"}
                        }}},
                        new BsonDocument ("$skip", pageSize * (page - 1)),
                        new BsonDocument ("$limit", pageSize),
                    }},
                {"aggregation", new BsonArray{
                        new BsonDocument{{"$match",
                            new BsonDocument{
                                {"$or", new BsonArray{
                                        new BsonDocument{{ "name",
                                            new BsonDocument{
                                                {"$regex", search},
                                                {"$options", "i"}
                                            }}},

                                        new BsonDocument{{ "brand",
                                            new BsonDocument{
                                                {"$regex", search},
                                                {"$options", "i"}
                                            }}},

                                        new BsonDocument{{ "description",
                                            new BsonDocument{
                                                {"$regex", search},
                                                {"$options", "i"}
                                            }}},

                                        new BsonDocument{{ "notes",
                                            new BsonDocument{
                                                {"$regex", search},
                                                {"$options", "i"}
                                            }}}
                                    }},
                                {"$and",
                                 new BsonArray{
                                    new BsonDocument("createdBy", userId)
                                 }
                                }
                            }}},
                        new BsonDocument("$count", "count"),
                    }
                    }
            }}
    };
        }

        /// <summary>
        /// Returns the four-element $or array used by GetProductsSearchMatchBson and
        /// GetProductsSearchMatchAndBson. A document matches when any of name, brand, description
        /// or notes matches the pattern case-insensitively.
        /// </summary>
        private BsonArray GetProductSearchOr(string search)
        {
            // Fresh documents are built on every call, so the two facets that call this never
            // share an instance.
            BsonArray orSearchList = new BsonArray();
            string name = "name";
            BsonDocument nameRegex = new BsonDocument();
            // The search text is inserted as a raw regex. An unbalanced "(" makes the server
            // reject the whole aggregation.
            nameRegex.Add("$regex", search);
            // The "i" option makes the match case-insensitive. For example, "milk" also matches
            // "Milk" and "MILK".
            nameRegex.Add("$options", "i");


            // A document with no name field cannot match this branch. It can still match through
            // one of the other three fields.
            orSearchList.Add(new BsonDocument(name, nameRegex));

            string brand = "brand";
            BsonDocument brandRegex = new BsonDocument();
            brandRegex.Add("$regex", search);
            brandRegex.Add("$options", "i");
            // brand is searched with the same pattern and option as name.
            orSearchList.Add(new BsonDocument(brand, brandRegex));

            string description = "description";

            BsonDocument descriptionRegex = new BsonDocument();
            descriptionRegex.Add("$regex", search);
            descriptionRegex.Add("$options", "i");
            // description is searched with the same pattern and option.
            orSearchList.Add(new BsonDocument(description, descriptionRegex));

            string notes = "notes";

            BsonDocument notesRegex = new BsonDocument();
            notesRegex.Add("$regex", search);
            notesRegex.Add("$options", "i");
            // notes is the last of the four alternatives in the $or.
            orSearchList.Add(new BsonDocument(notes, notesRegex));

            // The array order does not change the result, since $or matches when any one branch
            // matches.
            return orSearchList;
        }

        /// <summary>
        /// Wraps the four-field $or in a $match stage with no further condition. GetAllProducts
        /// uses it for both facets.
        /// </summary>
        private BsonDocument GetProductsSearchMatchBson(string search)
        {
            string match = "$match";

            // $match : { $or : []}
            BsonDocument matchOr = new BsonDocument();
            // An empty search yields four "" patterns, which match any document with a string
            // value in at least one of the fields.
            matchOr.Add("$or", GetProductSearchOr(search));

            // The result is a whole pipeline stage, ready to be placed first in a facet's stage
            // array.
            return new BsonDocument(match, matchOr);
        }

        /// <summary>
        /// Same as GetProductsSearchMatchBson, with the caller's conditions added under $and. A
        /// document must satisfy every $and entry as well as one $or branch.
        /// </summary>
        private BsonDocument GetProductsSearchMatchAndBson(string search, BsonArray and)
        {
            string match = "$match";

            // $match : { $or : []}
            BsonDocument matchOr = new BsonDocument();
            matchOr.Add("$or", GetProductSearchOr(search));
            // The caller's array is inserted as is, not copied, so the conditions apply exactly as
            // the caller built them.
            matchOr.Add("$and", and);

            // Returned as one $match stage combining the $or and $and keys.
            return new BsonDocument(match, matchOr);
        }

        //Returns Brands the Search Criteria
        public async Task<ProductBrandCollectionResponse> GetProductBrands(string search)
        {
            // Returns one Brand per distinct brand value that matches the search pattern
            // case-insensitively. Exceptions are rethrown rather than turned into failure
            // responses.
            try
            {
                // The pipeline matches on brand and then groups by it. See
                // GetProductBrandsPipeline.
                BsonDocument[] pipeline = GetProductBrandsPipeline(search);

                // $group does not guarantee output order, so brands come back in no particular
                // sequence.
                Brand[] results = await productsCollection.AggregateAsync<Brand>(pipeline);

                // The array is copied into a Collection because that is what the response
                // constructor takes.
                Collection<Brand> brands = new Collection<Brand>();

                foreach (Brand result in results)
                {
                    brands.Add(result);
                }

                return new ProductBrandCollectionResponse(brands);
            }
            catch (Exception ex)
            {
                // throw ex rethrows the same exception but restarts its stack trace at this
                // method.
                throw ex;
            }
        }

        /// <summary>
        /// Builds a two-stage pipeline. $match keeps products whose brand matches the pattern, and
        /// $group collapses them to one document per brand value.
        /// </summary>
        private BsonDocument[] GetProductBrandsPipeline(string search)
        {
            string match = "$match";
            string brand = "brand";
            BsonDocument filter = new BsonDocument();
            // Raw regex again. A null search leads to a failure when the pipeline is built or run,
            // and that failure reaches the caller.
            filter.Add("$regex", search);
            filter.Add("$options", "i");

            // Products without a brand field cannot match the regex, so they never form a group.
            BsonDocument brandFilter = new BsonDocument(match, new BsonDocument(brand, filter));

            string group = "$group";
            BsonDocument queryElements = new BsonDocument();
            // Grouping is case-sensitive, so "Acme" and "acme" become two separate results.
            queryElements.Add("_id", "$brand");
            // name repeats the group key, so each output document carries the brand in both _id
            // and name.
            queryElements.Add("name", new BsonDocument("$first", "$brand"));

            BsonDocument queryFilter = new BsonDocument(group, queryElements);


            // The order matters: matching first means only matching brands are grouped.
            BsonDocument[] pipeline =
            {
                brandFilter,
                queryFilter
            };

            return pipeline;
        }
    }
}
