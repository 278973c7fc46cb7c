/*
 * Reads and writes plain key=value settings files in UTF-8, matching keys to an object's public
 * instance properties that have a description from Reflect.GetPropDescription. Load pulls key and
 * value pairs out with a regex, keeps the first value for each key, and sets matching bool, int,
 * double or string properties through SetValue. Save writes each described property as a bracketed
 * description line followed by name=value. The bracketed lines do not fit the key pattern, so Load
 * skips them. GetLogPath puts file names under SystemPath.Current.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

using calvaVan.Common.Data;
using calvaVan.Global;

namespace calvaVan.Common
{
    public class Settings
    {
        private static readonly CharCode _charCode = CharCode.UTF8;

        /// <summary>
        /// A key starts at the beginning of a line with no leading space and contains no ;, #, /,
        /// whitespace or brackets, and a value runs until ;, #, ?, a bracket, CR or LF; so "Width =
        /// 640 ; px" gives key "Width" and value "640 ".
        /// </summary>
        private static readonly Regex _regex = new Regex(@"^(?<KEY>[^;#\/\s\[\]]+?)\s*\=\s*(?<VALUE>[^;#\r?\n\[\]]*)",
            RegexOptions.Multiline | RegexOptions.CultureInvariant);
        /// <summary>
        /// Only these four property types are set; properties of any other type are logged as NG
        /// and left unchanged.
        /// </summary>
        private static readonly List<Type> _types = new List<Type>() { typeof(bool), typeof(int), typeof(string), typeof(double) };

        public Settings()
        {
        }

        public static bool Load<T>(string log, T obj)
        {
            string s = Log.Read(log, _charCode);
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            MatchCollection matches = _regex.Matches(s);
            if (matches.Count == 0)
            {
                return false;
            }

            var dictionary = new Dictionary<string, string>();
            foreach (Match m in matches)
            {
                string key = m.Result("${KEY}");
                // When a key appears more than once, the first occurrence wins.
                if (!string.IsNullOrEmpty(key) && !dictionary.ContainsKey(key))
                {
                    dictionary[key] = m.Result("${VALUE}");
                }
            }

            int found = 0;
            if (dictionary.Count > 0)
            {
                //Melvomex3で定義されているプロパティ名のフラグチェック.
                IEnumerable<PropertyInfo> propertyInfo = Reflect.GetProperties(obj, BindingFlags.Instance | BindingFlags.Public);
                foreach (var pi in propertyInfo)
                {
                    if (dictionary.ContainsKey(pi.Name))
                    {
                        var description = Reflect.GetPropDescription(pi);

                        // Properties without a description are never set, even when their key is
                        // present.
                        if (!string.IsNullOrEmpty(description))
                        {
                            SetValue(pi, obj, dictionary[pi.Name]);
                            found++;
                        }
                    }
                }
            }
            // True only when every distinct key in the file matched a described property: keys A
            // and B against an object describing only A give 1 versus 2, which is false. A value
            // that failed to parse still counts as found.
            return (dictionary.Count == found);
        }

        /// <summary>
        /// PropertyInfoの型ごとに値をセットする.
        /// Mappable外のクラスにパースした場合、デフォルトの値が参照されることになる.
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        private static void SetValue<T>(PropertyInfo pi, T obj, string value)
        {
            if (!_types.Contains(pi.PropertyType))
            {
                Console.WriteLine(">> NG) " + pi.Name + " => " + value + $" [{pi.PropertyType.Name}]");
                return;
            }

            // A value that fails to parse falls through every branch and leaves the property
            // unchanged, but the OK line below is still printed, showing the old value.
            if (pi.PropertyType == typeof(bool) && bool.TryParse(value, out bool b))
            {
                pi.SetValue(obj, b);
            }
            else if (pi.PropertyType == typeof(int) && int.TryParse(value, out int i))
            {
                pi.SetValue(obj, i);
            }
            else if (pi.PropertyType == typeof(double) && double.TryParse(value, out double d))
            {
                pi.SetValue(obj, d);
            }
            else if (pi.PropertyType == typeof(string))
            {
                pi.SetValue(obj, value);
            }
            Console.WriteLine($">> OK) {pi.Name} => {pi.GetValue(obj)} [{pi.PropertyType.Name}]");
        }

        public static bool Save<T>(string log) where T : new()
        {
            // Writes the property values of a new T, so the file holds that type's defaults.
            return Save(log, new T());
        }

        public static bool Save<T>(string log, T obj) where T : new()
        {
            IEnumerable<string> props = Reflect.GetProperties(obj, BindingFlags.Instance | BindingFlags.Public).Select(p =>
            {
                object value = p.GetValue(obj);
                string description = Reflect.GetPropDescription(p);
                // Undescribed properties become null items, which are then passed to
                // UString.Combine.
                return string.IsNullOrEmpty(description) ? null :
                    $"[{description}]{Const.CRLF}{p.Name}={value}";
            });
            // A final CRLF closes the last entry.
            string sampleContents = UString.Combine(props, Const.CRLF) + Const.CRLF;

            return Log.Write(log, sampleContents, _charCode);
        }

        public static string GetLogPath(string name)
        {
            // For example, Melvomex3Debug uses this to place Exception.txt.
            return Path.Combine(SystemPath.Current, name);
        }
    }
}
