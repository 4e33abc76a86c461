// Stand-in for Acr.UserDialogs' MaskType (package Acr.UserDialogs): what covers the screen while
// loading.
namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }
}
