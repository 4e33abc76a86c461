// Stand-in for Plugin.Media.Abstractions (package Xam.Plugin.Media): the media service's interface.
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
    }
}
