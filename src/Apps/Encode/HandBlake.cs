/*
 * Builds HandBrakeCLI command lines. The constructor fills the base Encoder's video, audio and
 * optional fragments, and GetParameter wraps the fragment from GenerateParameter in quoted input
 * and output paths.
 */
using System.IO;

using calvaVan.Global;

namespace calvaVan.Apps.Encode
{
    /// <summary>
    /// Supplies HandBrakeCLI argument fragments per quality level; the base class assembles them
    /// through GenerateParameter.
    /// </summary>
    public class HandBlake : Encoder
    {
        /// <summary>
        /// audioCopy only picks the audio encoder name: true passes the track through with "copy",
        /// false re-encodes to "aac".
        /// </summary>
        public HandBlake(bool audioCopy = false)
        {
            // Only --cfr and --rate differ by level: High gives 23 at 30, Normal 22 at 29.976, and
            // Low 18 at 29.976.
            _video_High = "--encoder x264 --x264-preset=veryfast --cfr 23 --h264-profile=auto --h264-level=auto --rate 30";
            _video_Normal = "--encoder x264 --x264-preset=veryfast --cfr 22 --h264-profile=auto --h264-level=auto --rate 29.976";
            _video_Low = "--encoder x264 --x264-preset=veryfast --cfr 18 --h264-profile=auto --h264-level=auto --rate 29.976";

            var aEnc = audioCopy ? "copy" : "aac";
            _audio_High = "--aencoder " + aEnc + " --audio 1 --mixdown auto";
            _audio_Normal = "--aencoder " + aEnc + " --audio 1 --mixdown auto";
            _audio_Low = "--aencoder " + aEnc + " --audio 1 --mixdown auto";
            _optional = "--crop 0:0:0:0 --loose-anamorphic --pixel-aspect 1:1 --decomb --turbo";
        }

        public override string ApplicationPath => Path.Combine(SystemPath.Binary, "HandBrakeCLI.exe");

        public override bool DisplayError => false;

        /// <summary>
        /// For tmpfile "a.ts" and encFile "b.mp4" the result is --input "a.ts" followed by the
        /// fragment and then --output "b.mp4".
        /// </summary>
        public string GetParameter(string tmpfile, string encFile, Quality quality = Quality.Normal)
        {
            var rect = GenerateParameter(tmpfile, quality);
            return "--input \"" + tmpfile + "\" " + rect + " --output \"" + encFile + "\"";
        }
    }
}
