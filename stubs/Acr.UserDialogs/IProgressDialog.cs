// Stand-in for Acr.UserDialogs' IProgressDialog (package Acr.UserDialogs). The app only declares a
// field of this type and never shows one.
namespace Acr.UserDialogs
{
    public interface IProgressDialog
    {
    }
}
