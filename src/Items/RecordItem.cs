/*
 * Builds an index of recorded media files under a directory tree as RecordItem entries and keeps
 * such a list in step with the disk. GetAllRecordItems scans a root and filters paths by denied
 * directory fragments and allowed extensions. It turns each file into an item, filled from its
 * FileInfo plus tag, program-name and date lookups, drops items whose set-up failed, and sorts
 * them through OrderByRequest. CheckUpDate runs a background comparison against the disk and
 * returns an UpDateItem describing added, removed or moved files, with a repaired list. The task,
 * cancellation source and token behind that check are static, so only one check runs at a time and
 * CheckUpDateCancel reaches it from anywhere. Items compare equal with == when Length and RecDate
 * match, which is how a moved file is paired with its old entry.
 */
using calvaVan.Apps;
using calvaVan.Collections;
using calvaVan.Common;
using calvaVan.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace calvaVan.Items {
    [Serializable]
    public class RecordItem {
        #region Field

        /// <summary>
        /// Substrings matched with a plain, case-sensitive Contains anywhere in a directory path;
        /// one hit excludes the file. "encResult" is also the log save directory used by
        /// GetLogFilePath.
        /// </summary>
        private static readonly string[] _pattDenyDir = "$|@|GMT|RECYCLE|System|_ISFILE|encResult".Split('|');
        /// <summary>
        /// IsRoot becomes false when this text appears anywhere in an item's directory path.
        /// </summary>
        private static readonly string _directoryNameArchive = "ARCHIVES";
        private static readonly string _encodeLog_Suffix = "_encinfo.txt";
        private static readonly string _encodeLog_SaveDirectory = "encResult";
        /// <summary>
        /// Returned by GetDuration when the file is missing or zero bytes long.
        /// </summary>
        private static readonly string _defaultDuration = "00:00:00";
        /// <summary>
        /// Key used by GetProgramInfo for items whose Tag is null; that group is always placed
        /// last.
        /// </summary>
        private static readonly string _defaultTag = "未分類";
        /// <summary>
        /// Matched with List.Contains against FileInfo.Extension, which is an exact, case-sensitive
        /// test, so ".MP4" is not accepted.
        /// </summary>
        private static readonly List<string> _allowExtentions = new List<string>() {
            ".ts", ".mp4", ".mpg", ".mpeg", ".mov", ".mp3", ".wav", ".aac", ".flac",
    };

        /// <summary>
        /// Shared by all instances. Each Initialize that gets past the filter check increments it
        /// and takes the value as Id. SetCounter resets it before a full scan, so Ids start at 1 in
        /// scan order. A failure after the increment leaves a gap in the numbering.
        /// </summary>
        private static int _counter = 0;

        private static bool _isDisposed;
        /// <summary>
        /// While this is non-null a check is in progress, and CheckUpDate hands the source back
        /// untouched.
        /// </summary>
        private static Task<UpDateItem<RecordItem>> _taskSub;
        private static CancellationTokenSource _ctsSub;
        /// <summary>
        /// Read by the scans inside CheckUpDate_Internal, FileMoved and FileChanged, which throw
        /// OperationCanceledException once it is signalled.
        /// </summary>
        private static CancellationToken _ctnSub;
        /// <summary>
        /// Set on cancellation or on any error in the check; reset after each CheckUpDate run
        /// completes.
        /// </summary>
        private static bool _canceled = false;

        private static FileWatcher _watcher;

        #endregion


        #region Property

        [Description("保存パス")]
        public string FullName {get; set;}
        [Description("録画日")]
        public DateTime RecDate {get; set;}
        [Description("書き込み時刻")]
        public DateTime LastWriteTime {get; set;}
        [Description("番組名")]
        public string ProgramName {get; set;}
        [Description("サブ番組名")]
        public string SubProgramName {get; set;}
        [Description("タグ")]
        public string Tag {get; set;}
        [Description("ハッシュなしタグ")]
        public string HashTag {get; set;}
        [Description("ファイルサイズ")]
        public string Size {get; set;}
        [Description("ファイルサイズ(byte)")]
        public long Length {get; set;}
        [Description("パスを除いたファイル名")]
        public string FileName {get; set;}
        [Description("日付を除いたファイル名")]
        public string Name {get; set;}
        [Description("拡張子を除いたファイル名")]
        public string WithOutExtension {get; set;}
        [Description("拡張子")]
        public string Extension {get; set;}
        [Description("所属するディレクトリ(フルパス)")]
        public string DirectoryFullName {get; set;}
        [Description("所属するディレクトリ")]
        public string DirectoryName {get; set;}
        [Description("ルート")]
        public bool IsRoot { get; set; }
        [Description("属性種別")]
        public FileAttributes Attributes { get; set; } = FileAttributes.Normal;
        [Description("階層の深さ")]
        public int Depth { get; set; }
        [Description("再生時間")]
        public string Duration { get; set; }
        [Description("再生済み")]
        public bool IsPlay { get; set; }
        [Description("ブックマーク")]
        public bool BookMark { get; set; }
        [Description("GUID")]
        public string Guid { get; set; }
        [Description("シリーズの有無")]
        public bool HasSeries { get; set; }

        /// <summary>
        /// -1 until Initialize runs; -999 after a failed Initialize, which is the value scan
        /// callers filter out with Id &gt;= 0.
        /// </summary>
        [Description("ID")]
        public int Id { get; set; } = -1;

        public Object Debug { get; set; }

        #endregion


        #region Constructor

        public RecordItem() { }
        /// <summary>
        /// Used when a file has moved. File-derived fields are rebuilt from the new path, while Id,
        /// play state, Duration, bookmark and Guid are carried over from the old entry, overwriting
        /// the fresh Id and Guid that Initialize assigned.
        /// </summary>
        public RecordItem(string path, RecordItem ri) {
            Initialize(new FileInfo(path));
            Id = ri.Id;
            IsPlay = ri.IsPlay;
            Duration = ri.Duration;
            BookMark = ri.BookMark;
            Guid = ri.Guid;
        }
        public RecordItem(FileInfo fi) {
            Initialize(fi);
        }
        #endregion


        #region Constructor適用
        /// <summary>
        /// Any exception is caught, including the deliberate one for a denied directory or an
        /// unsupported extension. The item then keeps whatever fields were already set and gets Id
        /// -999, so no constructor ever throws for a bad file.
        /// </summary>
        private void Initialize(FileInfo fi) {
            try {
                if( IsDenyDirectory(fi.DirectoryName) |
                    !_allowExtentions.Contains(fi.Extension)) {
                    throw new Exception("Not Supported Extension.");
                }

                // Incremented before the remaining lookups, so an item that fails later still
                // consumes a number.
                _counter++;

                Guid = System.Guid.NewGuid().ToString();
                FullName = fi.FullName;
                FileName = fi.Name;
                Extension = fi.Extension;
                DirectoryFullName = fi.Directory.FullName;
                DirectoryName = fi.Directory.Name;
                Length = fi.Length;
                // Human-readable size text; Length keeps the raw byte count used for sorting and
                // equality.
                Size = calvaVan.Common.FileSize.Calculation(Length).ToString();
                RecDate = DateInfo.GetRecodeTime(fi);
                LastWriteTime = fi.LastWriteTime;
                Tag = TVDB.TryGetTag(fi.FullName);
                HashTag = "#" + Tag;
                ProgramName = TVDB.GetProgramName(fi.FullName, 50);

                HasSeries = TVDB.HasSeries(fi.FullName);
                // Without a series, a date found by DateInfo.Capture in the name without its
                // extension is cut out of the name and the rest trimmed. For example, if the
                // capture matches "X" in "X Show.ts", Name becomes "Show.ts". With a series, or no
                // match, the full file name is kept.
                if( !HasSeries ) {
                    var di = DateInfo.Capture(fi.Name.Replace(fi.Extension, ""));
                    Name = di.Success ? fi.Name.Replace(di.Value, "").Trim() : fi.Name;
                }
                else {
                    Name = fi.Name;
                }
                SubProgramName = TVDB.GetSubProgramName(Name);

                // Replace removes every occurrence of the extension text, not only the trailing
                // one.
                WithOutExtension = Name.Replace(fi.Extension, "");
                Attributes = fi.Attributes;
                IsRoot = !DirectoryFullName.Contains(_directoryNameArchive);
                Id = _counter;

                // Depth counts the folders below the tag folder. For DirectoryFullName
                // "D:\Rec\Anime\S1\D2" with Tag "Anime", the text after the tag is "\S1\D2".
                // Splitting gives "", "S1", "D2", and skipping the first leaves 2. A tag that is
                // the last folder gives 0. A tag not found, or found at index 0, leaves Depth at
                // 0.
                if( Tag != null ) {
                    var num = DirectoryFullName.IndexOf(Tag);
                    if( num > 0 ) {
                        Depth = DirectoryFullName.Substring(num + Tag.Length)
                                    .Split('\\')
                                    .Skip(1)
                                    .Count();
                    }
                }
            }
            catch( Exception e ) {
                // Marks the item as failed; callers that build lists drop items with a negative
                // Id.
                Id = -999;
                Console.WriteLine($"Erorr => {fi.FullName} / {e}");
            }
        }

        public bool Exists() => File.Exists(FullName);

        #endregion


        #region Constructor内

        /// <summary>
        /// Throws if path is null, since Contains is called on it.
        /// </summary>
        public static bool IsDenyDirectory(string path) => _pattDenyDir.Any(p => path.Contains(p));

        /// <summary>
        /// A null RootPath throws. The counter is reset and files are sorted by FullName before
        /// items are built, so Ids run 1, 2, 3… in path order. Items whose Initialize failed are
        /// dropped. Always returns a new list, empty when nothing matches.
        /// </summary>
        public static List<RecordItem> GetAllRecordItems(string RootPath, SearchOption searchOption = SearchOption.TopDirectoryOnly, SortKey sortKey = SortKey.None, OrderBy orderBy = OrderBy.Asc) {
            if( RootPath == null ) throw new NullReferenceException("RootPath がnullです.");
            RecordItem.SetCounter();
            IEnumerable<RecordItem> netItem =
                        Common.IO.GetAllFileInfo(RootPath, searchOption == SearchOption.AllDirectories)
                                .Where(f => !IsDenyDirectory(f.DirectoryName) & !Common.IO.IsExceptDirectory(f.DirectoryName))
                                .Where(f => _allowExtentions.Contains(f.Extension))
                                .OrderBy(f => f.FullName)
                                .Select(f => new RecordItem(f))
                                .Where(f => f.Id >= 0)
                                .ToList();

            var result = new List<RecordItem>();
            if( netItem.Count() > 0 ) result.AddRange(RecordItem.OrderByRequest(netItem, sortKey, orderBy));
            return result;
        }
        /// <summary>
        /// A null or empty input is returned as it is, same reference. Otherwise a new sorted list
        /// is returned. An unrecognised key, including None, sorts by Id, which gives scan order.
        /// Bookmark ascending puts false before true. Duration and Tag are compared as text, and
        /// Name goes through the OrderByNatural extensions.
        /// </summary>
        public static IEnumerable<RecordItem> OrderByRequest(IEnumerable<RecordItem> list, SortKey sortKey = SortKey.None, OrderBy orderBy = OrderBy.Asc) {
            if( list == null || list.Count() == 0 ) return list;
            switch( sortKey ) {
                case SortKey.Date:
                    if( orderBy == OrderBy.Asc ) return list.OrderBy(f => f.RecDate).ToList();
                    else return list.OrderByDescending(f => f.RecDate).ToList();

                case SortKey.Size:
                    if( orderBy == OrderBy.Asc ) return list.OrderBy(f => f.Length).ToList();
                    else return list.OrderByDescending(f => f.Length).ToList();

                case SortKey.Tag:
                    if( orderBy == OrderBy.Asc ) return list.OrderBy(f => f.Tag).ToList();
                    else return list.OrderByDescending(f => f.Tag).ToList();

                case SortKey.DirectoryFullName:
                    if( orderBy == OrderBy.Asc ) return list.OrderBy(f => f.DirectoryFullName).ToList();
                    else return list.OrderByDescending(f => f.DirectoryFullName).ToList();

                case SortKey.ProgramName:
                    if( orderBy == OrderBy.Asc ) return list.OrderBy(f => f.ProgramName).ToList();
                    else return list.OrderByDescending(f => f.ProgramName).ToList();

                case SortKey.Duration:
                    if( orderBy == OrderBy.Asc ) return list.OrderBy(f => f.Duration).ToList();
                    else return list.OrderByDescending(f => f.Duration).ToList();

                case SortKey.Name:
                    if( orderBy == OrderBy.Asc ) return list.OrderByNatural(f => f.Name).ToList();
                    else return list.OrderByDescendingNatural(f => f.Name).ToList();

                case SortKey.Bookmark:
                    if( orderBy == OrderBy.Asc ) return list.OrderBy(f => f.BookMark).ToList();
                    else return list.OrderByDescending(f => f.BookMark).ToList();

                default:
                    if( orderBy == OrderBy.Asc ) return list.OrderBy(f => f.Id).ToList();
                    else return list.OrderByDescending(f => f.Id).ToList();
            }
        }
        /// <summary>
        /// Groups items by Tag, with null becoming the default tag, then by ProgramName, tallying
        /// Count and TotalLength. The first item of a tag creates an entry with count 0 and the
        /// item's length, and the Contains branch below raises it to 1. A later item of a known
        /// program adds its length and raises the count. The entry appended for a new program
        /// carries count 1 and the item's length.
        /// </summary>
        public static Dictionary<string, List<ProgramInfo>> GetProgramInfo(List<RecordItem> result) {
            var tmp = new Dictionary<string, List<ProgramInfo>>();
            if( result == null || result.Count == 0 ) return tmp;

            foreach( var item in result ) {
                var tag = item.Tag ?? _defaultTag;
                ProgramInfo pi;
                List<ProgramInfo> list;
                if( tmp.ContainsKey(tag) ) {
                    list = tmp[tag];
                    pi = list.Where(g => g.Program == item.ProgramName)
                             .FirstOrDefault();
                    if( pi == null ) {
                        pi = new ProgramInfo(item.ProgramName, tag, 1);
                    }
                    pi.TotalLength += item.Length;
                }
                else {
                    pi = new ProgramInfo(item.ProgramName, tag, 0);
                    pi.TotalLength += item.Length;
                    list = new List<ProgramInfo>() { pi };
                    tmp.Add(tag, list);
                }
                if( list.Contains(pi) ) {
                    pi.Count += 1;
                }
                else {
                    pi = new ProgramInfo(item.ProgramName, tag, 1);
                    pi.TotalLength += item.Length;
                    list.Add(pi);
                }
            }

            // Sorting happens only when some item had a null Tag: keys and the programs within
            // each key are ordered, and the default group, left unsorted, is added back last. With
            // no such item, the dictionary is returned in first-seen order with programs unsorted.
            if( tmp.ContainsKey(_defaultTag) ) {
                var temp = tmp[_defaultTag];
                tmp.Remove(_defaultTag);
                tmp = tmp.OrderBy(p => p.Key)
                         .ToDictionary(p => p.Key,
                                       p => p.Value.OrderBy(y => y.Program).ToList());
                tmp.Add(_defaultTag, temp);
            }
            return tmp;
        }
        /// <summary>
        /// Asks the Windows shell, through the late-bound Shell.Application COM object, for detail
        /// column 27 of the file in its folder and returns that text as given. Missing or empty
        /// files get the default "00:00:00" without touching the shell.
        /// </summary>
        public static string GetDuration(string filePath) {
            if( !File.Exists(filePath) ) return _defaultDuration;

            var fi = new FileInfo(filePath);
            if( fi.Length == 0 ) return _defaultDuration;

            var type = Type.GetTypeFromProgID("Shell.Application");
            dynamic shell = Activator.CreateInstance(type);
            var folder = shell.NameSpace(fi.DirectoryName);
            var file = folder.ParseName(fi.Name);
            string value = folder.GetDetailsOf(file, 27);

            return value ?? "取得できません";
        }
        public static void SetCounter(int value = 0) => _counter = value;
        /// <summary>
        /// For currentDir "C:\w" and FileName "a.ts" this gives "C:\w\encResult\a.ts_encinfo.txt".
        /// </summary>
        public static string GetLogFilePath(RecordItem ri, string currentDir) => Path.Combine(currentDir, _encodeLog_SaveDirectory, ri.FileName + _encodeLog_Suffix);



        #endregion


        #region CheckUpDate

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Returns the source wrapped, unchanged, when it is empty, a check is already running, or
        /// the directory is missing. Otherwise it creates a fresh cancellation source, runs
        /// CheckUpDate_Internal on the thread pool and awaits it. It then passes _taskSub and
        /// _ctsSub to UTask.Dispose and clears _canceled. The source list itself is never edited;
        /// changes come back in the result's Items.
        /// </summary>
        public static async Task<UpDateItem<RecordItem>> CheckUpDate(string directory, List<RecordItem> source) {
            if( !(source.Count != 0 && _taskSub == null) ||
                    !Directory.Exists(directory) ) return new UpDateItem<RecordItem> { Items = source };

            using( var task = Task.Run(async () => {
                // A new source on every run, so a cancellation from an earlier check does not
                // carry into this one.
                _ctsSub = new CancellationTokenSource();
                _ctnSub = _ctsSub.Token;

                _taskSub = Task.Run(() => CheckUpDate_Internal(directory, source), _ctnSub);
                var update = await _taskSub;
                UTask.Dispose(ref _taskSub, ref _ctsSub, false);

                if( update.IsChanged ) {
                    Console.WriteLine("\nリストが更新されました\n");
                }
                _canceled = false;
                return update;
            }) ) {
                return await task;
            }
        }

        /// <summary>
        /// Path-based equality used with Except in Test, unlike the Length and RecDate rule of the
        /// == operator.
        /// </summary>
        internal class CompareFullName : IEqualityComparer<RecordItem> {
            public bool Equals(RecordItem x, RecordItem y) => x?.FullName == y?.FullName;
            public int GetHashCode(RecordItem ri) => ri.FullName.GetHashCode();
        }
        /// <summary>
        /// Compares the disk against source in stages. It counts matching files, stops early when
        /// nothing differs, and otherwise copies the list, rescans and repairs the copy for moves,
        /// then for additions or removals. The result carries IsChanged, a DifferenceType and a
        /// count, and carries Items only when something changed.
        /// </summary>
        private static UpDateItem<RecordItem> CheckUpDate_Internal(string directory, List<RecordItem> source) {
            Common.StopWatch.Start();
            var item = new UpDateItem<RecordItem>();
            DifferenceType type = DifferenceType.NoChange;
            int count = 0;
            bool isChanged = false;
            bool isMoved = false;
            var newList = new List<RecordItem>();
            try {
                Console.WriteLine("検査開始");

                var diskCount = Common.IO.GetAllFileInfo(directory, true, _ctsSub)
                                          .Count(f => {
                                              _ctnSub.ThrowIfCancellationRequested();
                                              return !IsDenyDirectory(f.DirectoryName) && _allowExtentions.Contains(f.Extension);
                                          });
                // A cancelled scan comes back empty, so it must stop here before it counts as all deleted.
                _ctnSub.ThrowIfCancellationRequested();
                // With no matching files on disk, every entry is reported removed and the empty
                // newList is handed back. source is left as it is.
                if( diskCount == 0 ) {
                    isChanged = true;
                    type = DifferenceType.Decrease;
                    count = source.Count;
                    return item;
                }

                // Entries whose recorded path still exists on disk.
                var sourceCount = source.Count;
                var existCount = source.Count(ri => {
                    _ctnSub.ThrowIfCancellationRequested();
                    return File.Exists(ri.FullName);
                });
              
                Console.WriteLine("\t=> 実存ファイル数と、ファイルインデックス数が合うか検査");
                // For example, 10 entries, 10 files on disk and 9 existing paths gives isChanged
                // false and isMoved true, which is one renamed or moved file. 10 entries, 11 files
                // and 10 existing paths gives isChanged true and isMoved false.
                isChanged = diskCount != sourceCount;
                isMoved = diskCount != existCount;

                // Neither condition means NoChange with count 0, and the rest of the work is
                // skipped.
                if( !(isChanged | isMoved) ) return item;

                Console.WriteLine("\t=> 比較用コピーリスト生成");
                // The repairs below edit this copy, built from Clone<RecordItem> of each entry, so
                // source is left as it was.
                newList.AddRange(source.Select(ri => ri.Clone<RecordItem>()));

                Console.WriteLine("\t=> ファイルリスト生成");
                // Rescanned items get fresh Ids from 1; moved entries later take their old Id back
                // through the copy constructor.
                RecordItem.SetCounter();
                var localFiles = Common.IO.GetAllFileInfo(directory, true, _ctsSub)
                                           .Where(f => {
                                               _ctnSub.ThrowIfCancellationRequested();
                                               return !IsDenyDirectory(f.DirectoryName) && _allowExtentions.Contains(f.Extension);
                                           })
                                           .Select(f => new RecordItem(f))
                                           .ToList();
             
                Console.WriteLine("\t=> 移動確認");
                // FileMoved returns a net count: found moves add one, vanished files subtract one.
                if( isMoved ) {
                    count = FileMoved(newList, localFiles);
                    type = DifferenceType.Moved;
                }
                Console.WriteLine("\t=> 増減確認");
                // Also runs when the move step left the lists with different lengths. The type is
                // overwritten, so a check that both moved and added files reports Increase.
                if( isChanged || newList.Count != localFiles.Count ) {
                    count += FileChanged(newList, localFiles, out bool isGain);
                    type = isGain ? DifferenceType.Increase : DifferenceType.Decrease;
                }
                // Forces IsChanged so the repaired list is returned even when the file counts were
                // equal.
                if( isMoved ) {
                    isChanged = isMoved;
                }
            }
            catch( OperationCanceledException ) {
                _canceled = true;
                isChanged = false;
                type = DifferenceType.NoChange;
                Console.WriteLine(nameof(CheckUpDate) + " is Canceled.");
            }
            catch( Exception ) {
                _canceled = true;
                isChanged = false;
                type = DifferenceType.NoChange;
            }
            finally {
                item.IsChanged = isChanged;
                item.Type = type;
                item.Count = count;
                if( item.IsChanged ) {
                    item.Items = newList;
                }
                System.GC.Collect();
            }
            return item;
        }
        /// <summary>
        /// Each entry whose path is gone is looked up in the fresh scan with ==, that is by equal
        /// Length and RecDate. With no match the entry is removed. With a match it is replaced by
        /// an item at the new path that keeps the old user state. For example, three renamed files
        /// and one deleted file return 2.
        /// </summary>
        private static int FileMoved(List<RecordItem> checkedList, List<RecordItem> localFileList) {
            var missing = checkedList.Where(ri => !File.Exists(ri.FullName))
                                     .ToList();
            int count = 0;
            if( missing.Count > 0 ) {
                foreach( var ri in missing ) {
                    _ctnSub.ThrowIfCancellationRequested();

                    RecordItem result = localFileList.FirstOrDefault(f => f == ri);
                    if( result == null ) {
                        Console.WriteLine($"\t削除されています => {ri}");
                        checkedList.Remove(ri);
                        count--;
                    }
                    else {
                        result = new RecordItem(result.FullName, ri);
                        Collection.Replace(checkedList, ri, result);
                        count++;
                        Console.WriteLine($"\t{ri.FullName} => {result.FullName}");
                    }
                }
            }
            if( count > 0 ) {
                Console.WriteLine($"\t=> {count}個 ファイルが移動されています");
            }
            return count;
        }
        /// <summary>
        /// The direction comes from the list sizes, and the returned count is only their
        /// difference. For example, 8 checked and 10 local gives isGain true and 2. Local files
        /// whose FullName is not in checkedList are appended. When local is shorter, checked
        /// entries missing from disk are collected and removed. Equal sizes return 0 with isGain
        /// false.
        /// </summary>
        private static int FileChanged(List<RecordItem> checkedList, List<RecordItem> localFileList, out bool isGain) {
            var _isGain = localFileList.Count > checkedList.Count;
            isGain = _isGain;
            var longerList = _isGain ? localFileList : checkedList;
            var otherList = _isGain ? checkedList : localFileList;
            var count = longerList.Count - otherList.Count;

            if( count == 0 ) {
                return count;
            }

            if( _isGain ) {
                Console.WriteLine($"\t=> {count}個 増えてます");
            }
            else {
                Console.WriteLine($"\t=> {count}個 減ってます");
            }

            object obj = new object();
            var po = new ParallelOptions() {
                CancellationToken = _ctnSub,
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };
            var deletelist = new List<RecordItem>();

            // The whole body runs under the lock, so appends to checkedList and deletelist never
            // overlap, and the loop effectively handles one item at a time.
            Parallel.ForEach(longerList, po, (ri1) => {
                lock( obj ) {
                    po.CancellationToken.ThrowIfCancellationRequested();

                    bool result = otherList.Any(ri2 => ri2.FullName == ri1.FullName);
                    if( result ) return;
                    Console.WriteLine("\t=> " + ri1.FullName);

                    if( _isGain ) {
                        checkedList.Add(ri1);
                    }
                    else {
                        deletelist.Add(ri1);
                    }
                }
            });

            // Removal waits until after the loop because, in the loss case, checkedList is the
            // list being iterated. Contains uses the overridden Equals, so an entry with the same
            // Length and RecDate as a listed one is removed too.
            var result1 = checkedList.RemoveAll(ri => deletelist.Contains(ri));
            return count;
        }
        /// <summary>
        /// Sets the flag and passes the shared task and source to UTask.Dispose with cancellation
        /// requested. A running check that sees the token ends through its
        /// OperationCanceledException path and reports no change. Always returns true.
        /// </summary>
        public static bool CheckUpDateCancel() {
            _canceled = true;
            UTask.Dispose(ref _taskSub, ref _ctsSub, _canceled);
            return true;
        }

        /// <summary>
        /// Synchronous counterpart of the update check that edits source in place. Additions and
        /// removals are matched by FullName through CompareFullName, and moves by ==. Returns false
        /// only when both the list size and the count of existing paths equal the disk count.
        /// </summary>
        public static bool Test(string directory, ref List<RecordItem> source) {
            var localFiles = Common.IO.GetAllFileInfo(directory, true, _ctsSub)
                                        .Select(f => new RecordItem(f))
                                        .Where(f => f.Id >= 0)
                                        .ToList();
            var existFiles = source.Where(f => File.Exists(f.FullName)).ToList();

            var isChanged = !(localFiles.Count == source.Count);
            var isMoved = !(localFiles.Count == existFiles.Count);
            Console.WriteLine("\n\n" +
                $"isChanged: {isChanged}, " +
                $"isMoved: {isMoved}, " +
                $"source.Count: {source.Count}, " +
                $"localFiles.Count: {localFiles.Count}," +
                $" {directory}");
            Console.WriteLine("---------------------------------------------------------\n\n");
            if( !(isChanged || isMoved) ) {
                Console.WriteLine($"変更なしです => {localFiles.Count}, {source.Count}, {directory}");
                return false;
            }
            List<RecordItem> except;

            if( isChanged ) {
                // The larger side decides whether the path difference is added to source or
                // removed from it.
                except = localFiles.Count > source.Count ?
                                    localFiles.Except(source, new CompareFullName()).ToList() :
                                    source.Except(localFiles, new CompareFullName()).ToList();
                if( except.Count > 0 ) {
                    if( localFiles.Count > source.Count ) {
                        except.ForEach(e => Console.WriteLine(e));
                        Console.WriteLine($"{except.Count} 個ふえてます => {source.Count}, {except.Count}, {directory}\n\n");
                        source.AddRange(except);
                    }
                    else {
                        except.ForEach(e => Console.WriteLine(e));
                        Console.WriteLine($"{except.Count} 個へってます => {source.Count}, {except.Count}, {directory}\n\n");
                        source.RemoveAll(f => except.Contains(f));
                    }
                }
            }

            if( isMoved ) {
                // Entries whose paths no longer exist are paired with a scanned file by Length and
                // RecDate. Unmatched entries are removed, and matched ones are replaced by an item
                // at the new path that keeps their user state.
                except = source.Except(existFiles, new CompareFullName()).ToList();
                if( except.Count > 0 ) {
                    Console.WriteLine($"Moved => {source.Count}, {except.Count}, {directory}");
                    foreach( var item in except ) {
                        var fi = localFiles.FirstOrDefault(f => f == item);
                        if( fi == default ) {
                            Console.WriteLine("みつかりません => " + item.FullName);
                            source.Remove(item);
                            continue;
                        }
                        Console.WriteLine(fi);

                        Collection.Replace(source, item, new RecordItem(fi.FullName, item));
                    }
                }
                // Appends any scanned file still absent by path, covering new files found
                // alongside the moves.
                source.AddRange(localFiles.Except(source, new CompareFullName()));
            }
            return true;
        }

        #endregion


        #region DIsposeable / Override

        /// <summary>
        /// Used by the console logging in FileMoved, FileChanged and Test.
        /// </summary>
        public override string ToString() => $"{Id}) {IsRoot} {RecDate}, {FullName}, {Tag}, {ProgramName}, {SubProgramName}, {Depth}";
        /// <summary>
        /// Everything released here is static and shared by all instances, so the finaliser runs
        /// this only at process shutdown, once, and not when one discarded item is collected.
        /// </summary>
        private void Dispose() {
            if( _isDisposed ) return;
            _isDisposed = true;

            try {
                _taskSub?.Dispose();
                _taskSub = null;
                _ctsSub?.Dispose();
                _ctsSub = null;
            }
            catch( Exception ) {
            }


            _watcher?.Dispose();
            _watcher = null;

            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Runs Dispose only while the process is shutting down; ordinary collection of an item
        /// releases nothing.
        /// </summary>
        ~RecordItem() { if( Environment.HasShutdownStarted ) Dispose(); }

        /// <summary>
        /// Path and name are ignored: two items are equal when Length and RecDate match, so a
        /// renamed or moved file still equals its old entry. Two nulls are equal. A null against a
        /// non-null is not, because the null-conditional gives null for one side only.
        /// </summary>
        public static bool Equals(RecordItem a, RecordItem b) {
            var result =
            a?.Length == b?.Length &&
            a?.RecDate == b?.RecDate;
            return result;
        }
        /// <summary>
        /// Routes == to the Length and RecDate rule, so lookups such as f == ri in FileMoved and
        /// Test use it. fi == default there is true only when fi is null.
        /// </summary>
        public static bool operator ==(RecordItem a, RecordItem b) {
            return Equals(a, b);
        }
        public static bool operator !=(RecordItem a, RecordItem b) {
            return !Equals(a, b);
        }
        /// <summary>
        /// A non-RecordItem argument throws InvalidCastException from the cast. List Contains,
        /// Remove and RemoveAll calls on these items in this class also match by Length and
        /// RecDate.
        /// </summary>
        public override bool Equals(object obj) {
            return Equals(this, (RecordItem)obj);
        }

        #endregion
    }
}
