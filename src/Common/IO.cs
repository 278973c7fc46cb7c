/*
 * Static file-system helpers for a Windows Forms program: recursive listing of files and folders,
 * filtering against a shared exclusion list, syncing and deleting folders, opening paths in
 * Explorer, reading raw bytes, querying the Windows Shell for media details, and file and folder
 * pickers. The exclusion list SpecialDirectory starts with a few fixed folder names. On first use
 * of the class, the static constructor appends every non-empty Environment.SpecialFolder path. The
 * listing methods skip a path only when it equals an entry exactly, while IsAllowDirectory and
 * IsExceptDirectory match entries as substrings. GetAllFileInfo and GetAllDirectories recurse per
 * subfolder and feed GetAllFileItem and DirectoryClear. Many methods write failures to the console
 * and return an empty, false or partial result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using IOpath = System.IO.Path;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using calvaVan.Common.Data;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

using calvaVan.Global;
using calvaVan.Items;
using calvaVan.Controls;

namespace calvaVan.Common
{
    /// <summary>
    /// All its methods and fields are static, so it serves as a set of helpers; FileDetail is the
    /// one nested type.
    /// </summary>
    public class IO
    {
        /// <summary>
        /// Returned by GetDuration when the file is missing or empty.
        /// </summary>
        private const string _defaultDuration = "00:00:00";

        #region //Inner classes

        /// <summary>
        /// ファイルの詳細を格納する
        /// </summary>
        public class FileDetail
        {
            /// <summary>
            /// 再生時間
            /// </summary>
            public TimeSpan Time { get; set; }
            /// <summary>
            /// 横
            /// </summary>
            public int Width { get; set; }
            /// <summary>
            /// 縦
            /// </summary>
            public int Height { get; set; }

            /// <summary>
            /// Sets all three values at once; GetDetails calls it with values read from the shell,
            /// using zero for any value that fails to parse.
            /// </summary>
            public FileDetail(TimeSpan time, int width, int height)
            {
                this.Time = time;
                this.Width = width;
                this.Height = height;
            }

            /// <summary>
            /// Leaves Time at TimeSpan.Zero and both sizes at 0; GetDetails returns such an
            /// instance for a missing or empty file.
            /// </summary>
            public FileDetail()
            {

            }
        }

        #endregion

        /// <summary>
        /// 除外フォルダ系
        /// </summary>
        public static List<string> SpecialDirectory { get; private set; } =
            new List<string>()
            {
                "Recycle",
                "Recovery",
                "System",
                "Application",
                "User",
                "Config",
            };

        /// <summary>
        /// Runs once before the first use of IO, after the field initializers, so the fixed names
        /// are already in the list when the SpecialFolder paths are appended.
        /// </summary>
        static IO()
        {
            GetSpecialDirectories();
        }

        /// <summary>
        /// ディレクトリを取得する
        /// </summary>
        /// <param name="path">取得するパス</param>
        /// <param name="recursive">再帰的に取得するかしないか</param>
        /// <param name="cancellationToken">キャンセル用</param>
        /// <returns></returns>
        public static IEnumerable<FileItem> GetAllFileItem(
            string path,
            bool recursive = true,
            CancellationTokenSource cancellationToken = null
        ) => GetAllFileInfo(path, recursive, cancellationToken).Select(f => new FileItem(f)).ToList();

        /// <summary>
        /// ディレクトリを取得する
        /// </summary>
        /// <param name="path">取得するパス</param>
        /// <param name="recursive">再帰的に取得するかしないか</param>
        /// <param name="cancellationToken">キャンセル用</param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> GetAllFileInfo(
            string path,
            bool recursive = true,
            CancellationTokenSource cancellationToken = null
        )
        {
            // Collects the files of this folder and, when recursive, of every subfolder; it is
            // returned sorted unless one of the early exits below returns it as is.
            var f_lis = new List<FileInfo>();
            try
            {
                // (重い・再帰時に毎回呼び出されるため)わざとキャンセル操作のうえで投げておく
                cancellationToken?.Token.ThrowIfCancellationRequested();

                // The match is exact and case-sensitive on the whole string: a path equal to a
                // SpecialFolder path is skipped, but the same path with a trailing backslash is
                // not. A skipped folder yields an empty list.
                if (SpecialDirectory.Contains(path))
                {
                    Console.WriteLine(path);
                    return f_lis;
                }

                var di = new DirectoryInfo(path);
                // Files directly in this folder are added first, so an error while listing
                // subfolders still leaves them in the result.
                f_lis.AddRange(di.GetFiles("*", System.IO.SearchOption.TopDirectoryOnly));

                var dirs = di.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly);
                // With no subfolders, the files come back in the order GetFiles gave them, without
                // the sort at the end.
                if (dirs.Length == 0)
                {
                    return f_lis;
                }
                if (recursive)
                {
                    foreach (var d in dirs)
                    {
                        // (重い・再帰時に毎回呼び出されるため)わざとキャンセル操作のうえで投げておく
                        cancellationToken?.Token.ThrowIfCancellationRequested();

                        // Each nested call sorts and returns its own list, and the combined list
                        // is sorted again by full path at every level.
                        f_lis.AddRange(GetAllFileInfo(d.FullName, recursive, cancellationToken));

                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancellation at this level discards everything gathered here. A nested call
                // that catches its own cancellation hands back an empty list, and when another
                // subfolder follows, the loop's next token check ends this level too.
                Console.WriteLine("Canceled => GetAllFiles");
                return new List<FileInfo>();
            }
            catch (UnauthorizedAccessException)
            {
                // Access errors and other errors keep whatever was gathered before the failure and
                // fall through to the sort, so the caller gets a partial list instead of an
                // exception.
                Console.WriteLine("アクセス出来ません => GetAllFiles: " + path);
            }
            catch (Exception)
            {
                Console.WriteLine("エラー => GetAllFiles: " + path);
            }
            finally
            {

            }

            return f_lis.OrderBy(f => f.FullName).ToList();
        }

        /// <summary>
        /// 指定されたディレクトリが特別なファイルかどうかチェック
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsSpecialDirectory(string path)
        {
            // This is the same exact, case-sensitive test that the listing methods apply before
            // entering a folder.
            return SpecialDirectory.Contains(path);
        }

        /// <summary>
        /// SpecialFolder内にあるディレクトリを取得して返す
        /// </summary>
        public static List<string> GetSpecialDirectories()
        {
            // Every value of the SpecialFolder enum is resolved for the current user and machine;
            // folders that do not exist on this system come back as an empty string and are
            // skipped.
            Array SpecialType = typeof(Environment.SpecialFolder).GetEnumValues();
            foreach (var folder in SpecialType)
            {
                var dir = Environment.GetFolderPath((Environment.SpecialFolder)folder);
                if (dir == string.Empty)
                {
                    continue;
                }
                SpecialDirectory.Add(dir);
            }
            // Distinct stops repeated calls from growing the list with duplicates. It also
            // replaces the list object, so a reference taken earlier no longer sees later
            // additions.
            SpecialDirectory = SpecialDirectory.Distinct().ToList();
            return SpecialDirectory;
        }

        /// <summary>
        /// 各
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string[] GetAllFiles(string[] args) =>
             UIO.GetAllFiles(args).Select(f => f.FullName).ToArray();

        /// <summary>
        /// 各ドライバ、ディレクトリを全取得する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="Recursive"></param>
        /// <returns></returns>
        public static IEnumerable<DirectoryInfo> GetAllDirectories(
            string path,
            bool Recursive = true
        )
        {
            // Collects DirectoryInfo objects: the top level first, then each subfolder's
            // descendants.
            var lists = new List<DirectoryInfo>();

            // The exclusion check runs before the try, so an excluded path returns an empty list
            // without touching the disk.
            if (SpecialDirectory.Contains(path))
            {
                return lists;
            }

            try
            {
                var di = new DirectoryInfo(path);
                var dirs = di.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly);
                lists.AddRange(dirs);
                if (dirs == null)
                {
                    return lists;
                }

                if (Recursive)
                {
                    foreach (var d in dirs)
                    {
                        // A nested call catches its own errors and returns what it gathered, so
                        // one unreadable subfolder still leaves its siblings in the result.
                        lists.AddRange(GetAllDirectories(d.FullName, Recursive));
                    }
                }
            }
            catch
            {
                // Any error at this level returns the folders gathered so far, without the final
                // sort.
                Console.WriteLine("{0} はアクセス出来ません From GetAllDirectories", path);
                return lists;
            }
            finally
            {

            }

            // Sorts by folder name only, not full path, so parents and descendants are interleaved
            // alphabetically; for example, C:\a\z lands after C:\b.
            return lists.OrderBy(f => f.Name).ToList();
        }

        /// <summary>
        /// 各拡張子の画像ファイルの配列を返す
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string[] GetImageFiles(string[] args)
        {
            // Compares the lower-cased end of each full path, so PHOTO.JPG is kept through .jpg,
            // while photo.jpg.txt is not.
            return GetAllFiles(args)
                .Where(f => ImageExtentions.Any(pattern => f.ToLower().EndsWith(pattern)))
                .ToArray();
        }

        /// <summary>
        /// Lower-case suffixes with the leading dot. Entries must stay lower case, because
        /// GetImageFiles lowers only the file path before comparing.
        /// </summary>
        public static readonly List<string> ImageExtentions = new List<string>
        {
            ".png",
            ".jpg",
            ".jpeg",
            ".gif",
            ".webp",
            ".bmp",
        };

        /// <summary>
        /// 禁止ディレクトリかどうか
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static bool IsAllowDirectory(string directory)
        {
            // Only the last path segment is tested, lower-cased. A path ending in a separator
            // gives an empty segment, which matches no entry and is therefore allowed.
            directory = IOpath.GetFileName(directory).ToLower();
            return !SpecialDirectory.Any(
                c =>
                {
                    var dir = c.ToLower();
                    // Contains already covers StartsWith. Entries that are full SpecialFolder
                    // paths hold separators and cannot occur inside a single segment, so only the
                    // fixed names decide; for example, D:\Data\UserFiles is refused through
                    // "user".
                    return directory.Contains(dir) || directory.StartsWith(dir);
                }
            );
        }

        public static bool IsExceptDirectory(string path)
        {
            // Unlike IsAllowDirectory, this tests the whole path case-sensitively. C:\Users\... is
            // excluded because it contains User, and any path inside a listed SpecialFolder path
            // is excluded as well.
            return (SpecialDirectory.Any(p => path.Contains(p)));
        }

        public static bool IsHiddenAttr(string path)
        {
            try
            {
                // Any error, including a missing path, is reported as not hidden.
                return ((File.GetAttributes(path) & FileAttributes.Hidden) == FileAttributes.Hidden);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsWritableDirectory(string path)
        {
            // There is no try here, so a missing directory or a denied read of its security throws
            // to the caller.
            var Security = Directory.GetAccessControl(path);
            var rules = Security.GetAccessRules(true, true, typeof(NTAccount));
            // Only the first rule returned, explicit or inherited, is inspected. With no rules the
            // value defaults to 0. Because the comparison is exact, a rule granting only Modify
            // yields false.
            FileSystemRights Flags =
                rules
                .Cast<FileSystemAccessRule>()
                .Select(c => c.FileSystemRights)
                .FirstOrDefault();
            return Flags == FileSystemRights.FullControl;
        }

        /// <summary>
        /// コントロールを取得(Windows ID でのアクセスが拒否されました。エラー防止用)
        /// </summary>
        public static bool GetAccessControl(string path)
        {
            DirectorySecurity Security;

            try
            {
                // The security object is read only to probe access; its value is discarded, and
                // success alone gives true.
                Security = Directory.GetAccessControl(path);
                return true;
            }
            catch (DirectoryNotFoundException)
            {
                Console.WriteLine(path);
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine(path);
            }
            catch (UnauthorizedAccessException)
            {
                Console.WriteLine(path);
            }

            // Reached after one of the three logged exceptions; any other exception type is not
            // caught and reaches the caller.
            return false;
        }

        /// <summary>
        /// 更新をする
        /// </summary>
        public static int Update(string directory, string distination)
        {
            // A null source counts as zero copied files. A missing folder throws from
            // GetDirectories, which is outside any try.
            if (directory == null)
            {
                return 0;
            }

            int cnt = 0;
            var di = new DirectoryInfo(directory);
            var ds = di.GetDirectories();
            var files = di.GetFiles("*", System.IO.SearchOption.TopDirectoryOnly);
            foreach (var f in files)
            {
                try
                {
                    var distFile = new FileInfo(IOpath.Combine(distination, f.Name));
                    // A missing destination file reports a write time far in the past, so a
                    // file absent from the destination is always copied; an existing one is copied
                    // only when the source was written later (a copy keeps the source's write time).
                    if (f.LastWriteTime <= distFile.LastWriteTime)
                    {
                        continue;
                    }
                    // Replace substitutes every occurrence of the source folder text in the full
                    // name. For example, C:\src\a.txt with C:\src and D:\dst becomes D:\dst\a.txt.
                    string movePath = f.FullName.Replace(directory, distination);
                    FileSystem.CopyFile(f.FullName, movePath, true);
                    Console.WriteLine(f.Name + " をコピーしました");
                    cnt++;
                }
                catch
                {
                    // The first failed copy clears the console, stops the remaining files, skips
                    // every subfolder and returns -999 instead of a count.
                    Console.Clear();
                    Console.WriteLine(f.FullName + " は使用中のため上書きできません");
                    return -999;
                }
            }

            // Subfolders run in parallel and their return values are ignored, so the count covers
            // only files directly in this folder, and a -999 from a subfolder is not seen here.
            // An exception in a subfolder reaches the caller as an AggregateException.
            Parallel.ForEach(
                ds,
                sd =>
                {
                    Update(sd.FullName, IOpath.Combine(distination, sd.Name));
                }
            );

            // Count of files copied directly in this folder; 0 when every file was already
            // current.
            return cnt;
        }

        /// <summary>
        /// ディレクトリ自体をコピー
        /// </summary>
        public static void DirectoryCopy(
            string path,
            string source,
            string destination,
            CancellationTokenSource cts = null
        )
        {
            try
            {
                (cts)?.Token.ThrowIfCancellationRequested();

                // The target folder comes from PathInfo.ReplaceDirectory applied to path, source
                // and destination, and is created when missing.
                var dst = PathInfo.ReplaceDirectory(path, source, destination);
                if (!Directory.Exists(dst))
                {
                    Directory.CreateDirectory(dst);
                }

                // Only folders are walked and created here; this method copies no files, so the
                // destination receives the folder structure alone.
                foreach (var d in Directory.GetDirectories(path))
                {
                    (cts)?.Token.ThrowIfCancellationRequested();
                    DirectoryCopy(d, source, destination);
                }
            }
            // Only a cancellation ends the walk quietly; any other error reaches the caller.
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// ディレクトリを削除する
        /// </summary>
        public static bool DeleteDirectoryAndFiles(
            string path,
            FileType fileType = FileType.Directory,
            bool SendToRecycle = true,
            bool zeroDelete = false
        )
        {
            try
            {
                // Chooses between the recycle bin and permanent deletion for both the folder
                // branch and the file branch.
                var delFileOpt = SendToRecycle
                    ? RecycleOption.SendToRecycleBin
                    : RecycleOption.DeletePermanently;
                if (fileType == FileType.Directory)
                {
                    // OnlyErrorDialogs shows no progress UI, but a dialog can still appear if the
                    // delete fails.
                    FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, delFileOpt);
                    return true;
                }
                else
                {
                    FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, delFileOpt);
                    // After the file is gone, its parent folder is removed too, but only if it is
                    // now empty. For example, deleting the last file of C:\a\b removes C:\a\b but
                    // leaves C:\a.
                    if (zeroDelete)
                    {
                        var d = new DirectoryInfo(IOpath.GetDirectoryName(path));
                        var files = d.GetFiles();
                        var dirs = d.GetDirectories();
                        if (files.Length != 0 || dirs.Length != 0)
                        {
                            return true;
                        }
                        // zeroDelete is passed as false, so the cleanup climbs one level only. Its
                        // result is ignored, and true is returned either way.
                        DeleteDirectoryAndFiles(d.FullName, FileType.Directory, SendToRecycle, false);
                    }
                    return true;
                }
            }
            catch (DirectoryNotFoundException)
            {
                // Only not-found errors become false; access errors and other errors propagate.
                Console.WriteLine("削除失敗: DeleteDirectoryAndFiles => " + path);
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("削除失敗: DeleteDirectoryAndFiles => " + path);
            }

            return false;
        }

        /// <summary>
        /// ディレクトリ以下をすべて削除する
        /// </summary>
        /// <param name="directory"></param>
        public static void DirectoryDispose(string directory)
        {
            if (Directory.Exists(directory))
            {
                // This overload deletes permanently, bypassing the recycle bin; the Exists check
                // makes a missing folder a no-op.
                FileSystem.DeleteDirectory(
                    directory,
                    DeleteDirectoryOption.DeleteAllContents
                );
            }
        }

        /// <summary>
        /// ディレクトリ以下の無いようだけ消す
        /// </summary>
        public static void DirectoryClear(string directory)
        {
            // ファイルを削除
            GetAllFileInfo(directory)
                .ToList()
                .ForEach(f => File.Delete(f.FullName));

            // ディレクトリを削除
            GetAllDirectories(directory, false)
                .Reverse()
                .ToList()
                .ForEach(d => Directory.Delete(d.FullName, true));
        }

        /// <summary>
        /// エクスプローラーで選択状態にする
        /// </summary>
        public static bool Open(string path, FileType type = FileType.File, bool openParent = true)
        {
            // Null or empty paths are refused without any message.
            if ((path == null) || (path.Length == 0))
            {
                return false;
            }

            // The existence check matches the requested type, so a real file passed as Directory
            // fails here.
            if (type == FileType.Directory)
            {
                if (!Directory.Exists(path))
                {
                    Melvomex3MessageBox.Show("ディレクトリがありません", "Not Found.", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            else if (type == FileType.File)
            {
                if (!File.Exists(path))
                {
                    Melvomex3MessageBox.Show("ファイルがありません", "Not Found.", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }

            if (openParent)
            {
                // Explorer opens the parent folder with the item selected; the quotes keep paths
                // with spaces intact.
                System.Diagnostics.Process.Start("explorer.exe", "/select, " + "\"" + path + "\"");
            }
            else
            {
                if (type == FileType.File)
                {
                    FileInfo fInfo = new FileInfo(path);
                    // Zero-length files are refused before launching, with both a console line and
                    // a message box.
                    if (fInfo.Length == 0)
                    {
                        Console.WriteLine("ファイルが無効です");
                        Melvomex3MessageBox.Show("ファイルが無効です", "File Invalid", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }

                // Starts the path itself, so a file opens in its associated program and a folder
                // opens in Explorer.
                System.Diagnostics.Process.Start(path);
            }

            return true;
        }

        /// <summary>
        /// 指定したファイルのバイト単位の配列を取得する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="length">取得するファイルサイズ</param>
        /// <returns></returns>
        public static byte[] GetBytes(string path, int length = -1)
        {
            // Sized from the request up front; with the default -1 it starts empty and is replaced
            // once the file length is known.
            var data = new byte[Math.Max(length, 0)];
            if (!File.Exists(path))
            {
                // A missing file yields a zero-filled array of the requested size, for example 16
                // zero bytes for length 16, or an empty array for -1.
                return data;
            }
            using (FileStream st = File.OpenRead(path))
            {
                // A negative or oversized request is clamped to the file size. For example, length
                // 10 on a 4-byte file reads 4 bytes into the 10-byte array, leaving 6 trailing
                // zeros.
                if ((length < 0) || (length > st.Length)) length = (int)st.Length;
                if (data.Length < length) data = new byte[length];

                st.Read(data, 0, length);
                return data;
            }
        }

        /// <summary>
        /// 動画や音声などの動的ファイル時間を返す
        /// </summary>
        public static string GetDuration(string filePath)
        {
            // Missing and empty files both return the default without starting the shell.
            if (!File.Exists(filePath))
            {
                return _defaultDuration;
            }

            // ファイルに何かしら情報が入っているかどうか
            FileInfo fInfo = new FileInfo(filePath);
            if (fInfo.Length == 0)
            {
                return _defaultDuration;
            }

            // Late-bound COM call into the Windows Shell; each call creates a new shell object and
            // looks up the file by folder and name.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
            var folder = shell.NameSpace(fInfo.DirectoryName);
            var item = folder.ParseName(fInfo.Name);
            // The default covers only a null result; an empty column text is returned as it is.
            return folder.GetDetailsOf(item, 27)
                ?? _defaultDuration;
        }

        /// <summary>
        /// ファイル詳細を取得する
        /// </summary>
        public static FileDetail GetDetails(string filePath)
        {
            // A zero-valued result shared by the missing-file and empty-file exits.
            var emptyOut = new FileDetail();

            if (!File.Exists(filePath))
            {
                return emptyOut;
            }

            // ファイルに何かしら情報が入っているかどうか
            FileInfo fInfo = new FileInfo(filePath);
            if (fInfo.Length == 0)
            {
                return emptyOut;
            }

            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
            var folder = shell.NameSpace(fInfo.DirectoryName);
            var item = folder.ParseName(fInfo.Name);
            // An empty column, e.g. for a file with no duration or size, gives zero for that value.
            return new FileDetail(
                TimeSpan.TryParse((string)folder.GetDetailsOf(item, 27), out TimeSpan time) ? time : TimeSpan.Zero,

                int.TryParse((string)folder.GetDetailsOf(item, 316), out int width) ? width : 0,

                int.TryParse((string)folder.GetDetailsOf(item, 314), out int height) ? height : 0
            );
        }

        /// <summary>
        /// 詳細情報を出力
        /// </summary>
        /// <param name="filePath"></param>
        public static void SaveDetail(string filePath)
        {
            // Runs in the background and returns at once. The caller cannot wait for the work, and
            // an exception inside the task does not reach the caller.
            Task.Run(() =>
            {
                var fInfo = new FileInfo(filePath);
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                var folder = shell.NameSpace(fInfo.DirectoryName);
                var obj = folder.ParseName(fInfo.Name);

                var infos = "";
                // Walks detail columns 0 to 320, writing one line per column with its index, the
                // text returned for "*" and the text returned for the file.
                for (int i = 0; i < 321; i++)
                {
                    infos += string.Format("{0}:({1}) => {2}\n", i, folder.GetDetailsOf("*", i), folder.GetDetailsOf(obj, i));
                }

                Log.Write($"{fInfo.Name}.txt", infos, CharCode.UTF8);
            });
        }

        /// <summary>
        /// ファイルダイアログ
        /// </summary>
        /// <param name="filters">拡張子フィルタ</param>
        /// <returns>選択したパス</returns>
        public static string FileDialog(IEnumerable<string> filters = null)
        {
            var ext = string.Empty;

            IEnumerable<string> filter;
            try
            {
                // Empty strings are dropped and each remaining extension gets a leading asterisk.
                // For example, .png and .jpg give ファイルタイプ: [*.png,*.jpg]|*.png;*.jpg. With no
                // filters, the Filter stays empty.
                if (filters != null && filters.Count() > 0)
                {
                    filter = filters
                        .Where(f => !string.IsNullOrEmpty(f))
                        .Select(f => "*" + f);
                    ext = "ファイルタイプ: [" + string.Join(",", filter) + "]|" + string.Join(";", filter);
                }
                using (var dialog = new OpenFileDialog()
                {
                    Filter = ext,
                    RestoreDirectory = true,
                    Title = "ファイルを選択してください.",
                })
                {
                    // The dialog result is not checked; a cancelled dialog returns FileName, which
                    // is empty when nothing was chosen.
                    dialog.ShowDialog();
                    return dialog.FileName;
                }
            }
            catch (Exception e)
            {
                // Any error raised while building or showing the dialog is logged and turns into
                // an empty result.
                Console.WriteLine(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// フォルダダイアログ
        /// </summary>
        /// <param name="description">タイトル</param>
        /// <param name="SelectedPath">既定のパス</param>
        /// <returns>選択したパス</returns>
        public static string FolderDialog(string description = "せんたくしてください", string SelectedPath = null)
        {
            using (var dialog = new FolderBrowserDialog()
            {
                SelectedPath = SelectedPath,
                Description = description,
                RootFolder = Environment.SpecialFolder.MyComputer,
            })
            {
                // The dialog result is not checked, and cancelling leaves SelectedPath unchanged,
                // so the caller gets back the path that was passed in.
                dialog.ShowDialog();
                return dialog.SelectedPath;
            }

        }

        /// <summary>
        /// 属性からディレクトリかどうか調べる
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsDirectoryByAttr(string path)
        {
            // Exists already rules out files. The attribute read runs only for an existing path,
            // so a missing path gives false instead of throwing.
            return Directory.Exists(path) && File.GetAttributes(path).HasFlag(FileAttributes.Directory);
        }
    }
}
