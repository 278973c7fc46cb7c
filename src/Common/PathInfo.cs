/*
 * Splits a path into full name, directory, file name, root, and a bare name and extension, and
 * supplies static string helpers for absolute-path checks, shortened display paths, an identifier
 * based on the current folder, guessing file or directory, and swapping a leading directory. An
 * extension counts only when the name ends in a dot followed by two to six letters or digits, and
 * IsFile and IsDirectory use that same pattern. IsDirectoryByAttr checks the file system instead.
 * Instances are marked Serializable, and their properties can be set only by the constructor.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using calvaVan.Global;

namespace calvaVan.Common
{
    [Serializable]
    public class PathInfo
    {

        /// <summary>
        /// Every property starts empty and stays empty for a null or empty path.
        /// </summary>
        public string FullName { get; private set; } = string.Empty;
        public string Directory { get; private set; } = string.Empty;
        public string Name { get; private set; } = string.Empty;

        public string Extention { get; private set; } = string.Empty;
        public string NameOnly { get; private set; } = string.Empty;

        public string Root { get; private set; } = string.Empty;


        /// <summary>
        /// "a.txt" yields ".txt" and "b.tar.gz" yields ".gz", while "a.c", whose suffix is a single
        /// character, has no extension by this rule.
        /// </summary>
        private static readonly Regex _getExtention = new Regex(@"(?<EXTENTION>\.[0-9a-zA-Z]{2,6})$", RegexOptions.IgnoreCase);


        public PathInfo()
        {

        }

        public PathInfo(string path) : this()
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            try
            {
                // A relative path is resolved against the process's current directory, so the same
                // string can give different results.
                path = Path.GetFullPath(path);
                Root = Path.GetPathRoot(path);
                FullName = Path.GetFullPath(path);
                Directory = Path.GetDirectoryName(FullName);
                Name = Path.GetFileName(FullName);

                Match match = _getExtention.Match(Name);

                if (match.Success)
                {
                    Extention = match.Result("${EXTENTION}");
                    // "report.docx" gives Extention ".docx" and NameOnly "report"; "Makefile"
                    // gives NameOnly "Makefile" and an empty Extention.
                    NameOnly = Name.Substring(0, Name.Length - Extention.Length);
                }
                else
                {
                    NameOnly = Name;
                }
            }
            catch (Exception ex)
            {
                // A path that GetFullPath rejects is only logged; properties set before the
                // failure keep their values and the others stay empty.
                Console.WriteLine($"PathInfo => {ex}");
            }
        }

        public static bool Check(string path)
        {
            // Accepts a drive-letter path such as "C:\x" or a path starting with two backslashes, and
            // where the separator is '/' (Mono on Linux) a path from the root such as "/tmp/x".
            // Null gives false.
            return path != null && (Regex.IsMatch(path, @"^[A-Z]:\\.*?$|^\\\\.*$", RegexOptions.IgnoreCase) || Path.DirectorySeparatorChar == '/' && path.StartsWith("/"));
        }

        /// <summary>
        /// パスの後半文字列を取得する
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="rootSkip"></param>
        /// <returns></returns>
        public static string GeneratePathStrings(string filepath, int rootSkip = 1)
        {
            if (filepath == null)
            {
                return null;
            }
            // Splits the directory part on both separators: for "C:\a\b\c\d\f.txt", directories is
            // C:, a, b, c, d; temps is d, c; and with rootSkip 1, temp is a.
            var directories = Path.GetDirectoryName(filepath).Split('\\', '/').ToArray();
            var temps = directories.Reverse().Take(2).ToArray();
            var temp = directories.Skip(rootSkip).Take(1).FirstOrDefault();

            var list = new List<string>() { temp, " > ... > " };

            // For the example above, the list becomes "a", " > ... > ", "c", " > ", "d", " > ",
            // "f.txt", handed to UString.Combine with an empty separator.
            if (directories.Length > 3 && temps.Length == 2)
            {
                list.Add(temps[1]);
                list.Add(" > ");
                list.Add(temps[0]);
            }
            else
            {
                // Directory parts of three or fewer skip the ellipsis shortening, and all parts
                // after rootSkip are joined with " > ".
                directories = directories.Skip(rootSkip).ToArray();
                list.Add(string.Join(" > ", directories).Replace("\\", " > "));
            }


            list.Add(" > ");
            list.Add(Path.GetFileName(filepath));
            return UString.Combine(list, "");
        }

        /// <summary>
        /// ファイル／フォルダの更新状態をパス＋_日付に入れるに使用
        /// </summary>
        /// <param name="additionalStrings"></param>
        /// <returns></returns>
        public static string GetUID(string additionalStrings = null)
        {
            // Keeps only the last folder name of SystemPath.Current: with "C:\tools\app" and "x",
            // the parts are "@", the product name, "_" and "appx".
            string current = string.Join("_", SystemPath.Current.Split('\\', '/').Reverse().Take(1));
            current = current + (additionalStrings ?? string.Empty);
            return UString.Combine(new List<object>() { "@", Application.ProductName, "_", current }, "");
        }

        /// <summary>
        /// パス文字列の場合、拡張子が付いている場合True
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsFile(string path)
        {
            // Looks only at how the name ends, so a folder named "v1.20" counts as a file and a
            // file named "README" does not.
            return _getExtention.IsMatch(Path.GetFileName(path));
        }

        /// <summary>
        /// パス文字列にフォルダパスを渡していた場合True
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsDirectory(string path)
        {
            // Path.GetFileName of a path that ends in a separator is empty, so such a path already
            // fails IsFile and counts as a directory.
            return !IsFile(path) | path.EndsWith("\\") | path.EndsWith("/");
        }

        public static bool IsDirectoryByAttr(string path)
        {
            // Unlike IsDirectory, this consults the disk, so a path that does not exist gives
            // false.
            return System.IO.Directory.Exists(path) && File.GetAttributes(path).HasFlag(FileAttributes.Directory);
        }

        /// <summary>
        /// ファイルパスのディレクトリ部分を置き換える
        /// </summary>
        /// <param name="fullpath">対象のパス</param>
        /// <param name="oldroot">置き換え対象のディレクトリ</param>
        /// <param name="newroot">置き換えられるディレクトリ</param>
        /// <returns></returns>
        public static string ReplaceDirectory(string fullpath, string oldroot, string newroot)
        {
            // An exact match returns newroot as is. Otherwise a trailing backslash is dropped from
            // oldroot first. So "C:\a\x.txt" with "C:\a\" and "D:\b" gives "D:\b\x.txt". A path
            // outside oldroot, such as "C:\ab\x.txt", is returned as is.
            if (fullpath == oldroot)
            {
                return newroot;
            }
            if (oldroot.EndsWith("\\"))
            {
                oldroot = oldroot.Substring(0, oldroot.Length - 1);
            }
            // The comparison is ordinal, so "c:\a\x" does not match oldroot "C:\a", and a trailing
            // forward slash on oldroot is not removed.
            if (fullpath.StartsWith(oldroot, StringComparison.Ordinal) && (fullpath.Length == oldroot.Length || "\\/".IndexOf(fullpath[oldroot.Length]) >= 0))
            {
                return newroot + fullpath.Substring(oldroot.Length);
            }
            return fullpath;
        }

        public override string ToString()
        {
            // Root and Name are left out: "C:\a\report.docx" prints "C:\a, report, .docx".
            return $"{Directory}, {NameOnly}, {Extention}";
        }
    }
}
