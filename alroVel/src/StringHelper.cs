/*
 * Provides small static string helpers that accept null and map null, empty or whitespace input to
 * a fixed result instead of throwing. There are also a few formatting helpers for image URLs, hex
 * bytes, links and exception text.
 */
using System;
using System.Text.RegularExpressions;

namespace alroVel
{
	public static class StringHelper
	{
		// I think it shoudnt exists in C#. If non empty string passed then non empty return value is required
		public static string EmptyToNull(string s)
		{
			// Both null and "" come back as null; any other string, whitespace included, is
			// returned unchanged.
			return s != null && s.Length > 0 ? s : null;
		}

		// I think it shoudnt exists in C#. If non empty string passed then non empty return value is required
		public static string NullToEmpty(string s)
		{
			return s != null && s.Length > 0 ? s : "";
		}

		public static string TrimOrNull(string s)
		{
			// "   " gives null, while " a " gives "a".
			return !string.IsNullOrWhiteSpace(s) ? s.Trim() : null;
		}

		public static string ToString(object o, string def = null)
		{
			if (o == null)
				return def;
			return o.ToString();
		}

		public static string ToStringInvariant(object o, string def = null)
		{
			if (o == null)
				return def;
			// Formats with the invariant culture, so 1.5 becomes "1.5" whatever the current
			// culture's decimal separator is.
			return Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string ToUpper(string s)
		{
		   return !string.IsNullOrEmpty(s) ? s.ToUpper() : s;
		}

        /// <summary>
        /// Counts occurances of char + 1.
        /// </summary>
        /// <param name="s">String to count occurances in.</param>
        /// <param name="needle">Needle to be counted as delimiter.</param>
        /// <returns>Number of substrings - 1.</returns>
        public static int CharCount(string s, char needle)
        {
            if (string.IsNullOrEmpty(s))
                return 0;

            int ret = 0;
            foreach (char c in s)
                if (c == needle)
                    ++ret;

            // "a,b,c" with ',' gives 2 + 1 = 3, "abc" gives 1, and null or "" gives 0.
            return ret + 1;
        }

        public static string SubstringMax(string s, int length)
        {
            // Strings already within the limit, and null, are returned as they are; "abcdef" with
            // 3 gives "abc".
            if (s == null || s.Length <= length)
                return s;

            return s.Substring(0, length);
        }

        public static string RemoveLeft(string s, string part)
        {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(part))
                return s;

            string ret = s;
            if (!ret.StartsWith(part))
                return ret;

            // Only one leading copy is removed: "abab" minus "ab" gives "ab".
            return ret.Remove(0, part.Length);
        }

        public static string RemoveRight(string s, string part)
        {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(part))
                return s;

            string ret = s;
            if (!ret.EndsWith(part))
                return ret;

            return ret.Remove(ret.Length - part.Length);
        }

        #region ImageUrlRegex
        /// <summary>
        /// Group 1 greedily takes everything up to the last underscore. The non-dot run after it is
        /// replaced, and group 2 keeps the dot and the rest. For example, "img_small.jpg" with
        /// "large" gives "img_large.jpg". A URL without an underscore does not match and is
        /// returned unchanged.
        /// </summary>
        static readonly Regex ImageUrlRegex = new Regex(@"(.*_)[^.]*(\..*)?");
        public static string ChangeImageUrl(string url,string replacement)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            return ImageUrlRegex.Replace(url, @"${1}" + replacement + @"${2}");
        }
        #endregion

        public static string Hex2String(byte b)
        {
            // Byte 10 gives "a", then "A", then "0A"; byte 255 gives "FF".
            return Convert.ToString(b, 16).ToUpper().PadLeft(2, '0');
        }

        public static string HtmlMoreHereLink(string uri)
        {
            return string.Format("<a href=\"{0}\">{1}</a>", uri, Properties.Resources.MoreHere);
        }

        public static string StrictExceptionToString(Exception ex)
        {
            if (ex == null)
                return null;
            // Gives the full type name and the message, for example "System.IO.IOException: text",
            // without the stack trace or any inner exception.
            return ex.GetType() + ": " + ex.Message;
        }
	}
}
