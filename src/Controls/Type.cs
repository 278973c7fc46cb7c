/*
 * Plain data classes for controls. DynamicMenuItem describes a menu entry with an untyped Type
 * tag, text, image, check and enable flags, child items and a hot key. ComboBoxItem formats text,
 * count, unit and percentage into its display string. ControlCache records a changed flag, a
 * selected index and an attached object.
 */
using System;
using System.Drawing;
using calvaVan.Common;
using static calvaVan.Global.Const;

namespace calvaVan.Controls
{
    public class DynamicMenuItem
    {
        /// <summary>
        /// Declared as object, so callers store any tag, such as a SystemInfoType value, and cast
        /// it back when comparing.
        /// </summary>
        public object Type { get; set; }

        /// <summary>
        /// 表示する文字列
        /// </summary>
        public string Text { get; set; }
        public Bitmap Image { get; set; }
        public bool Checked { get; set; }
        /// <summary>
        /// True once Children holds any item; Children starts as an empty list.
        /// </summary>
        public bool HasChild { get => Children.Count > 0; }
        public bool Enable { get; set; } = true;
        public System.Collections.Generic.List<DynamicMenuItem> Children { get; set; } = new System.Collections.Generic.List<DynamicMenuItem>();
        public HotKeys HotKey { get; set; } = HotKeys.None;

        public DynamicMenuItem() { }

        public DynamicMenuItem(object type, string text, Bitmap image = null, bool check = false, bool enable = true, HotKeys hotkeys = HotKeys.None)
        {
            Type = type;
            Text = text;
            Image = image;
            Checked = check;
            Enable = enable;
            HotKey = hotkeys;
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}, {2}", Type, Text, Checked);
        }
    }

    public class ComboBoxItem
    {
        public string Text { get; set; }
        public string Unit { get; set; }
        public int Count { get; set; }
        public double Parcent { get; set; }

        public ComboBoxItem() { }

        public override string ToString()
        {
            var list = new System.Collections.Generic.List<object>();

            if (Text != null)
            {
                list.Add(Text);
            }

            // The count always appears, with the current culture's group separators; e.g. Text
            // "Apple", Count 1234 and Unit "kg" give the pieces "Apple", " (1,234)" and " [kg]",
            // and a Parcent of 0 or less is left out.
            list.Add($" ({Count:#,0})");

            if (Unit != null)
            {
                list.Add($" [{Unit}]");
            }

            if (Parcent > 0)
            {
                list.Add($" [{Parcent:F2}%]");
            }

            return list.Combine("");
        }
    }

    public class ControlCache
    {
        public bool IsChanged { get; set; }
        /// <summary>
        /// -1 stands for no selection until a value is set.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;
        public object Object { get; set; }

        public ControlCache()
        {
        }

        public ControlCache(bool isChanged, int selectedIndex)
        {
            IsChanged = isChanged;
            SelectedIndex = selectedIndex;
        }

        public override string ToString()
        {
            return String.Format("IsChanged: {0}, SelectedIndex: {1}", IsChanged, SelectedIndex);
        }
    }
}
