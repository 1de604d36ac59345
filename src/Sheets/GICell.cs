
/*
 * Holds one cell's text together with its horizontal alignment and a bold flag, which defaults to
 * off.
 */
namespace EvroNo.Sheets
{
    public struct GICell
    {
        public string Name;
        public string HAlignment;
        public bool TextBold;
        public GICell(string name, string hAlignment, bool textBold = false)
        {
            Name = name;
            HAlignment = hAlignment;
            TextBold = textBold;
        }
    }
}
