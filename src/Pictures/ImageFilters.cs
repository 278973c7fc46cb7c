/*
 * Each filter is its own bit, so filters combine, e.g. Gray | Sepia = 5, while None is 0.
 */
using System;
using System.ComponentModel;

namespace calvaVan.Pictures
{
    [Flags]
    public enum ImageFilters
    {
        [Description("なし")]
        None = 0,

        [Description("グレイ")]
        Gray = 1 << 0,

        [Description("バイナリ")]
        Binary = 1 << 1,

        [Description("セピア")]
        Sepia = 1 << 2,

        [Description("ナイト")]
        Night = 1 << 3
    }
}
