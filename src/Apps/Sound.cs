/*
 * Plays Windows system .wav sounds. The static constructor maps each Sounds value to a file in the
 * Windows media folder once, and Play looks that mapping up. The player is held in a static field,
 * so Stop and Dispose act on whichever player Play stored last. Preview goes through every value
 * in turn, timing each sound by its duration.
 */
using calvaVan.Common;
using calvaVan.Global;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;

namespace calvaVan.Apps
{
    public class Sound : IDisposable
    {
        /// <summary>
        /// Static, so once any instance has disposed, every later Dispose call returns at once.
        /// </summary>
        private static bool _isDisposed = false;
        private static SoundPlayer _player;

        private static readonly string _mediaDirectory;
        private static readonly string _mediaExtention;
        private static readonly Dictionary<Sounds, string> _soundsPath;

        private static readonly Sound _disposer = new Sound();

        static Sound()
        {
            _mediaDirectory = @"C:\Windows\Media";
            _mediaExtention = ".wav";
            _soundsPath = new Dictionary<Sounds, string>();
            if (Directory.Exists(_mediaDirectory))
            {
                // Each value takes the .wav file of its own name, upper-cased with spaces and
                // hyphens as underscores ("Windows Pop-up Blocked.wav" is WINDOWS_POP_UP_BLOCKED).
                // A value without its file maps to null, which Play skips.
                var soundTypeNames = typeof(Sounds).GetEnumValues().Cast<Sounds>().OrderBy(e => e.ToString());
                // The extension comparison is case-sensitive, so files ending in ".WAV" are
                // skipped.
                List<FileInfo> soundFiles = IO.GetAllFileInfo(_mediaDirectory, false, null)
                                                .Where(f => f.Extension == _mediaExtention)
                                                .OrderBy(f => f.Name)
                                                .ToList();
                foreach (var s in soundTypeNames)
                {
                    _soundsPath.Add(s, soundFiles.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f.Name).ToUpperInvariant().Replace(' ', '_').Replace('-', '_') == s.ToString())?.FullName);
                }
            }
        }

        public Sound() { }

        /// <summary>
        /// 音声を再生
        /// </summary>
        /// <param name="type"></param>
        public static void Play(Sounds type = Sounds.NOTIFY)
        {
            // File.Exists returns false for null, so a value with no mapped file is skipped
            // without error.
            if (!File.Exists(_soundsPath[type]))
            {
                return;
            }
            else
            {
                // Each call replaces the shared player that Stop and Dispose act on.
                using (_player = new SoundPlayer(_soundsPath[type]))
                {
                    _player.Play();
                }
            }
        }

        /// <summary>
        /// 音声を停止
        /// </summary>
        public static void Stop()
        {
            // Does nothing when no player is stored.
            _player?.Stop();
            _player?.Dispose();
            _player = null;
        }

        /// <summary>
        /// 音声データを再生
        /// </summary>
        public static async void Preview()
        {
            using (var task = Task.Run(async () =>
            {
                var enums = typeof(Sounds).GetEnumValues();
                foreach (Sounds item in enums)
                {
                    // Values whose duration does not parse are skipped. Only the seconds part is
                    // used, and zero becomes 1. Example: 3 seconds waits 500 ms, plays the sound,
                    // then waits 2500 ms.
                    if (DateTime.TryParse(IO.GetDuration(_soundsPath[item]), out DateTime dt))
                    {
                        int second = dt.Second > 0 ? dt.Second : 1;
                        Console.WriteLine(string.Format("{0} ({1} sec.)", item, second));
                        await Task.Delay(500);
                        Play(item);
                        await Task.Delay((second * 1000) - 500);
                    }
                }
            }))
                await task;
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            _player?.Stop();
            _player?.Dispose();
            _player = null;
            GC.SuppressFinalize(this);
        }

        ~Sound()
        {
            Dispose();
        }
    }

}
