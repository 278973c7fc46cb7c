/*
 * Builds a paged set of static HTML files that list rows of strings. MakeHtmlAsync turns
 * RecordItems into rows of date, full name and size, newest first, and hands them to
 * MakeHtmlAsync_Internal. That method empties and recreates an "html" folder under the base
 * directory, splits the rows into pages of the chunk size and writes each page as
 * {logfile}_{page}.html. Every page carries a numbered page list and previous/next links from
 * MakePager, both above and below the table. SetChunkSize changes the rows per page from the
 * default of 20 and must be called before generating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using calvaVan.Collections;
using calvaVan.Common;
using calvaVan.Common.Data;
using calvaVan.Global;
using calvaVan.Items;
using Microsoft.VisualBasic.FileIO;
using static calvaVan.Global.Const;

namespace calvaVan.Net
{
    /// <summary>
    ///     Htmlを作成するクラス
    /// </summary>
    public class Html
    {
        /// <summary>
        ///     チャンクするサイズ
        /// </summary>
        private int _chunkSize = 20;

        /// <summary>
        /// Base directory under which the html output folder is created; the path constructor
        /// replaces this default.
        /// </summary>
        private readonly string _currentDirectory = Global.SystemPath.Current;

        public Html()
        {
        }

        public Html(string path)
        {
            _currentDirectory = path;
        }

        /// <summary>
        /// Sets the rows per page. Zero or negative values throw, so Collection.Chunk always gets a
        /// positive size.
        /// </summary>
        public void SetChunkSize(int value)
        {
            if (value <= 0)
            {
                throw new ArgumentException($@"{nameof(_chunkSize)} に0以下の値は指定出来ません.");
            }

            _chunkSize = value;
        }

        /// <summary>
        ///     Aタグ生成
        /// </summary>
        /// <param name="anchor">アンカー名(表示名)</param>
        /// <param name="target">true:別タブで開く, false:同じタブで開く</param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public string MakeATag(string anchor, bool target = true, string schema = "file://")
        {
            var t = target ? " target=\"_blank\"" : "";
            var hr = anchor.Replace("#", "%23");
            return "<a href=\"" + System.Net.WebUtility.HtmlEncode(schema + hr) + "\"" + t + ">" + System.Net.WebUtility.HtmlEncode(anchor) + "</a>";
        }

        public async Task<string> MakeHtmlAsync(List<RecordItem> list, string logfile,
            string title = null, List<string> columns = null,
            int filePathIndex = -1, bool existCheck = false)
        {
            // A null or empty list yields null here, while the internal method answers an empty
            // list with an empty string.
            if (list == null || list.Count == 0)
            {
                return null;
            }

            // Each row has three cells in the order of the default column headers: date text, full
            // path, size. Passing filePathIndex 1 turns the path cell into a link.
            var newlist = list
                .OrderByDescending(f => f.RecDate)
                .Select(f => new List<string>
                {
                    f.RecDate.ToString(),
                    f.FullName,
                    f.Size
                })
                .ToList();

            return await MakeHtmlAsync_Internal(newlist, logfile, title, columns, filePathIndex, existCheck);
        }

        /// <summary>
        ///     Htmlファイルを作成する
        /// </summary>
        /// <param name="list">要素数3個ずつのリスト</param>
        /// <param name="logfile">ログファイル名</param>
        /// <param name="title">Htmlのタイトル</param>
        /// <param name="columns">列ヘッダー名</param>
        /// <param name="filePathIndex">ファイルパス列(-1:リンク拡張しない)</param>
        /// <param name="existsCheck">ファイルの存在チェック要否</param>
        /// <returns></returns>
        private async Task<string> MakeHtmlAsync_Internal(List<List<string>> list, string logfile,
            string title = null, List<string> columns = null,
            int filePathIndex = -1, bool existsCheck = false)
        {
            if (list == null || list.Count == 0)
            {
                return string.Empty;
            }

            // The whole html folder is deleted first, so no page files from an earlier, longer run
            // remain beside the new ones; the delete runs on the thread pool.
            var saveDirectory = Path.Combine(_currentDirectory, "html");
            if (Directory.Exists(saveDirectory))
            {
                await Task.Run(() =>
                {
                    FileSystem.DeleteDirectory(saveDirectory, DeleteDirectoryOption.DeleteAllContents);
                });
            }

            Directory.CreateDirectory(saveDirectory);

            var foots = new List<object>
            {
                "<!-- end -->" + CRLF + "</body>" + CRLF + "</html>"
            };

            // rowCount is shared by all pages, so row numbers carry on across pages: with a chunk
            // size of 20 and no skipped rows, page 2 starts at 21. page is 1-based.
            var rowCount = 0;
            var page = 1;

            // A null columns list falls back to Japanese headers for date, file name and size.
            // Titles and headers are inserted as given, without HTML encoding.
            columns = columns ?? new List<string>
                          { "録画日", "ファイル名", "サイズ" };

            var chunks = Collection.Chunk(list, _chunkSize).ToList();
            chunks.ForEach(r =>
            {
                var pager = string.Empty;
                // Lists every page number, the current one as plain text and the others as links;
                // with 3 pages, page 2 shows link 1 | 2 | link 3 |.
                for (var idx = 0; idx < chunks.Count; idx++)
                {
                    if (idx + 1 == page)
                    {
                        pager += $@"{idx + 1} | {CRLF}";
                    }
                    else
                    {
                        pager += $@"<a href=""{logfile}_{idx + 1}.html"">{idx + 1}</a> | {CRLF}";
                    }
                }

                var body = new List<object>
                {
                    pager
                };

                // Navigation is added here above the table and again below it, and the page list
                // is added both before and after.
                MakePager(logfile, page, chunks.Count, body);
                body.Add("<table>" + CRLF);

                if (columns != null)
                {
                    body.Add(TAB + @"<tr align=""center"" height=""50"">" + CRLF
                        + TAB + @"<th>No.</th>" + CRLF);
                    columns.ForEach(c =>
                    {
                        body.Add(TAB + @"<th>" + c + @"</th>" + CRLF);
                    });
                    body.Add(TAB + @"</tr>" + CRLF);
                }

                r.ToList().ForEach(c =>
                {
                    // With existsCheck and a path column, a row whose file is missing is dropped
                    // by the return, which only leaves this lambda. The dropped row takes no
                    // number, so a page may show fewer rows than the chunk size.
                    if (existsCheck)
                    {
                        if (filePathIndex >= 0)
                        {
                            var filePath = c[filePathIndex];
                            if (!File.Exists(filePath))
                            {
                                return;
                            }
                        }
                    }
                    rowCount++;
                    body.Add(TAB + @"<tr height=""50"">" + CRLF +
                             $@"{TAB}{TAB}<td>{rowCount}</td>{CRLF}");
                    var count = 0;

                    // count tracks the cell index, so only the filePathIndex cell becomes a link;
                    // every other cell is HTML-encoded text.
                    c.ForEach(p =>
                    {
                        var s = "";
                        if (filePathIndex >= 0 && count == filePathIndex)
                        {
                            s = MakeATag(p, true, "file://");
                        }
                        else
                        {
                            s = System.Net.WebUtility.HtmlEncode(p);
                        }

                        body.Add($@"{TAB}{TAB}<td>{s}</td>{CRLF}");
                        count++;
                    });
                    body.Add(TAB + @"</tr>" + CRLF);
                });

                body.Add(@"</table>" + CRLF);

                MakePager(logfile, page, chunks.Count, body);
                body.Add(pager);

                var heads = new List<object>
                {
                    "<html lang=\"ja\"><head><title>" + title + "</title>",
                    "<style>" +
                    ".navi { margin: 1% 0; padding: 5px; width: 98%; text-align: center; } " +
                    "a,a:visited { display: inline-block; margin: 2px; color: #f63; } " +
                    "body { background-color: #333; color: #fff; } " +
                    "table { width: 100%; } " +
                    "table, th, td { border-collapse: collapse; border: 1px solid #000; } " +
                    "th { background-color: #222; } " +
                    "td { padding: 5px; }" +
                    "</style>",
                    "</head>",
                    "<body>" + CRLF,
                    "<!-- start -->" + CRLF,
                    "<h1>" + title + "</h1>" + CRLF
                };

                // Head, body and footer are joined with Combine and written in UTF-8 through
                // Log.Write.
                var values = new List<object>
                {
                    heads.Combine(),
                    body.Combine(),
                    foots.Combine()
                };

                Log.Write(Path.Combine(saveDirectory, $@"{logfile}_{page}.html"), values.Combine(),
                    CharCode.UTF8);
                page++;
            });

            // The caller gets the folder path, not a file; the first page is {logfile}_1.html
            // inside it.
            return saveDirectory;
        }

        /// <summary>
        /// The first page shows the previous label as plain text and the last page the next label;
        /// a single page shows both as text.
        /// </summary>
        private void MakePager(string logfile, int page, int max, List<object> body)
        {
            // Page 1 has no earlier page, so its label stays plain text.
            if (page == 1)
            {
                body.Add("<div class=\"navi\">&lt; 前 | ");
            }
            else
            {
                body.Add(
                    $@"<div class=""navi""><a href=""{logfile}_{page - 1}.html"">&lt; 前</a> | ");
            }

            if (page == max)
            {
                body.Add("次 &gt;</div>" + CRLF);
            }
            else
            {
                body.Add(
                    $@"<a href=""{logfile}_{page + 1}.html"">次 &gt;</a></div>{CRLF}");
            }
        }
    }
}
