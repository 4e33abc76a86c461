// Stand-in for Xamarin.Essentials' FileResult (package Xamarin.Essentials): a file that the user
// picked, here a file on this machine.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync()
        {
            Stream stream = File.OpenRead(FullPath);
            return Task.FromResult(stream);
        }
    }
}
