/*
 * Header values taken from the title, owner and type lines of a relkey file.
 */
namespace AddOptConverterLib
{
    public class RelkeyInfo
    {
        public string Title { get; set; }

        public string Owner { get; set; }

        public string Type { get; set; }
    }
}
