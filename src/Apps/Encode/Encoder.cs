/*
 * Builds the command line for an external video tool. GetParameter records the chosen tool in
 * shared static state and creates the tool-specific subclass, whose constructor fills the static
 * video, audio and optional strings. The subclass's own GetParameter calls GenerateParameter,
 * which picks strings by quality and asks GetRectangle for a size argument. GetParameter then
 * copies the subclass's path, parameter text and error flag into a fresh plain Encoder. All format
 * fields are static and shared by every instance, so the subclass must be constructed and used
 * before another one is created.
 */
using calvaVan.Apps.Encode;
using System.Drawing;
using System.Linq;

namespace calvaVan.Apps.Encode
{
    /// <summary>
    /// Serves two roles: the base whose static fields the tool-specific subclasses fill, and the
    /// plain result object that GetParameter returns.
    /// </summary>
    public class Encoder
    {
        /// <summary>
        /// On the object returned by GetParameter this holds the copied value, while FFMpegCpu
        /// replaces it with a computed getter.
        /// </summary>
        public virtual string ApplicationPath
        {
            get;
            protected set;
        }
        public virtual string Parameters
        {
            get;
            protected set;
        }

        public virtual bool DisplayError
        {
            get;
            protected set;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", ApplicationPath, Parameters, DisplayError);
        }

        /// <summary>
        /// Read by GetRectangle_Internal to choose the size syntax, so it must match the subclass
        /// building the parameters.
        /// </summary>
        protected static EncoderType _selectedEncoder = EncoderType.HANDBLAKE;
        protected static bool _isAutoSize = false;
        /// <summary>
        /// Its ToString text is what string.Format inserts after the aspect option.
        /// </summary>
        protected static Ratio _ratio = new Ratio(16, 9);
        /// <summary>
        /// Appended last by GenerateParameter; when it is null, Combine leaves it out.
        /// </summary>
        protected static string _optional;

        #region ビデオ、オーディオ、画像のプロパティ
        /// <summary>
        /// Written by subclass constructors and read only through VideoFormat, so they hold
        /// whatever the last constructed subclass set.
        /// </summary>
        protected static string _video_High;
        protected static string _video_Normal;
        protected static string _video_Low;

        /// <summary>
        /// Exposes the three static video strings by quality name; it has no data of its own.
        /// </summary>
        protected struct VideoFormat
        {
            public static string High
            {
                get => _video_High;
            }
            public static string Normal
            {
                get => _video_Normal;
            }
            public static string Low
            {
                get => _video_Low;
            }
        }

        protected static string _audio_High;
        protected static string _audio_Normal;
        protected static string _audio_Low;
        protected struct AudioFormat
        {
            public static string High
            {
                get => _audio_High;
            }
            public static string Normal
            {
                get => _audio_Normal;
            }
            public static string Low
            {
                get => _audio_Low;
            }
        }

        /// <summary>
        /// Fixed 16:9 target frames per quality: 1920x1080, 1280x720 and 640x360.
        /// </summary>
        protected struct RectSize
        {
            public static Size High
            {
                get => new Size(1920, 1080);
            }

            public static Size Normal
            {
                get => new Size(1280, 720);
            }

            public static Size Low
            {
                get => new Size(640, 360);
            }
        }
        #endregion

