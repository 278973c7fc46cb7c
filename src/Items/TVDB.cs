/*
 * Maps recording file paths to program names and genre tags, and cleans up program file names.
 * Reload reads the tag CSV at _tVDBPath into the shared static _csvDB, whose rows hold a tag in
 * Cell1 and a program name in Cell2; the CSV lookups and GetGenreList find nothing until it has
 * run. TryGetTag chains GetProgramName, a CSV lookup, a "#" folder in the path and DefaultGenre.
 * ProgramNameReplace rewrites a file name with the replacement CSV at _replacePath, read again on
 * each use, and with the fixed regex rules in _replace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using calvaVan.Collections;
using calvaVan.Common;
using calvaVan.Common.Data;
using calvaVan.Global;

namespace calvaVan.Items
{
    public class TVDB
    {

        #region private field.

        private static List<CsvItem> _csvDB = new List<CsvItem>();
        private static string _tVDBPath = SystemPath.TVDB;
        private static string _replacePath = SystemPath.Replace;
        private static readonly List<string> _csvHeaderTVDB = new List<string>() { "タグ", "番組名" };
        private static readonly string _csvHeadTVDB = string.Join(",", _csvHeaderTVDB);
        private static readonly RegexOptions _regexOptions = RegexOptions.IgnoreCase;
        /// <summary>
        /// Matches a name holding a digit, optionally after 第 or ＃ and before 回, 弾 or 段, but not a
        /// name holding "(" with eight digits starting with 1 or 2, optionally "-" and four or more
        /// digits, then ")".
        /// </summary>
        private static readonly Regex _testSeries = new Regex(@"^(?!.*\([12]\d{3}\d{4}(\-\d{4,})?\)).*?[第＃]?(?<SERIES>\d{1,}[回弾段]?|^\d+).*$", _regexOptions);
        /// <summary>
        /// Removes repeated leading numbers of two or three digits followed by separators, as in
        /// "01 - ", or three final digits together with the non-digit before them.
        /// </summary>
        private static readonly Regex _getProgramName0 = new Regex(@"^(\d{2,3}[ _\-\.]+)+|[^\d]\d{3}$", _regexOptions);
        /// <summary>
        /// Takes the text inside 【】 or else the first run of non-space characters, but fails when
        /// the text starts with "THE".
        /// </summary>
        private static readonly Regex _getProgramName1 = new Regex(@"^(?!THE\x20?)(【\x20?(?<PROGRAMNAME>\S+?)\x20?】|(?<PROGRAMNAME>\S+))", _regexOptions);
        private static readonly Regex _hashTag = new Regex(@"^#(\S*)", _regexOptions);
        /// <summary>
        /// Splits a file name into an optional bracketed stamp at the front, an optional one at the
        /// rear, and an extension: "." plus two or three non-space characters at the end.
        /// </summary>
        private static readonly Regex _programNameReplace0 = new Regex(@"^(?<DATEFRONT>\(\d{8}\-\d{4,6}?\)\x20?)?.*?(?<DATEREAR>\x20?\(\d{8}\-\d{4,6}?\))?(?<EXTENTION>\.\S{2,3})$", _regexOptions);
        private static readonly Regex _programNameReplace1 = new Regex(@"[“”]|^アニメ[　\x20]?|＜.*＞|\[.\]|・選", _regexOptions);
        private static readonly Regex _programNameReplace2 = new Regex(@"^【.*】(.)|^(?!.*バラエティ)\S{2,}?([【「『▼◆★▽◇☆].)|^\S*?\!((?!\!)\S)|.*(\d時間スペシャル)", _regexOptions);
        private static readonly Regex _regexStartWithThe = new Regex(@"^the\x20", _regexOptions);
        private static readonly Regex _replaceFixed0 = new Regex(@"＃[0-9]", _regexOptions);
        private static readonly Regex _replaceFixed1 = new Regex(@"\(\x20(.{1,2})\)", _regexOptions);
        private static readonly Regex _replaceFixed2 = new Regex(@"\((\d{1,2})\)(_HD)?", _regexOptions);
        private static readonly Regex _replaceFixed3 = new Regex(@"([」』】])(\()", _regexOptions);
        private static readonly Regex _replaceFixed4 = new Regex(@"\x20+(\.\S{2,})$", _regexOptions);
        private static readonly Regex _replaceFixed5 = new Regex(@"\x20{2,}", _regexOptions);
        /// <summary>
        /// Rules run in turn by ReplaceFixed: a space before "＃digit", "( x)" to "(x)", "(12)" or
        /// "(12)_HD" to " ＃12 ", a space between a closing 」』】 and "(", and no spaces before a
        /// final extension.
        /// </summary>
        private static readonly Dictionary<Regex, string> _replace = new Dictionary<Regex, string>() { { _replaceFixed0, " $0" }, { _replaceFixed1, "($1)" }, { _replaceFixed2, " ＃$1 " }, { _replaceFixed3, "$1 $2" }, { _replaceFixed4, "$1" } };
        /// <summary>
        /// Compared with Path.GetExtension output case-sensitively, so ".MP3" does not count as
        /// audio here.
        /// </summary>
        private static readonly string[] _audioFiles = ".mp3,.aac,.flac,.wav".Split(',');
        private static readonly List<string> _seriesList = new List<string>();

        private static readonly Regex _rgxSubProgramName = new Regex(@"^[★▼『』【】「」！～\s]?(?<SUB>\S{2,})[★▼『』【】「」！～\s]?", _regexOptions);

        private static readonly Regex _rgxSubProgramSplit = new Regex(@"　| ", _regexOptions);

        public static string DefaultGenre
        {
            get
            {
                return "未分類";
            }
        }

        #endregion

        public static void SetPath_TVDB(string csvPath)
        {
            _tVDBPath = csvPath;
        }

        public static void SetPath_Replace(string csvPath)
        {
            _replacePath = csvPath;
        }

        #region public method.

        /// <summary>
        /// TryGetTag ends with DefaultGenre, so the result is the found tag or DefaultGenre, with
        /// "#" in front.
        /// </summary>
        public static string TryGetHashTag(string path)
        {
            string tag = TryGetTag(path);
            return tag is null ? null : "#" + tag;
        }


        /// <summary>
        /// Example: for "#drama\Show\ep.mp4" with no CSV row for the program name "ep", the
        /// "#drama" folder gives "drama".
        /// </summary>
        public static string TryGetTag(string path)
        {
            string programName = TVDB.GetProgramName(path);
            string ret = TVDB.GetHashTagFromCSV(programName);

            if (ret is null)
            {
                ret = TVDB.GetHashTagFromPath(path);
            }

            if (ret is null)
            {
                ret = DefaultGenre;
            }

            return ret;
        }

        /// <summary>
        /// Rows are searched in file order and the first match gives the tag. With useRegex a row
        /// matches when its program name occurs anywhere in prgName, so "News" matches "Evening
        /// News"; otherwise the names must be equal.
        /// </summary>
        public static string GetHashTagFromCSV(string prgName, bool useRegex = false)
        {
            if (_csvDB.Count == 0 || prgName is null || prgName.Length == 0)
            {
                return null;
            }
            try
            {
                string retString;
                if (useRegex)
                {
#pragma warning disable S3267 // Loops should be simplified with "LINQ" expressions
                    retString = _csvDB.Where(l => prgName.Contains(l.Cell2)).Select(l => l.Cell1).FirstOrDefault();
#pragma warning restore S3267 // Loops should be simplified with "LINQ" expressions
                }
                else
                {
#pragma warning disable S3267 // Loops should be simplified with "LINQ" expressions
                    retString = _csvDB.Where(l => l.Cell2 == prgName).Select(l => l.Cell1).FirstOrDefault();
#pragma warning restore S3267 // Loops should be simplified with "LINQ" expressions
                }

                return retString;

            }
            catch (Exception e)
            {
                MessageBox.Show($"GetHashTagFromCSV => {e}");
                return DefaultGenre;
            }

        }

        public static string GetHashTagFromPath(string path)
        {
            if (path is null)
            {
                return null;
            }

            // Removes the SystemPath.Current prefix wherever it occurs, splits the rest on "\" and
            // returns the first segment that starts with "#" and has text after it, without the
            // "#"; no such segment gives null.
            return path.Replace(SystemPath.Current + "\\", string.Empty).Split('\\')
                .Select(s =>
                {
                    Match m = _hashTag.Match(s);
                    return m.Success ? m.Groups[1].Value : string.Empty;
                }).Where(s => s.Length > 0).FirstOrDefault();
        }

        /// <summary>
        /// skip is passed to CSV.Read; callers here pass 1, matching the one header line that
        /// AddProgramByLinq writes. With addSharp, "#" is prepended to Cell1 of each item CSV.Read
        /// returned.
        /// </summary>
        private static List<CsvItem> GetCsvDB(string csv, int skip = 1, bool addSharp = false)
        {
            List<CsvItem> list = new List<CsvItem>();
            List<CsvItem> clist = CSV.Read(csv, skip);

            if (clist.Count == 0)
            {
                return list;
            }

            list.AddRange(clist.Select(c =>
            {
                if (addSharp)
                {
                    c.Cell1 = "#" + c.Cell1;
                }
                return c;
            }));

            return list;
        }

        /// <summary>
        /// The caller's list gains "すべて" and then the genres of the set TVDB file, distinct and
        /// in natural order ("#" before each when addSharp); "すべて" is added even when reading fails.
        /// </summary>
        public static List<string> GetGenreListByLinq(List<string> list, bool addSharp = false)
        {
            if (list == null)
            {
                list = new List<string>();
            }

            // A missing file returns the list unchanged, without "すべて".
            if (!File.Exists(_tVDBPath))
            {
                return list;
            }

            List<string> rlist = new List<string>() { "すべて" };
            try
            {
                List<CsvItem> genre = GetCsvDB(_tVDBPath, 1, addSharp);
                rlist.AddRange(genre.Select(c => c.Cell1).Distinct().OrderByNatural(c => c));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                list.AddRange(rlist);
            }

            return list;
        }

        public static string ProgramNameReplace(string filename, bool needExtention = false, DatePosition datePosition = DatePosition.Keep)
        {
            string retStr = string.Empty, dateString = string.Empty, extention = string.Empty;

            string tempString = Path.GetFileName(filename);
            DatePosition gDatePosition = DatePosition.Keep;

            // START
            Match m = _programNameReplace0.Match(tempString);

            // Collects the named groups that captured text; a failed match gives none, and a name
            // without a stamp gives only EXTENTION.
            Dictionary<string, string> groups = m.Groups.Cast<Group>().Skip(1).Where(g => !string.IsNullOrEmpty(g.Value)).ToDictionary(g => g.Name, g => g.Value);
            // With fewer than two there is no stamp to move, so only the CSV and fixed rules run
            // and the extension stays in the text.
            if (groups.Count < 2)
            {
                tempString = ReplaceByCSVDB(tempString);
                return ReplaceFixed(tempString);
            }

            if (groups.ContainsKey("EXTENTION"))
            {
                extention = groups["EXTENTION"];
            }

            // 拡張子なしなら判別出来ないので何もしない
            if (string.IsNullOrEmpty(extention))
            {
                return filename;
            }

            // A rear stamp wins when both are present; the front one then stays in the text.
            if (groups.ContainsKey("DATEREAR"))
            {
                gDatePosition = DatePosition.Rear;
                dateString = groups["DATEREAR"];
            }
            else if (groups.ContainsKey("DATEFRONT"))
            {
                gDatePosition = DatePosition.Front;
                dateString = groups["DATEFRONT"];
            }
            // Replace removes every occurrence of the stamp and extension text, not only the ends.
            tempString = tempString
                .Replace(dateString, string.Empty)
                .Replace(extention, string.Empty)
                .Replace("\"", string.Empty)
                .Replace("　", " ");

            // FianllyNotReplace
            tempString = _programNameReplace1.Replace(tempString, string.Empty);
            // Matches are taken before the CSV replacements, so they hold text from before those
            // rewrites.
            MatchCollection programNameDeleteMatches = _programNameReplace2.Matches(tempString);
            tempString = ReplaceByCSVDB(tempString);

            // DELETE START
            if (programNameDeleteMatches.Count > 0)
            {
                // Puts a space before each captured text; LastOrDefault runs the lazy query, and
                // since each step reassigns tempString, the last value carries every insertion.
                tempString = programNameDeleteMatches
                    .Cast<Match>()
                    .SelectMany(mt => mt.Groups.Cast<Group>().Skip(1)
                    .SelectMany(g => g.Captures.Cast<Capture>().Where(c => !string.IsNullOrEmpty(c.Value))
                    .Select(c => tempString = tempString.Replace(c.Value, " " + c.Value)))).LastOrDefault();
            }
            // DELETE END

            tempString = ReplaceFixed(tempString);

            // Front and Rear trim the stamp and join with one space; Keep puts it back untrimmed
            // on its own side, so its captured space separates it. Example: "(12345678-1234)
            // Show.mp4" with Rear and no applying replacement rows gives "Show (12345678-1234)".
            switch (datePosition)
            {
                case DatePosition.Front:
                    retStr = dateString.Trim() + " " + tempString;
                    break;
                case DatePosition.Rear:
                    retStr = tempString + " " + dateString.Trim();
                    break;
                default:
                    if (gDatePosition == DatePosition.Rear)
                    {
                        retStr = tempString + dateString;
                    }
                    else
                    {
                        retStr = dateString + tempString;
                    }
                    break;
            }

            if (needExtention)
            {
                retStr += extention;
            }

            return retStr;
        }

        /// <summary>
        /// Runs each rule in _replace on the previous rule's output, with LastOrDefault forcing the
        /// lazy Select, then trims and collapses runs of spaces; "Show(3)_HD" becomes "Show ＃3 "
        /// and then "Show ＃3". Throws when _replacePath is null, though the path is not read here.
        /// </summary>
        private static string ReplaceFixed(string tempString)
        {
            if (_replacePath is null)
            {
                throw new NullReferenceException("_replacePath がnullです.");
            }

            if (string.IsNullOrEmpty(tempString))
            {
                return tempString;
            }

            // REPLACEMENT
            tempString = _replace.Select(l => tempString = l.Key.Replace(tempString, l.Value)).LastOrDefault();
            tempString = tempString.Trim();
            tempString = _replaceFixed5.Replace(tempString, " ");
            return tempString;
        }

        private static string ReplaceByCSVDB(string tempString)
        {
            // The replacement CSV is read on every call; rows apply in file order, so a later row
            // works on the output of earlier ones.
            List<CsvItem> rpList = GetCsvDB(_replacePath, 1);

            if (rpList.Count > 0)
            {
                rpList.ForEach(l =>
                {
                    tempString = tempString.Replace(l.Cell1, l.Cell2);
                });
            }

            return tempString;
        }

        public static bool HasSeries(string path)
        {
            string extention = Path.GetExtension(path);
            string tempString = Path.GetFileName(path);

            if(!string.IsNullOrEmpty(extention))
                tempString = tempString.Replace(extention, string.Empty);

            // Audio files always count as series; other names are tested with _testSeries, and the
            // non-short-circuit | runs the regex either way.
            return _audioFiles.Contains(extention) | _testSeries.IsMatch(tempString);
        }

        public static string GetProgramName(string path, int threshold = 50)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            FileInfo fi = new FileInfo(path);

            path = path.Replace("　", " ");

            if (HasSeries(path))
            {
                // A file in a folder named after its own extension, such as "mp4", or in "enc"
                // takes its name from the parent folder instead.
                if (fi.Directory.Name == fi.Extension.Replace(".", string.Empty) || "enc".Split(',').Contains(fi.Directory.Name))
                {
                    return fi.Directory.Parent.Name;
                }
                // Folder names longer than threshold, 50 by default, are cut to their first
                // space-separated word.
                return fi.Directory.Name.Length <= threshold ? fi.Directory.Name : fi.Directory.Name.Split(' ').FirstOrDefault();
            }

            string tmpFileName = fi.Name;

            if (!string.IsNullOrEmpty(fi.Extension))
                tmpFileName = tmpFileName.Replace(fi.Extension, string.Empty);

            string ret = _getProgramName0.Replace(tmpFileName, string.Empty);

            // Date を取得出来たら消しとく.(youtube-dl対策 version5以下)
            DateInfo capture = DateInfo.Capture(ret);
            if (capture.Success)
            {
                ret = ret.Replace(capture.Value.Trim(), string.Empty).Trim();
            }

            if (_regexStartWithThe.IsMatch(ret))
            {
                // Keeps "The" and the next word, so "The Show Final Cut" gives "The Show".
                return string.Join(" ", (from s in ret.Split(' ') where s != string.Empty select s).Take(2));
            }

            Match m = _getProgramName1.Match(ret);
            // Without a match, as for text starting with "THE" or empty text, the cleaned name is
            // returned whole.
            return m.Success ? m.Result("${PROGRAMNAME}") : ret;

        }

        /// <summary>
        /// Returns the second space-separated word before the first ".", trimmed of one leading
        /// decoration mark. A name without "." gives an empty string, and a name with one
        /// word gives null.
        /// </summary>
        public static string GetSubProgramName(string name)
        {
            int idx = name.IndexOf(".");

            if (idx < 0)
                return string.Empty;

            // Splits on ASCII or full-width spaces: "Show ★Special.mp4" gives "★Special", and the
            // match below gives "Special".
            string input = _rgxSubProgramSplit.Split(name.Substring(0, idx)).Skip(1).FirstOrDefault();

            if (string.IsNullOrEmpty(input))
                return input;

            // SUB needs at least two non-space characters, so a second word of one character gives
            // an empty string.
            return _rgxSubProgramName.Match(input).Groups["SUB"].Value;
        }


        public static List<string> GetGenreList(bool needle = true)
        {
            List<string> list = new List<string>();

            if (_csvDB.Count == 0)
            {
                return list;
            }

            try
            {
                // Distinct tags of the loaded rows in natural order; empty before Reload, and null
                // when an exception occurs.
                list = _csvDB.Select(c => !needle ? c.Cell1 : c.Cell1).Distinct().OrderByNatural(c => c).ToList();

            }
            catch (Exception e)
            {
                MessageBox.Show($"GetGenreList => {e}");
                return null;
            }

            return list;
        }

        
        

        #endregion



        #region TVDB.csv控制系.

        public static List<CsvItem> Reload()
        {
            // A missing file returns a new empty list and leaves the loaded _csvDB as it was.
            if (!File.Exists(_tVDBPath))
            {
                return new List<CsvItem>();
            }

            _csvDB = new List<CsvItem>();
            _csvDB = GetCsvDB(_tVDBPath);

            return _csvDB;
        }

        public static void AddProgramByLinq(string path, string CSV_TVDB)
        {
            Reload();

            // An empty or missing TVDB file adds nothing, so a program is added only to a file
            // that already has rows.
            if (_csvDB.Count == 0)
            {
                return;
            }

            string prgname = TVDB.GetProgramName(path);
            string tag = TVDB.GetHashTagFromCSV(prgname);

            // ダブり.
            if (tag != null)
            {
                return;
            }

            // Output Other って入れとく.
            _csvDB.Add(new CsvItem(DefaultGenre, prgname));

            // The whole table is rewritten to CSV_TVDB, header first, each row as two quoted
            // cells, joined by Const.CRLF; the rows come from _tVDBPath, which may be another
            // file.
            List<object> list = new List<object>() { _csvHeadTVDB };
            list.AddRange(_csvDB.Select(v =>
            {
                return "\"" + v.Cell1 + "\",\"" + v.Cell2 + "\"";
            }));

            Log.Write(CSV_TVDB, list.Combine(Const.CRLF), CharCode.UTF8);
        }



        #endregion
    }
}
