// Stand-in for the Realm SDK's MongoClient (Realms.Sync.MongoClient, its Database and
// Collection<T>) together with the MongoDB data source of the App Services server behind it.
// Documents go through MongoDB.Bson's serializer, as in the real SDK, and are kept by DataStore
// in <data folder>/<database name>/<collection name>.json. Only the members that the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Realms.Sync.Exceptions;

namespace Realms.Sync
{
    public class MongoClient
    {
        private readonly App app;

        internal MongoClient(App app, string serviceName)
        {
            this.app = app;
            ServiceName = serviceName;
        }

        internal string ServiceName { get; }

        public Database GetDatabase(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A database name is needed.", nameof(name));
            }

            return new Database(app, name);
        }

        public class Database
        {
            private readonly App app;

            internal Database(App app, string name)
            {
                this.app = app;
                Name = name;
            }

            internal string Name { get; }

            public Collection<TDocument> GetCollection<TDocument>(string name) where TDocument : class
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentException("A collection name is needed.", nameof(name));
                }

                return new Collection<TDocument>(app.Store, Name, name);
            }
        }

        public class Collection<TDocument> where TDocument : class
        {
            private readonly DataStore store;
            private readonly string database;
            private readonly string name;

            internal Collection(DataStore store, string database, string name)
            {
                this.store = store;
                this.database = database;
                this.name = name;
            }

            private string File => store.CollectionFile(database, name);

            private static BsonDocument ToFilter(object filter)
            {
                switch (filter)
                {
                    case null:
                        return new BsonDocument();
                    case BsonDocument document:
                        return document;
                    default:
                        return filter.ToBsonDocument(filter.GetType());
                }
            }

            public async Task InsertOneAsync(TDocument doc)
            {
                if (doc == null)
                {
                    throw new ArgumentNullException(nameof(doc));
                }

                var document = doc is BsonDocument given ? (BsonDocument)given.DeepClone() : doc.ToBsonDocument<TDocument>();
                if (!document.Contains("_id"))
                {
                    document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                }

                lock (DataStore.Gate)
                {
                    var documents = store.Load(File);
                    if (documents.Any(d => d.TryGetValue("_id", out var id) && id.Equals(document["_id"])))
                    {
                        throw new AppException($"insert not permitted: E11000 duplicate key error collection: {database}.{name} index: _id_ dup key: {{ _id: {document["_id"]} }}", HttpStatusCode.BadRequest);
                    }

                    documents.Add(document);
                    store.Save(File, documents);
                }
            }

            public async Task<TDocument> FindOneAsync(object filter = null)
            {
                var query = ToFilter(filter);
                BsonDocument found;
                lock (DataStore.Gate)
                {
                    found = store.Load(File).FirstOrDefault(d => Query.Matches(d, query));
                }

                return found == null ? null : BsonSerializer.Deserialize<TDocument>(found);
            }

            public async Task<long> CountAsync(object filter = null)
            {
                var query = ToFilter(filter);
                lock (DataStore.Gate)
                {
                    return store.Load(File).LongCount(d => Query.Matches(d, query));
                }
            }

            /// <summary>Applies the update's $set to the first document that the filter matches.</summary>
            public async Task UpdateOneAsync(object filter, object updateDocument)
            {
                var query = ToFilter(filter);
                var update = ToFilter(updateDocument);
                if (update.ElementCount == 0 || update.Any(e => e.Name != "$set" || !e.Value.IsBsonDocument))
                {
                    throw new AppException("the stand-in's UpdateOneAsync takes an update of the form { $set: { ... } }", HttpStatusCode.BadRequest);
                }

                lock (DataStore.Gate)
                {
                    var documents = store.Load(File);
                    var target = documents.FirstOrDefault(d => Query.Matches(d, query));
                    if (target != null)
                    {
                        target.Merge(update["$set"].AsBsonDocument, true);
                        store.Save(File, documents);
                    }
                }
            }

            public async Task<DeleteResult> DeleteOneAsync(object filter = null)
            {
                var query = ToFilter(filter);
                lock (DataStore.Gate)
                {
                    var documents = store.Load(File);
                    var index = documents.FindIndex(d => Query.Matches(d, query));
                    if (index < 0)
                    {
                        return new DeleteResult(0);
                    }

                    documents.RemoveAt(index);
                    store.Save(File, documents);
                    return new DeleteResult(1);
                }
            }

            public async Task<TProjection[]> AggregateAsync<TProjection>(params BsonDocument[] pipeline)
            {
                List<BsonDocument> results;
                lock (DataStore.Gate)
                {
                    results = Query.Aggregate(store.Load(File), pipeline ?? Array.Empty<BsonDocument>(),
                        other => store.Load(store.CollectionFile(database, other)));
                }

                return results.Select(d => BsonSerializer.Deserialize<TProjection>(d)).ToArray();
            }
        }

        public class DeleteResult
        {
            internal DeleteResult(int deletedCount)
            {
                DeletedCount = deletedCount;
            }

            public int DeletedCount { get; }
        }
    }
}
