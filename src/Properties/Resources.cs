using System.Drawing;

namespace EvroNo.Properties
{
    /// <summary>
    /// The plug-in's icons. Their images are not in the repository: blank placeholders of the
    /// icon size stand in for them.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap sgLogo => new Bitmap(24, 24);
        internal static Bitmap wpscIcon => new Bitmap(24, 24);
    }
}
