/*
 * Tests the recording catalogue against a temporary folder tree. This covers RecordItem listing,
 * sorting, per-programme totals and change detection, the TVDB tag and name rules, CSV reading
 * with grid view and save, paged HTML output, and the small Net helpers. Each ItemsTests instance
 * builds a fresh tree under its own folder, rewrites the two csv files beside the assembly and
 * reloads TVDB. That reload matters because TVDB keeps its state statically and several tests
 * repoint it. Expected counts and byte totals follow from the sizes given to Make, so changing a
 * fixture file means rechecking those numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using calvaVan.Items;
using calvaVan.Net;
using Xunit;

namespace calvaVan.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the constructor and Dispose bracket every
    /// test with its own tree.
    /// </summary>
    public class ItemsTests : IDisposable
    {
        /// <summary>
        /// Every csv fixture is written in Shift_JIS, and one saved grid file is read back with it
        /// as well.
        /// </summary>
        private static readonly Encoding Sjis = Encoding.GetEncoding("shift_jis");
        private readonly string _root;

        /// <summary>
        /// A folder of recordings under /tmp, and csv/tvdb.csv and csv/replace.csv beside the assembly.
        /// </summary>
        public ItemsTests()
        {
            // The GUID level gives each instance its own folder. Dispose removes that GUID folder,
            // so the html and csv files the tests write under _root go with it.
            _root = Path.Combine("/tmp/calvaVan-items", Guid.NewGuid().ToString("N"), "rec");
            // Six of these files become items: three at the top, one in a programme folder, one
            // under ARCHIVES and one mp3. The encResult copy and memo.txt are left out of
            // listings.
            Make("番組 (20200101-1900).ts", 1000);
            Make("番組 (20200102-2100).mp4", 3000);
            Make("ニュース (20200103-0700).ts", 2000);
            Make("番組/番組 第1話「サブ」.mp4", 400);
            Make("ARCHIVES/ニュース (20190101-0600).ts", 500);
            Make("encResult/番組 (20200104-1900).ts", 600);
            Make("曲/歌.mp3", 100);
            Make("memo.txt", 10);
            // A header row plus three rows. 番組 is tagged アニメ, so most recordings here resolve to
            // that tag, while ニュース and 曲 have no row and fall to TVDB.DefaultGenre.
            File.WriteAllText(SystemPath.TVDB, "タグ,番組名\r\nアニメ,番組\r\nドラマ,ドラマ\r\nアニメ,別番組\r\n", Sjis);
            File.WriteAllText(SystemPath.Replace, "前,後\r\nＳＰ,スペシャル\r\n", Sjis);
            // TVDB keeps its paths and table statically. Resetting and reloading here undoes the
            // repointing done by TagLookupOrder and ProgramNameReplace.
            TVDB.SetPath_TVDB(SystemPath.TVDB);
            TVDB.SetPath_Replace(SystemPath.Replace);
            TVDB.Reload();
        }

        /// <summary>
        /// Deletes the GUID folder rather than rec, so anything written beside rec goes too.
        /// </summary>
        public void Dispose() => Directory.Delete(Path.GetDirectoryName(_root), true);

        /// <summary>
        /// Writes zero-filled content of the given size, so an item's Length equals size. Parent
        /// folders are created first so that nested names such as 番組/… work.
        /// </summary>
        private string Make(string name, int size)
        {
            var path = Path.Combine(_root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        /// <summary>
        /// Recursive listing of _root with an optional sort, used by most tests as the baseline
        /// list.
        /// </summary>
        private List<RecordItem> All(SortKey key = SortKey.None, OrderBy order = OrderBy.Asc)
            => RecordItem.GetAllRecordItems(_root, SearchOption.AllDirectories, key, order);

        [Fact]
        public void GetAllRecordItems_IndexesFolder()
        {
            // Top level only gives three items: the two 番組 files and the ニュース file. Subfolders are
            // not searched and memo.txt is not a recording.
            var top = RecordItem.GetAllRecordItems(_root, SearchOption.TopDirectoryOnly);
            Assert.Equal(3, top.Count);
            // Ids are expected to run from 1 to 6 in the order the list is returned.
            var items = All();
            Assert.Equal(Enumerable.Range(1, 6), items.Select(i => i.Id));
            Assert.DoesNotContain(items, i => i.FullName.Contains("encResult") || i.Extension == ".txt");

            // Name drops the date stamp but keeps the extension, so 番組 (20200101-1900).ts gives
            // 番組.ts. The same stamp gives a RecDate of 2020-01-01 19:00.
            var rec = items.Single(i => i.FileName == "番組 (20200101-1900).ts");
            Assert.Equal(new DateTime(2020, 1, 1, 19, 0, 0), rec.RecDate);
            Assert.Equal("アニメ", rec.Tag);
            Assert.Equal("#アニメ", rec.HashTag);
            Assert.Equal("番組", rec.ProgramName);
            Assert.Equal("番組.ts", rec.Name);
            Assert.Null(rec.SubProgramName);
            Assert.Equal(1000, rec.Length);
            Assert.False(string.IsNullOrEmpty(rec.Size));
            Assert.True(rec.IsRoot);
            Assert.False(rec.HasSeries);

            // An episode file inside a folder named after the programme counts as a series. Its
            // Name keeps the full file name, and the episode text becomes SubProgramName.
            var series = items.Single(i => i.FileName.Contains("第1話"));
            Assert.True(series.HasSeries);
            Assert.Equal("番組", series.ProgramName);
            Assert.Equal("第1話「サブ」", series.SubProgramName);
            Assert.Equal("アニメ", series.Tag);
            Assert.Equal(series.FileName, series.Name);

            // The mp3 has no date stamp, so RecDate comes from the last write time. Its programme
            // is the folder name 曲, which has no TVDB row, hence the default genre; the ARCHIVES
            // item is the one that is not at the root.
            var song = items.Single(i => i.Extension == ".mp3");
            Assert.True(song.HasSeries);
            Assert.Equal("曲", song.ProgramName);
            Assert.Equal(TVDB.DefaultGenre, song.Tag);
            Assert.Equal(File.GetLastWriteTime(song.FullName), song.RecDate);
            Assert.False(items.Single(i => i.DirectoryName == "ARCHIVES").IsRoot);

            // The log path is the given base folder, then encResult, then the full file name with
            // _encinfo.txt appended.
            Assert.Equal(Path.Combine("/x", "encResult", "番組 (20200101-1900).ts_encinfo.txt"), RecordItem.GetLogFilePath(rec, "/x"));
        }

        [Fact]
        public void DateInfo_ReadsStamp()
        {
            // Capture takes the leading space and the parentheses too, so removing Value strips
            // the whole suffix.
            Assert.Equal(" (20200101-1900)", DateInfo.Capture("番組 (20200101-1900)").Value);
            // A six-digit time adds seconds: 190030 gives 19:00:30.
            Assert.Equal(new DateTime(2020, 1, 1, 19, 0, 30), DateInfo.GetRecodeTime(new FileInfo(Make("番組 (20200101-190030).ts", 1))));
            // A bare eight-digit date with no time gives midnight of that day.
            Assert.Equal(new DateTime(2020, 3, 15), DateInfo.GetRecodeTime(new FileInfo(Make("動画 20200315.mp4", 1))));
            // Seven digits are not read as a date, so the file's last write time is used instead.
            var plain = new FileInfo(Make("番組 2020011.ts", 1));
            Assert.Equal(plain.LastWriteTime, DateInfo.GetRecodeTime(plain));
            Assert.False(DateInfo.Capture("番組").Success);
        }

        [Fact]
        public void OrderByRequest_SortsByEachKey()
        {
            // Each key is paired with the property it should sort by. Comparing the projected
            // values rather than the items keeps ties, such as equal tags, durations or bookmarks,
            // from failing the test.
            var keys = new Dictionary<SortKey, Func<RecordItem, object>>
            {
                { SortKey.None, i => i.Id }, { SortKey.Date, i => i.RecDate }, { SortKey.Size, i => i.Length },
                { SortKey.Tag, i => i.Tag }, { SortKey.DirectoryFullName, i => i.DirectoryFullName },
                { SortKey.ProgramName, i => i.ProgramName }, { SortKey.Duration, i => i.Duration }, { SortKey.Bookmark, i => i.BookMark },
            };
            foreach (var key in keys)
            {
                // LINQ OrderBy is the reference for ascending order and OrderByDescending for
                // Desc.
                Assert.Equal(All().OrderBy(key.Value).Select(key.Value), All(key.Key).Select(key.Value));
                Assert.Equal(All().OrderByDescending(key.Value).Select(key.Value), All(key.Key, OrderBy.Desc).Select(key.Value));
            }
            // Worked case: the smallest files are 歌.mp3 at 100 bytes, the episode at 400 and the
            // archived ニュース at 500.
            Assert.Equal(new[] { 100, 400, 500 }, All(SortKey.Size).Take(3).Select(i => (int)i.Length));
            // Name sorting is number-aware; a plain string order would put 番組10 before 番組2.
            var named = new[] { "番組10", "番組2", "番組1" }.Select(n => new RecordItem { Name = n }).ToList();
            Assert.Equal(new[] { "番組1", "番組2", "番組10" }, RecordItem.OrderByRequest(named, SortKey.Name).Select(i => i.Name));
            // Descending gives 番組10, 番組2, 番組1, which is also the input order here.
            Assert.Equal(new[] { "番組10", "番組2", "番組1" }, RecordItem.OrderByRequest(named, SortKey.Name, OrderBy.Desc).Select(i => i.Name));
            // An empty list sorts to an empty result rather than throwing.
            Assert.Empty(RecordItem.OrderByRequest(new List<RecordItem>(), SortKey.Date));
        }

        [Fact]
        public void GetProgramInfo_CountsPerTagAndProgramme()
        {
            // Totals are per tag and programme. アニメ/番組 has the two top-level files and the
            // episode, 1000 + 3000 + 400 = 4400. The encResult copy is not listed, so it adds
            // nothing.
            var info = RecordItem.GetProgramInfo(All());
            Assert.Equal(new[] { "アニメ", TVDB.DefaultGenre }, info.Keys);
            var anime = Assert.Single(info["アニメ"]);
            Assert.Equal(("番組", 3, 4400L), (anime.Program, anime.Count, anime.TotalLength));
            // Under the default genre, ニュース counts the top-level file and the ARCHIVES copy, 2000
            // + 500 = 2500, and 曲 counts the mp3 alone at 100.
            var other = info[TVDB.DefaultGenre].ToDictionary(p => p.Program);
            Assert.Equal((2, 2500L), (other["ニュース"].Count, other["ニュース"].TotalLength));
            Assert.Equal((1, 100L), (other["曲"].Count, other["曲"].TotalLength));
            // A null list yields an empty result.
            Assert.Empty(RecordItem.GetProgramInfo(null));
        }

        [Fact]
        public async Task CheckUpDate_ReportsChanges()
        {
            var source = All();
            // An unchanged folder reports NoChange with IsChanged false.
            var same = await RecordItem.CheckUpDate(_root, source);
            Assert.Equal((false, DifferenceType.NoChange), (same.IsChanged, same.Type));

            // One new file gives Increase with Count 1, and Items is the new full list of 7.
            Make("ドラマ (20200105-2200).ts", 700);
            var gain = await RecordItem.CheckUpDate(_root, source);
            Assert.Equal((true, DifferenceType.Increase, 1, 7), (gain.IsChanged, gain.Type, gain.Count, gain.Items.Count));
            Assert.Contains(gain.Items, i => i.FileName.StartsWith("ドラマ"));

            // Each step feeds the previous result back in as the source, so the changes are
            // measured one at a time.
            source = gain.Items;
            // One deletion gives Decrease with Count 1, leaving 6. The 2019 ニュース under ARCHIVES
            // stays, hence the StartsWith check on ニュース (2020.
            File.Delete(Path.Combine(_root, "ニュース (20200103-0700).ts"));
            var loss = await RecordItem.CheckUpDate(_root, source);
            Assert.Equal((true, DifferenceType.Decrease, 1, 6), (loss.IsChanged, loss.Type, loss.Count, loss.Items.Count));
            Assert.DoesNotContain(loss.Items, i => i.FileName.StartsWith("ニュース (2020"));

            source = loss.Items;
            // The 1000-byte file is bookmarked and moved into ARCHIVES. This must be reported as
            // Moved, not as a delete plus an add. The item keeps its Id and BookMark, while IsRoot
            // now reads false.
            var old = source.Single(i => i.Length == 1000);
            old.BookMark = true;
            File.Move(old.FullName, Path.Combine(_root, "ARCHIVES", old.FileName));
            var moved = await RecordItem.CheckUpDate(_root, source);
            Assert.Equal((true, DifferenceType.Moved, 1, 6), (moved.IsChanged, moved.Type, moved.Count, moved.Items.Count));
            var now = moved.Items.Single(i => i.Length == 1000);
            Assert.Equal((old.Id, true, false), (now.Id, now.BookMark, now.IsRoot));
            Assert.Contains("ARCHIVES", now.FullName);

            // One delete and one add in the same check give a net Count of 0 with type Increase,
            // and Items holds the new file.
            File.Delete(Path.Combine(_root, "番組 (20200102-2100).mp4"));
            Make("新番組 (20200106-2200).ts", 800);
            var both = await RecordItem.CheckUpDate(_root, moved.Items);
            Assert.Equal((true, DifferenceType.Increase, 0, 6), (both.IsChanged, both.Type, both.Count, both.Items.Count));
            Assert.Contains(both.Items, i => i.FileName.StartsWith("新番組"));

            // Emptying the folder reports a Decrease of all 6. The source list passed in still
            // holds 6 items afterwards.
            Directory.Delete(_root, true);
            Directory.CreateDirectory(_root);
            var none = await RecordItem.CheckUpDate(_root, both.Items);
            Assert.Equal((true, DifferenceType.Decrease, 6, 0, 6), (none.IsChanged, none.Type, none.Count, none.Items.Count, both.Items.Count));
        }

        [Fact]
        public async Task CheckUpDateCancel_StopsCheck()
        {
            // Creates 3000 small recordings spread over 30 folders with distinct sizes, so a check
            // takes long enough to be cancelled while it runs.
            for (int i = 0; i < 3000; i++) Make($"many/{i % 30}/番組{i} ({20200101 + i % 28}-{1000 + i % 50}).ts", i + 1);
            var source = All();
            Make("ドラマ (20200105-2200).ts", 700);
            var log = new StringWriter();
            var stdout = Console.Out;
            // The check writes its progress to Console.Out, and this method polls that text while
            // the check may still be writing. The synchronized wrapper is installed for that
            // reason.
            var sync = TextWriter.Synchronized(log);
            Console.SetOut(sync);
            var task = RecordItem.CheckUpDate(_root, source);
            bool Started() { lock (sync) return log.ToString().Contains("検査開始"); }
            while (!Started()) await Task.Delay(1);
            // CheckUpDateCancel returns true here because a check is under way.
            Assert.True(RecordItem.CheckUpDateCancel());
            var result = await task;
            Console.SetOut(stdout);
            // The source holds the 3000 generated files plus the six fixtures. The cancelled check
            // must leave that list alone and report NoChange.
            Assert.Equal(3006, source.Count);
            Assert.Equal((false, DifferenceType.NoChange), (result.IsChanged, result.Type));
            // The added ドラマ file is still unseen, so a fresh check finds it.
            Assert.True((await RecordItem.CheckUpDate(_root, source)).IsChanged);
        }

        [Fact]
        public void Test_UpdatesSource()
        {
            var source = All();
            // Test returns whether anything changed and replaces source, through ref, with the
            // updated list.
            Assert.False(RecordItem.Test(_root, ref source));
            Make("ドラマ (20200105-2200).ts", 700);
            Assert.True(RecordItem.Test(_root, ref source));
            Assert.Equal(7, source.Count);
            File.Delete(Path.Combine(_root, "ニュース (20200103-0700).ts"));
            Assert.True(RecordItem.Test(_root, ref source));
            Assert.Equal(6, source.Count);
            // After a move, the same Id now points at the ARCHIVES path.
            var old = source.Single(i => i.Length == 1000);
            File.Move(old.FullName, Path.Combine(_root, "ARCHIVES", old.FileName));
            Assert.True(RecordItem.Test(_root, ref source));
            var now = source.Single(i => i.Length == 1000);
            Assert.Equal((old.Id, Path.Combine(_root, "ARCHIVES", old.FileName)), (now.Id, now.FullName));
            File.Delete(Path.Combine(_root, "番組 (20200102-2100).mp4"));
            Make("新番組 (20200106-2200).ts", 800);
            // After a delete and an add together, the count stays at 6 and every listed path
            // exists.
            Assert.True(RecordItem.Test(_root, ref source));
            Assert.Equal((6, 6), (source.Count, source.Count(i => File.Exists(i.FullName))));
            Assert.Contains(source, i => i.FileName.StartsWith("新番組"));
        }

        [Fact]
        public void TVDB_TagLookupOrder()
        {
            // Reload finds three data rows; the header row is not counted.
            Assert.Equal(3, TVDB.Reload().Count);
            // A TVDB row wins over a # folder. 番組 is in the table, so the #時代劇 folder is ignored.
            Assert.Equal("アニメ", TVDB.TryGetTag(@"C:\rec\#時代劇\番組 (20200101-1900).ts"));
            // A programme with no row takes its tag from the #時代劇 folder name, without the #.
            Assert.Equal("時代劇", TVDB.TryGetTag(@"C:\rec\#時代劇\剣客 (20200101-1900).ts"));
            // With no row and no # folder, the hash tag is # plus the default genre.
            Assert.Equal("#" + TVDB.DefaultGenre, TVDB.TryGetHashTag(@"C:\rec\剣客 (20200101-1900).ts"));
            Assert.Equal("#アニメ", TVDB.TryGetHashTag(Path.Combine(_root, "番組 (20200101-1900).ts")));

            var other = Path.Combine(_root, "other.csv");
            File.WriteAllText(other, "タグ,番組名\r\n時代劇,剣客\r\n", Sjis);
            // Reloading from a missing file returns no rows, yet the previous table still answers
            // lookups, so 番組 keeps アニメ.
            TVDB.SetPath_TVDB(Path.Combine(_root, "none.csv"));
            Assert.Empty(TVDB.Reload());
            Assert.Equal("アニメ", TVDB.TryGetTag("番組 (20200101-1900).ts"));
            TVDB.SetPath_TVDB(other);
            // Reloading from other.csv replaces the table. 剣客 now resolves to 時代劇, and 番組 falls to
            // the default genre.
            Assert.Single(TVDB.Reload());
            // The null-list form puts すべて first, then the tags.
            Assert.Equal(new[] { "すべて", "時代劇" }, TVDB.GetGenreListByLinq(null));
            Assert.Equal("時代劇", TVDB.TryGetTag("剣客 (20200101-1900).ts"));
            Assert.Equal(TVDB.DefaultGenre, TVDB.TryGetTag("番組 (20200101-1900).ts"));
        }

        [Fact]
        public void TVDB_ProgramNames()
        {
            // The programme name is cut from the file name before the date stamp.
            Assert.Equal("番組", TVDB.GetProgramName("/r/番組 (20200101-1900).ts"));
            // A leading number and underscore are dropped.
            Assert.Equal("番組", TVDB.GetProgramName("/r/01_番組 (20200101-1900).ts"));
            // Text inside 【】 is taken as the name ahead of the rest.
            Assert.Equal("特集", TVDB.GetProgramName("/r/【特集】番組 (20200101-1900).ts"));
            // Here a space-separated English title keeps its first two words: The Movie Night
            // gives The Movie.
            Assert.Equal("The Movie", TVDB.GetProgramName("/r/The Movie Night (20200101-1900).ts"));
            // Episode files take the folder name, and mp4 or enc subfolders are skipped to reach
            // the programme folder above them.
            Assert.Equal("シリーズ", TVDB.GetProgramName("/r/シリーズ/番組 第1話「サブ」.mp4"));
            Assert.Equal("シリーズ", TVDB.GetProgramName("/r/シリーズ/mp4/番組 第2話.mp4"));
            Assert.Equal("シリーズ", TVDB.GetProgramName("/r/シリーズ/enc/番組 第3話.mp4"));
            Assert.Equal("曲", TVDB.GetProgramName("/r/曲/歌.mp3"));

            // A date-stamped file or a plain name is not a series; an episode marker or an mp3 is.
            Assert.False(TVDB.HasSeries("/r/番組 (20200101-1900).ts"));
            Assert.False(TVDB.HasSeries("/r/番組.ts"));
            Assert.True(TVDB.HasSeries("/r/番組 第1話.mp4"));
            Assert.True(TVDB.HasSeries("/r/歌.mp3"));

            // The text after ★ is the sub-name, while an episode marker keeps the whole 第1話「サブ」
            // part.
            Assert.Equal("サブ", TVDB.GetSubProgramName("番組 ★サブ.ts"));
            Assert.Equal("第1話「サブ」", TVDB.GetSubProgramName("番組 第1話「サブ」.mp4"));
            // With an extension but no sub-name the result is null, while a bare name with no
            // extension gives an empty string.
            Assert.Null(TVDB.GetSubProgramName("番組.ts"));
            Assert.Equal(string.Empty, TVDB.GetSubProgramName("番組"));
        }

        [Fact]
        public void TVDB_ProgramNameReplace()
        {
            // The default form drops the extension and keeps the date at the end. It also applies
            // replace.csv, so ＳＰ becomes スペシャル, and puts a space before 「.
            const string name = "/r/番組「サブ」ＳＰ (20200101-1900).ts";
            Assert.Equal("番組 「サブ」スペシャル (20200101-1900)", TVDB.ProgramNameReplace(name));
            // With true and Front, the date moves to the front and the extension is kept.
            Assert.Equal("(20200101-1900) 番組 「サブ」スペシャル.ts", TVDB.ProgramNameReplace(name, true, DatePosition.Front));
            Assert.Equal("番組 「サブ」スペシャル (20200101-1900)", TVDB.ProgramNameReplace(name, false, DatePosition.Rear));
            // A date already at the front stays there.
            Assert.Equal("(20200101-1900) 番組", TVDB.ProgramNameReplace("(20200101-1900) 番組.ts"));
            // A name with no date stamp keeps its extension even by default, and a space goes
            // before ＃.
            Assert.Equal("番組 ＃1.mp4", TVDB.ProgramNameReplace("番組＃1.mp4"));
            var replace = Path.Combine(_root, "replace.csv");
            File.WriteAllText(replace, "前,後\r\n番組,BANGUMI\r\n", Sjis);
            // ProgramNameReplace picks up a new replace file without a TVDB reload, so 番組 now
            // becomes BANGUMI.
            TVDB.SetPath_Replace(replace);
            Assert.Equal("BANGUMI ＃1.mp4", TVDB.ProgramNameReplace("番組＃1.mp4"));
        }

        [Fact]
        public void TVDB_GenresAndAddProgram()
        {
            // GetGenreList gives distinct tags in first-seen order. アニメ appears twice in the table
            // but only once here.
            Assert.Equal(new[] { "アニメ", "ドラマ" }, TVDB.GetGenreList());
            Assert.Equal(new[] { "すべて", "アニメ", "ドラマ" }, TVDB.GetGenreListByLinq(null));
            // With a given list and the hash flag, the list's entries come first, then すべて, then
            // each tag prefixed with #.
            Assert.Equal(new[] { "録画", "すべて", "#アニメ", "#ドラマ" }, TVDB.GetGenreListByLinq(new List<string> { "録画" }, true));

            // A programme missing from the table is appended with the default genre. 番組 is already
            // present, so the second call adds no row, leaving 3 + 1 = 4.
            TVDB.AddProgramByLinq(Path.Combine(_root, "新番組 (20200105-1900).ts"), SystemPath.TVDB);
            TVDB.AddProgramByLinq(Path.Combine(_root, "番組 (20200105-1900).ts"), SystemPath.TVDB);
            // The header line stays at the top after the append.
            Assert.Equal("タグ,番組名", File.ReadLines(SystemPath.TVDB).First());
            var rows = TVDB.Reload();
            Assert.Equal(4, rows.Count);
            Assert.Equal((TVDB.DefaultGenre, "新番組"), (rows[3].Cell1, rows[3].Cell2));
        }

        [Fact]
        public void Csv_ReadSaveAndView()
        {
            var path = Path.Combine(_root, "a.csv");
            // The fixture rows are a header, a quoted field, a tab-separated row and a one-field
            // row.
            File.WriteAllText(path, "名前,値\r\n\"番組\",1\r\n歌\t2\r\n一つ\r\n", Sjis);
            // CSV.Read returns the header as a row, strips quotes and splits on tab as well as
            // comma. It drops the one-field row.
            var rows = CSV.Read(path);
            Assert.Equal(new[] { "名前", "番組", "歌" }, rows.Select(r => r.Cell1));
            Assert.Equal(new[] { "値", "1", "2" }, rows.Select(r => r.Cell2));
            // The number skips leading rows: 2 skips the header and 番組, leaving only 歌.
            Assert.Equal("歌", Assert.Single(CSV.Read(path, 2)).Cell1);
            // Common.CSV reads the same file with one row skipped, giving 番組 and 歌, and Count
            // agrees at 2.
            Assert.Equal(new[] { "番組", "歌" }, Common.CSV.Read(path, 1).Select(r => r.Column1));
            Assert.Equal(2, Common.CSV.Count(path, 1));

            using (var form = new Form())
            {
                var dgv = new DataGridView { AllowUserToAddRows = false };
                form.Controls.Add(dgv);
                form.Show();
                // View returns the row count. The first line becomes the column headers, so two
                // rows remain.
                Assert.Equal(2, dgv.View(path));
                Assert.Equal(("名前", "番組"), (dgv.Columns[0].HeaderText, dgv.Rows[0].Cells[0].Value));
                // With true, the first line is data, giving three rows and generated headers
                // Columns0 and Columns1.
                Assert.Equal(3, dgv.View(path, true));
                Assert.Equal(("Columns1", "値"), (dgv.Columns[1].HeaderText, dgv.Rows[0].Cells[1].Value));

                var saved = Path.Combine(_root, "saved.csv");
                // Save with false writes the headers quoted and the cells bare, with no newline
                // after the last row.
                dgv.Save(saved, false);
                Assert.Equal("\"Columns0\",\"Columns1\"\r\n名前,値\r\n番組,1\r\n歌,2", File.ReadAllText(saved));
                // Viewing the saved file reads its header line as headers, so the three data rows
                // come back.
                Assert.Equal(3, dgv.View(saved));
                // Common.CSV.Save quotes every field; the result is read back here as Shift_JIS.
                Common.CSV.Save(dgv, saved);
                Assert.Equal(new[] { "\"Columns0\",\"Columns1\"", "\"名前\",\"値\"", "\"番組\",\"1\"", "\"歌\",\"2\"" }, File.ReadAllLines(saved, Sjis));
                Assert.Equal(3, Common.CSV.View(dgv, saved));
                Assert.Equal(("Columns0", "歌"), (dgv.Columns[0].HeaderText, dgv.Rows[2].Cells[0].Value));
                // A null cell is saved as an empty field and reads back as an empty string.
                dgv.Rows[0].Cells[0].Value = null;
                dgv.Save(saved, false);
                Assert.Equal(3, dgv.View(saved));
                Assert.Equal(("", "値"), (dgv.Rows[0].Cells[0].Value, dgv.Rows[0].Cells[1].Value));
                // A quoted field keeps its comma.
                dgv.Rows[0].Cells[0].Value = "a,b";
                dgv.Save(saved);
                Assert.Equal(3, dgv.View(saved));
                Assert.Equal("a,b", dgv.Rows[0].Cells[0].Value);
            }
        }

        [Fact]
        public async Task Html_WritesPagedList()
        {
            var items = All();
            // The 3000-byte recording is deleted after listing, so the list holds six items but
            // only five files exist.
            var gone = items.Single(i => i.Length == 3000).FullName;
            File.Delete(gone);
            var html = new Html(_root);
            // Two rows per page, so the five existing files give pages of 2, 2 and 1.
            html.SetChunkSize(2);
            // A chunk size of 0 is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => html.SetChunkSize(0));
            var dir = await html.MakeHtmlAsync(items, "rec", "録画一覧", null, 1, true);
            // Pages go to an html folder under the folder given to the constructor.
            Assert.Equal(Path.Combine(_root, "html"), dir);
            var pages = Enumerable.Range(1, 3).Select(n => File.ReadAllText(Path.Combine(dir, $"rec_{n}.html"))).ToList();
            foreach (var page in pages)
            {
                // Each page must hold exactly one table, opened once and closed once.
                Assert.Equal(1, page.Split(new[] { "<table" }, StringSplitOptions.None).Length - 1);
                Assert.Equal(1, page.Split(new[] { "</table>" }, StringSplitOptions.None).Length - 1);
                Assert.Contains("<title>録画一覧</title>", page);
            }
            // The first page shows 前 as plain text, links 次 to page 2 and carries numbered links
            // such as 3. The middle page links both ways, and the last page shows 次 as plain text.
            Assert.Contains("&lt; 前 | <a href=\"rec_2.html\">次 &gt;</a>", pages[0]);
            Assert.Contains("<a href=\"rec_3.html\">3</a>", pages[0]);
            Assert.Contains("<a href=\"rec_1.html\">&lt; 前</a> | <a href=\"rec_3.html\">次 &gt;</a>", pages[1]);
            Assert.Contains("<a href=\"rec_2.html\">&lt; 前</a> | 次 &gt;</div>", pages[2]);
            // Row numbers run on across pages, so the last page's single row is number 5.
            Assert.Contains("<td>5</td>", pages[2]);
            // The deleted file is left out, and every other item appears through MakeATag's link
            // markup.
            Assert.DoesNotContain(pages, p => p.Contains(gone));
            foreach (var item in items.Where(i => i.FullName != gone))
                Assert.Contains(pages, p => p.Contains(html.MakeATag(item.FullName)));
            // In the href, # is percent-encoded as %23 and & becomes &amp;. The link text escapes
            // only the &.
            Assert.Equal("<a href=\"file:///r/%23tag/a&amp;b.ts\">/r/#tag/a&amp;b.ts</a>", html.MakeATag("/r/#tag/a&b.ts", false));

            // Rewriting with ten per page leaves only rec_1.html, so the earlier rec_2 and rec_3
            // pages are removed.
            html.SetChunkSize(10);
            await html.MakeHtmlAsync(items, "rec");
            Assert.Equal(new[] { "rec_1.html" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            // An empty list writes nothing and returns null.
            Assert.Null(await html.MakeHtmlAsync(new List<RecordItem>(), "rec"));
        }
    }
}

namespace calvaVan.Tests
{
    /// <summary>
    /// Checks the string extensions, Url parsing, and the Request, FormData and CSS types.
    /// </summary>
    public class NetTests
    {
        [Fact]
        public void WebUtility_Strings()
        {
            // Tags and the newline are removed, leaving only the text.
            Assert.Equal("ab", "<p>a<br>\nb</p>".StripTags());
            Assert.Equal("<a> & \"", "&lt;a&gt; &amp; &quot;".HtmlSpecialChars_Decode());
            // UrlDecode turns + into a space and decodes UTF-8 percent bytes, while %2B stays a
            // literal +.
            Assert.Equal("番組 a+b", "%E7%95%AA%E7%B5%84+a%2Bb".UrlDecode());
        }

        [Fact]
        public void Url_Parts()
        {
            var url = new Url("https://www.sub.example.co.jp/a/b.html?x=1&y=%E7%95%AA%E7%B5%84");
            // Host labels are read from the right: jp is Top, co Second, example Third, sub Sub
            // and www Host.
            Assert.Equal(("https", "www", "sub", "example", "co", "jp"), (url.Scheme, url.Host, url.Sub, url.Third, url.Second, url.Top));
            Assert.Equal(new[] { "sub", "example", "co", "jp" }, url.Domains);
            // Path has no leading slash, and query values are percent-decoded.
            Assert.Equal("a/b.html", url.Path);
            Assert.Equal(new[] { "a", "b.html" }, url.Pathes);
            Assert.Equal(new Dictionary<string, string> { { "x", "1" }, { "y", "番組" } }, url.Query);
            Assert.Equal("https://www.sub.example.co.jp/", url.Domain());
            Assert.Equal("http://a.jp/", new Url("http://a.jp/").Domain());
            // A port is not part of the path.
            Assert.Equal("a/b", new Url("http://a.jp:8000/a/b?x=1").Path);
            Assert.Equal("a b", new Url("http://a.jp/?q=a+b").Query["q"]);
            // A repeated key keeps its last value.
            Assert.Equal("2", new Url("http://a.jp/?x=1&x=2").Query["x"]);
            // With only two labels, the name before jp lands in Third, and a port does not change
            // that.
            Assert.Equal(("jp", "a"), (new Url("http://a.jp").Top, new Url("http://a.jp:8000").Third));
            // An ftp URL gives a null Scheme.
            Assert.Null(new Url("ftp://a.jp/").Scheme);
            // Combine skips null parts and joins the rest with /.
            Assert.Equal("a/b/c", Url.Combine("a", "b", null, "c"));
        }

        [Fact]
        public void Request_FormData_Css_Texts()
        {
            var request = new Request("https://example.jp/", Methods.Post);
            Assert.Empty(request.Params);
            // A Multi form field prints as name=value without encoding.
            Assert.Equal("q=番組", new FormData("q", "番組", DataType.Multi).ToString());
            var css = new CSS { Selector = "body" };
            css.Properties.Add("color", "red");
            css.Properties.Add("margin", "0");
            // CSS prints the selector, then each property as [name] => value in insertion order.
            Assert.Equal("body, [color] => red, [margin] => 0", css.ToString());
        }
    }
}
