/*
 * Declares operations on raw image bytes: saving to a file, compressing, and resizing them.
 */
namespace dalvetra.Models
{
    public interface IMediaService
    {
        void SaveImageFromBytes(byte[] imageByte, string filename);

        byte[] CompressImage(byte[] imageData, int percentage);

        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
