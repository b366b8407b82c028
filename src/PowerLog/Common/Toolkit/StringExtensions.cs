using System.Collections.Generic;

namespace Common.Toolkit
{
    public static class StringExtensions
    {
        /// <summary>
        /// The string cut into pieces of the given length; the last piece may be shorter.
        /// </summary>
        public static IEnumerable<string> SplitStringByLength(this string text, int length)
        {
            for (int i = 0; i < text.Length; i += length)
            {
                yield return text.Substring(i, System.Math.Min(length, text.Length - i));
            }
        }
    }
}
