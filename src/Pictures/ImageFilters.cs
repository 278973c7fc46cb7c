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

        /// <summary>
        /// Sepia is 3, equal to Gray | Binary, so testing for Sepia with HasFlag also matches a
        /// combination of those two.
        /// </summary>
        [Description("セピア")]
        Sepia = 3,

        [Description("ナイト")]
        Night = 4
    }
}
