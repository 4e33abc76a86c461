// Stand-in for Xamarin.Essentials' MediaPicker (package Xamarin.Essentials). There is no gallery
// or camera here: each call prints a prompt and reads the next line from Console.In, at the moment
// it is called, as the path of the image file. An empty line or the end of the input is a cancel
// (null); a path to no file throws FileNotFoundException.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync()
        {
            return Task.FromResult(AskForFile("PICK PHOTO: path of an image file (empty to cancel):"));
        }

        public static Task<FileResult> CapturePhotoAsync()
        {
            return Task.FromResult(AskForFile("TAKE PHOTO: path of the photo taken (empty to cancel):"));
        }

        private static FileResult AskForFile(string prompt)
        {
            Console.Out.WriteLine(prompt);
            Console.Out.Flush();

            var answer = Console.In.ReadLine();
            if (answer == null)
            {
                return null;
            }

            // A path may be typed in double quotes, as when it holds spaces.
            var path = answer.Trim();
            if (path.Length >= 2 && path.StartsWith("\"") && path.EndsWith("\""))
            {
                path = path.Substring(1, path.Length - 2).Trim();
            }

            if (path.Length == 0)
            {
                return null;
            }

            var fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("No such file: " + fullPath, fullPath);
            }

            return new FileResult(fullPath);
        }
    }
}
