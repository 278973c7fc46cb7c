/*
 * Declares two-member Flags enums in which the first member is 0 and the second is 1, making the
 * first the default.
 */
using System;

namespace calvaVan.Global
{
    [Flags]
    public enum ExeMode
    {
        No,
        Yes,
    }

    [Flags]
    public enum FileType
    {
        Directory,
        File,
    }

    [Flags]
    public enum CharCode
    {
        ShiftJIS,
        UTF8
    }

    [Flags]
    public enum RunMode
    {
        Single,
        CommandLine,
    }
}
