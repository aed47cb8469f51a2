/*
 * Exposes the five wizard button images by name, each one loaded from the assembly's resources.
 */
namespace Calranex.Unity.Connection.UserDataDump.My.Resources
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// The button images of the wizard pages, read from My/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Every property access calls GetObject again with its name. An unknown name returns null,
        /// and the cast keeps it null.
        /// </summary>
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("Calranex.Unity.Connection.UserDataDump.My.Resources", typeof(Resources).Assembly);

        internal static Bitmap binoculares_24 => (Bitmap)ResourceManager.GetObject("binoculares_24");
        internal static Bitmap more_24 => (Bitmap)ResourceManager.GetObject("more_24");
        internal static Bitmap go_24 => (Bitmap)ResourceManager.GetObject("go_24");
        internal static Bitmap gear_24 => (Bitmap)ResourceManager.GetObject("gear_24");
        internal static Bitmap x_24 => (Bitmap)ResourceManager.GetObject("x_24");
    }
}
