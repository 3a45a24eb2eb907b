// Stand-in for the maker's validation message container (VALRELIO.Studio.Common.Validation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Validation;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.Common.Validation
{
    /// <summary>
    /// 校验消息的级别
    /// </summary>
    public enum MessageLevel
    {
        Error,
        Warning,
        Info
    }

    /// <summary>
    /// 一条校验消息
    /// </summary>
    public class ValidationMessage
    {
        public IMetadataDesigntimeEngine Engine { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public MessageLevel Level { get; set; }
        public string MetadataPath { get; set; }
        public string MetadataType { get; set; }
        public ValidationResult ValidationResult { get; set; }
    }

    /// <summary>
    /// 校验消息容器
    /// </summary>
    public class MessageContainer : IEnumerable<ValidationMessage>
    {
        private readonly List<ValidationMessage> _messages = new List<ValidationMessage>();
        private int _changeLevel;

        public int Count
        {
            get { return _messages.Count; }
        }

        public int ErrorCount
        {
            get { return _messages.Count(m => m.Level == MessageLevel.Error); }
        }

        public void Add(ValidationMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            _messages.Add(message);
        }

        public void Clear()
        {
            _messages.Clear();
        }

        /// <summary>
        /// 清除指定元数据对象的消息（全名不区分大小写）
        /// </summary>
        public void Clear(string fullName)
        {
            _messages.RemoveAll(m => string.Equals(m.FullName, fullName, StringComparison.OrdinalIgnoreCase));
        }

        public void BeginChangeContainer()
        {
            _changeLevel++;
        }

        public void EndChangeContainer()
        {
            if (_changeLevel > 0)
            {
                _changeLevel--;
            }
        }

        public IEnumerator<ValidationMessage> GetEnumerator()
        {
            return _messages.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
