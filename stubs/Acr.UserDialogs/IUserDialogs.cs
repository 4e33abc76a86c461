// Stand-in for Acr.UserDialogs' IUserDialogs (package Acr.UserDialogs): the dialogs the app shows.
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(string message, string title = null, string okText = null);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null,
            string cancelText = null, CancellationToken? cancelToken = null);
    }
}
