using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using static System.DateTime;

namespace calvaVan.Controls
{
    /// <summary>
    /// Settings bag for building a grid. Defaults: Bright style, no docking, no cell borders,
    /// Default type.
    /// </summary>
    public class DGVProperties
    {
        #region プロパティ
        /// <summary> 
        /// Editable or ReadOnly
        /// </summary> 
        public bool Editable { get; set; }

        /// <summary> 
        /// 変更可能な列の名前
        /// NOTE: ここのみ参照
        /// </summary> 
        public List<string> Columns { get; set; } = new List<string>();

        /// <summary> 
        /// CheckBoxセルの行を追加
        /// </summary> 
        public bool CheckBox { get; set; }

        /// <summary> 
        /// スタイル
        /// </summary> 
        public Style Style { get; set; } = Style.Bright;

        /// <summary> 
        /// フォントを太くする
        /// </summary> 
        public bool Bolder { get; set; }

        /// <summary> 
        /// ドッキング
        /// </summary> 
        public DockStyle Dock { get; set; } = DockStyle.None;

        /// <summary> 
        /// ダブルバッファ[スクロール時にちらつくのを防ぐ]
        /// </summary> 
        public bool DoubleBuffer { get; set; }

        /// <summary> 
        /// CellBorderStyle
        /// </summary> 
        public DataGridViewCellBorderStyle CellBorderStyle { get; set; } = DataGridViewCellBorderStyle.None;

        /// <summary> 
        /// Cancel Add
        /// </summary> 
        public DataGridViewCustomType Type { get; set; } = DataGridViewCustomType.Default;
        #endregion

        /// <summary>
        /// Reports only Editable; the other settings are not shown.
        /// </summary>
        public override string ToString() => $"Editable: {Editable}";
    }
}
