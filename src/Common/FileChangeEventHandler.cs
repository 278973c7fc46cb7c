/*
 * Declares delegates for file change and rename notifications, and the change kinds.
 */
namespace calvaVan.Common
{
    public delegate void FileChangeEventHandler(FileChangeEventArgs e);

    public enum FileChangeType
    {
        /// <summary>
        /// Each kind is a separate bit, e.g. Created | Updated = 5.
        /// </summary>
        Created = 1,
        Deleted = 2,
        Updated = 4,
        Renamed = 8,
    }

    public delegate void FileRenameEventHandler(FileRenameEventArgs e);
}
