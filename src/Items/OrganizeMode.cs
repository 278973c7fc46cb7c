/*
 * Declares enums for file-organizing operations, sort and search options, and change reporting,
 * with Description labels on the ones offered for selection.
 */
using System;
using System.ComponentModel;

namespace calvaVan.Items
{
    /// <summary>
    /// Values run 0 to 4 in order rather than as bits; Foldering is hidden from lists that honour
    /// Browsable(false).
    /// </summary>
    [Flags]
    public enum OrganizeMode
    {
        [Description("ファイル移動")]
        Organize,

        [Description("ファイル名正規化")]
        Normalization,

        [Description("正規化と移動")]
        Optimize,

        [Description("重複ファイルの検索")]
        DuplicateDelete,

        [Description("フォルダリング")]
        [Browsable(false)]
        Foldering
    }

    public enum DatePosition
    {
        Keep,

        Front,

        Rear
    }

    public enum DifferenceType
    {
        NoChange,
        Increase,
        Decrease,
        Moved
    }

    /// <summary>
    /// Desc, at 0, is the default order.
    /// </summary>
    [Flags]
    public enum OrderBy
    {
        Desc,
        Asc
    }

    /// <summary>
    /// None, at 0, is the default key.
    /// </summary>
    [Flags]
    public enum SortKey
    {
        None,
        Date,
        Size,
        Tag,
        Name,
        DirectoryFullName,
        ProgramName,
        Duration,
        Bookmark,
    }

    public enum ScanRange
    {
        [Description("すべて")]
        All,

        [Description("アーカイブのみ")]
        Archives,

        [Description("ルートのみ")]
        Root,
    }

    /// <summary>
    /// Partial is 0, the value with no bit set; Full and FilePath are separate bits, so both
    /// together give 3.
    /// </summary>
    [Flags]
    public enum SearchTarget
    {
        Partial = 0,
        Full = 1 << 0,
        FilePath = 1 << 1,
    }

    [Flags]
    public enum SearchType
    {
        [Description("ファイル名で検索")]
        File,

        [Description("フォルダ名で検索")]
        Directory,
    }
}
