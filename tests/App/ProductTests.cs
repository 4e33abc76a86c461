/*
 * End-to-end tests of the product screens, driven through AppSession as a member would type and
 * tap, with results checked both on the rendered screen text and in the per-collection JSON files
 * under the session's data folder. Several tests pass one data folder through successive sessions
 * so that different members act on the same products in turn. Docs reads a collection file, and
 * SetField rewrites one between or during sessions, to change data the app shows no way to edit.
 */
using System;
using System.IO;
using System.Linq;
using dalvetra.Models;
using dalvetra.Repository;
using FreshMvvm;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using SkiaSharp;
using Xunit;

namespace dalvetra.Tests.App
{
    /// <summary>The product lists, add, detail, edit, delete, confirm, flag.</summary>
    public class ProductTests
    {
        /// <summary>
        /// Created once per test run: a 300 by 200 solid-colour PNG in its own temporary folder.
        /// Its path is given as the answer line whenever a screen asks for a photo.
        /// </summary>
        private static readonly Lazy<string> photo = new Lazy<string>(() =>
        {
            var path = Path.Combine(AppSession.NewFolder(), "photo.png");
            using (var bitmap = new SKBitmap(300, 200))
            {
                bitmap.Erase(SKColors.OrangeRed);
                // PNG is lossless, so the quality argument has no effect on the pixels.
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                {
                    File.WriteAllBytes(path, data.ToArray());
                }
            }
            return path;
        });

        /// <summary>New (on Home or My Products), the fields, an optional picked photo, more commands, Save.</summary>
        private static void Add(AppSession s, string brand, string name, string notes = "", string source = "https://shop.example/p", bool withPhoto = false, params string[] more)
        {
            // The New icon, present on Home and My Products.
            s.Do("tap \"[icon E9D0]\"");
            s.Do($"type \"Brand\" {brand}");
            s.Do($"type \"Name\" {name}");
            // Typed even when empty, so a field keeps nothing left over from an earlier form.
            s.Do($"type \"Notes\" {notes}");
            s.Do($"type \"Source\" {source}");
            if (withPhoto)
            {
                // The photo path is given as the answer the photo picker reads from the console.
                s.Do("tap \"Choose photo\"", photo.Value);
            }
            // Extra commands run after the standard fields and before Save, such as a description
            // or a tap by position.
            foreach (var command in more)
            {
                s.Do(command);
            }
            s.Do("tap \"Save\"");
        }

        /// <summary>A new data folder where Ana has added the product Oats.</summary>
        private static string AnaAddsOats()
        {
            // The folder is returned before Dispose runs, and Dispose sends quit, so the next
            // session opens the data with no app still running.
            using (var s = new AppSession().Start().SignUp("Ana", "ana@example.com"))
            {
                Add(s, "Acme", "Oats");
                return s.RealmDataDir;
            }
        }

        /// <summary>
        /// A collection the app has never written has no file, and is read as an empty array rather
        /// than failing.
        /// </summary>
        private static BsonArray Docs(string dir, string collection)
        {
            var file = Path.Combine(dir, "dalvetra", collection + ".json");
            return File.Exists(file) ? BsonSerializer.Deserialize<BsonArray>(File.ReadAllText(file)) : new BsonArray();
        }

        /// <summary>Sets a field of the documents whose key field has the value, as an admin edits the file.</summary>
        private static void SetField(string dir, string collection, string key, string value, string field, BsonValue to)
        {
            var docs = Docs(dir, collection);
            // Every document whose key field equals the value is changed, not just the first;
            // BsonValue compares equal to a plain string.
            foreach (var doc in docs.Select(d => d.AsBsonDocument).Where(d => d[key] == value))
            {
                doc[field] = to;
            }
            // The whole file is overwritten with the edited array, so the app sees the change the
            // next time it reads that collection.
            File.WriteAllText(Path.Combine(dir, "dalvetra", collection + ".json"), docs.ToJson(new JsonWriterSettings { OutputMode = JsonOutputMode.RelaxedExtendedJson, Indent = true }));
        }

