/*
 * Adds to the change details the path from before a rename and whether that old path looks like a
 * temporary file, so callers can compare the before and after temp flags.
 */
namespace calvaVan.Common
{
    /// <summary>
    /// ファイル名変更等のパラメータ
    /// </summary>
    public class FileRenameEventArgs : FileChangeEventArgs
    {
        #region プロパティ
        /// <summary>変更前フルパス</summary>
        public string OldFullPath { get; }
        /// <summary>一時ファイルか</summary>
        public bool BeforeIsTemp { get; }
        #endregion

        #region コンストラクタ
        /// <summary>コンストラクタ</summary>
        /// <param name="changeType">変更タイプ</param>
        /// <param name="fullpath">フルパス</param>
        /// <param name="oldName">変更前フルパス</param>
        public FileRenameEventArgs(FileChangeType changeType, string fullpath, string oldName) : base(changeType, fullpath)
        {
            OldFullPath = oldName;
            // This tests the whole old path, unlike AfterIsTemp, which tests only the name, so an
            // "_" plus a digit in a parent directory also sets this flag.
            BeforeIsTemp = _isTemp.IsMatch(OldFullPath);
        }
        #endregion
    }
}
