/*
 * Wraps the ffmpeg, ffprobe and ffplay executables to probe, check, re-encode and join video
 * files. Probes run ffprobe through Command.Run and parse its text output with the static regular
 * expressions: stream blocks, key=value lines, failure messages and codec lists. Encode and Concat
 * build ffmpeg argument strings, run them, judge the outcome with Succeeded, and then move the
 * result from the temp folder to the target name. All state is static: executable paths that
 * LoadEnvironment may replace, counters that name temp files, the chosen Codec and the GPU flag
 * that LoadGpu sets.
 */
using calvaVan.Common;
using calvaVan.Common.Data;
using calvaVan.Global;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace calvaVan.Apps
{
    public class FFMPEG
    {
        /// <summary>
        /// Prefix for both the concat list file and the joined output in the temp folder.
        /// </summary>
        private static readonly string _tmpName = "tmp";
        /// <summary>
        /// Incremented on each Encode call and used as the temp output name, so the first call
        /// writes "1.mp4".
        /// </summary>
        private static int _idx = 0;
        /// <summary>
        /// Starts at -1 so the first Concat call uses index 0, giving "tmp_0.txt" and "tmp_0.mp4".
        /// </summary>
        private static int _tempIndex = -1;

        /// <summary>
        /// Bundled defaults; LoadEnvironment passes these fields by ref to SystemInfo.FindBinPath,
        /// which may replace them.
        /// </summary>
        private static string _ffmpeg = Path.Combine(SystemPath.Binary, "ffmpeg", "ffmpeg.exe");
        private static string _ffprobe = Path.Combine(SystemPath.Binary, "ffmpeg", "ffprobe.exe");
        private static string _ffplay = Path.Combine(SystemPath.Binary, "ffmpeg", "ffplay.exe");
        /// <summary>
        /// Singleline lets the dot cross line breaks, and the lazy quantifier makes each
        /// [STREAM]…[/STREAM] block a separate match.
        /// </summary>
        private static readonly Regex _regexStream = new Regex(@"\[STREAM\](?<SECTIONS>.+?)\[\/STREAM\]", RegexOptions.Singleline);
        /// <summary>
        /// Multiline makes $ match at each line end, so each line gives one key and value, with
        /// trailing whitespace kept out of the value. Example: "width=1920" gives key "width" and
        /// value "1920". A line with nothing after '=' does not match.
        /// </summary>
        private static readonly Regex _regexKeyValue = new Regex(@"(?<KEY>\S+)=(?<VALUE>[^\r\n]+?)(\s+)?$", RegexOptions.Multiline);
        private static bool _enableEnvPath = false;
        /// <summary>
        /// Any of these phrases, in any case and anywhere in the output, marks a run as failed for
        /// both CheckFile and Succeeded.
        /// </summary>
        private static readonly Regex _regexFFMPEGFailed = new Regex(@"invalid\x20data\x20found|conversion\x20failed|output\x20file\x20is\x20empty|moov\x20atom\x20not\x20found|failed\x20setup\x20for\x20format\x20cuda", RegexOptions.IgnoreCase);
        /// <summary>
        /// Splits into two entries; only the second one is used, by CheckFile.
        /// </summary>
        private static readonly string[] _errors = "not allocated,moov atom not found".Split(',');
        /// <summary>
        /// Matches each line that starts with a single whitespace character, then a flags field,
        /// then a codec name made of lowercase letters, digits, '-' and '_', then the rest of the
        /// line as a summary.
        /// </summary>
        private static readonly Regex _getEncoders = new Regex(@"^\s(?<TYPE>\S+)\s(?<CODEC>[0-9a-z\-_]+)\s*(?<SUMALLY>[^\r\n]*)", RegexOptions.Multiline);
        /// <summary>
        /// Finds the parenthesised "(decoders: …)" and "(encoders: …)" lists inside a codec
        /// summary.
        /// </summary>
        private static readonly Regex _getEncoder = new Regex(@"\(decoders:\s(?<DECODERS>.*?)\)|\(encoders:\s(?<ENCODERS>.*?)\)", RegexOptions.Multiline);

        /// <summary>
        /// 通常使われるコーデック
        /// </summary>
        public static string CodecCpu
        {
            get => "libx264";
        }

        /// <summary>
        /// GPU使用時のコーデック
        /// </summary>
        public static string CodecGpu
        {
            get => "h264_nvenc";
        }

        /// <summary>
        /// 現在使用するコーデック
        /// </summary>
        public static string Codec { get; set; } = null;

        /// <summary>
        /// 連結前ビデオファイルの格納ディレクトリ名
        /// </summary>
        public static string DirectoryFix
        {
            get => "combine";
        }

        /// <summary>
        /// 元の動画ファイルの格納ディレクトリ名
        /// </summary>
        public static string DirectorySouce
        {
            get => "source";
        }

        /// <summary>
        /// ffmpeg実行ファイル
        /// </summary>
        public static string FFmpeg => _ffmpeg;

        /// <summary>
        /// ffprobe実行ファイル
        /// </summary>
        public static string FFprobe => _ffprobe;

        /// <summary>
        /// ffplay実行ファイル
        /// </summary>
        public static string FFplay => _ffplay;

        /// <summary>
        /// 動画の拡張子
        /// </summary>
        public static List<string> MovieExtentions
        {
            // A new list on each get, so changes a caller makes are not kept.
            get => new List<string>()
            {
                ".ts", ".mp4", ".mpg", ".mpeg", ".avi", ".mov", ".vob"
            };
        }

        /// <summary>
        /// GPUの使用可否
        /// </summary>
        public static bool EnableGPU { get; private set; } = false;

        /// <summary>
        /// ffmpegがPATHに登録されていればTrue.
        /// </summary>
        public static bool EnableEnvPath
        {
            get => _enableEnvPath;
        }


        #region コンストラクタ
        static FFMPEG()
        {
        }
        #endregion

        public static void LoadEnvironment()
        {
            // The &= operator evaluates every call, so all three lookups run. EnableEnvPath ends
            // up true only when all three return true.
            _enableEnvPath =  SystemInfo.FindBinPath("ffmpeg", "ffmpeg", ref _ffmpeg);
            _enableEnvPath &= SystemInfo.FindBinPath("ffmpeg", "ffprobe", ref _ffprobe);
            _enableEnvPath &= SystemInfo.FindBinPath("ffmpeg", "ffplay", ref _ffplay);
        }

        public static bool LoadGpu()
        {
            // Reads the codec list from ffmpeg. The flag is only ever set to true here and is
            // never reset.
            if (GetEncoders(CodecType.Encoder).Any(e => e.Name == CodecGpu))
            {
                EnableGPU = true;
                Console.WriteLine(CodecGpu + " が使用できます");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Streamを取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static List<string> GetStreams(string path)
        {
            // The result includes every stream's -show_streams section; the call name is passed as
            // the last argument.
            var result = Command.Run(_ffprobe, $"-i \"{path}\" -hide_banner -show_streams", ProcessPriorityClass.Normal, "GetStreams");
            return _regexStream.Matches(result).Cast<Match>().Select(m => m.Result("${SECTIONS}")).ToList();
        }

        /// <summary>
        /// 種類(codec_type)の合う最初のストリーム, 無ければnull
        /// </summary>
        private static string GetStream(string path, StreamType type)
        {
            // Matches the lower-cased enum name, e.g. "codec_type=video", anywhere in the block;
            // only the first matching stream is used.
            return GetStreams(path).FirstOrDefault(s => s.Contains($"codec_type={type.ToString().ToLower()}"));
        }

        /// <summary>
        /// Stream の件数を取得
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int GetStreamsCount(string path)
        {
            // Runs ffprobe again on each call.
            return GetStreams(path).Count;
        }

        /// <summary>
        /// ストリーム(音声・動画)のプロパティを取得
        /// </summary>
        /// <param name="path"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetProperties(string path, StreamType type = StreamType.Video)
        {
            var list = new Dictionary<string, string>();
            // The stream block whose codec_type is the asked type; a file without one gives no
            // properties.
            var stream = GetStream(path, type);
            if (stream == null)
            {
                return list;
            }

            // Keys are lower-cased and the first occurrence wins, and "N/A" becomes an empty
            // string. Example: "bit_rate=N/A" gives "bit_rate" mapped to "".
            var matches = _regexKeyValue.Matches(stream).Cast<Match>().ToList();
            if (matches.Count > 0)
            {
                foreach (var m in matches)
                {
                    string key = m.Result("${KEY}").ToLower();
                    if (!list.ContainsKey(key))
                    {
                        var value = m.Result("${VALUE}");
                        if (value == "N/A")
                        {
                            value = string.Empty;
                        }
                        list.Add(key, value);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// ストリーム(音声・動画)のプロパティを取得
        /// </summary>
        /// <param name="path"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static List<StreamProperty> GetPropertiesEx(string path, StreamType type = StreamType.Video)
        {
            List<StreamProperty> ret = new List<StreamProperty>();
            var stream = GetStream(path, type);
            if (stream == null)
            {
                return ret;
            }
            // Unlike GetProperties, keys keep their case and "N/A" values are kept as they are;
            // duplicates are found by a linear search of the list.
            var matches = _regexKeyValue.Matches(stream).Cast<Match>().ToList();
            if (matches.Count > 0)
            {
                foreach (var m in matches)
                {
                    string key = m.Result("${KEY}");
                    string value = m.Result("${VALUE}");

                    if (!ret.Any(p => p.Name == key))
                    {
                        ret.Add(new StreamProperty(key, value));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// ストリームプロパティの個別値を取得
        /// </summary>
        /// <param name="path"></param>
        /// <param name="property"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetProperty(string path, string property, StreamType type)
        {
            // A missing stream, a missing key and an "N/A" value all give an empty string, and
            // callers cannot tell them apart.
            var property_values = GetProperties(path, type);
            if (property_values.Count > 0)
            {
                if (property_values.ContainsKey(property))
                {
                    return property_values[property];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 個別プロパティー取得
        /// </summary>
        /// <param name="path"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public static string GetProperty(string path, string property)
        {
            if (File.Exists(path))
            {
                // With nokey=1 only the values are printed, one line per video stream. Trim
                // removes only the outer whitespace, so several streams give several lines, and
                // callers that parse an int get no number.
                var result = Command.Run(_ffprobe, $"-v error -select_streams v -show_entries stream={property} -of default=noprint_wrappers=1:nokey=1 \"{path}\"", ProcessPriorityClass.Normal, "GetProperty");
                return result.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// 動画ファイルの整合性を確認
        /// </summary>
        /// <param name="path"></param>
        public static bool CheckFile(string path, bool strict = true)
        {
            // A missing file is printed and counts as invalid without running ffprobe.
            if (!File.Exists(path))
            {
                Console.WriteLine(path);
                return false;
            }

            // "-v error" limits the output to error messages.
            var result = Command.Run(_ffprobe, $"-v error -i \"{path}\"", ProcessPriorityClass.Normal, "CheckFile");

            // Empty output, or output without the "moov atom not found" message or another
            // failure message, counts as a valid file.
            return string.IsNullOrEmpty(result) || !result.Contains(_errors[1]) && !_regexFFMPEGFailed.IsMatch(result);
        }

        /// <summary>
        /// ffmpegでconcat
        /// </summary>
        public static bool Concat(
              string directory
            , string saveFile
            , List<FileInfo> list
            , bool reEncode = false
            )
        {
            // Each call takes a new index, so runs in sequence do not share list or output names.
            _tempIndex++;
            int idx = 0;
            int sum_bitrate = 0;
            string fileName = string.Empty;
            string options = string.Empty;
            string parameter = string.Empty;
            var path = new List<string>();
            bool sucessed = false;
            // The temp folder holds the list file, the re-encoded clips and the joined file.
            var temp = Path.GetTempPath();
            var list_name = Path.Combine(temp, $"{_tmpName}_{_tempIndex}.txt");
            var dirSource = Path.Combine(directory, DirectorySouce);

            // Streams ffmpeg progress lines to the console; the finally block unsubscribes, even
            // after an exception.
            Command.ProgressInvoker.DataReceived += ProgressInvoker_DataReceived;
            try
            {
                #region 動画ファイルを必要に応じて再エンコード
                foreach (var f in list)
                {
                    if (reEncode)
                    {
                        #region コマンドライン生成
                        // Clips are named by their position, 0000.mp4, 0001.mp4 and so on. The
                        // names are the same on every call, and "-y" overwrites them.
                        fileName = Path.Combine(temp, $"{idx:0000}" + Extention.Mp4);
                        var bitrate = GetProperty(f.FullName, "bit_rate");
                        // ffprobe reports bits per second. The total is kept for the average, and
                        // each clip's rate is rounded up to kilobits. Example: 1,500,500 gives
                        // 1501k.
                        if (int.TryParse(bitrate, out int result))
                        {
                            if (result > 0)
                            {
                                sum_bitrate += result;
                                result = (int)Math.Ceiling(result / 1000f);
                                options = result == 0 ? "" : $"-b:v {result}k ";
                            }
                        }

                        // Each clip is encoded with the GPU codec, audio is copied, and the frame
                        // rate is set to 29.97.
                        var param = new List<object>() { "-c:v", CodecGpu, "-c:a", "copy", "-r", "29.97", options };
                        param = new List<object>(){ "-i", $"\"{f.FullName}\"", param.Combine(" "), "-y", $"\"{fileName}\""};
                        parameter = param.Combine(" ");
                        Console.WriteLine("parameter:\n\t" + parameter + "\nsaveFileName:\n\t" + f.FullName);
                        #endregion
                        // A clip that fails is still added to the concat list.
                        if (Succeeded(Command.Run(_ffmpeg, parameter, ProcessPriorityClass.Normal, "Concat"), fileName))
                        {
                            Console.WriteLine("\n\n{0} を再エンコードしました.\n", f.Name);
                        }
                        else
                        {
                            Console.WriteLine("\n\n{0} を再エンコード出来ませんでした.\n", f.Name);
                        }
                        Console.WriteLine("------------------------------------------------");
                    }
                    else
                    {
                        fileName = f.FullName;
                    }

                    // Holds the temp clip when re-encoding and the original file otherwise.
                    path.Add(fileName);
                    idx++;
                }
                #endregion

                #region concatファイルを作成
                // Removes any list left by an earlier run with the same index.
                if (File.Exists(list_name))
                {
                    File.Delete(list_name);
                }
                // Each line is "file " followed by the escaped path. Path.Combine returns the path
                // unchanged when it is already rooted, which both the temp names and FullName are.
                // Regex.Escape puts a backslash before backslashes, spaces and dots, and ffmpeg's
                // concat reader removes those escapes.
                var paths = path.Select(f => "file " + Regex.Escape(Path.Combine(SystemPath.Current, f)) + Const.CRLF).Combine("");
                Log.Write(list_name, paths, CharCode.ShiftJIS);      // UTF-8だとシェルストリーム名が付加されないと読み込めない
                #endregion

                #region コマンドライン生成
                fileName = Path.Combine(temp, $"{_tmpName}_{_tempIndex}{Extention.Mp4}");
                if (sum_bitrate > 0)
                {
                    // The average divides the rounded total in kilobits by the number of all
                    // listed clips. Example: clips at 1,000,000 and 3,000,000 give 4000/2 = 2000k.
                    // Without re-encoding the total stays 0 and no rate is set.
                    sum_bitrate = (int)Math.Ceiling(sum_bitrate / 1000f) / list.Count;
                    options = $" -b:v {sum_bitrate}k";
                    Console.WriteLine($"\n平均ビットレートは {sum_bitrate}k\n");
                }
                // "-safe 0" lets the list hold absolute paths. The joined file is encoded again
                // with the GPU codec at 29.97 fps, with audio copied.
                parameter = "-f concat -safe 0 -i \"" + list_name + "\" -c:v " + CodecGpu + " -c:a copy -r 29.97" + options + " \"" + fileName + "\" -y";
                Console.WriteLine("一時ファイルは、" + temp + " に生成されます\n");
                Console.WriteLine("------------------------------------------------\n");
                Console.WriteLine("実行コマンド => \n");
                Console.WriteLine(_ffmpeg + " " + parameter);

                // The call succeeds only if ffmpeg reported no failure and the joined file exists.
                sucessed = Succeeded(Command.Run(_ffmpeg, parameter, ProcessPriorityClass.Normal, "Concat"), fileName);
                if (sucessed)
                {
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // An existing target is kept. The new name takes as suffix the number of files
                    // starting with the same name, e.g. with "out.mp4" and "out_1.mp4" present it
                    // becomes "out_2.mp4"; while that name is taken the suffix counts on.
                    if (File.Exists(saveFile))
                    {
                        var fi = new PathInfo(saveFile);
                        int id = Directory.GetFiles(fi.Directory, fi.NameOnly + "*").Length;
                        saveFile = Path.Combine(fi.Directory, $"{fi.NameOnly}_{id}{fi.Extention}");
                        while (File.Exists(saveFile)) saveFile = Path.Combine(fi.Directory, $"{fi.NameOnly}_{++id}{fi.Extention}");
                    }
                    File.Move(fileName, saveFile);
                    // Only the temp clips are deleted, after a successful move; when not
                    // re-encoding, path holds the source files, so this branch is skipped.
                    if (reEncode)
                    {
                        path.ForEach(f =>
                        {
                            if (File.Exists(f))
                            {
                                File.Delete(f);
                            }
                        });
                    }
                }
                else
                {
                    sucessed = false;
                }
                #endregion
            }
            catch (Exception e)
            {
                // The method then returns false, as the joined file may not have been saved.
                // ReadLine blocks until a console line is entered.
                sucessed = false;
                Console.WriteLine(e);
                Console.ReadLine();
            }
            finally
            {
                Command.ProgressInvoker.DataReceived -= ProgressInvoker_DataReceived;
                // The list file is removed after an exception too.
                File.Delete(list_name);
            }

            return sucessed;
        }

        /// <summary>
        /// ffmpegが出力し, 失敗のメッセージが無く, 出力ファイルが有れば成功
        /// </summary>
        private static bool Succeeded(string result, string output)
        {
            // Empty ffmpeg output counts as a failure, as does any failure phrase or a missing
            // output file.
            return result != string.Empty && !_regexFFMPEGFailed.IsMatch(result) && File.Exists(output);
        }

        private static void ProgressInvoker_DataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// ffmpegでエンコード
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pu"></param>
        /// <param name="console"></param>
        public static bool Encode(string path, ProcessingUnit pu = ProcessingUnit.Cpu, bool console = true)
        {
            string fileName;

            if (string.IsNullOrEmpty(path))
            {
                // Clears the console before showing the message.
                Console.Clear();
                Console.WriteLine("ファイル情報がありません");
                return false;
            }
            else
            {
                _idx++;

                FileInfo fi = new FileInfo(path);
                DirectoryInfo dir = fi.Directory;

                #region ファイル名を生成

                fileName = Path.GetFileNameWithoutExtension(fi.Name);
                // Counts .mp4 files in the same folder whose name contains the base name and uses
                // the count as a suffix, e.g. with only "a.mp4" present the output is "a_1.mp4";
                // while that name is taken the suffix counts on. The extension check is
                // case-sensitive.
                var files = dir.GetFiles("*.*", SearchOption.TopDirectoryOnly).Where(f => f.Extension == Extention.Mp4).Count(f => Regex.IsMatch(f.Name, Regex.Escape(fileName)));
                // The count becomes a suffix only when it is above zero, so a name not yet in use
                // keeps no suffix.
                string id = (files > 0) ? $"_{files}" : "";
                string saveFile = Path.Combine(dir.FullName, fileName + id + Extention.Mp4);
                while (File.Exists(saveFile)) saveFile = Path.Combine(dir.FullName, $"{fileName}_{++files}{Extention.Mp4}");

                var temp = Path.GetTempPath();
                // Named by the call counter, so the second Encode call in a run writes "2.mp4" to
                // the temp folder.
                var encodedFile = Path.Combine(temp, $"{_idx}{Extention.Mp4}");
                #endregion

                var bitrate = GetProperty(fi.FullName, "bit_rate");
                // When the value does not parse, the raw text is printed and result stays 0, so no
                // bit rate option is added.
                if (!int.TryParse(bitrate, out int result))
                {
                    Console.WriteLine(bitrate);
                }

                string brate = string.Empty;
                if (result > 0)
                {
                    // Divides by 1024 here, unlike the 1000 used in Concat, rounds up and caps at
                    // 2048k. Example: 1,000,000 gives 977k, and 3,000,000 gives 2930, which is
                    // capped to 2048k.
                    var val = Math.Ceiling(result / 1024f);
                    brate = (val > 2048 ? "2048" : val.ToString()) + "k";
                }

                if (Codec is null)
                {
                    // Chosen only once; later calls keep this codec even when they pass a
                    // different processing unit.
                    Codec = pu == ProcessingUnit.Cpu ? CodecCpu : CodecGpu;
                }

                #region エンコードオプションを生成
                var param = new List<object>() {
                            $"-c:v {Codec}",
                            "-c:a copy",
                            "-r 29.97" };
                if (result > 0)
                {
                    param.Add($"-b:v {brate}");
                }
                param = new List<object>(){
                    "-i", $"\"{fi.FullName}\"",
                    param.Combine(" "),
                    "-y", $"\"{encodedFile}\""};

                var options = param.Combine(" ");
                Console.WriteLine(options);
                #endregion

                #region 変換処理
                // When console is false, no progress lines are shown.
                if (console)
                {
                    Command.ProgressInvoker.DataReceived += ProgressInvoker_DataReceived;
                }

                // Times the ffmpeg run on this thread; the returned Time objects are not kept
                // here.
                StopWatch.Start();
                var sucessed = Succeeded(Command.Run(_ffmpeg, options, ProcessPriorityClass.Normal, "Encode"), encodedFile);
                StopWatch.Stop();
                if (console)
                {
                    Command.ProgressInvoker.DataReceived -= ProgressInvoker_DataReceived;
                }
                #endregion

                #region 終了処理
                if (sucessed)
                {
                    // If saveFile has been taken in the meantime, the encoded file stays in the
                    // temp folder, yet the method still returns true.
                    if (File.Exists(encodedFile) && !File.Exists(saveFile))
                    {
                        File.Move(encodedFile, saveFile);
                    }
                }
                #endregion

                return sucessed;
            }
        }

        /// <summary>
        /// エンコーダ(コーデック)を取得
        /// </summary>
        /// <param name="codecType"></param>
        /// <returns></returns>
        private static List<FFMPEGEncoder> GetEncoders(CodecType codecType = CodecType.Encoder)
        {
            // When the bundled ffmpeg is missing, LoadEnvironment looks for the executables
            // elsewhere before ffmpeg runs.
            if (!File.Exists(_ffmpeg))
            {
                LoadEnvironment();
            }
            var ffmpeg = _ffmpeg;
            var result = Command.Run(ffmpeg, "-hide_banner -codecs", ProcessPriorityClass.Normal, "GetEncoders");
            var encoders = new List<FFMPEGEncoder>();
            if (string.IsNullOrEmpty(result))
            {
                return encoders;
            }
            var matches = _getEncoders.Matches(result);
            foreach (Match m in matches)
            {
                string type = m.Result("${TYPE}");
                string codec = m.Result("${CODEC}");
                string sumally = m.Result("${SUMALLY}").Trim();
                // Codecs named in a "(encoders: …)" or "(decoders: …)" list are added here with
                // this row's flags before the row's own flag check, and the lists are removed from
                // the summary.
                sumally = GetEncoder(sumally, type, codecType, encoders);
                // The flag letter may appear anywhere in the flags field; any other codec type
                // adds every row.
                if (codecType == CodecType.Encoder)
                {
                    if (!type.Contains("E"))
                    {
                        continue;
                    }
                }
                else if (codecType == CodecType.Decoder)
                {
                    if (!type.Contains("D"))
                    {
                        continue;
                    }
                }
                encoders.Add(new FFMPEGEncoder(type, codec, sumally));
            }
            // Sorted by name. Rows and named lists can give the same name twice, so a listed GPU
            // encoder is found either way.
            return encoders.OrderBy(e => e.Name).ToList();
        }

        /// <summary>
        /// Adds one entry per name in the matched lists and returns the summary with the lists
        /// removed. Example: "H.264 (encoders: libx264 h264_nvenc)" with Encoder adds libx264 and
        /// h264_nvenc and returns "H.264".
        /// </summary>
        private static string GetEncoder(string sumally, string type, CodecType codecType, List<FFMPEGEncoder> list)
        {
            var matches = _getEncoder.Matches(sumally);
            if (matches.Count == 0)
            {
                return sumally;
            }

            string val;
            foreach (Match m in matches)
            {
                sumally = sumally.Replace(m.Value, "").Trim();
                if (codecType == CodecType.Encoder)
                {
                    val = m.Result("${ENCODERS}");
                }
                else if (codecType == CodecType.Decoder)
                {
                    val = m.Result("${DECODERS}");
                }
                else
                {
                    // Each match fills only one of the two groups, so this concatenation gives
                    // that one list.
                    val = m.Result("${ENCODERS}") + m.Result("${DECODERS}");
                }
                // A group that did not take part in the match gives an empty string, so no entries
                // are added for it.
                if (val != string.Empty)
                {
                    var codec = val.Trim().Split(' ');
                    foreach (var c in codec)
                    {
                        list.Add(new FFMPEGEncoder(type, c, sumally.Trim()));
                    }
                }
            }
            return sumally;
        }
    }
}
