/*
 * Small stateless string helpers: character repetition and counting, joining sequences,
 * case-insensitive search, slash conversion, wave-dash renaming and newline padding. Combine is
 * used by CSV and Log to build file text, and ContainsCount by the rollback batch builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace calvaVan.Common
{
    public static class StringUtility
    {
        /// <summary>
        /// 指定された文字を指定された回数繰り返した文字列を返す
        /// 回数が1より小さい場合は文字を返す
        /// </summary>
        /// <param name="chara">繰り返す文字</param>
        /// <param name="times">繰り返す回数</param>
        /// <returns></returns>
        public static string Repeat(char chara, int times = 2)
        {
            // For example, Repeat('-', 3) gives "---", while Repeat('-', 0) or a negative count
            // gives "-".
            if (times < 1) return chara + "";
            else return new string(chara, times);
        }

        /// <summary>
        /// 文字列の中の指定した文字の数を比較する
        /// </summary>
        /// <param name="str"></param>
        /// <param name="chara"></param>
        /// <returns></returns>
        public static bool ContainsCount(this string str, char chara, int count, Compare compare = Compare.EQU)
        {
            // Any Compare value other than EQU and GTR falls to the less-than test. For example,
            // "a/b/c".ContainsCount('/', 1, Compare.GTR) is true, since it holds two slashes.
            switch (compare)
            {
                case Compare.EQU: return str.Where(c => c == chara).Count() == count;
                case Compare.GTR: return str.Where(c => c == chara).Count() > count;
                default: return str.Where(c => c == chara).Count() < count;
            }
        }

        public static string Combine<T>(IEnumerable<T> strings, string separater = "")
        {
            // An empty sequence returns an empty string. For a null one, the null-conditional
            // Count() compares as not equal to 0, so it passes on to string.Join.
            if (strings?.Count() == 0)
            {
                return string.Empty;
            }

            // Each item is turned to text by string.Join, whatever the element type.
            return string.Join(separater, strings);
        }

        public static string Combine(string format, IEnumerable<object> strings)
        {
            if (strings == null) { throw new NullReferenceException(); }
            StringBuilder result = new StringBuilder();
            // Items fill the format's placeholders by index; for example, the format {0}-{1} with
            // a and b gives a-b.
            result.AppendFormat(format, strings.ToArray());
            return result.ToString();
        }

        /// <summary>
        /// 指定した文字列が含まれているかどうを、大文字小文字の区別を設定可能にして調べる
        /// </summary>
        /// <param name="str"></param>
        /// <param name="compare"></param>
        /// <param name="comparison"></param>
        /// <returns></returns>
        public static bool Contains(this string str, string compare, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            // With the default, "Report.TXT" contains "txt", and an empty compare string always
            // matches. A one-argument call written str.Contains(x) binds to the case-sensitive
            // instance method string.Contains instead of this one, since instance methods win over
            // extensions.
            return str.IndexOf(compare, comparison) != -1;
        }

        /// <summary>
        /// バックスラッシュに変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Backslash(this string value)
        {
            return value.Replace("/", "\\");
        }

        /// <summary>
        /// スラッシュに変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Slash(this string value)
        {
            return value.Replace("\\", "/");
        }

        /// <summary>
        /// ファイル名の「〜」を「～」に置き換えてリネームする
        /// </summary>
        /// <param name="srcts">ファイルパス</param>
        /// <returns></returns>
        public static string EscapeTilda(this string srcts)
        {
            try
            {
                // The wave dash U+301C is replaced with the fullwidth tilde U+FF5E across the
                // whole path, directory names included. Any failure of the move is swallowed, and
                // the original path is returned.
                string file = srcts.Replace("〜", "～");
                System.IO.File.Move(srcts, file);
                srcts = file;
            }
            catch { }
            return srcts;
        }

        /// <summary>
        /// 文字列の前後に改行を加える
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string UnTrim(this string value)
        {
            // Adds one line feed before the value and one after it.
            return $"{"\n"}{value}{"\n"}";
        }

        /// <summary>
        /// Used by ContainsCount, where LSS is reached through the default branch.
        /// </summary>
        public enum Compare
        {
            EQU,
            GTR,
            LSS
        }
    }
}