        /// <summary>
        /// パラメーターを取得
        /// </summary>
        /// <param name="tmpfile"></param>
        /// <param name="encFile"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        #region パラメーターを取得
        public Encoder GetParameter(
            string tmpfile,
            string encFile,
            EncoderType encoder = EncoderType.HANDBLAKE,
            Quality quality = Quality.Normal,
            bool audioCopy = false
            )
        {
            // Set before any subclass runs, because GetRectangle_Internal reads it while the
            // subclass builds its parameters.
            _selectedEncoder = encoder;
            Encoder ret = new Encoder();

            switch (encoder)
            {
                case EncoderType.FFMPEG:
                    // The constructor overwrites the shared static format strings, so this
                    // encoder's settings are the ones GenerateParameter reads next.
                    FFMpegCpu ff = new FFMpegCpu(audioCopy);
                    ret.Parameters = ff.GetParameter(tmpfile, encFile, quality);
                    ret.ApplicationPath = ff.ApplicationPath;
                    ret.DisplayError = ff.DisplayError;
                    break;
                case EncoderType.FFMPEGGPU:
                    FFMpegGPU fg = new FFMpegGPU(audioCopy);
                    ret.Parameters = fg.GetParameter(tmpfile, encFile, quality);
                    ret.ApplicationPath = fg.ApplicationPath;
                    ret.DisplayError = fg.DisplayError;
                    break;
                case EncoderType.HANDBLAKE:
                    HandBlake hb = new HandBlake(audioCopy);
                    ret.Parameters = hb.GetParameter(tmpfile, encFile, quality);
                    ret.ApplicationPath = hb.ApplicationPath;
                    ret.DisplayError = hb.DisplayError;
                    break;
                case EncoderType.TSSPLITTER:
                    TsSplitter tss = new TsSplitter();
                    // The splitter takes no quality, and its size syntax has no case in
                    // GetRectangle_Internal.
                    ret.Parameters = tss.GetParameter(tmpfile, encFile);
                    ret.ApplicationPath = tss.ApplicationPath;
                    ret.DisplayError = tss.DisplayError;
                    break;
            }

            // If the value matches no case, the result keeps null path and parameters and a false
            // flag.
            return ret;
        }
        protected string GenerateParameter(string tmpfile, Quality quality = Quality.Normal)
        {
            var rectSize = GetRectangle(tmpfile, quality);
            // Any quality other than High or Low, Normal included, takes the Normal strings.
            switch (quality)
            {
                case Quality.High:
                    // Parts are joined in a fixed order: video, audio, size, optional.
                    return Combine(VideoFormat.High, AudioFormat.High, rectSize, _optional);
                case Quality.Low:
                    return Combine(VideoFormat.Low, AudioFormat.Low, rectSize, _optional);
                default:
                    return Combine(VideoFormat.Normal, AudioFormat.Normal, rectSize, _optional);
            }
        }
        protected string GetRectangle(string tmpfile, Quality quality)
        {
            Size rect;
            switch (quality)
            {
                case Quality.High:
                    rect = RectSize.High;
                    break;
                case Quality.Low:
                    rect = RectSize.Low;
                    break;
                default:
                    rect = RectSize.Normal;
                    break;
            }
            var rectangle = GetRectangle_Internal(rect.Width, rect.Height);
            // Without auto size, no probe runs and the fixed quality frame is used.
            if (!_isAutoSize) return rectangle;

            // Probes the first video stream; a file without one gives an empty dictionary, so the
            // fixed frame stays.
            var properties = FFMPEG.GetProperties(tmpfile);
            if (properties.Count == 0)
            {
                return rectangle;
            }
            if (properties.ContainsKey("width") && properties.ContainsKey("height"))
            {
                if (int.TryParse(properties["width"], out int width)
                    && int.TryParse(properties["height"], out int height))
                {
                    // Only a source narrower than the target replaces the frame, and it keeps its
                    // own height. Example: a Normal target of 1280x720 with a 720x480 source gives
                    // 720x480, while a 1920x1080 source keeps 1280x720. A zero or unparsable width
                    // keeps the default.
                    if (width > 0 && width < rect.Width)
                    {
                        rectangle = GetRectangle_Internal(width, height);
                    }
                }
            }

            return rectangle;
        }
        private string GetRectangle_Internal(int w, int h)
        {
            string rectangle = null;

            // Example: 1280 and 720 give "-s 1280x720 -aspect " plus the ratio text for both
            // ffmpeg types, and "--width 1280 --height 720 --pixel-aspect " plus the ratio text
            // for the HandBrake type. Any other type leaves null, which Combine drops.
            switch (Encoder._selectedEncoder)
            {
                case EncoderType.FFMPEG:
                    rectangle = string.Format("-s {0}x{1} -aspect {2}", w, h, _ratio);
                    break;
                case EncoderType.FFMPEGGPU:
                    rectangle = string.Format("-s {0}x{1} -aspect {2}", w, h, _ratio);
                    break;
                case EncoderType.HANDBLAKE:
                    rectangle = string.Format("--width {0} --height {1} --pixel-aspect {2}", w, h, _ratio);
                    break;
            }

            return rectangle;
        }

        /// <summary>
        /// The flag is static, so it affects every later parameter build for every encoder type.
        /// </summary>
        public void SetAutoSize(bool value)
        {
            Encoder._isAutoSize = value;
        }

        /// <summary>
        /// Only null parts are dropped; empty strings are kept and leave a double space. Example:
        /// "a", null and "b" give "a b".
        /// </summary>
        private string Combine(string p1, string p2, string p3, string p4 = null, string p5 = null)
        {
            string[] param;
            param = new string[] { p1, p2, p3, p4, p5 };

            param = param.Where(e => e != null).ToArray();
            return string.Join(" ", param);
        }
        #endregion
    }
}
