// Stand-in for the App Services server's storage (the MongoDB Atlas cluster behind Realm): each
// collection is one readable Extended JSON file, a JSON array of its documents, at
// <data folder>/<database name>/<collection name>.json. A file is read again whenever it changed
// on disk, so a hand edit between runs takes effect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace Realms.Sync
{
    internal sealed class DataStore
    {
        /// <summary>One process, one store: every read-change-write holds this lock.</summary>
        internal static readonly object Gate = new object();

        private static readonly JsonWriterSettings WriterSettings = new JsonWriterSettings
        {
            OutputMode = JsonOutputMode.RelaxedExtendedJson,
            Indent = true
        };

        private sealed class CachedFile
        {
            public DateTime WriteTime;
            public long Length;
            public List<BsonDocument> Documents;
        }

        private static readonly Dictionary<string, CachedFile> Cache = new Dictionary<string, CachedFile>();

        internal DataStore(string root)
        {
            Root = root;
        }

        internal string Root { get; }

        internal string CollectionFile(string database, string collection)
        {
            return Path.Combine(Root, database ?? string.Empty, collection + ".json");
        }

        /// <summary>
        /// The documents of a file (none when it does not exist). The list is shared until the file
        /// changes: change it only to Save it.
        /// </summary>
        internal List<BsonDocument> Load(string path)
        {
            lock (Gate)
            {
                var info = new FileInfo(path);
                if (!info.Exists)
                {
                    Cache.Remove(path);
                    return new List<BsonDocument>();
                }

                if (Cache.TryGetValue(path, out var cached) && cached.WriteTime == info.LastWriteTimeUtc && cached.Length == info.Length)
                {
                    return cached.Documents;
                }

                List<BsonDocument> documents;
                try
                {
                    var text = File.ReadAllText(path);
                    documents = new List<BsonDocument>();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        foreach (var value in BsonSerializer.Deserialize<BsonArray>(text))
                        {
                            documents.Add(value.AsBsonDocument);
                        }
                    }
                }
                catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is EndOfStreamException)
                {
                    throw new InvalidDataException($"{path} is not a JSON array of Extended JSON documents: {exception.Message}", exception);
                }

                Cache[path] = new CachedFile { WriteTime = info.LastWriteTimeUtc, Length = info.Length, Documents = documents };
                return documents;
            }
        }

        internal void Save(string path, List<BsonDocument> documents)
        {
            lock (Gate)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var text = new StringBuilder("[");
                    for (var i = 0; i < documents.Count; i++)
                    {
                        text.Append(i == 0 ? "\n" : ",\n");
                        text.Append(documents[i].ToJson(WriterSettings));
                    }

                    text.Append("\n]\n");
                    var temporary = path + ".tmp";
                    File.WriteAllText(temporary, text.ToString());
                    File.Move(temporary, path, true);
                    var info = new FileInfo(path);
                    Cache[path] = new CachedFile { WriteTime = info.LastWriteTimeUtc, Length = info.Length, Documents = documents };
                }
                catch
                {
                    Cache.Remove(path);
                    throw;
                }
            }
        }
    }
}
