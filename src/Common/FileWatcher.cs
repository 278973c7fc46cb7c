/*
 * Wraps a FileSystemWatcher so callers get creation, deletion, change and rename notices through
 * their own events, with an option to drop change notices about temporary files before subscribers
 * see them. The constructor checks the directory, creates the inner watcher and attaches its
 * handlers once. Start applies the notify filter and turns raising on, and Stop turns it off. Each
 * inner event becomes a FileChangeEventArgs or FileRenameEventArgs and goes through OnFileChanged
 * or OnFileRenamed, while an inner error only sets the flag behind IsError. The forwarding
 * properties and Start all reach through the inner watcher, so they throw once Dispose has cleared
 * it.
 */
using System;
using System.IO;
using System.ComponentModel;

namespace calvaVan.Common
{
    public class FileWatcher : IDisposable
    {
        /// <summary>
        /// Set by the first Dispose so that any later call, including the one from the finalizer,
        /// returns early.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Set by the inner Error handler and never reset, so an error stays reported across Stop
        /// and Start.
        /// </summary>
        private bool _isError;
        private FileSystemWatcher _watcher;

        /// <summary>
        /// 監視対象の中でファイルが変更された際に発生するイベント
        /// </summary>
        public event FileChangeEventHandler FileChanged = null;

        /// <summary>
        /// 監視対象の中でファイルの名前が変更された際に発生するイベント
        /// </summary>
        public event FileRenameEventHandler FileRenamed = null;

        public bool IsDisposed => _isDisposed;

        public bool IsError => _isError;

        /// <summary>
        /// 監視対象のディレクトリを取得／設定する
        /// </summary>
        public string TargetDirectory
        {
            // Forwards straight to the inner watcher, whose Path setter rejects a directory that
            // does not exist.
            get => _watcher.Path;
            set => _watcher.Path = value;
        }

        /// <summary>
        /// TempFile除外する
        /// </summary>
        public bool IgnoreTempFile { get; set; }

        /// <summary>
        /// サブディレクトリ監視するか
        /// </summary>
        [DefaultValue(true)]
        public bool IncludeSubdirectories
        {
            // The declared default of true matches the constructor, which creates the inner
            // watcher with subdirectories included.
            get => _watcher.IncludeSubdirectories;
            set => _watcher.IncludeSubdirectories = value;
        }


        public string Filter
        {
            // Stored only on the inner watcher; Start writes this same value back.
            get => _watcher.Filter;
            set => _watcher.Filter = value;
        }

        public FileWatcher(string targetDirectory)
        {
            // Null and empty both throw ArgumentNullException, and a missing directory throws
            // DirectoryNotFoundException below, so a constructed instance always starts on an
            // existing directory.
            if (string.IsNullOrEmpty(targetDirectory))
            {
                throw new ArgumentNullException(nameof(targetDirectory));
            }

            if (!Directory.Exists(targetDirectory))
            {
                throw new DirectoryNotFoundException();
            }

            // Subdirectories are on from creation; Start re-applies whatever the property holds at
            // that time.
            _watcher = new FileSystemWatcher { IncludeSubdirectories = true };
            TargetDirectory = targetDirectory;

            // The handlers are added once here, so Stop then Start raises each event once.
            //エラー発生時のイベントハンドルを追加
            _watcher.Error += (s, e) =>
            {
                // The error is only recorded, and this handler does not change whether the watcher
                // keeps raising.
                _isError = true;
            };

            //作成イベントのイベントハンドルを追加
            _watcher.Created += (s, e) => OnFileChanged(new FileChangeEventArgs(FileChangeType.Created, e.FullPath));

            //削除イベントのイベントハンドルを追加
            _watcher.Deleted += (s, e) => OnFileChanged(new FileChangeEventArgs(FileChangeType.Deleted, e.FullPath));

            //更新イベントのイベントハンドルを追加
            _watcher.Changed += (s, e) => OnFileChanged(new FileChangeEventArgs(FileChangeType.Updated, e.FullPath));

            //名前変更イベントのイベントハンドルを追加
            _watcher.Renamed += (s, e) => OnFileRenamed(new FileRenameEventArgs(FileChangeType.Renamed, e.FullPath, e.OldFullPath));
        }

        /// <summary>
        /// 監視を終了
        /// </summary>
        public void Stop()
        {
            // Only raising is switched off; handlers and settings stay, so Start can resume with
            // the same configuration.
            _watcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// 監視を開始
        /// </summary>
        public void Start()
        {
            // Path, Filter and IncludeSubdirectories are assigned their own current values, so
            // whatever was set through the properties stays in effect.
            _watcher.Path = TargetDirectory;
            _watcher.Filter = Filter;
            _watcher.IncludeSubdirectories = IncludeSubdirectories;
            // File names, directory names and last-write times are watched, so a change to
            // attributes alone raises no Changed notice.
            _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            _watcher.EnableRaisingEvents = true;
        }

        protected void OnFileChanged(FileChangeEventArgs e)
        {
            // The temp check looks only at AfterIsTemp and applies to created, deleted and changed
            // notices; renames reach OnFileRenamed without it.
            if (IgnoreTempFile && e.AfterIsTemp)
            {
                return;
            }
            // With no subscriber the notice is dropped; handlers run on the thread the inner
            // watcher raises on, not on the thread that called Start.
            FileChanged?.Invoke(e);
        }

        protected void OnFileRenamed(FileRenameEventArgs e)
        {
            FileRenamed?.Invoke(e);
        }

        /// <summary>
        /// リソースの開放
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            _isDisposed = true;
            // After this the inner watcher is gone, so TargetDirectory, Filter,
            // IncludeSubdirectories, Start and Stop would hit a null reference.
            _watcher?.Dispose();
            _watcher = null;
            GC.SuppressFinalize(this);
        }

        ~FileWatcher()
        {
            // Runs only if Dispose was never called, because Dispose suppresses finalization.
            Dispose();
        }
    }
}
