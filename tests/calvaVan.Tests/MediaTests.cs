/*
 * Runs the ffmpeg wrappers, the encoder command-line builder and the system sound mapping against
 * real ffmpeg tools. The static constructor runs once before any test in the class. It links
 * /usr/bin/ffmpeg, ffprobe and ffplay into BinDir under .exe names, empties Dir and renders the
 * shared one-second clip that most tests probe. Run starts a tool and returns its standard output,
 * and MakeClip uses it to render more clips. Tests then compare what the wrappers report with what
 * ffmpeg itself produced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Text.RegularExpressions;
using calvaVan.Apps;
using calvaVan.Apps.Encode;
using calvaVan.Global;
using Xunit;

namespace calvaVan.Tests
{
    /// <summary>
    /// J01-J06 against Debian's ffmpeg, linked under the names the library looks for
    /// (bin/ffmpeg/ffmpeg.exe, ffprobe.exe, ffplay.exe beside the test runner).
    /// </summary>
    public class MediaTests
    {
        /// <summary>
        /// Scratch folder for clips and outputs, emptied once per test run by the static
        /// constructor.
        /// </summary>
        static readonly string Dir = "/tmp/calvaVan-media";
        /// <summary>
        /// J05 expects Encoder's ApplicationPath to be ffmpeg.exe in this folder, and J02 expects
        /// FFMPEG to find the same file.
        /// </summary>
        static readonly string BinDir = Path.Combine(SystemPath.Binary, "ffmpeg");
        /// <summary>
        /// Shared two-stream clip: 320x240 h264 video with aac audio.
        /// </summary>
        static readonly string Clip = Path.Combine(Dir, "a.mp4");

        static MediaTests()
        {
            Directory.CreateDirectory(BinDir);
            foreach (var tool in new[] { "ffmpeg", "ffprobe", "ffplay" })
                Run("ln", $"-sf /usr/bin/{tool} \"{Path.Combine(BinDir, tool + ".exe")}\"");
            // The folder is wiped so that outputs such as J03's numbered src_1.mp4 start from a
            // known empty state.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
            MakeClip(Clip);
        }

        static string Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot stall
            // the child. Standard error is not redirected.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        /// <summary>One second of test pattern (320x240 h264) with a sine tone (aac).</summary>
        static void MakeClip(string path, string video = "-c:v libx264", string audio = "-f lavfi -i sine=d=1 -c:a aac")
            => Run("/usr/bin/ffmpeg", $"-v error -y -f lavfi -i testsrc=d=1:s=320x240:r=25 {audio} {video} -shortest \"{path}\"");

        [Fact]
        public void J01_ProbesStreamsAndChecksFile()
        {
            // The clip has two streams, video and audio.
            Assert.Equal(2, FFMPEG.GetStreamsCount(Clip));
            // GetProperties reads the video stream when no type is given.
            var video = FFMPEG.GetProperties(Clip);
            Assert.Equal("h264", video["codec_name"]);
            Assert.Equal("aac", FFMPEG.GetProperties(Clip, StreamType.Audio)["codec_name"]);
            Assert.Equal("240", FFMPEG.GetProperty(Clip, "height", StreamType.Video));
            Assert.Equal("320", FFMPEG.GetProperty(Clip, "width"));
            Assert.Equal("aac", FFMPEG.GetPropertiesEx(Clip, StreamType.Audio).First(p => p.Name == "codec_name").Value);
            Assert.True(FFMPEG.CheckFile(Clip));

            // A file cut to half its bytes, a missing path and a text file must each fail
            // CheckFile.
            var cut = Path.Combine(Dir, "cut.mp4");
            var bytes = File.ReadAllBytes(Clip);
            File.WriteAllBytes(cut, bytes.Take(bytes.Length / 2).ToArray());
            Assert.False(FFMPEG.CheckFile(cut));
            Assert.False(FFMPEG.CheckFile(Path.Combine(Dir, "missing.mp4")));
            var junk = Path.Combine(Dir, "junk.ts");
            File.WriteAllText(junk, "not a video");
            Assert.False(FFMPEG.CheckFile(junk));
        }

        [Fact]
        public void StreamBlocksAndKeyValueRules()
        {
            // key=value: GetProperties lower-cases keys and blanks N/A, GetPropertiesEx keeps both.
            var video = FFMPEG.GetProperties(Clip);
            Assert.Equal("1", video["disposition:default"]);
            Assert.Equal("High 4:4:4 Predictive", video["profile"]);
            Assert.Equal("", video["nb_read_frames"]);
            var ex = FFMPEG.GetPropertiesEx(Clip);
            Assert.Contains(ex, p => p.Name == "DISPOSITION:default");
            Assert.Equal("N/A", ex.First(p => p.Name == "nb_read_frames").Value);
            Assert.Equal("", FFMPEG.GetProperty(Clip, "no_such_key", StreamType.Video));

            // Stream blocks: the one of the asked codec_type, in any order; none gives no properties.
            var silent = Path.Combine(Dir, "silent.mp4");
            // An empty audio argument drops the sine input, giving a video-only file.
            MakeClip(silent, audio: "");
            Assert.Equal(1, FFMPEG.GetStreamsCount(silent));
            Assert.Equal("h264", FFMPEG.GetProperties(silent)["codec_name"]);
            Assert.Empty(FFMPEG.GetPropertiesEx(silent, StreamType.Audio));
            // Audio is mapped first, so the video block comes second, and lookups must still pick
            // the stream by its type.
            var swapped = Path.Combine(Dir, "swapped.mp4");
            Run("/usr/bin/ffmpeg", $"-v error -y -i \"{Clip}\" -map 0:a -map 0:v -c copy \"{swapped}\"");
            Assert.Equal("h264", FFMPEG.GetPropertiesEx(swapped).First(p => p.Name == "codec_name").Value);
            Assert.Equal("aac", FFMPEG.GetProperty(swapped, "codec_name", StreamType.Audio));
        }

        [Fact]
        public void J02_FindsToolsAndGpuEncoder()
        {
            try
            {
                // The search path is split on ;, so /nowhere is passed over and BinDir, which
                // holds ffmpeg.exe, enables the environment path.
                Environment.SetEnvironmentVariable("Path", "/nowhere;" + BinDir);
                FFMPEG.LoadEnvironment();
                Assert.True(FFMPEG.EnableEnvPath);
                Assert.Equal(Path.Combine(BinDir, "ffmpeg.exe"), FFMPEG.FFmpeg);
                // With no entry holding the tool, EnableEnvPath turns false.
                Environment.SetEnvironmentVariable("Path", "/nowhere");
                FFMPEG.LoadEnvironment();
                Assert.False(FFMPEG.EnableEnvPath);
            }
            finally
            {
                // Environment names are case-sensitive on this platform, so Path is a separate
                // variable from PATH, and removing it leaves program lookup untouched.
                Environment.SetEnvironmentVariable("Path", null);
            }

            var codecs = Run("/usr/bin/ffmpeg", "-hide_banner -codecs");
            // The expected answer comes from ffmpeg itself: GPU support means h264_nvenc appears
            // inside an (encoders: ...) list in the -codecs output.
            bool listed = Regex.IsMatch(codecs, @"\(encoders:[^)]*\sh264_nvenc\s");
            Assert.Equal(listed, FFMPEG.LoadGpu());
            Assert.Equal(listed, FFMPEG.EnableGPU);
        }

        [Fact]
        public void CodecListRules()
        {
            // Implementations come from the "(encoders: ...)" or "(decoders: ...)" lists, codecs by their flags.
            var get = typeof(FFMPEG).GetMethod("GetEncoders", BindingFlags.NonPublic | BindingFlags.Static);
            // GetEncoders is private, so it is called through reflection and reduced to names.
            Func<CodecType, List<string>> names = t => ((List<FFMPEGEncoder>)get.Invoke(null, new object[] { t })).Select(e => e.Name).ToList();
            var encoders = names(CodecType.Encoder);
            var decoders = names(CodecType.Decoder);
            Assert.Contains("libx264", encoders);
            // The codec name h264 counts as an encoder alongside libx264, while the cuvid
            // implementation appears only among decoders.
            Assert.Contains("h264", encoders);
            Assert.DoesNotContain("h264_cuvid", encoders);
            Assert.Contains("h264_cuvid", decoders);
            Assert.DoesNotContain("libx264", decoders);
            // Nothing is taken from the legend lines at the top of the -codecs output, whose lines
            // contain =.
            Assert.DoesNotContain("=", encoders);
        }

        [Fact]
        public void J03_EncodesBesideSourceWithNumberedName()
        {
            var dir = Path.Combine(Dir, "enc");
            Directory.CreateDirectory(dir);
            var src = Path.Combine(dir, "src.ts");
            MakeClip(src);
            // The first encode writes src.mp4 beside the source, with h264 video.
            Assert.True(FFMPEG.Encode(src, ProcessingUnit.Cpu, false));
            Assert.Equal("h264", FFMPEG.GetProperties(Path.Combine(dir, "src.mp4"))["codec_name"]);
            // While src.mp4 exists, the output is numbered src_1.mp4.
            Assert.True(FFMPEG.Encode(src, ProcessingUnit.Cpu, false));
            Assert.True(FFMPEG.CheckFile(Path.Combine(dir, "src_1.mp4")));
            // Removing src.mp4 does not bring the base name back. With src_1.mp4 present, the next
            // output is src_2.mp4.
            File.Delete(Path.Combine(dir, "src.mp4"));
            Assert.True(FFMPEG.Encode(src, ProcessingUnit.Cpu, false));
            Assert.True(FFMPEG.CheckFile(Path.Combine(dir, "src_2.mp4")));
            // An empty path, a non-video file and a missing file all return false, and the failed
            // encode leaves no junk.mp4 behind.
            Assert.False(FFMPEG.Encode(""));
            var junk = Path.Combine(dir, "junk.ts");
            File.WriteAllText(junk, "not a video");
            Assert.False(FFMPEG.Encode(junk, ProcessingUnit.Cpu, false));
            Assert.False(File.Exists(Path.Combine(dir, "junk.mp4")));
            Assert.False(FFMPEG.Encode(Path.Combine(dir, "none.ts"), ProcessingUnit.Cpu, false));
        }

        [Fact]
        public void J04_ConcatListsBothClipsForFfmpeg()
        {
            var dir = Path.Combine(Dir, "concat");
            Directory.CreateDirectory(dir);
            // The space in one clip.mp4 checks how entries in the concat list are escaped.
            var clips = new[] { "one clip.mp4", "two.mp4" }.Select(n => new FileInfo(Path.Combine(dir, n))).ToList();
            clips.ForEach(c => MakeClip(c.FullName));
            var stdin = Console.In;
            var stdout = Console.Out;
            // Console output goes to this writer so the ffmpeg command line and its log can be
            // searched.
            var console = new StringWriter();
            string list = null;
            // On each progress line, finds the concat list path in the captured console and copies
            // its text the first time that file exists.
            DataReceivedEventHandler peek = (s, e) =>
            {
                var m = Regex.Match(console.ToString(), "concat -safe 0 -i \"([^\"]+)\"");
                if (list == null && m.Success && File.Exists(m.Groups[1].Value)) list = File.ReadAllText(m.Groups[1].Value);
            };
            bool result;
            try
            {
                // One newline is fed to anything that reads the console during the call.
                Console.SetIn(new StringReader("\n"));
                Console.SetOut(console);
                Common.Data.Command.ProgressInvoker.DataReceived += peek;
                result = FFMPEG.Concat(dir, Path.Combine(dir, "joined.mp4"), clips);
            }
            finally
            {
                // The handler is removed and the console restored even if Concat throws.
                Common.Data.Command.ProgressInvoker.DataReceived -= peek;
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            // Each clip is listed as file plus its Regex.Escape form, one per line. So one
            // clip.mp4 appears with its space and dot each preceded by a backslash.
            Assert.Equal("file " + Regex.Escape(clips[0].FullName) + Environment.NewLine + "file " + Regex.Escape(clips[1].FullName) + Environment.NewLine, list);
            // Concat requests h264_nvenc, and ffmpeg's own log shows the concat input was opened.
            Assert.Contains("-c:v h264_nvenc", console.ToString());
            Assert.Contains("Input #0, concat", console.ToString());
            // No NVIDIA GPU here: ffmpeg fails, and nothing is moved to the target name.
            Assert.False(result);
            Assert.False(File.Exists(Path.Combine(dir, "joined.mp4")));
        }

        [Fact]
        public void J05_BuildsEncoderCommandLines()
        {
            var encoder = new Encoder();
            // Collects the -s size of each quality in enum order.
            string sizes = "";
            foreach (Quality q in Enum.GetValues(typeof(Quality)))
            {
                // Apart from -s, every quality yields the same ffmpeg arguments around it.
                var ff = encoder.GetParameter("in.ts", "out.mp4", EncoderType.FFMPEG, q, true);
                Assert.Equal(Path.Combine(BinDir, "ffmpeg.exe"), ff.ApplicationPath);
                Assert.StartsWith("-i \"in.ts\" -c:v libx264 -preset slow -vf pullup -r 24000/1001 -crf 22 -acodec copy -bsf:a aac_adtstoasc -s ", ff.Parameters);
                Assert.EndsWith(" -aspect 16:9 -threads 2 -err_detect ignore_err -fflags +discardcorrupt -nostdin -y \"out.mp4\"", ff.Parameters);
                sizes += Regex.Match(ff.Parameters, @"-s (\S+)").Groups[1].Value + " ";
                // The GPU line differs only in the codec.
                Assert.Equal(ff.Parameters.Replace("-c:v libx264 -preset slow", "-c:v h264_nvenc"), encoder.GetParameter("in.ts", "out.mp4", EncoderType.FFMPEGGPU, q, true).Parameters);
                var hb = encoder.GetParameter("in.ts", "out.mp4", EncoderType.HANDBLAKE, q, true);
                Assert.Matches("^--input \"in.ts\" --encoder x264 .* --aencoder copy --audio 1 --mixdown auto --width \\d+ --height \\d+ --pixel-aspect 16:9 --crop 0:0:0:0 .* --turbo --output \"out.mp4\"$", hb.Parameters);
                // The TSSPLITTER line does not vary with quality.
                Assert.Equal("-SD -1SEG -BUFF 512 -WAIT2 -OUT \"in.ts\" \"out.mp4\"", encoder.GetParameter("in.ts", "out.mp4", EncoderType.TSSPLITTER, q).Parameters);
            }
            // The three qualities give 1280x720, 1920x1080 and 640x360 in enum order.
            Assert.Equal("1280x720 1920x1080 640x360 ", sizes);
            // The HandBrake arguments for High include --cfr 23.
            Assert.Contains("--cfr 23 ", encoder.GetParameter("in.ts", "out.mp4", EncoderType.HANDBLAKE, Quality.High).Parameters);

            // Auto size takes the source's dimensions, so the 320x240 clip keeps its size. It is
            // switched off again in finally.
            encoder.SetAutoSize(true);
            try
            {
                var encoded = Path.Combine(Dir, "encoded.mp4");
                var line = encoder.GetParameter(Clip, encoded, EncoderType.FFMPEG);
                Assert.Contains("-s 320x240 ", line.Parameters);
                // The built command line is run for real, and its output must probe as h264.
                Run(line.ApplicationPath, line.Parameters);
                Assert.Equal("h264", FFMPEG.GetProperty(encoded, "codec_name", StreamType.Video));
            }
            finally
            {
                encoder.SetAutoSize(false);
            }
        }

        [Fact]
        public void J06_PlaysTheMappedSystemSound()
        {
            // Stand-in for Windows' media folder: C:\Windows\Media is one folder name in the working directory, which
            // Directory and File.Exists use; with MONO_IOMAP=all, FileStream maps it to C:/Windows/Media.
            var media = @"C:\Windows\Media";
            // Both spellings of the folder are removed first so each run starts empty.
            Run("/bin/rm", $"-rf \"{media}\" C:/Windows/Media");
            Directory.CreateDirectory(media);
            Directory.CreateDirectory("C:/Windows/Media");
            var wav = Path.Combine(Dir, "tone.wav");
            Run("/usr/bin/ffmpeg", $"-v error -y -f lavfi -i sine=d=0.1 \"{wav}\"");
            // Windows' own spelling for two members, and no file for ALARM10.
            var names = Enum.GetNames(typeof(Sounds)).Except(new[] { "TADA", "WINDOWS_POP_UP_BLOCKED", "ALARM10" });
            foreach (var name in names.Concat(new[] { "tada", "Windows Pop-up Blocked" }))
            {
                // cp fills the backslash-named folder and File.Copy fills the slash one, so both
                // path forms find each sound.
                Run("/bin/cp", $"\"{wav}\" \"{Path.Combine(media, name + ".wav")}\"");
                File.Copy(wav, Path.Combine("C:/Windows/Media", name + ".wav"), true);
            }

            Func<Sounds, string> played = s =>
            {
                Sound.Play(s);
                // The played file is read from Sound's private static _player, and a null player
                // gives null.
                return Path.GetFileName(((SoundPlayer)typeof(Sound).GetField("_player", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.SoundLocation);
            };
            // TADA and WINDOWS_POP_UP_BLOCKED map to Windows' spellings of their file names.
            Assert.Equal("tada.wav", played(Sounds.TADA));
            Assert.Equal("Windows Pop-up Blocked.wav", played(Sounds.WINDOWS_POP_UP_BLOCKED));
            Sound.Stop();
            // After Stop, ALARM10 has no file, so no player location is reported.
            Assert.Null(played(Sounds.ALARM10));
            // Play with no argument must run without throwing, as the test ends with it.
            Sound.Play();
        }
    }
}
