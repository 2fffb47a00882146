using System.Drawing;

namespace QuadaRo.AppList.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The blank 16x16 icon shown for an item that has no icon of its own.
        /// </summary>
        internal static readonly Icon Default =
            new Icon(typeof(Resources).Assembly.GetManifestResourceStream("QuadaRo.AppList.Properties.Default.ico"));
    }
}
