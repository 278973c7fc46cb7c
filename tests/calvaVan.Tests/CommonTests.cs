using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using calvaVan.Common;
using calvaVan.Global;
using Microsoft.Win32;
using Xunit;

namespace calvaVan.Tests
{
    public class CommonTests
    {
        private const string Japanese = "録画一覧 テスト ①";

        /// <summary>A new empty folder under /tmp (IO skips special folders such as $HOME).</summary>
        private static string NewDir()
        {
            var dir = Path.Combine("/tmp/calvaVanCommonTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string Touch(string dir, string name, string text = "data")
        {
            var path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>a.txt, b.png, sub/c.jpg, sub/deep/d.txt</summary>
        private static string Tree()
        {
            var root = NewDir();
            foreach (var name in new[] { "a.txt", "b.png", "sub/c.jpg", "sub/deep/d.txt" }) Touch(root, name);
            return root;
        }

        /// <summary>Runs a call that opens a modal window, closes the windows it opens and returns their captions.</summary>
        private static List<string> CloseWindows(Action call)
        {
            var captions = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 300 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        captions.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                call();
            }
            return captions;
        }

        private static string ShellLog => Path.Combine(Environment.GetEnvironmentVariable("TMPDIR") ?? "/tmp", "calvaVan-shell.log");

        private static void WaitFor(Func<bool> done, int ms = 10000)
        {
            for (var t = 0; t < ms && !done(); t += 50) Thread.Sleep(50);
        }

        [Fact]
        public void IO_WalksTreesAndSkipsSpecialFolders()
        {
            var root = Tree();
            Assert.Equal(new[] { "a.txt", "b.png", "c.jpg", "d.txt" }, IO.GetAllFileInfo(root).Select(f => f.Name));
            Assert.Equal(2, IO.GetAllFileInfo(root, false).Count());
            Assert.Equal(4, IO.GetAllFileItem(root).Count());
            Assert.Equal(new[] { "deep", "sub" }, IO.GetAllDirectories(root).Select(d => d.Name));
            Assert.Equal(3, IO.GetAllFiles(new[] { root, Path.Combine(root, "sub/c.jpg"), Path.Combine(root, "none") }).Length);
            Assert.Equal(new[] { "b.png", "c.jpg" }, IO.GetImageFiles(new[] { root, Path.Combine(root, "sub") }).Select(Path.GetFileName));

            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Assert.Empty(IO.GetAllFileInfo(home));
            Assert.Empty(IO.GetAllDirectories(home));
            Assert.True(IO.IsExceptDirectory(Path.Combine(home, "x")));
            Assert.False(IO.IsExceptDirectory(root));
            Assert.True(IO.IsAllowDirectory(root));
            Assert.False(IO.IsAllowDirectory("/tmp/MyConfigs"));
        }

        [Fact]
        public void IO_CopiesSyncsAndDeletesTrees()
        {
            var root = Tree();
            var copy = NewDir();
            Assert.Equal(2, IO.Update(root, copy));
            WaitFor(() => File.Exists(Path.Combine(copy, "sub/deep/d.txt")));
            Assert.Equal(4, IO.GetAllFileInfo(copy).Count());
            Assert.Equal(0, IO.Update(root, copy));

            var folders = NewDir();
            IO.DirectoryCopy(root, root, folders);
            Assert.True(Directory.Exists(Path.Combine(folders, "sub/deep")));
            Assert.Empty(IO.GetAllFileInfo(folders));
            Assert.Throws<IOException>(() => IO.DirectoryCopy(root, root, Path.Combine(root, "a.txt")));

            var file = Path.Combine(root, "sub/deep/d.txt");
            Assert.True(IO.DeleteDirectoryAndFiles(file, FileType.File, false, zeroDelete: true));
            Assert.False(Directory.Exists(Path.GetDirectoryName(file)));
            Assert.True(IO.DeleteDirectoryAndFiles(Path.Combine(root, "sub"), FileType.Directory, false));
            Assert.False(Directory.Exists(Path.Combine(root, "sub")));
            Assert.False(IO.DeleteDirectoryAndFiles(Path.Combine(root, "none"), FileType.Directory, false));

            IO.DirectoryClear(copy);
            Assert.True(Directory.Exists(copy));
            Assert.Empty(Directory.GetFileSystemEntries(copy));
            IO.DirectoryDispose(folders);
            Assert.False(Directory.Exists(folders));
        }

        [Fact]
        public void IO_Open_ShowsTheFileOrSaysWhyNot()
        {
            var dir = NewDir();
            var file = Touch(dir, "a b.txt");
            Assert.True(IO.Open(file));
            WaitFor(() => File.Exists(ShellLog) && File.ReadAllText(ShellLog).Contains(file));
            Assert.Contains($"explorer.exe /select, {file}", File.ReadAllLines(ShellLog));

            var result = true;
            Assert.Contains("Not Found.", CloseWindows(() => result = IO.Open(Path.Combine(dir, "none.txt"))));
            Assert.False(result);
            var empty = Touch(dir, "empty.txt", "");
            Assert.Contains("File Invalid", CloseWindows(() => result = IO.Open(empty, FileType.File, false)));
            Assert.False(result);
            Assert.False(IO.Open(""));
        }

        [Fact]
        public void IO_Dialogs_OpenAndCancel()
        {
            var dir = NewDir();
            string picked = null;
            Assert.NotEmpty(CloseWindows(() => picked = IO.FileDialog(new[] { ".mp4", "" })));
            Assert.Equal(string.Empty, picked);
            Assert.NotEmpty(CloseWindows(() => picked = IO.FolderDialog("pick", dir)));
            Assert.Equal(dir, picked);
        }

        [Fact]
        public void Log_TextFiles_EncodingsRotationAndComments()
        {
            var dir = NewDir();
            var sjis = Path.Combine(dir, "sub/sjis.txt");
            Assert.True(Log.Write(sjis, Japanese));
            Assert.Equal(Encoding.GetEncoding("shift_jis").GetBytes(Japanese), File.ReadAllBytes(sjis));
            Assert.Equal(Japanese, Log.Read(sjis));
            Assert.Equal(Japanese, Log.ReadLine(sjis));
            var utf8 = Path.Combine(dir, "utf8.txt");
            Assert.True(Log.Write(utf8, Japanese, CharCode.UTF8));
            Assert.Equal(Japanese, Log.Read(utf8, CharCode.UTF8));
            Assert.Null(Log.Read(Path.Combine(dir, "none.txt")));

            var log = Path.Combine(dir, "log.txt");
            Assert.True(Log.Write(log, "12345", true, 10));
            Assert.True(Log.Write(log, "67890", true, 10));
            Assert.Equal("1234567890", Log.Read(log));
            Assert.True(Log.Write(log, "new", true, 5));
            Assert.Equal("new", Log.Read(log));
            Assert.Equal("1234567890", Log.Read(Path.Combine(dir, "log_1.txt")));

            var lines = Path.Combine(dir, "lines.txt");
            File.WriteAllLines(lines, new[] { "// c", "a", "# c", "; c", " # b" });
            Assert.Equal(new[] { "a", " # b" }, Log.ReadLines(lines, CharCode.UTF8));
            Assert.Equal(5, Log.ReadLines(lines, CharCode.UTF8, false).Count);
            Assert.Equal(new[] { " # b" }, Log.ReadLines(lines, 1));

            Assert.True(Path.Combine(dir, "t/touch.txt").Touch("x", true));
            Assert.Equal("x" + Const.CRLF, File.ReadAllText(Path.Combine(dir, "t/touch.txt")));
            Assert.Equal(Encoding.ASCII.GetBytes("12"), Log.GetBytes(Path.Combine(dir, "log_1.txt"), 2));
            Assert.Equal(Encoding.ASCII.GetBytes("new"), IO.GetBytes(log));
            File.WriteAllText(Path.Combine(dir, "log_3.txt"), "old");
            Assert.True(Log.Write(log, "next", true, 2));
            Assert.Equal(new[] { "next", "old", "new" }, new[] { "log.txt", "log_3.txt", "log_4.txt" }.Select(n => Log.Read(Path.Combine(dir, n))));
        }

        [Fact]
        public void Log_CreateDirectory_RelativeAndAbsolute()
        {
            var dir = NewDir();
            var cwd = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = dir;
                Log.CreateDirectory("./rel/a/file.txt");
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.True(Directory.Exists(Path.Combine(dir, "rel/a")));
            Assert.False(Directory.Exists(Path.Combine(dir, "rel/a/file.txt")));

            Log.CreateDirectory(Path.Combine(dir, "abs/b/file.txt"));
            Assert.True(Directory.Exists(Path.Combine(dir, "abs/b")));
            Assert.False(Directory.Exists(Path.Combine(dir, "abs/b/file.txt")));
        }

        [Serializable]
        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        public class NotSerializable
        {
            public string Name { get; set; }
        }

        [Fact]
        public void Log_Xml_RoundTrips()
        {
            var path = Path.Combine(NewDir(), "item.xml");
            Assert.True(Log.WriteXml(path, new Item { Name = Japanese, Count = 3 }));
            var item = Log.ReadXml<Item>(path);
            Assert.Equal(Japanese, item.Name);
            Assert.Equal(3, item.Count);

            var xml = Log.WriteXmlList(new List<Item> { new Item { Name = "a" }, new Item { Name = "b" } });
            Assert.Equal(new[] { "a", "b" }, Log.ReadXmlList<Item>(xml).Select(i => i.Name));
            Assert.Empty(Log.ReadXmlList<Item>("<broken"));
            Assert.Null(Log.Serialize(new NotSerializable()));
            Assert.False(Log.WriteXml(path, new NotSerializable()));
        }

        [Fact]
        public void Log_WriteBin_ReportsProgress()
        {
            var events = new List<(long Count, long Value, bool Completed, string Message, Exception Exception)>();
            ProgressEventHandler handler = e => events.Add((e.Count, e.Value, e.Completed, e.Message, e.Exception));
            Log.ProgressInvoker.ProgressChanged += handler;
            try
            {
                var data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
                var target = new MemoryStream();
                Log.WriteBin(target, new MemoryStream(data), "data");
                Assert.Equal(data, target.ToArray());
                Assert.Equal((1L, 100L, false), (events[0].Count, events[0].Value, events[0].Completed));
                Assert.StartsWith("data => ", events[0].Message);
                Assert.Equal((1L, true, (string)null, (Exception)null), (events[1].Count, events[1].Completed, events[1].Message, events[1].Exception));

                events.Clear();
                var closed = new MemoryStream(data);
                closed.Dispose();
                Log.WriteBin(new MemoryStream(), closed);
                Assert.False(Assert.Single(events).Completed);
                Assert.IsType<ObjectDisposedException>(events[0].Exception);
            }
            finally
            {
                Log.ProgressInvoker.ProgressChanged -= handler;
            }
        }

        [Fact]
        public void Log_CreateRollBackBat_WritesEachMode()
        {
            var dir = Path.Combine(SystemPath.Batch, $"{DateTime.Now:yyyy-MMdd}");
            var modes = new Dictionary<OrganizeMode, string>
            {
                [OrganizeMode.Organize] = "ファイル移動",
                [OrganizeMode.Normalization] = "ファイル名正規化",
                [OrganizeMode.Optimize] = "正規化と移動",
                [OrganizeMode.DuplicateDelete] = "重複ファイルの検索",
                [OrganizeMode.Foldering] = "フォルダリング",
            };
            foreach (var mode in modes)
            {
                var start = DateTime.Now.AddSeconds(-1);
                Log.CreateRollBackBat(new Dictionary<string, string> { [@"C:\a\b\c"] = @"D:\x\c" }, SearchType.Directory, mode.Key);
                var bat = new DirectoryInfo(dir).GetFiles("rollback_*.bat").Where(f => f.LastWriteTime >= start).OrderBy(f => f.LastWriteTime).Last();
                var text = File.ReadAllText(bat.FullName, Encoding.GetEncoding("shift_jis"));
                Assert.Contains($"echo 前回の処理\t: {mode.Value}", text);
                var parent = Path.GetDirectoryName(@"C:\a\b\c");
                Assert.Contains($"if not exist \"{parent}\" mkdir \"{parent}\"", text);
                Assert.DoesNotContain("mkdir \"C:\\a\\b\\c\"", text);
                Assert.Contains("\tmove \"D:\\x\\c\" \"C:\\a\\b\\c\" > nul" + Const.CRLF, text);
            }
        }

        [Fact]
        public void PathInfo_SplitsPaths()
        {
            var info = new PathInfo("/tmp/rec/a.ts.ts");
            Assert.Equal(("/tmp/rec", "a.ts.ts", "a.ts", ".ts", "/"), (info.Directory, info.Name, info.NameOnly, info.Extention, info.Root));
            Assert.Equal(("a.c", ""), (new PathInfo("/tmp/a.c").NameOnly, new PathInfo("/tmp/a.c").Extention));
            Assert.Equal("", new PathInfo(null).FullName);
            Assert.True(PathInfo.IsFile("/tmp/a.mp4"));
            Assert.True(PathInfo.IsDirectory("/tmp/v1.0"));
            Assert.Equal(@"D:\b\x.txt", PathInfo.ReplaceDirectory(@"C:\a\x.txt", @"C:\a\", @"D:\b"));
            Assert.Equal(@"C:\ab\x.txt", PathInfo.ReplaceDirectory(@"C:\ab\x.txt", @"C:\a", @"D:\b"));
            Assert.True(PathInfo.Check(@"C:\x"));
            Assert.False(PathInfo.Check("tmp"));
            Assert.Equal("a > ... > b > c > f.txt", PathInfo.GeneratePathStrings(@"C:\a\b\c\f.txt"));
            Assert.Equal("a > ... > b > c > f.txt", PathInfo.GeneratePathStrings("/a/b/c/f.txt"));
            Assert.EndsWith("_net48x", PathInfo.GetUID("x"));
        }

        [Fact]
        public void Csv_SaveAndReadKeepEachColumn()
        {
            var path = Path.Combine(NewDir(), "a.csv");
            var dgv = new DataGridView { ColumnCount = 3 };
            dgv.Rows.Add("a,b", null, "c");
            CSV.Save(dgv, path);
            Assert.Equal(new[] { "a,b", "", "c" }, CSV.Read(path, 1).Single().Columns);
        }

        public class Options
        {
            [Description("幅")] public int Width { get; set; } = 640;
            [Description("有効")] public bool Enable { get; set; }
            [Description("名前")] public string Title { get; set; } = "";
            [Description("率")] public double Rate { get; set; }
            public int Hidden { get; set; } = 1;
        }

        [Fact]
        public void Settings_SaveAndLoad()
        {
            var path = Path.Combine(NewDir(), "settings.ini");
            Assert.True(Settings.Save(path, new Options { Width = 1280, Enable = true, Title = Japanese, Rate = 1.5, Hidden = 7 }));
            Assert.DoesNotContain("Hidden", File.ReadAllText(path));
            var loaded = new Options();
            Assert.True(Settings.Load(path, loaded));
            Assert.Equal((1280, true, Japanese, 1.5, 1), (loaded.Width, loaded.Enable, loaded.Title, loaded.Rate, loaded.Hidden));

            File.AppendAllText(path, "Unknown = 1\r\nWidth = 5\r\n");
            Assert.False(Settings.Load(path, loaded = new Options()));
            Assert.Equal(1280, loaded.Width);
            Assert.False(Settings.Load(Path.Combine(path, "none"), loaded));
            Assert.Equal(Path.Combine(Application.StartupPath, "x.ini"), Settings.GetLogPath("x.ini"));
        }

        [Fact]
        public void SystemInfo_MemoryDiskAndSourceCount()
        {
            Assert.Matches(@"^[1-9]\S* \(\d+\.\d\d%\) / \S+$", SystemInfo.GetMemoryInfo());
            Assert.Matches(@"^Total: \S+ / Usage: \S+ \(\d+\.\d\d%\) / Available: \S+ \(\d+\.\d\d%\)$", SystemInfo.GetDiskInfo("/tmp"));
            Assert.Equal("未対応のパス形式です", SystemInfo.GetDiskInfo(@"\\server\share"));
            var envPath = Environment.GetEnvironmentVariable("Path");
            Environment.SetEnvironmentVariable("Path", "/x/FFmpeg;/y");
            Assert.Equal(new[] { "/x/FFmpeg" }, SystemInfo.GetEnvironmentVariables("FFmpeg"));
            Environment.SetEnvironmentVariable("Path", envPath);

            var dir = NewDir();
            Touch(dir, "a.cs", "class A\n{\n\n}\n");
            Touch(dir, "b/b.js", "x();\n");
            Touch(dir, "obj/c.cs", "skipped\n");
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                SystemInfo.GetSourceCodeCount(dir);
                WaitFor(() => output.ToString().Contains("min:"));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("files: 2", output.ToString());
            Assert.Contains("totalRows: 4", output.ToString());
            Assert.Contains("max: 3, " + Path.Combine(dir, "a.cs"), output.ToString());
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] static extern int XGetWindowProperty(IntPtr display, IntPtr w, IntPtr property, IntPtr offset, IntPtr length, bool delete, IntPtr type,
            out IntPtr actualType, out int format, out IntPtr count, out IntPtr after, out IntPtr data);

        [Fact]
        public void WindowsApi_WindowHelpersAndWallPaper()
        {
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(10, 10, 300, 200) })
            {
                form.Show();
                for (var t = 0; t < 50; t++) { Application.DoEvents(); Thread.Sleep(20); }
                WindowsApi.SetPosition_Center();
                WindowsApi.DisableCloseButton();
                for (var t = 0; t < 50; t++) { Application.DoEvents(); Thread.Sleep(20); }
                // the window manager places the frame where the stand-in measured the client window: off by the title bar
                Assert.InRange(Math.Max(Math.Abs(form.Left + form.Width / 2 - 640), Math.Abs(form.Top + form.Height / 2 - 512)), 0, 20);
                // the Motif hints of the form's top-level window: flags 1 (functions given), functions without close (32)
                var display = XOpenDisplay(IntPtr.Zero);
                XQueryTree(display, form.Handle, out _, out var top, out _, out _);
                var hints = XInternAtom(display, "_MOTIF_WM_HINTS", false);
                XGetWindowProperty(display, top, hints, IntPtr.Zero, (IntPtr)5, false, hints, out _, out _, out _, out _, out var data);
                Assert.Equal((1, 0x1e), (Marshal.ReadInt64(data), Marshal.ReadInt64(data, 8)));
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"Control Panel\Desktop", false);
            using (Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop")) { }
            WindowsApi.SetWallPaper("/tmp/wall.png", new Rectangle(3, 4, 10, 10));
            using (var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
            {
                Assert.Equal(("/tmp/wall.png", "3", "4", "1"), ((string)key.GetValue("Wallpaper"), (string)key.GetValue("WallpaperOriginX"), (string)key.GetValue("WallpaperOriginY"), (string)key.GetValue("TileWallpaper")));
            }
        }

        public class Remote : MarshalByRefObject
        {
            public string Echo(string text) => "echo " + text;
        }

        [Fact]
        public void IpcControl_ServerAndClientTalk()
        {
            var name = "calvaVanTest" + Guid.NewGuid().ToString("N");
            var server = new IpcControl(name);
            Assert.True(server.Open());
            server.SetChannel(new Remote());
            Assert.Equal("echo 日本", new IpcControl(name).GetChannel<Remote>(nameof(Remote)).Echo("日本"));
            // a second instance, in this process and in another one (a helper that prints its Open()), is refused
            File.WriteAllText(Path.Combine(Application.StartupPath, "ipc.cs"), "class P { static void Main(string[] a) { System.Console.Write(new calvaVan.Common.IpcControl(a[0]).Open()); } }");
            Func<string, string, string> run = (exe, args) =>
            {
                var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Application.StartupPath });
                var text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            };
            run("mcs", "-r:calvaVan.dll ipc.cs");
            Assert.EndsWith("False", run("mono", "ipc.exe " + name));
            Assert.False(new IpcControl(name).Open());
            server.Close();
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), name + ".lock")));
            // the helper exits without Close: its lock file stays, and opens again
            Assert.Equal("True", run("mono", "ipc.exe " + name));
            Assert.True(new IpcControl(name).Open());
            Assert.Throws<Exception>(() => new IpcControl(name).SetChannel(new Remote()));
        }

        [Fact]
        public void UNC_Connection_CopiesFromTheShareOrSignsIn()
        {
            const string name = "新しいテキスト ドキュメント.txt";
            var share = NewDir();
            Touch(share, name, "共有");
            File.WriteAllText(name, "old");
            var (console, input, output) = (Console.Out, Console.In, new StringWriter());
            Console.SetOut(output);
            Console.SetIn(new StringReader("user\npass\n"));
            try
            {
                UNC.ShareName = "\\" + share.Replace('/', '\\');
                UNC.Connection();
                Assert.Equal("共有", File.ReadAllText(name));
                Assert.Equal(new[] { "0", "終了" }, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                // without the file, it signs in with the name and password it reads, and the copy's exception reaches the caller
                File.Delete(Path.Combine(share, name));
                output.GetStringBuilder().Clear();
                Assert.Throws<FileNotFoundException>(() => UNC.Connection());
                Assert.Equal(new[] { "0", "認証情報で接続します.", "ユーザー名", "パスワード", "0", "0", "認証が成功しました.", "接続しました." },
                    output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                Assert.Equal(-1, Console.In.Peek());
            }
            finally
            {
                Console.SetOut(console);
                Console.SetIn(input);
            }
        }

        [Fact]
        public void Icons_FromAnIcoFile()
        {
            var dir = NewDir();
            var ico = Path.Combine(dir, "赤.ico");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffmpeg", $"-v error -f lavfi -i color=c=red:s=32x32 -frames:v 1 -pix_fmt bgra {ico}") { UseShellExecute = false }).WaitForExit();
            Icons.Initialize(ico);
            var icons = Icons.GetIcon(0);
            Assert.Equal((1, 32, 32), (icons.TotalCount, icons.Large.Width, icons.Small.Height));
            Assert.Null(Icons.GetIcon(1).Large);
            Assert.Single(Icons.GetAllIcons());
            Icons.Save(Path.Combine(dir, "out"));
            using (Bitmap png = new Bitmap(Path.Combine(dir, "out", "000.png")), red = new Bitmap(ico))
            {
                Assert.Equal((255, 0), (png.GetPixel(16, 16).A, png.GetPixel(16, 16).G));
                Assert.Equal(red.GetPixel(16, 16), png.GetPixel(16, 16));
            }
        }

        [Fact]
        public void FileWatcher_RaisesEachEventOnce()
        {
            var dir = NewDir();
            var events = new ConcurrentQueue<string>();
            using (var watcher = new FileWatcher(dir))
            {
                watcher.FileChanged += e => events.Enqueue(e.ChangeType + " " + e.Name);
                watcher.FileRenamed += e => events.Enqueue(e.ChangeType + " " + e.Name + " " + Path.GetFileName(e.OldFullPath));
                watcher.Start();
                Thread.Sleep(500);
                var a = Touch(dir, "a.txt");
                WaitFor(() => events.Contains("Created a.txt"));
                File.AppendAllText(a, "more");
                WaitFor(() => events.Contains("Updated a.txt"));
                // Mono's inotify watcher reports a rename as Deleted and Created.
                File.Move(a, Path.Combine(dir, "b.txt"));
                WaitFor(() => events.Contains("Created b.txt") || events.Contains("Renamed b.txt a.txt"));
                File.Delete(Path.Combine(dir, "b.txt"));
                WaitFor(() => events.Contains("Deleted b.txt"));
                Assert.Contains("Updated a.txt", events);
                Assert.Contains(events, e => e == "Created b.txt" || e == "Renamed b.txt a.txt");

                Touch(dir, "sub/s.txt");
                WaitFor(() => events.Contains("Created s.txt"));
                watcher.Stop();
                watcher.IncludeSubdirectories = false;
                watcher.Start();
                Thread.Sleep(500);
                Touch(dir, "sub/d.txt");
                Touch(dir, "c.txt");
                WaitFor(() => events.Contains("Created c.txt"));
                Thread.Sleep(1000);
                Assert.Single(events, "Created c.txt");
                Assert.DoesNotContain("Created d.txt", events);
            }
            // Watcher: its Changed leaves out names with a tilde, and an error (raised as FileSystemWatcher does) sets IsError
            using (var watcher = new Watcher(dir) { IgnoreTempFile = true })
            {
                var changed = new ConcurrentQueue<string>();
                watcher.Changed += (s, e) => changed.Enqueue(e.Name);
                watcher.Start();
                Thread.Sleep(500);
                Touch(dir, "x~.txt");
                Touch(dir, "y.txt");
                WaitFor(() => changed.Contains("y.txt"));
                Assert.Equal(new[] { "y.txt" }, changed.Distinct());
                typeof(FileSystemWatcher).GetMethod("OnError", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(watcher, new object[] { new ErrorEventArgs(new IOException()) });
                Assert.True(watcher.IsError);
            }
        }

        [Fact]
        public void Debug_DumpAndConsoleProgress()
        {
            var path = Settings.GetLogPath("Exception.txt");
            File.Delete(path);
            try { throw new InvalidOperationException("boom"); }
            catch (Exception ex) { Melvomex3Debug.Dump(ex); }
            var text = File.ReadAllText(path, Encoding.GetEncoding("shift_jis"));
            Assert.Contains("CallerMemberName: " + nameof(Debug_DumpAndConsoleProgress), text);
            Assert.Contains(nameof(Debug_DumpAndConsoleProgress), text.Substring(text.IndexOf("Exception:")));
            WaitFor(() => File.Exists(ShellLog) && File.ReadAllText(ShellLog).Contains(path));
            Assert.Contains($"explorer.exe /select, {path}", File.ReadAllLines(ShellLog));

            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { Melvomex3Console.Progress("50 % done"); }
            finally { Console.SetOut(console); }
            Assert.EndsWith("50 % done", output.ToString().TrimEnd());
        }
    }
}
