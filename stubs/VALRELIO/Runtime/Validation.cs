// Stand-in for the maker's runtime validation results (VALRELIO.Runtime.Validation).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Runtime.Validation
{
    /// <summary>
    /// 校验结果的类型
    /// </summary>
    public enum ValidationResultType
    {
        Error,
        Warning,
        Information
    }

    /// <summary>
    /// 校验结果指向的对象路径
    /// </summary>
    public class ValidationUri
    {
        public ValidationUri(string key)
        {
            Key = key;
        }

        public string Key { get; set; }
    }

    /// <summary>
    /// 一条校验结果
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult(string message, ValidationResultType type, string key)
        {
            Message = message;
            Type = type;
            ValidationUri = new ValidationUri(key);
        }

        public string Message { get; set; }

        public ValidationResultType Type { get; set; }

        public ValidationUri ValidationUri { get; set; }
    }

    /// <summary>
    /// 一组校验结果；没有错误即为有效
    /// </summary>
    public class ValidationResults : IEnumerable<ValidationResult>
    {
        private readonly List<ValidationResult> _results = new List<ValidationResult>();

        public bool IsValid
        {
            get { return !_results.Any(r => r.Type == ValidationResultType.Error); }
        }

        public void AddResult(ValidationResult result)
        {
            _results.Add(result);
        }

        public IEnumerator<ValidationResult> GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
