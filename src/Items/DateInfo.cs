using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace calvaVan.Items
{
    /// <summary>
    /// ファイル名の日時 "(yyyyMMdd-HHmm[ss])" と youtube-dl の yyyyMMdd
    /// </summary>
    public class DateInfo
    {
        private static readonly Regex _stamp = new Regex(@"\x20?\((?<DATE>\d{8})\-(?<TIME>\d{4}(\d{2})?)\)|(?<!\d)(?<DATE>\d{8})(?!\d)");
        private static readonly string[] _formats = { "yyyyMMddHHmm", "yyyyMMddHHmmss", "yyyyMMdd" };

        public bool Success { get; }

        /// <summary>
        /// 一致した日時の文字列
        /// </summary>
        public string Value { get; }

        private readonly Match _match;

        private DateInfo(Match match)
        {
            _match = match;
            Success = match.Success;
            Value = match.Value;
        }

        public static DateInfo Capture(string name) => new DateInfo(_stamp.Match(name));

        /// <summary>
        /// ファイル名の日時, なければファイルの更新日時
        /// </summary>
        public static DateTime GetRecodeTime(FileInfo fi)
        {
            var match = Capture(fi.Name)._match;
            return match.Success && DateTime.TryParseExact(match.Groups["DATE"].Value + match.Groups["TIME"].Value,
                _formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date : fi.LastWriteTime;
        }
    }
}
