using Xamarin.Forms;

namespace dalvetra
{
    /// <summary>
    /// A Label drawn as a tag or an error note. Its colours, padding and size come from the
    /// styles that use it (TagStyle, TagStyleGreen, ValidationEntryErrorStyle).
    /// </summary>
    public class RoundedLabel : Label
    {
    }
}
