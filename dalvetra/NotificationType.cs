/*
 * Lists five notification kinds, numbered zero to four in declaration order.
 */
namespace dalvetra
{
    public enum NotificationType
    {
        Confirmation,
        Notification,
        Success,
        Error,
        Warning
    }
}
