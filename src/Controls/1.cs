/*
 * Declares the theming interface for the custom controls, the selectable themes, a multi-row
 * selection delegate and small option enums.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    /// <summary>
    /// Implementers expose a read-write Style, so their theme can be switched after construction.
    /// </summary>
    public interface IMelvomex3Control
    {
        Style Style { get; set; }
    }

    /// <summary>
    /// Description values are the theme labels; Bright, at 0, is the type's default value.
    /// </summary>
    public enum Style
    {
        [Description("ブライト")]
        Bright,

        [Description("ダーク")]
        Dark,

        [Description("ダークブルー")]
        DarkBlue,

        [Description("オーシャン")]
        Ocean,

        [Description("ドリーミー")]
        Dreamy,

        [Description("サクラ")]
        Sakura,

        [Description("マイルド")]
        Mild,
    }

    /// <summary>
    /// The grid raising the event is passed as the first argument.
    /// </summary>
    public delegate void RowMultiSelectedEventHandler(Melvomex3DataGridView dgv, EventArgs e);

    public enum SystemInfoType
    {
        Clock,
        ClockSecond,
        Memory,
        DriveInfo,
    }

    public enum ChartDisplay
    {
        None,
        Display,
    }

    public enum DisplayType
    {
        Parcent,
        Value
    }

    public enum DataGridViewCustomType
    {
        Default,
        Customize,
    }
}
