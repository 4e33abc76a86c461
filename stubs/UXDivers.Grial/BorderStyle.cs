// Stand-in for Grial's BorderStyle (UXDivers Grial UI kit): the border of entries and editors
// that a theme chooses.
namespace UXDivers.Grial
{
    public enum BorderStyle
    {
        None,
        RoundRect
    }
}
