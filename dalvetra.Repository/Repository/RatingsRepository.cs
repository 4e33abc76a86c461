/*
 * Saves ratings and keeps each rated user's Score and RatingsCount in step with the "ratings"
 * collection. AddRatingAsync inserts first, then aggregates every rating with the same userId and
 * writes the average and count back through UsersRepository.UpdateUserAsync. GetUserRatingExists
 * checks whether one user has already rated another, matching the rated user on userId and the
 * rater on createdBy.
 */
using MongoDB.Bson;
using Realms.Sync;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using dalvetra.Models;
using dalvetra.Repository.Responses;
using dalvetra.Responses;
using User = dalvetra.Models.User;

namespace dalvetra.Repository
{
    public class RatingsRepository : BaseMongoDbRepository
    {
        private MongoClient.Collection<Rating> _ratingsCollection;
        private readonly UsersRepository usersRepository;

        /// <summary>
        /// Looks up and caches the ratings collection lazily; it stays null while Database is null.
        /// </summary>
        private MongoClient.Collection<Rating> ratingsCollection
        {
            get
            {
                if (this._ratingsCollection == null && this.Database != null)
                {
                    this._ratingsCollection = Database.GetCollection<Rating>("ratings");
                }

                return this._ratingsCollection;
            }
            set { this._ratingsCollection = value; }
        }

        public RatingsRepository(Microsoft.Extensions.Configuration.IConfiguration configuration, App realmApp, UsersRepository usersRepository) : base(configuration, realmApp)
        {
            this.usersRepository = usersRepository;
        }

        public async Task<RatingResponse> AddRatingAsync(Rating rating, User user = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // The insert must come before the aggregation so that the new rating counts toward
                // the average.
                await ratingsCollection.InsertOneAsync(rating);

                // A caller-supplied user skips this lookup; if the lookup finds no one, setting
                // Score below throws and the catch returns a failure, although the rating is
                // already stored.
                if (user == null)
                {
                    user = await usersRepository.GetUserByIdAsync(rating.UserId, cancellationToken);
                }
                
                // Groups all ratings for the rated user into one document: with existing scores 4
                // and 5 and a new 3, avg is 4 and count is 3.
                var aggregationPipeline = new BsonDocument[]
                {
                    new BsonDocument("$match", new BsonDocument("userId", rating.UserId)),
                    new BsonDocument("$group", new BsonDocument()
                    {
                        { "_id", "$userId" },
                        { "avg", new BsonDocument("$avg", "$score")},
                        { "count", new BsonDocument("$sum", 1) }
                    })
                };

                var averageScoreRange = await ratingsCollection.AggregateAsync<RatingsAverage>(aggregationPipeline);
                RatingsAverage averageScore = null;

                if (averageScoreRange.Length > 0)
                {
                    averageScore = averageScoreRange[0];
                    user.Score = averageScore.Average;
                    user.RatingsCount = averageScore.Count;
                    // A user read through GetUserByIdAsync already carries the stored password
                    // hash, so UpdateUserAsync leaves the password unchanged.
                    await usersRepository.UpdateUserAsync(user, cancellationToken);
                }


                return new RatingResponse(rating);
            }
            catch (Exception exception)
            {
                return new RatingResponse(false, exception.Message);
            }
        }

        public async Task<bool> GetUserRatingExists(string raterId, string rateeId, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                var raterObjectId = new ObjectId(raterId);

                // Matches a rating whose userId is the rated user and whose createdBy is the
                // author; any match means the rating exists.
                var ratingExistsQuery = new BsonDocument
                {
                    new BsonElement("userId", rateeId),
                    new BsonElement("createdBy", raterId)
                };

                return await ratingsCollection.FindOneAsync(ratingExistsQuery) != null;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
    }
}
