using System.IO;

namespace calvaVan.Common.Data
{
    /// <summary>
    /// ファイル情報を保持する
    /// </summary>
    public class FileItem
    {
        public FileInfo FileInfo { get; }

        public FileItem(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }
    }
}
