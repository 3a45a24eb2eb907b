// Stand-in for the maker's metadata name validator (VALRELIO.Studio.Common.Utils).
using System;

namespace VALRELIO.Studio.Common.Utils
{
    /// <summary>
    /// 元数据名称的校验：以字母或下划线开头，只含字母、数字、下划线，且不超过给定长度
    /// </summary>
    public static class MetaNameValidatorUtils
    {
        /// <param name="name">要校验的名称</param>
        /// <param name="message">不合法时的说明</param>
        /// <param name="maxLength">最大长度；不大于 0 时不限</param>
        public static bool ValidateMetadataName(string name, out string message, int maxLength)
        {
            message = null;
            if (string.IsNullOrEmpty(name))
            {
                message = "名称不能为空.";
                return false;
            }
            if (maxLength > 0 && name.Length > maxLength)
            {
                message = string.Format("名称长度不能超过{0}个字符.", maxLength);
                return false;
            }
            if (!(IsLetter(name[0]) || name[0] == '_'))
            {
                message = "名称必须以字母或下划线开头.";
                return false;
            }
            foreach (char c in name)
            {
                if (!(IsLetter(c) || char.IsDigit(c) || c == '_'))
                {
                    message = string.Format("名称不能包含字符\"{0}\".", c);
                    return false;
                }
            }
            return true;
        }

        private static bool IsLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }
    }
}
