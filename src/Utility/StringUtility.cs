/*
 * Compares two strings ordinally ignoring case, and with emptyIsNull also treats null and "" as
 * equal, so ("", null, true) is true.
 */
namespace Moonlit.Utility
{
    public static class StringUtility
    {
        public static bool EqualsIgnoreCase(string a, string b, bool emptyIsNull)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase) || emptyIsNull && string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b);
        }
    }
}
