/*
 * Wraps one Product as a read-only list row. The constructor copies the product's fields and
 * images into private-set properties once, choosing a placeholder image when the image bytes are
 * missing. EnoughReviews instead is recomputed on every read from the product's reviewer count and
 * the NumReviewsRequired setting.
 */
using System;
using System.IO;
using Xamarin.Forms;
using dalvetra.Models;
using Acr.UserDialogs;
using dalvetra.Repository;
using Microsoft.Extensions.Configuration;

namespace dalvetra
{
    public class ProductListViewItemViewModel
    {
        private IConfiguration configuration;
        public ProductListViewItemViewModel(Product product, IConfiguration configuration)
        {
            this.configuration = configuration;
            Product = product;
            // Values are snapshotted here, so assigning Product later doesn't refresh them,
            // although EnoughReviews will read the new Product.
            SetDisplayProperties();
        }

        public string Id { get; private set; }
        public string Brand { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public bool IsKosher { get; private set; }
        public bool IsUnclean { get; private set; }
        public bool IsVegan { get; private set; }
        public bool IsVegetarian { get; private set; }
        public Product Product { get; set; }
        public string Source { get; private set; }
        public string Notes { get; private set; }

        public ImageSource Image { get; private set; }

        public ImageSource Thumbnail { get; private set; }

        /// <summary>
        /// The fill aspect is used for real thumbnails; it switches to AspectFit only when the
        /// placeholder is used.
        /// </summary>
        public Aspect ThumbnailAspect { get; private set; } = Aspect.AspectFill;

        public bool EnoughReviews
        {
            get
            {
                // A missing setting converts to 0. For example, a setting of 2 with 2 reviewers
                // returns true.
                int reviewsRequired = Convert.ToInt16(configuration["NumReviewsRequired"]);
                return Product.Reviewers.Count >= reviewsRequired;
            }
        }

        private void SetDisplayProperties()
        {
            Id = Product.Id.ToString();
            Brand = Product.Brand;
            Name = Product.Name;
            Description = Product.Description;
            IsKosher = Product.IsKosher;
            IsUnclean = Product.IsUnclean;
            IsVegan = Product.IsVegan;
            IsVegetarian = Product.IsVegetarian;
            if (Product.Sources != null && Product.Sources.Count > 0)
            {
                // First source only; Source stays null when there are none.
                Source = Product.Sources[0].Uri;
            }
            Notes = Product.Notes;

            if (Product != null &&
                Product.Image != null &&
                Product.Image.ImageData != null)
            {
                Image = ImageSource.FromStream(() => new MemoryStream(Product.Image.ImageData));
            }
            else
            {
                // A string converts implicitly to a file ImageSource in Xamarin.Forms.
                Image = "loading_placeholder.png";
            }

            if (Product != null &&
                Product.ThumbnailImage != null &&
                Product.ThumbnailImage.ImageData != null)
            {
                Thumbnail = ImageSource.FromStream(() => new MemoryStream(Product.ThumbnailImage.ImageData));
            }
            else
            {
                Thumbnail = "loading_placeholder.png";
                // Fit keeps the whole placeholder visible instead of cropping it the way
                // AspectFill would.
                ThumbnailAspect = Aspect.AspectFit;
            }
        }
    }
}
