namespace Moonlit.Utility
{
    public static class StringUtility
    {
        public static bool EqualsIgnoreCase(string a, string b, bool emptyIsNull)
        {
            if (emptyIsNull && string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b))
            {
                return true;
            }
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
