using System.Text.RegularExpressions;

namespace PluginCore.Utilities
{
    public class StringUtil
    {
        /// <summary>
        /// Fallback function for string with optional default value.
        /// </summary>
        /// <param name="value">String which should be converted or default value returned on the string is empty or null</param>
        /// <param name="def">Default value</param>
        /// <returns>String representation of <c>value</c> or <c>def</c> otherwise</returns>
        public static string GetOrDefault(string value, string def)
        {
            // The Trim check also sends whitespace-only input to the default, so "  " returns def.
            if (string.IsNullOrEmpty(value) || value.Trim().Length == 0)
            {
                return def;
            }

            return value;
        }

        public static string ToSentenceCase(string str)
        {
            // Each run of one or two capitals, or of digits, gets a leading space, then the first
            // space is trimmed. For example, "MaxItems2" becomes "Max Items 2". Null input throws.
            return Regex.Replace(str, "([A-Z]{1,2}|[0-9]+)", " $1").TrimStart();
        }
    }
}
