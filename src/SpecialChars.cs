using System.Text;

namespace BRARETEC
{
    /// <summary>
    /// Makes ASCII control characters readable by writing their mnemonics between angle brackets.
    /// </summary>
    public static class SpecialChars
    {
        private static readonly string[] _names =
        {
            "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
            "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
        };

        /// <summary>
        /// Example: "\u0002A1\r" gives "&lt;STX&gt;A1&lt;CR&gt;". Other characters stay as they are.
        /// </summary>
        public static string ToReadable(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c < _names.Length)
                    sb.Append("<" + _names[c] + ">");
                else if (c == '\u007F')
                    sb.Append("<DEL>");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
