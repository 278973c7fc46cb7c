/*
 * File helpers for the app: directory creation, text reads and writes in Shift-JIS or UTF-8,
 * size-based log rotation, XML serialization, chunked stream copying with progress events, and
 * rollback batch files. Most read and write methods catch their own exceptions, print them to the
 * console and return null, false, default or an empty list instead of throwing. The write paths
 * run Touch first, which creates missing directories. The XML methods layer Serialize and
 * Deserialize on top of Read and Write. WriteBin reports each chunk through the shared
 * ProgressInvoker and sends a final event in its finally block.
 */
using Microsoft.VisualBasic.FileIO;
using calvaVan.Global;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace calvaVan.Common
{
    public static class Log
    {
        /// <summary>
        /// Five MiB (5,242,880 bytes). It caps the buffer in WriteBin, is the first length estimate
        /// there for non-seekable streams, and caps the length in GetBytes.
        /// </summary>
        private static readonly long totalLength = 5 * 1024 * 1024;

        /// <summary>
        /// Every WriteBin call reports its progress through this one shared instance.
        /// </summary>
        public static ProgressInvoker ProgressInvoker { get; private set; } = new ProgressInvoker("W:\\Dropbox\\Development\\CS\\melvomex3Project\\calvaVan\\Common\\Log.cs");

        /// <summary>
        /// 親ディレクトリまで作成する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string CreateDirectory(string path)
        {
            // A path not starting with ./ is combined with Const.Current, and Path.Combine returns
            // the path unchanged when it is already rooted, such as C:\data\x.txt.
            if (!path.StartsWith("./"))
            {
                path = Path.Combine(Const.Current, path);
            }
            // Forward slashes become backslashes, so one split on backslash covers both styles.
            path = path.Replace("/", "\\");
            string[] lines = path.Split('\\');                // ディレクトリを配列化
                                                              // ディレクトリ最初のドライブ名
            string first = lines.First() + "\\";

            // ドライブ以降の配列で親ディレクトリから作成していく
            string[] arr = lines.Skip(1).Where(s => s != string.Empty && s != lines.Last()).ToArray();
            // The first segment, a drive or the . of a ./ path, is the start. Empty segments and
            // any segment equal to the final one are filtered out, so the trailing file name is
            // not made into a directory. For example, C:\a\b\f.txt creates C:\a and then C:\a\b.
            for (int i = 0; i < arr.Length; i++)
            {
                first = Path.Combine(first, arr[i]);
                if (!Directory.Exists(first))
                {
                    Directory.CreateDirectory(first);
                }
            }
            // Returns the deepest directory built, not the input path.
            return first;
        }

        /// <summary>
        /// ファイルの属性を指定する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileAttributes"></param>
        public static void SetAttr(this string path, FileAttributes fileAttributes)
        {
            File.SetAttributes(path, fileAttributes);
        }

        /// <summary>
        /// 指定した内容でファイルを作る
        /// </summary>
        /// <param name="path"></param>
        /// <param name="buffer"></param>
        /// <param name="crlf"></param>
        /// <returns></returns>
        public static bool Touch(this string path, string buffer = null, bool crlf = false)
        {
            // A null path gives false. An existing file gives true and is left as it was, so
            // buffer is written only into a file created here.
            if (path == null) return false;

            // A relative path resolves against the process's current directory.
            path = Path.GetFullPath(path);
            if (File.Exists(path)) return true;

            try
            {
                var directoryPath = Path.GetDirectoryName(path);

                if (!Directory.Exists(directoryPath))
                {
                    // Directory.CreateDirectory also makes every missing parent.
                    Directory.CreateDirectory(directoryPath);
                }

                // The new file is empty when buffer is null, and crlf adds one CRLF after the
                // buffer.
                using (var sw = new StreamWriter(path, false, Encoding.Default))
                {
                    if (buffer is not null)
                    {
                        if (crlf)
                        {
                            buffer += Const.CRLF;
                        }
                        sw.Write(buffer);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Any failure while creating the folder or file is printed and reported as false.
                return false;
            }
        }

        /// <summary>
        /// charaCodeの文字コードで中身を取得する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="charaCode"></param>
        /// <returns></returns>
        public static string Read(string path, CharCode charaCode)
        {
            if (path == null)
            {
                // A null path throws, while a missing file or a read failure gives null.
                throw new ArgumentNullException("path がnullでした.");
            }

            if (!File.Exists(path)) return null;
            try
            {
                // ShiftJIS maps to Encoding.Default and any other CharCode to UTF-8.
                var c = charaCode == CharCode.ShiftJIS ? Encoding.Default : Encoding.UTF8;
                return File.ReadAllText(path, c);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// SHIFT-JISの文字コードで中身を取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string Read(string path)
        {
            return Read(path, CharCode.ShiftJIS);
        }

        /// <summary>
        /// 先頭の1行を読み込む
        /// </summary>
        /// <param name="path"></param>
        public static string ReadLine(string path)
        {
            // Unlike Read, this names the shift_jis encoding directly and lets a missing file
            // throw. An empty file gives null, since StreamReader.ReadLine returns null at the end
            // of the stream.
            using (var sr = new StreamReader(path, Encoding.GetEncoding("shift_jis")))
            {
                return sr.ReadLine();
            }
        }

        /// <summary>
        /// filePathから1行ずつ読んだList(string)を返す
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="charaCode"></param>
        /// <returns></returns>
        public static List<string> ReadLines(string filePath, CharCode charaCode, bool commentout = true)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath がnullでした.");
            }

            // A missing file or any read error gives an empty list, never null.
            if (!File.Exists(filePath)) return new List<string>();
            try
            {
                // With commentout set, lines starting with //, # or ; are dropped. For example, "#
                // note" is removed, but "  # note" with leading spaces is kept.
                List<string> deny = new List<string> { "//", "#", ";" };
                Func<string, bool> isAllow = str => !(commentout && deny.Any(d => str.StartsWith(d)));
                var c = charaCode == CharCode.ShiftJIS ? Encoding.Default : Encoding.UTF8;
                return File.ReadAllLines(filePath, c).Where(l => l is not null).Where(isAllow).ToList();
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// filePathから1行ずつ読んだList(string)を返す
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="charaCode"></param>
        /// <returns></returns>
        public static List<string> ReadLines(string filePath, int skip = 0, CharCode charaCode = CharCode.UTF8)
        {
            // Skip counts the lines kept after the comment filter, not raw file lines.
            return ReadLines(filePath, charaCode).Skip(skip).ToList();
        }

        /// <summary>
        /// CharCode = SHIFT-JIS
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="buffer"></param>
        /// <param name="charaCode"></param>
        /// <returns></returns>
        public static bool Write(string filePath, string buffer, CharCode charaCode = CharCode.ShiftJIS)
        {
            // Touch runs first so missing directories exist, and the write below then replaces the
            // whole file content.
            Touch(filePath);
            try
            {
                // Unlike the readers, Shift-JIS is chosen by name here rather than through
                // Encoding.Default.
                var c = charaCode == CharCode.ShiftJIS ? "shift_jis" : "utf-8";
                File.WriteAllText(filePath, buffer, Encoding.GetEncoding(c));
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// ファイルの内容を書く
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="buffer"></param>
        /// <param name="append"></param>
        /// <param name="rotationLength"></param>
        /// <returns></returns>
        public static bool Write(string filePath, string buffer, bool append, int rotationLength = 1_024_000)
        {
            // Touch returns false for a null path or a failed create, and this call then returns
            // false too.
            if (!Touch(filePath))
            {
                return false;
            }
            // With append false, the buffer simply replaces the file content.
            if (append)
            {
                FileInfo fileInfo = new FileInfo(filePath);
                // rotationLength is in bytes. At the default 1,024,000, a 1,100,000-byte file is
                // rotated, and buffer then starts a fresh file without the old content.
                if (fileInfo.Length > rotationLength)
                {
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    string extension = Path.GetExtension(filePath);
                    // The suffix is the number of files whose name starts with the base name. For
                    // example, with log.txt and log_1.txt present, log.txt is moved to log_2.txt.
                    // A number whose file already exists is passed over, so no old log is lost.
                    int count = fileInfo.Directory.GetFiles(fileName + "*").Count();
                    while (File.Exists(Path.Combine(fileInfo.DirectoryName, fileName + "_" + count + extension))) count++;
                    string newFilePath = Path.Combine(fileInfo.DirectoryName, fileName + "_" + count + extension);
                    try
                    {
                        // FileSystem.MoveFile, from the Visual Basic library, moves the full log
                        // to the numbered name. A failure is printed, and the write below still
                        // goes ahead.
                        FileSystem.MoveFile(filePath, newFilePath);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
                else
                {
                    // Appending works by reading the whole file with Read's Shift-JIS setting and
                    // rewriting it with the buffer added. A null result from Read concatenates as
                    // empty.
                    buffer = Read(filePath) + buffer;
                }
            }
            // The buffer is written through the overload with the Shift-JIS default.
            return Write(filePath, buffer);
        }

        /// <summary>
        /// シリアライズ対象のオブジェクトならtrue
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool IsSerializable(this object obj)
        {
            // Checks the Type.IsSerializable flag of the runtime type, which is set for types
            // marked [Serializable]. Null gives false.
            return obj != null && obj.GetType().IsSerializable;
        }

        /// <summary>
        /// 指定したオブジェクトのSerialize化した文字列に変換する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string Serialize<T>(T obj)
        {
            if (obj == null)
            {
                // Null throws here, while the other failures below print a message and return
                // null.
                throw new Exception("obj がnullでした.");
            }
            try
            {
                // A runtime type without the Serializable flag is refused before XmlSerializer is
                // tried.
                if (!obj.IsSerializable())
                {
                    Console.WriteLine("obj は、Serializable ではありません.");
                    return null;
                }
                using (StringWriter sw = new StringWriter())
                {
                    // The serializer is built for the declared type T, and the XML text is taken
                    // from an in-memory StringWriter.
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    xs.Serialize(sw, obj);
                    return sw.ToString();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("シリアライズに失敗しました！");
                Console.WriteLine($"Serialize => {ex}");
                return null;
            }
        }

        /// <summary>
        /// 指定したオブジェクトをUTF8のXMLに変換する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="obj"></param>
        public static bool WriteXml<T>(string filePath, T obj)
        {
            string serial = Serialize<T>(obj);
            // If serialization fails, this returns false and leaves the file alone. Otherwise the
            // XML is written as UTF-8 through Write.
            return serial is not null ? Write(filePath, serial, CharCode.UTF8) : false;
        }

        /// <summary>
        /// TypeをxmlのListにして返す
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string WriteXmlList<T>(List<T> list)
        {
            // Returns XML text for the whole list; nothing is written to disk.
            return Serialize<List<T>>(list);
        }

        /// <summary>
        /// オブジェクトのDeserialize化したオブジェクトを返す
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string xml)
        {
            // Null or empty text gives default(T) without any parse being tried.
            if (xml == null || xml.Length == 0) return default(T);
            try
            {
                using (StringReader sr = new StringReader(xml))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    return (T)xs.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("デシリアライズに失敗しました！");
                // On failure, the full input text is printed with the exception before default(T)
                // is returned.
                Console.WriteLine(xml);
                Console.WriteLine(ex);
                return default(T);
            }
        }

        /// <summary>
        /// charaCode::UTF8の文字コードでxmlを読み込む
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static T ReadXml<T>(string filePath)
        {
            // A missing or unreadable file makes Read return null, which Deserialize turns into
            // default(T).
            return Deserialize<T>(Read(filePath, CharCode.UTF8));
        }

        /// <summary>
        /// デシリアライズしたリストを得る
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static List<T> ReadXmlList<T>(string xml)
        {
            // Takes XML text, not a file path. Failed or empty input yields an empty list, never
            // null.
            return Deserialize<List<T>>(xml) ?? new List<T>();
        }

        /// <summary>
        /// dataの内容をsourceへ書き込む
        /// </summary>
        /// <param name="source"></param>
        /// <param name="data"></param>
        /// <param name="filename"></param>
        public static void WriteBin(Stream source, Stream data, string filename = null)
        {
            // One args value carries the running Count across chunks and into the final event.
            ProgressEventArgs args = new ProgressEventArgs();

            try
            {
                // A non-null filename gets a " => " suffix and then begins each progress message.
                if (filename is not null) filename += " => ";
                var seek = data.CanSeek;

                long position = 0;
                // A stream that cannot seek has no known length, so the 5 MiB cap serves as the
                // first estimate, which grows as data passes it.
                long fileLength = seek ? data.Length : totalLength;

                // バッファサイズはファイルサイズのほうが大きいなら、ファイルを一発で読めるサイズを確保する
                int bufferSize = (int)(seek & fileLength < totalLength ? data.Length : totalLength);

                // ファイルからすべてのバイトを読取る
                byte[] buffer = new byte[bufferSize];
                int count = 0;
                // The condition above reads as seek and (fileLength < totalLength), because <
                // binds tighter than &. A seekable 3,000,000-byte stream gets an exact-size
                // buffer. A seekable 12 MiB stream gets a 5 MiB buffer, and when each read fills
                // it, the reads are 5, 5 and 2 MiB, reporting Value 41, 83 and 100. A seekable
                // empty stream gets a zero-length buffer, so Read returns 0 and the loop never
                // runs.
                while ((count = data.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // 一時退避したデータを書き込む
                    source.Write(buffer, 0, count);

                    // コピー先のファイル位置の更新
                    position += count;
                    // For a non-seekable stream, fileLength rises by the chunk size whenever
                    // position passes it. fileLength never drops below the previous position, so
                    // position never exceeds it and Value stays at most 100. For example, with 4
                    // MiB chunks, position 8 MiB passes 5 MiB, fileLength becomes 9 MiB and Value
                    // is 88.
                    if (!seek)
                    {
                        if (position > fileLength)
                        {
                            fileLength += count;
                        }
                        if (bufferSize + (bufferSize * 0.5) < fileLength)
                        {
                            bufferSize += (int)(bufferSize * 0.5);
                        }
                    }

                    // プログレスイベントの実行
                    args.Message = $"{filename}{FileSize.Calculation(fileLength)}, {FileSize.Calculation(position)} loaded. ({(double)position / fileLength * 100:F2} %)";
                    // Integer percent of bytes copied, computed in long so that position * 100
                    // does not overflow for large streams.
                    args.Value = position * 100 / fileLength;
                    args.Count += 1;
                    ProgressInvoker.OnProgressChanged(args);
                }
                // Completed is set only when the loop ends without an exception.
                args.Completed = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Exceptions stop here and are reported through the final event rather than thrown
                // to the caller.
                args.Exception = ex;
                args.Completed = false;
            }
            finally
            {
                // The finally block sends one last event with Message cleared, on success and on
                // failure alike.
                args.Message = null;
                ProgressInvoker.OnProgressChanged(args);
            }
        }

        /// <summary>
        /// 指定した長さのバイナリを取得する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] GetBytes(string path, int length)
        {
            // The length is capped at 5 MiB, and the returned array always has the capped length.
            // A missing file returns it all zero, and a shorter file leaves the bytes past its end
            // zero.
            length = (int)(length >= totalLength ? totalLength : length);
            byte[] bytes = new byte[length];
            if (!File.Exists(path)) return bytes;

            // With FileShare.None, the open throws if another handle on the file conflicts, and
            // that exception is not caught here.
            using (var contents = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                if (length > contents.Length) length = (int)contents.Length;
                contents.Read(bytes, 0, length);
                return bytes;
            }
        }

        /// <summary>
        /// ロールバックファイルを作って、保存名、復元名のTupleを保存する
        /// </summary>
        /// <param name="rollback"></param>
        /// <param name="searchType"></param>
        /// <param name="organizeMode"></param>
        public static void CreateRollBackBat(Dictionary<string, string> rollback, SearchType searchType = SearchType.Directory, OrganizeMode organizeMode = OrganizeMode.Organize)
        {
            // Null or empty input writes no batch file.
            if (rollback is null || rollback.Count == 0)
            {
                return;
            }

            string move = "move";
            // The batch goes under Const.Current\bat, in a folder named from the current date and
            // with the time of day in its file name, so runs on the same day share a folder.
            string filePath = Path.Combine(Const.Current, "bat", $"{DateTime.Now:yyyy-MMdd}", $"rollback_{DateTime.Now:HHmmss}.bat");
            List<object> batBuilder = new List<object>();

            batBuilder.Add("@echo off" + Const.CRLF);                                                      // ECHOオフ
            string pre = "";
            // An organizeMode outside these five cases leaves the label empty.
            switch (organizeMode)
            {
                case OrganizeMode.Normalization: pre = "ファイル名正規化"; break;
                case OrganizeMode.Organize: pre = "ファイル移動"; break;
                case OrganizeMode.Optimize: pre = "正規化と移動"; break;
                case OrganizeMode.DuplicateDelete: pre = "重複ファイルの検索"; break;
                case OrganizeMode.Foldering: pre = "フォルダリング"; break;
            }

            // The header shows the operation and the run time, then waits for a key before any
            // move runs.
            batBuilder.AddRange(new[] {
                    $"echo 前回の処理\t: {pre}{Const.CRLF}",
                    $"echo 実行時間\t: {DateTime.Now:yyyy年MM月dd日 H時mm分ss秒}{Const.CRLF}",
                    "echo." + Const.CRLF,
                    "echo 復元を開始しますか？"+ Const.CRLF,
                    "echo." + Const.CRLF,
                    "pause" + Const.CRLF,
                });

            // rollbacklistを書く
            string tmpRollback = "";
            // Each Key is the path to restore to and each Value the path the item now has; the
            // script moves Value back to Key.
            foreach (KeyValuePair<string, string> rb in rollback)
            {
                // A mkdir is grouped by parent directory, in Directory mode too: the original
                // folder itself must not exist, or move would put the folder inside it. One is
                // emitted only when the directory differs from the previous entry, so the entries
                // are relied on to arrive grouped by directory.
                string key = Path.GetDirectoryName(rb.Key);
                if (key != tmpRollback)
                {
                    tmpRollback = key;
                    // A mkdir is emitted only when Key holds more than two backslashes.
                    // C:\a\f.txt, with two, gets none, while C:\a\b\f.txt, with three, gets a
                    // mkdir for C:\a\b.
                    if (rb.Key.ContainsCount('\\', 2, StringUtility.Compare.GTR))
                    {
                        batBuilder.Add($"if not exist \"{tmpRollback}\" mkdir \"{tmpRollback}\"" + Const.CRLF);
                    }
                }
                // An entry is moved only if its Value path still exists; otherwise the script
                // echoes that it was already moved, so a second run just prints those messages.
                batBuilder.AddRange(new[]{
                        $"if exist \"{rb.Value}\" (" + Const.CRLF,
                        $"{Const.TAB}{move} \"{rb.Value}\" \"{rb.Key}\" > nul" + Const.CRLF,
                        $"{Const.TAB}echo \"{rb.Value}\" を戻しました." + Const.CRLF,
                        $") else (echo \"{rb.Value}\" は、すでに移動されています.)" + Const.CRLF
                    });
            }
            batBuilder.Add(
                "echo." + Const.CRLF +
                "echo 復元が完了しました" + Const.CRLF +
                "pause" + Const.CRLF
            );
            string bat = StringUtility.Combine(batBuilder, "");
            // Written through Write with its Shift-JIS default, replacing any file of the same
            // name.
            Write(filePath, bat);
        }
    }
}
