/*
 * An owner-drawn, list-only combo box. Every item is drawn as a background, then an optional bar
 * proportional to the item's percentage, then the text. The mouse wheel moves the selection by one
 * item and stops at the ends. The Initialize overloads fill the list either from any sequence,
 * turned into strings, or from the members of an enum value's type, using their Description where
 * present. GetEnumValue maps the selected text back to an enum member by the same
 * name-or-description rule.
 */
using calvaVan.Collections;
using calvaVan.Common;
using calvaVan.Common.Data;
using calvaVan.Pictures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class Melvomex3ComboBox : ComboBox
    {
        public Color ChartColor { get; set; }
        public Color SelectedColor { get; set; }
        public ChartDisplay ChartDisplay { get; set; }
        private readonly int _padding = 2;
        private StringFormat _stringFormat = Images.GetStringFormat(StringAlignment.Near, StringAlignment.Near);

        public Melvomex3ComboBox()
        {
            DoubleBuffered = true;
            // OwnerDrawFixed routes every item through OnDrawItem. DropDownList limits the control
            // to choosing from the list.
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
            FlatStyle = FlatStyle.System;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // The order matters: the background fill would cover the bar, and the text must sit on
            // top of both. The bar is drawn only when ChartDisplay is Display.
            DrawBackGround(e);
            if (ChartDisplay == ChartDisplay.Display)
            {
                DrawChart(e);
            }
            DrawString(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Marking the event handled stops the default wheel scrolling, so only the code below
            // changes the selection. Scrolling down (negative Delta) moves to the next item, and a
            // move past either end is ignored.
            if (e is HandledMouseEventArgs h) h.Handled = true;
            int index = this.SelectedIndex;
            index += (e.Delta < 0 ? 1 : -1);
            if (index >= 0 && index < Items.Count)
            {
                this.SelectedIndex = index;
            }
            // Mono passes a plain MouseEventArgs, and its ComboBox would move the selection once more
            if (e is HandledMouseEventArgs) base.OnMouseWheel(e);
        }

        #region 描画系メソッド

        /// <summary>
        /// 項目の描画時の背景描画処理用
        /// </summary>
        /// <param name="e">ドローイングイベントの引数</param>
        protected void DrawBackGround(DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }
            // A selected item is filled with ForeColor. DrawString then writes it in BackColor,
            // which gives an inverted highlight.
            Color color = (e.Index >= 0 && (e.State & DrawItemState.Selected) == DrawItemState.Selected) ? ForeColor : BackColor;
            using (SolidBrush brush = new SolidBrush(color))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
        }

        /// <summary>
        /// 項目の描画時のチャート描画処理用
        /// </summary>
        /// <param name="e">ドローイングイベントの引数</param>
        protected void DrawChart(DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }
            // Only items whose exact type is ComboBoxItem have a percentage, so a plain string or
            // a subclass gets no bar.
            if (Items[e.Index].GetType() != typeof(ComboBoxItem))
            {
                return;
            }
            var item = (ComboBoxItem)Items[e.Index];
            var bounds = e.Bounds;
            // Example: Bounds.Width 104 with Parcent 30 gives (104 - 4) * 30 / 100 = 30, and X =
            // 104 - 30 - 2 = 72, so the bar is right-aligned. A tiny nonzero percentage that
            // rounds below 2 is raised to 2 so it stays visible.
            int width = (int)((bounds.Width - _padding * 2) * item.Parcent / 100);
            width = (item.Parcent > 0 && width < _padding) ? _padding : width;
            Rectangle rect = new Rectangle()
            {
                X = (e.Bounds.Width - width - _padding),
                Y = e.Bounds.Y + _padding,
                Width = width,
                Height = e.Bounds.Height - _padding * 2
            };

            using (SolidBrush brush = new SolidBrush(ChartColor))
            {
                e.Graphics.FillRectangle(brush, rect);
            }
        }

        /// <summary>
        /// 項目の描画時の文字描画処理用
        /// </summary>
        /// <param name="e">ドローイングイベントの引数</param>
        protected void DrawString(DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }

            var selected = (e.Index >= 0 && (e.State & DrawItemState.Selected) == DrawItemState.Selected);
            // The text is BackColor when selected, to contrast with the ForeColor fill. Otherwise
            // it is ForeColor, adjusted by 100 when the control is disabled.
            var fc = (selected ? BackColor : (!Enabled ? UColor.GetAdjustColor(ForeColor, 100) : ForeColor));

            using (SolidBrush brush = new SolidBrush(fc))
            {
                UGraphics.SetSmoothingMode(e.Graphics, SmoothingMode.HighQuality, TextRenderingHint.ClearTypeGridFit, InterpolationMode.HighQualityBicubic);
                e.Graphics.DrawString(Items[e.Index].ToString(), e.Font, brush, e.Bounds, _stringFormat);
            }
        }
        #endregion

        #region 拡張メソッド

        /// <summary>
        /// コンボボックスの初期化
        /// </summary>
        /// <typeparam name="T">Tはenum型もしくは文字列</typeparam>
        /// <param name="items">アイテム(IEnumerable)</param>
        /// <param name="selectedItem">選択中のアイテムのEnum</param>
        public void Initialize<T>(IEnumerable<T> items, object selectedItem = null, EventHandler handler = null)
        {
            Items.Clear();
            // The handler is attached before the initial selection is made, so it fires for that
            // first selection. Each call subscribes again, and Items.Clear does not remove earlier
            // handlers.
            if (handler != null)
            {
                SelectedIndexChanged += handler;
            }
            // Each item becomes its string form, so the list holds strings and SelectedItem is
            // always compared as text.
            string[] strs = items.Select(o => $"{o}").ToArray();
            Items.AddRange(strs);
            if (selectedItem != null && strs.Contains(selectedItem.ToString()))
            {
                // The requested item is selected only if its text matches an entry. Otherwise the
                // first entry is selected, and an empty list stays unselected.
                SelectedItem = selectedItem.ToString();
            }
            else if (strs.Length > 0)
            {
                SelectedIndex = 0;
            }
        }

        /// <summary>
        /// コンボボックスの初期化
        /// </summary>
        /// <param name="selectedItem">選択中のアイテムのEnum</param>
        public void Initialize(object selectedItem, EventHandler handler = null)
        {
            Items.Clear();
            var type = selectedItem.GetType();
            // Only fields whose type name equals the enum's own name are kept, which leaves the
            // named members and skips the underlying value field.
            var fields = type.GetFields().Where(fi => fi.FieldType.Name == type.Name);
            int i = 0;
            foreach (var field in fields)
            {
                var bAttr = Reflect.GetFieldBrowsable(field);
                // Members marked Browsable(false) are skipped before i is increased, so i stays
                // equal to the index of the item just added.
                if (bAttr != null && !bAttr.Browsable)
                {
                    continue;
                }
                var attr = Reflect.GetFieldDescription(field);
                object item;
                if (attr != null)
                {
                    item = (attr.Description.Length > 0 ? attr.Description : field.Name);
                }
                else
                {
                    // For a static enum field the argument to GetValue is ignored. The stored item
                    // is the enum value itself, and its ToString gives the member name.
                    item = field.GetValue(field);
                }
                Items.Add(item);
                // The selection is matched by member name, not by the description shown, so a
                // selected value with a description is still found.
                if (field.Name == selectedItem.ToString())
                {
                    SelectedIndex = i;
                }
                i++;
            }
            // The handler is attached after the selection has been set, so unlike the generic
            // overload it does not fire for the initial selection.
            if (handler != null)
            {
                SelectedIndexChanged += handler;
            }
        }

        /// <summary>
        /// コンボボックスで選択されたターゲットのenum値を取得する
        /// </summary>
        /// <typeparam name="T">T value</typeparam>
        /// <returns>Tのvalue</returns>
        public T GetEnumValue<T>() where T : Enum
        {
            var type = typeof(T);
            var fields = type.GetFields();
            T result;
            try
            {
                // A member matches when its Description equals the selected text, or, if it has no
                // Description attribute, when its name does. This mirrors how the
                // Initialize(object) overload chose each item's text.
                result = (T)fields.Where(f => f.FieldType.Name == type.Name)
                                   .Where(f =>
                                   {
                                       var attr = f.GetCustomAttributes(typeof(DescriptionAttribute), false)
                                         .Cast<DescriptionAttribute>()
                                         .FirstOrDefault();
                                       if (attr == null)
                                       {
                                           return f.Name == SelectedItem.ToString();
                                       }
                                       return attr?.Description == SelectedItem.ToString();
                                   })
                                   .Select(f => f.GetValue(f))
                                   .First();
            }
            catch (Exception) // 変換できない場合
            {
                // First throws when nothing matches, for example with no selection or text from
                // another enum. That case returns default(T), the member with value zero.
                result = default(T);
            }
            return result;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            _stringFormat?.Dispose();
            _stringFormat = null;
            base.Dispose(disposing);
        }
    }
}
