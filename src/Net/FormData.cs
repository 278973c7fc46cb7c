/*
 * Carries one form field as a name, a value and a DataType marker; ToString joins them as
 * "name=value" with no encoding, so "q=a b" stays unchanged.
 */
using System;

namespace calvaVan.Net
{
    [Serializable]
    public class FormData
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public DataType Type { get; set; }

        /// <param name="type">0:スカラー, 1:配列</param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public FormData(string key, string value, DataType type = DataType.ScoLar)
        {
            // Type falls back to DataType.ScoLar when the caller omits it, and the key becomes
            // Name.
            Type = type;
            Name = key;
            Value = value;
        }

        public FormData()
        {
        }

        public override string ToString()
        {
            return $"{Name}={Value}";
        }
    }
}