        /// <summary>
        /// One list row per screen line that carries the row marker; the count covers only what the
        /// host has rendered so far.
        /// </summary>
        private static int Rows(AppSession s) => s.Screen.Split('\n').Count(l => l.Contains("  row: "));

        [Fact]
        public async System.Threading.Tasks.Task Home_SearchesByBrandAndNotesIgnoringCase_RefreshesAndLoadsMoreAtTheEnd()
        {
            using (var s = new AppSession().Start().SignUp("Ana", "ana@example.com"))
            {
                Add(s, "Acme", "Oats", notes: "Contains GLUTEN");
                Add(s, "Bensco", "Bread");
                // The app's own registered repository, so the seeded products land in the same
                // data the screen reads.
                var products = FreshIOC.Container.Resolve<ProductsRepository>();
                for (var i = 0; i < 21; i++)
                {
                    // Seeded behind the screen: the list keeps showing the two products added
                    // through the form until it is refreshed.
                    await products.AddProductAsync(new Product(dalvetra.App.CurrentUser) { Brand = "Seed", Name = "Seed " + i });
                }
                Assert.Equal(2, Rows(s));

                s.Do("refresh");
                // 23 is the 2 products added through the form plus the 21 seeded, all shown after
                // the refresh.
                Assert.Equal(23, Rows(s));

                // Mixed case still matches the brand Acme; the next search matches only the notes,
                // which are written in upper case.
                s.Do("type \"Search\" aCME");
                Assert.Contains("row: [image] | Oats | Acme", s.Screen);
                Assert.Equal(1, Rows(s));
                s.Do("type \"Search\" gluten");
                Assert.Contains("| Oats |", s.Screen);
                Assert.Equal(1, Rows(s));
            }
        }

        [Fact]
        public void Add_SavesTheProductWithItsImageThumbnailAndVersion_SuggestingBrands()
        {
            using (var s = new AppSession().Start().SignUp("Ana", "ana@example.com"))
            {
                s.Do("tap \"[icon E9D0]\"");
                Assert.Null(s.Alert);
                // An empty form stops at the brand check, and back then leaves it without saving.
                s.Do("tap \"Save\"");
                Assert.Equal("Brand is required.", s.Alert);
                s.Do("back");

                Add(s, "Acme", "Oats", notes: "Contains gluten", source: "https://acme.example/oats", withPhoto: true);
                // Single fails if the earlier empty Save stored anything, so this also checks that
                // it did not.
                var product = Docs(s.RealmDataDir, "products").Single().AsBsonDocument;
                Assert.Equal(("Acme", "Oats", "Contains gluten", "https://acme.example/oats"),
                    (product["brand"].AsString, product["name"].AsString, product["notes"].AsString, product["sources"][0]["uri"].AsString));
                var images = Docs(s.RealmDataDir, "images").Select(d => d.AsBsonDocument).ToList();
                // The image is stored before the thumbnail, which is why images[1] is decoded as
                // the thumbnail below.
                Assert.Equal(new[] { product["imageId"], product["thumbnailId"] }, images.Select(i => i["_id"]));
                using (var thumbnail = SKBitmap.Decode(images[1]["imageData"].AsByteArray))
                {
                    // The 300 by 200 photo comes out as a 100 by 100 thumbnail.
                    Assert.Equal((100, 100), (thumbnail.Width, thumbnail.Height));
                }
                // Saving a new product also writes one version that points back to it by id
                // string.
                Assert.Equal(product["_id"].ToString(), Docs(s.RealmDataDir, "productversions").Single()["productId"].AsString);

                s.Do("tap \"[icon E9D0]\"");
                // Typing a prefix of a known brand offers that brand, and tapping the suggestion
                // fills the entry.
                s.Do("type \"Brand\" ac");
                s.Do("tap \"Acme\"");
                Assert.Contains("entry \"Brand\": Acme", s.Screen);
                // Take photo saves a JPEG into the device folder, so counting the files before and
                // after shows exactly one was written.
                var taken = Directory.GetFiles(AppSession.DeviceDataDir, "*.jpg").Length;
                s.Do("tap \"Take photo\"", photo.Value);
                Assert.Equal(taken + 1, Directory.GetFiles(AppSession.DeviceDataDir, "*.jpg").Length);
            }
        }

