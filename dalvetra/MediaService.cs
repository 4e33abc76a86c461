using System.IO;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using dalvetra.Models;

[assembly: Dependency(typeof(dalvetra.MediaService))]
namespace dalvetra
{
    /// <summary>
    /// Image work for the product and profile photos: JPEG compression, resizing and saving a
    /// taken photo among the app's files.
    /// </summary>
    public class MediaService : IMediaService
    {
        public void SaveImageFromBytes(byte[] imageByte, string filename)
        {
            // The callers name files by the date, whose separators are not allowed in a file name.
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                filename = filename.Replace(invalid, '-');
            }

            File.WriteAllBytes(Path.Combine(FileSystem.AppDataDirectory, filename + ".jpg"), imageByte);
        }

        public byte[] CompressImage(byte[] imageData, int percentage)
        {
            using (var bitmap = SKBitmap.Decode(imageData))
            {
                return Encode(bitmap, percentage);
            }
        }

        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var bitmap = SKBitmap.Decode(imageData))
            using (var resized = bitmap.Resize(new SKImageInfo((int)width, (int)height), SKFilterQuality.High))
            {
                return Encode(resized, 100);
            }
        }

        private static byte[] Encode(SKBitmap bitmap, int quality)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                return data.ToArray();
            }
        }
    }
}
