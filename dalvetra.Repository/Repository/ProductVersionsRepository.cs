/*
 * Stores new product-version documents in the "productversions" collection and reports the outcome
 * as a ProductVersionResponse instead of throwing. The collection handle is looked up lazily from
 * the inherited Database and cached, so the first successful lookup is reused by later calls.
 */
using MongoDB.Bson;
using Realms.Sync;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using dalvetra.Models;
using dalvetra.Repository.Responses;
using Microsoft.Extensions.Configuration;
using System.Net.Http;

namespace dalvetra.Repository
{
    public class ProductVersionsRepository : BaseMongoDbRepository
    {
        private MongoClient.Collection<ProductVersion> _productVersionsCollection;
        private readonly ImagesRepository imageRepository;

        /// <summary>
        /// Looks up and caches the collection on first use; while Database is null it returns null
        /// and tries again on the next access.
        /// </summary>
        private MongoClient.Collection<ProductVersion> productVersionsCollection
        {
            get
            {
                if (this._productVersionsCollection == null && this.Database != null)
                {
                    this._productVersionsCollection = Database.GetCollection<ProductVersion>("productversions");
                }

                return this._productVersionsCollection;
            }
            set { this._productVersionsCollection = value; }
        }

        public ProductVersionsRepository(IConfiguration configuration, App realmApp, ImagesRepository imagesRepository): base(configuration, realmApp)
        {

            this.imageRepository = imagesRepository;
        }

        public async Task<ProductVersionResponse> AddProductVersionAsync(ProductVersion productVersion, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Any failure here, including a null collection when Database is unavailable,
                // lands in the catch and becomes a failed response carrying the exception message.
                await productVersionsCollection.InsertOneAsync(productVersion);
             
                return new ProductVersionResponse(productVersion);
            }
            catch (Exception exception)
            {
                return new ProductVersionResponse(false, exception.Message);
            }
        }
    }
}
