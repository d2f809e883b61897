using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace GameUpdateService.Utils
{
    /// <summary>
    /// Dynamic Dictionary.
    /// <remarks>key = string, value = dynamic input is available</remarks>
    /// </summary>
    public class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, object> _dictionary;

        public DynamicDictionary()
        {
            _dictionary = new Dictionary<string, object>();
        }

        /// <summary>
        /// Number of word pair
        /// </summary>
        public int Count
        {
            get { return _dictionary.Count; }
        }

        /// <summary>
        /// Gets open member.
        /// </summary>
        /// <param name="binder">The binder.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // A missing member throws KeyNotFoundException instead of returning false, so callers
            // never see the default binder failure.
            GetValue(binder.Name, out result);
            return true;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="result">The result.</param>
        private void GetValue(string key, out object result)
        {
            object value;
            if (_dictionary.TryGetValue(key, out value))
                result = value;
            else
                throw new KeyNotFoundException("키를 찾을 수 없습니다.");
        }

        /// <summary>
        /// Sets the open member.
        /// </summary>
        /// <param name="binder">The binder.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Assigning a member always succeeds and overwrites any existing value.
            AddOrUpdate(binder.Name, value);
            return true;
        }

        /// <summary>
        /// Adds the or update.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private void AddOrUpdate(string key, object value)
        {
            // The same key set twice keeps only the last value, so Add never sees a duplicate.
            if (_dictionary.ContainsKey(key))
                _dictionary[key] = value;
            else
                _dictionary.Add(key, value);
        }

        /// <summary>
        /// Dynamic Dictionary. index에 key값을 넣으면 대응하는 value값을 반환합니다.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public dynamic this[string key]
        {
            get
            {
                object value;
                // The indexer shares GetValue with member access, so an unknown key throws here
                // too.
                GetValue(key, out value);
                return value;
            }
            set { AddOrUpdate(key, value); }
        }

        /// <summary>
        /// Dynamic을 IDictionary 로 변환합니다.
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, string> AsDictionary()
        {
            // Values are flattened to their ToString text; a null value stays null.
            return _dictionary.ToDictionary(x => x.Key, x => x.Value?.ToString());
        }

        /// <summary>
        /// Clear all contents.
        /// </summary>
        public void Clear()
        {
            _dictionary.Clear();
        }
    }
}
