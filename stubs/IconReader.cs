// Replacement for the IconReader file handler, which no package registry serves. It asks the
// framework for the icon that the shell associates with a file.
using System.Drawing;

namespace DataStreams.FileHandlers
{
    public static class IconReader
    {
        public enum IconSize
        {
            Large,
            Small
        }

        /// <summary>
        /// The file's associated icon, at 16x16 for Small. The framework gives no link overlay, so
        /// linkOverlay is not applied.
        /// </summary>
        public static Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            Icon icon = Icon.ExtractAssociatedIcon(name);
            return size == IconSize.Small ? new Icon(icon, 16, 16) : icon;
        }
    }
}