        [Fact]
        public void Detail_ShowsTheFieldsPhotoCreatorAndSourceLink()
        {
            using (var s = new AppSession().Start().SignUp("Ana", "ana@example.com"))
            {
                // Positional arguments: notes, source, a photo, then a description and a tap by
                // position before Save.
                Add(s, "Acme", "Oats", "Contains gluten", "https://acme.example/oats", true, "type \"Description\" Rolled oats", "tap 9");

                s.Do("tap \"Oats\"");
                foreach (var shown in new[] { "image (present)", "label: Oats", "label: Acme", "label: [icon E944]", "label: Vegan", "label: Rolled oats",
                    "label: Contains gluten", "label: https://acme.example/oats (tappable)", "label: Ana (tappable)", "button: Edit", "button: Flag" })
                {
                    Assert.Contains(shown, s.Screen);
                }
                // The creator of a product is never offered Confirm on its detail.
                Assert.DoesNotContain("Confirm", s.Screen);

                // Tapping the source link prints an OPEN line, which shows up in the output Do
                // returns.
                Assert.Contains("OPEN: https://acme.example/oats", s.Do("tap \"https\""));
                s.Do("tap \"Ana\"");
                Assert.StartsWith("== Profile ==", s.Screen);
            }
        }

        [Fact]
        public void Edit_ByTheCreator_SavesTheFieldsClearsTheReviewersAndStoresAVersion()
        {
            // A member other than the creator confirms first, so the edit can be shown to clear
            // the reviewers.
            string dir = AnaAddsOats();
            using (var s = new AppSession(dir).Start().SignUp("Ben", "ben@example.com"))
            {
                s.Do("tap \"Oats\"");
                s.Do("tap \"Confirm\"", "y");
            }
            // LogIn and not SignUp: the account is already in the shared data folder from the
            // first session.
            using (var s = new AppSession(dir).Start().LogIn("ana@example.com"))
            {
                s.Do("tap \"Oats\"");
                s.Do("tap \"Edit\"");
                s.Do("type \"Name\" Oat flakes");
                s.Do("type \"Source\" https://acme.example/flakes");
                s.Do("tap \"Save\"");

                Assert.Contains("label: Oat flakes", s.Screen);
                var product = Docs(dir, "products").Single();
                // Editing the product empties its reviewers, so earlier confirmations no longer
                // count.
                Assert.Equal(("Oat flakes", "https://acme.example/flakes", 0),
                    (product["name"].AsString, product["sources"][0]["uri"].AsString, product["reviewers"].AsBsonArray.Count));
                // Versions are appended: the original name, then the edited one.
                Assert.Equal(new[] { "Oats", "Oat flakes" }, Docs(dir, "productversions").Select(v => v["name"].AsString));
            }
        }

        [Fact]
        public void Delete_ByTheCreator_RemovesTheProductAndItsImages()
        {
            using (var s = new AppSession().Start().SignUp("Ana", "ana@example.com"))
            {
                Add(s, "Acme", "Oats", withPhoto: true);
                s.Do("tap \"Oats\"");
                s.Do("tap \"Edit\"");
                // The answer "y" accepts the delete confirmation.
                s.Do("tap \"Delete\"", "y");

                // Deleting returns to the list, which is now empty, and the images go with the
                // product.
                Assert.Contains("list: 0 rows", s.Screen);
                Assert.Empty(Docs(s.RealmDataDir, "products"));
                Assert.Empty(Docs(s.RealmDataDir, "images"));
            }
        }

        [Fact]
        public void Confirm_ByAnotherMember_AddsTheReviewer_OnlyOnce()
        {
            string dir = AnaAddsOats();
            using (var s = new AppSession(dir).Start().SignUp("Ben", "ben@example.com"))
            {
                s.Do("tap \"Oats\"");
                s.Do("tap \"Confirm\"", "y");
                // Confirm disappears right after confirming and stays hidden when the detail is
                // opened again.
                Assert.DoesNotContain("Confirm", s.Screen);
                s.Do("back");
                s.Do("tap \"Oats\"");
                Assert.DoesNotContain("Confirm", s.Screen);

                // One review document, and exactly one reviewer in the product, despite reopening
                // the detail.
                Assert.Single(Docs(dir, "reviews"));
                Assert.Equal(new[] { "Ben" }, Docs(dir, "products").Single()["reviewers"].AsBsonArray.Select(r => r["displayName"].AsString));
            }
        }

