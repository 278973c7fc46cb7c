/*
 * A FileSystemWatcher subclass that re-raises its base Changed notices through a new Changed
 * event, dropping names that contain a tilde when IgnoreTempFile is set. Errors set a flag read
 * through IsError. Created, Deleted and Renamed come straight from the base class.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace calvaVan.Common
{
    public class Watcher : FileSystemWatcher
    {

        /// <summary>
        /// Matches any name that contains a "~", such as "~$doc.docx" or "a.txt~".
        /// </summary>
        private readonly Regex _ignore = new Regex(@"^(.*~)", RegexOptions.IgnoreCase);
        private bool _isError;


        public bool IgnoreTempFile { get; set; }

        public bool IsError => _isError;

        // Raised by OnChanged in place of FileSystemWatcher's Changed, without the ignored names.
        public new event FileSystemEventHandler Changed;

        public Watcher(string path) : base(path)
        {
            // Subscribes to the inherited event; since Changed is hidden with new, code holding
            // this object as a FileSystemWatcher subscribes to the base event and gets unfiltered
            // notices.
            base.Changed += (s, e) => OnChanged(e);
            Error += (s, e) => OnError(e);
        }

        protected new void OnChanged(FileSystemEventArgs e)
        {
            if (IgnoreTempFile && _ignore.IsMatch(e.Name))
            {
                return;
            }
            Changed?.Invoke(this, e);
        }

        protected new void OnRenamed(RenamedEventArgs e)
        {
            base.OnRenamed(e);
        }

        protected new void OnError(ErrorEventArgs e)
        {
            // The flag is never cleared, and the error does not stop the watcher.
            _isError = true;
        }

        public void Start()
        {
            // Only turns raising on; the path comes from the constructor, and Filter and
            // NotifyFilter keep the base class values unless set elsewhere.
            EnableRaisingEvents = true;
        }
    }
}
