/*
 * A plain holder for one product's display fields; price is kept as text, and rating as a value
 * plus its maximum.
 */
namespace dalvetra
{
    public class ProductData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Price { get; set; }
        public string Image { get; set; }
        public double RatingValue { get; set; }
        public double RatingMax { get; set; }
        public string Manufacturer { get; set; }

    }
}