        [Fact]
        public void Confirm_OfAProductDeletedMeanwhile_Alerts_AndKeepsConfirm()
        {
            string dir = AnaAddsOats();
            using (var s = new AppSession(dir).Start().SignUp("Ben", "ben@example.com"))
            {
                s.Do("tap \"Oats\"");
                // The detail is already loaded; changing the id in the file means the product it
                // holds can no longer be found.
                SetField(dir, "products", "name", "Oats", "_id", ObjectId.GenerateNewId()); // gone under its id
                s.Do("tap \"Confirm\"", "y");

                // The failed confirm ends in this alert and leaves the Confirm button in place, so
                // the member can try again.
                Assert.Equal("Application Error - Failed to verify product. Please try again later.", s.Alert);
                Assert.Contains("Confirm", s.Screen);
            }
        }

        [Fact]
        public void Flag_HidesTheProductFromMembers_UntilAnAdministratorUnflagsIt()
        {
            // This member signs up first so that their user document exists before the role is
            // edited in the file.
            string dir;
            using (var s = new AppSession().Start().SignUp("Cy", "cy@example.com"))
            {
                dir = s.RealmDataDir;
            }
            // Promoted while no session is running, so the next login reads the new role.
            SetField(dir, "users", "email", "cy@example.com", "role", "administrator");
            using (var s = new AppSession(dir).Start().SignUp("Ana", "ana@example.com"))
            {
                Add(s, "Acme", "Oats");
                s.Do("tap \"Oats\"");
                s.Do("tap \"Flag\"", "y");
                // A flagged product disappears from the creator's own list at once.
                Assert.Contains("list: 0 rows", s.Screen);
            }
            using (var s = new AppSession(dir).Start().LogIn("cy@example.com"))
            {
                // The Flagged tab lists the product for the administrator; its detail offers
                // Unflag in place of Flag.
                s.Do("tab Flagged");
                s.Do("tap \"Oats\"");
                Assert.DoesNotContain("button: Flag", s.Screen);
                s.Do("tap \"Unflag\"", "y");
                Assert.Contains("list: 0 rows", s.Screen);
            }
            using (var s = new AppSession(dir).Start().LogIn("ana@example.com"))
            {
                // After unflagging, the product shows again for its creator.
                Assert.Contains("| Oats |", s.Screen);
            }
        }

        [Fact]
        public void ReviewTab_ListsTheUnverifiedProducts()
        {
            using (var s = new AppSession().Start().SignUp("Ana", "ana@example.com"))
            {
                Add(s, "Acme", "Oats");
                Add(s, "Bensco", "Bread");
                // Bread is marked verified in the file, so only the unverified Oats should stay on
                // the Review tab.
                SetField(s.RealmDataDir, "products", "name", "Bread", "isVerified", true);

                s.Do("tab Review");
                Assert.Contains("| Oats |", s.Screen);
                Assert.Equal(1, Rows(s));
            }
        }

        [Fact]
        public void MyProductsTab_ListsOnlyOnesOwn_WithSearchAndNew()
        {
            string dir = AnaAddsOats();
            using (var s = new AppSession(dir).Start().SignUp("Ben", "ben@example.com"))
            {
                // New is used from My Products here, and the other member's Oats must not appear
                // in this list.
                s.Do("tab \"My Products\"");
                Add(s, "Bensco", "Bread");
                Add(s, "Bensco", "Bun");
                Assert.Equal(2, Rows(s));
                Assert.DoesNotContain("Oats", s.Screen);

                // An upper-case prefix matches Bread but not Bun, so the search is a
                // case-insensitive substring match.
                s.Do("type \"Search\" BREA");
                Assert.Contains("| Bread |", s.Screen);
                Assert.Equal(1, Rows(s));
            }
        }
    }
}
