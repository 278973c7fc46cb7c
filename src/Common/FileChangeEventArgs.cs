/*
 * Describes one file system change: its kind, full path, file or directory name, whether it is a
 * directory and, except for deletions, a FileInfo. The constructor works all of these out once
 * from the path. The temp-name pattern is protected and static, so the rename subclass tests its
 * old path with the same rule.
 */
using System.Text.RegularExpressions;
using System;
using System.ComponentModel;
using System.IO;

namespace calvaVan.Common
{
    /// <summary>
    /// ファイル変更イベントパラメータ
    /// </summary>
    public class FileChangeEventArgs
    {
        #region static フィールド
        /// <summary>
        /// Matches when at least one character comes before a "~" or an "_" followed by a digit,
        /// with nothing required after it, so "a.doc~", "data_1.txt" and "x_2y" match but "~file"
        /// does not.
        /// </summary>
        protected static readonly Regex _isTemp = new Regex(@"^.+(~|_\d)", RegexOptions.IgnoreCase);
        #endregion

        #region プロパティ
        /// <summary>変更タイプ（作成／削除／リネーム）</summary>
        public FileChangeType ChangeType { get; private set; }
        /// <summary>対象名（ディレクトリor＋拡張子）</summary>
        [DefaultValue("")]
        public string Name { get; private set; }
        /// <summary>対象フルパス（ディレクトリor＋拡張子）</summary>
        [DefaultValue("")]
        public string FullPath { get; private set; }
        /// <summary>検出日時</summary>
        public DateTime DateTime => DateTime.Now;
        /// <summary>ディレクトリか</summary>
        public bool IsDirectory { get; private set; }
        /// <summary>FileInfoオブジェクト</summary>
        public FileInfo FileInfo { get; private set; }
        /// <summary>存在するか</summary>
        public bool Exists => FileInfo != null;
        /// <summary>一時ファイルか</summary>
        public bool AfterIsTemp { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>コンストラクタ</summary>
        /// <param name="changeType">変更タイプ</param>
        /// <param name="fullpath">フルパス</param>
        public FileChangeEventArgs(FileChangeType changeType, string fullpath)
        {
            // For deletions FileInfo stays null, which makes Exists false.
            if (changeType != FileChangeType.Deleted) FileInfo = new FileInfo(fullpath);
            var path = new PathInfo(fullpath);
            IsDirectory = PathInfo.IsDirectory(fullpath);
            Name = path.Name;
            // Only the name is tested here, not the directory part of the path.
            AfterIsTemp = _isTemp.IsMatch(Name);
            FullPath = fullpath;
            ChangeType = changeType;
        }
        #endregion
    }
}
