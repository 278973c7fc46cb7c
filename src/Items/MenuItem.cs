/*
 * Identifies menu items: action entries are numbered from 0, sort entries from 100, and two
 * special entries sit at 888 and 999.
 */
namespace calvaVan.Items
{
    [System.Flags]
    internal enum MenuItem
    {
        Play,
        DirectoryOpen,
        FilterTag,
        FilterProgramName,
        FilterDate,
        FilterClear,
        PathCopy,
        Delete,
        SelectiveDelete,
        ViewLog,
        ReName,
        BookMark,
        FileInfomation,
        TagEdit,
        /// <summary>
        /// Restarts numbering, so SortDate is 100 and SortId is 107.
        /// </summary>
        SortDate = 100,
        SortName,
        SortTag,
        SortProgram,
        SortDirectory,
        SortSize,
        SortDuration,
        SortId,
        Test = 888,
        Separator = 999
    }
}
