/*
 * Inserts review documents into the "reviews" collection and wraps the outcome in a
 * ReviewResponse, turning any exception into a failed response carrying its message. The
 * collection handle is looked up lazily from the inherited Database and cached after the first
 * successful lookup.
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
using dalvetra.Responses;

namespace dalvetra.Repository
{
    public class ReviewsRepository : BaseMongoDbRepository
    {
        private MongoClient.Collection<Review> _reviewsCollection;
        private readonly ProductsRepository productsRepository;

        /// <summary>
        /// Returns null while Database is null; the insert below then throws and the catch reports
        /// a failure.
        /// </summary>
        private MongoClient.Collection<Review> reviewsCollection
        {
            get
            {
                if (this._reviewsCollection == null && this.Database != null)
                {
                    this._reviewsCollection = Database.GetCollection<Review>("reviews");
                }

                return this._reviewsCollection;
            }
            set { this._reviewsCollection = value; }
        }

        public ReviewsRepository(IConfiguration configuration, App realmApp, ProductsRepository productsRepository): base(configuration, realmApp)
        {
            this.productsRepository = productsRepository;
        }

        public async Task<ReviewResponse> AddReviewAsync(Review review, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                await reviewsCollection.InsertOneAsync(review);
                // The response wraps the same review instance that was passed in.
                return new ReviewResponse(review);
            }
            catch (Exception exception)
            {
                return new ReviewResponse(false, exception.Message);
            }
        }
    }
}
