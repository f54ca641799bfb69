using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace GALREVAN.Framework.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Lower case, accents and Vietnamese letters folded to plain ones, every run of other
        /// characters turned into one '-'.
        /// </summary>
        public static string ConvertToUrl(this string input)
        {
            var plain = new StringBuilder();
            foreach (var c in input.ToLowerInvariant().Replace('đ', 'd').Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    plain.Append(c);
                }
            }
            return Regex.Replace(plain.ToString(), "[^a-z0-9]+", "-").Trim('-');
        }

        public static bool IsGuid(this string input)
        {
            return Guid.TryParse(input, out _);
        }
    }
}
