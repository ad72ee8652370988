using System.Text;

namespace MediaPortal.Plugins.Trailers.Common
{
    public static class Utils
    {
        private const string _keypad = "22233344455566677778889999";

        /// <summary>
        /// Each letter becomes its phone-keypad digit; every other character stays as it is.
        /// </summary>
        public static string NumPadEncode(string text)
        {
            StringBuilder encoded = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                char lower = char.ToLowerInvariant(c);
                encoded.Append(lower >= 'a' && lower <= 'z' ? _keypad[lower - 'a'] : c);
            }
            return encoded.ToString();
        }
    }
}
