using System;
using System.IO;
using System.Text;
using calvaVan.Items;
using calvaVan.Net;

namespace calvaVan.Example
{
    /// <summary>
    /// Indexes a folder of recordings, prints it and writes the HTML file list.
    /// Usage: example.exe [folder]  (default: a small folder of sample recordings made in /tmp)
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : MakeSamples();

            TVDB.SetPath_TVDB(Path.Combine(root, "tvdb.csv"));
            TVDB.Reload();

            var items = RecordItem.GetAllRecordItems(root, SearchOption.AllDirectories, SortKey.Date);
            foreach (var item in items)
                Console.WriteLine($"{item.RecDate:yyyy/MM/dd HH:mm}  [{item.Tag}] {item.ProgramName}  {item.Size}  {item.FileName}");

            new Html(root).MakeHtmlAsync(items, "recordings", "録画一覧").Wait();
            Console.WriteLine($"HTML: {Path.Combine(root, "html")}");
            return 0;
        }

        private static string MakeSamples()
        {
            string root = Path.Combine(Path.GetTempPath(), "calvaVan-example");
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "tvdb.csv"), "タグ,番組名\r\nアニメ,番組\r\n", Encoding.GetEncoding("shift_jis"));
            foreach (var name in new[] { "番組 (20200101-1900).ts", "番組 (20200102-2100).mp4", "ニュース (20200103-0700).ts" })
                File.WriteAllBytes(Path.Combine(root, name), new byte[1024]);
            return root;
        }
    }
}
