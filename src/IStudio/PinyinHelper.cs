// Stand-in for a full pinyin dictionary: Chinese characters are converted to the initial letter
// of their pinyin only (found from the character's GB2312 code), other characters pass through.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio
{
    /// <summary>
    /// Pinyin of Chinese text, used for codes and names made from Chinese captions.
    /// </summary>
    internal static class PinyinHelper
    {
        private static readonly Regex ChineseCharRegex = new Regex("[\u4e00-\u9fa5]");

        /// <summary>
        /// First GB2312 code of each initial letter, in the order of Letters; the level-1
        /// characters of GB2312 are sorted by pinyin, so a code's letter is the last one whose
        /// start it reaches.
        /// </summary>
        private static readonly int[] LetterStarts =
        {
            45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896,
            50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481
        };

        private const string Letters = "abcdefghjklmnopqrstwxyz";
        private const int LastCode = 55289;

        private static Encoding _gb2312;

        public static bool IsExistChineseChar(string text)
        {
            return !string.IsNullOrEmpty(text) && ChineseCharRegex.IsMatch(text);
        }

        /// <summary>
        /// Lower-case pinyin, e.g. "订单" gives "dd".
        /// </summary>
        public static string GetPinyin(string chineseChars)
        {
            if (string.IsNullOrEmpty(chineseChars))
            {
                return string.Empty;
            }
            StringBuilder result = new StringBuilder();
            foreach (char c in chineseChars)
            {
                result.Append(ConvertChar(c));
            }
            return result.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Pinyin with each character's syllable starting upper-case, e.g. "订单" gives "DD".
        /// </summary>
        public static string GetPascalPinyin(string chineseChars)
        {
            if (string.IsNullOrEmpty(chineseChars))
            {
                return string.Empty;
            }
            StringBuilder result = new StringBuilder();
            foreach (char c in chineseChars)
            {
                string pinyin = ConvertChar(c);
                if (pinyin.Length > 0 && IsExistChineseChar(c.ToString()))
                {
                    pinyin = char.ToUpperInvariant(pinyin[0]) + pinyin.Substring(1);
                }
                result.Append(pinyin);
            }
            return result.ToString();
        }

        /// <summary>
        /// The initial letters only, upper-case, e.g. "订单" gives "DD".
        /// </summary>
        public static string GetShortPinyin(string chineseChars)
        {
            if (string.IsNullOrEmpty(chineseChars))
            {
                return string.Empty;
            }
            return new string(chineseChars.Select(c => ConvertChar(c)).Where(s => s.Length > 0).Select(s => s[0]).ToArray()).ToUpperInvariant();
        }

        private static string ConvertChar(char c)
        {
            if (!IsExistChineseChar(c.ToString()))
            {
                return c.ToString();
            }
            Encoding gb2312 = GetGb2312();
            if (gb2312 == null)
            {
                return c.ToString();
            }
            byte[] bytes = gb2312.GetBytes(c.ToString());
            if (bytes.Length < 2)
            {
                return c.ToString();
            }
            int code = bytes[0] * 256 + bytes[1];
            if (code < LetterStarts[0] || code > LastCode)
            {
                return c.ToString();
            }
            for (int i = LetterStarts.Length - 1; i >= 0; i--)
            {
                if (code >= LetterStarts[i])
                {
                    return Letters[i].ToString();
                }
            }
            return c.ToString();
        }

        private static Encoding GetGb2312()
        {
            if (_gb2312 == null)
            {
                try
                {
                    _gb2312 = Encoding.GetEncoding(936);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return _gb2312;
        }
    }
}
