// Stand-in for Acr.UserDialogs' UserDialogs (package Acr.UserDialogs).
// Instance is settable; by default it is the console's dialogs (ConsoleUserDialogs).
namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }
}
