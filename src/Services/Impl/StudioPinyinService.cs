/*
 * Exposes PinyinHelper's three conversions of Chinese text through the studio pinyin service
 * interface: Pascal-style, lower-style and short pinyin. Input and result are passed through
 * unchanged.
 */
using VALRELIO.Studio.VSExtension.Designer.IStudio;
using VALRELIO.Studio.Controls.IStudio.Services;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    public class StudioPinyinService : IStudioPinyinService
    {
        public string GetPascalStylePinyin(string chineseChars)
        {
            return PinyinHelper.GetPascalPinyin(chineseChars);
        }

        public string GetLowerStylePinyin(string chineseChars)
        {
            return PinyinHelper.GetPinyin(chineseChars);
        }

        public string GetShortPinyin(string chineseChars)
        {
            return PinyinHelper.GetShortPinyin(chineseChars);
        }
    }
}
