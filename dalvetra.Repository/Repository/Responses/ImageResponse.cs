/*
 * Reports the result of an image operation: the image constructor marks success, while the
 * flag-and-message constructor puts the message in SuccessMessage or ErrorMessage according to the
 * flag, leaving the other one and Image null.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using dalvetra.Models;

namespace dalvetra.Repository.Responses
{
    public class ImageResponse
    {
        public ImageResponse(Image image)
        {
            this.Success = true;
            this.Image = image;
        }

        public ImageResponse(bool success, string message)
        {
            this.Success = success;

            if (success)
            {
                this.SuccessMessage = message;
            } 
            else
            {
                this.ErrorMessage = message;
            }
        }

        public bool Success { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }

        [JsonProperty("image")]
        public Image Image { get; set; }
    }
}
