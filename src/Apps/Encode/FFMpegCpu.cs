/*
 * Builds the ffmpeg argument string for software H.264 encoding. The constructor writes fixed
 * video, audio and optional settings into Encoder's shared static strings, and GetParameter places
 * GenerateParameter's output between the quoted input and output paths.
 */
using System.IO;

namespace calvaVan.Apps.Encode
{
    public class FFMpegCpu : Encoder
    {
        protected string _selectedCodec;
        protected string _additional;

        public override string ApplicationPath
        {
            // Always the bundled path under the binary folder; it does not follow a path that
            // FFMPEG.LoadEnvironment finds.
            get => Path.Combine(Global.SystemPath.Binary, "ffmpeg", "ffmpeg.exe");
        }
        public override bool DisplayError
        {
            get => true;
        }

        public FFMpegCpu(bool audioCopy = false)
        {
            _selectedCodec = "libx264";
            _additional = "-preset slow";
            _video_High = "-vf pullup -r 24000/1001 -crf 22";
            _video_Normal = "-vf pullup -r 24000/1001 -crf 22";
            _video_Low = "-vf pullup -r 24000/1001 -crf 22";
            // With audioCopy the audio stream is copied rather than re-encoded; all three
            // qualities use the same audio string.
            string audioType = audioCopy ? "copy" : "aac";
            _audio_High = "-acodec " + audioType + " -bsf:a aac_adtstoasc";
            _audio_Normal = "-acodec " + audioType + " -bsf:a aac_adtstoasc";
            _audio_Low = "-acodec " + audioType + " -bsf:a aac_adtstoasc";
            _optional = "-threads 2 -err_detect ignore_err -fflags +discardcorrupt -nostdin -y";
        }

        /// <summary>
        /// Relies on the static strings set by this object's constructor, so no other encoder may
        /// be constructed in between. When _additional is null, as FFMpegGPU sets it, Trim removes
        /// the space left after the codec.
        /// </summary>
        public string GetParameter(string tmpfile, string encFile, Quality quality = Quality.Normal)
        {
            var rectangle = GenerateParameter(tmpfile, quality);
            // The quoted input, the codec and its additional options, the video, audio, size and
            // optional options, then the quoted output path.
            return "-i \"" + tmpfile + "\" " + ("-c:v " + _selectedCodec + " " + _additional).Trim() + " " + rectangle + " \"" + encFile + "\"";
        }
    }
}
