/*
 * Declares two enums: the kinds of folder organizing, and whether a search targets files or
 * directories.
 */
using System;
using System.Windows.Forms;

namespace calvaVan.Global
{
    /// <summary>フォルダ整理タイプ</summary>
    [Flags]
    public enum OrganizeMode
    {
        Organize,
        Normalization,
        Optimize,
        DuplicateDelete,
        Foldering
    }

    /// <summary>検索方法タイプ</summary>
    [Flags]
    public enum SearchType
    {
        File,
        Directory
    }
}
