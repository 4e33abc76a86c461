// Stand-in for the App Services server's functions, called through User.Functions.CallAsync.
// There is one: deleteProduct(productId), which removes the product and its image and thumbnail
// documents (those its imageId and thumbnailId name, and those whose parentId is the product's id)
// from every database folder of the app. It answers { deletedProducts, deletedImages }.
using System;
using System.IO;
using System.Linq;
using System.Net;
using MongoDB.Bson;
using Realms.Sync.Exceptions;

namespace Realms.Sync
{
    internal static class ServerFunctions
    {
        internal static BsonValue Call(App app, string name, object[] args)
        {
            switch (name)
            {
                case "deleteProduct":
                    return DeleteProduct(app.Store, args);
                default:
                    throw new AppException($"function not found: '{name}'", HttpStatusCode.NotFound);
            }
        }

        private static BsonValue DeleteProduct(DataStore store, object[] args)
        {
            ObjectId productId;
            if (args.Length == 1 && args[0] is ObjectId id)
            {
                productId = id;
            }
            else if (args.Length == 1 && args[0] is string text && ObjectId.TryParse(text, out id))
            {
                productId = id;
            }
            else
            {
                throw new AppException("deleteProduct takes one argument, the product's id", HttpStatusCode.BadRequest);
            }

            var deletedProducts = 0;
            var deletedImages = 0;
            lock (DataStore.Gate)
            {
                var databases = Directory.Exists(store.Root) ? Directory.GetDirectories(store.Root) : Array.Empty<string>();
                foreach (var database in databases.Select(Path.GetFileName))
                {
                    var productsFile = store.CollectionFile(database, "products");
                    var products = store.Load(productsFile);
                    var product = products.FirstOrDefault(p => p.TryGetValue("_id", out var value) && value.Equals(productId));
                    if (product == null)
                    {
                        continue;
                    }

                    products.Remove(product);
                    store.Save(productsFile, products);
                    deletedProducts++;

                    var imageIds = new[] { "imageId", "thumbnailId" }
                        .Where(field => product.TryGetValue(field, out var value) && value.IsObjectId)
                        .Select(field => product[field])
                        .ToList();
                    var imagesFile = store.CollectionFile(database, "images");
                    var images = store.Load(imagesFile);
                    var removed = images.RemoveAll(image =>
                        (image.TryGetValue("_id", out var imageId) && imageIds.Contains(imageId)) ||
                        (image.TryGetValue("parentId", out var parentId) && parentId.IsString && parentId.AsString == productId.ToString()));
                    if (removed > 0)
                    {
                        store.Save(imagesFile, images);
                        deletedImages += removed;
                    }
                }
            }

            return new BsonDocument { { "deletedProducts", deletedProducts }, { "deletedImages", deletedImages } };
        }
    }
}
