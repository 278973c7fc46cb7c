/*
 * Builds colour themes from fixed seven-colour hex palettes and applies them to a WinForms control
 * and all its children. Get picks a palette for a Style, and Get_Internal copies it by index onto
 * the Color properties through reflection. Set paints each control, adjusts settings for some
 * control types, and then recurses. Set also stores the theme it uses in the static _theme, which
 * the focus handlers of single-line TextBoxes read later, so the focus colours follow the most
 * recently applied theme.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using calvaVan.Common;

namespace calvaVan.Controls
{
    /// <summary>
    /// Theme
    /// </summary>
    public class Theme
    {
        #region Private定数...
        /// <summary>
        /// Each palette lists, by position, BackColor, ForeColor, BackColorSub, ForeColorSub,
        /// SelectionBackColor, SelectionForeColor and ChartColor, which must match the order that
        /// reflection returns the properties in.
        /// </summary>
        private static readonly List<string> _bright = new List<string> { "#FFFFFF", "#202020", "#F0F0F0", "#202020", "#87CEFA", "#202020", "#87CEFA" };
        private static readonly List<string> _dark = new List<string> { "#202020", "#C0C0C0", "#323232", "#C0C0C0", "#f6a400", "#202020", "#8b00f6" };
        private static readonly List<string> _blue = new List<string> { "#02315D", "#CCCCCC", "#00457E", "#CCCCCC", "#0C797C", "#CCCCCC", "#00BFFF" };
        private static readonly List<string> _dreamy = new List<string> { "#985DE9", "#191970", "#78A0DF", "#191970", "#DA70D6", "#4B0082", "#E8C780" };
        private static readonly List<string> _darkBlue = new List<string> { "#263238", "#ffffff", "#37474f", "#ffffff", "#f06292", "#000000", "#f06292" };
        private static readonly List<string> _sakura = new List<string> { "#ff91af", "#000000", "#ffaac1", "#000000", "#83c785", "#000000", "#83c785" };
        private static readonly List<string> _mild = new List<string> { "#824e26", "#ffffff", "#845b3b", "#ffffff", "#c85a65", "#ffffff", "#c7532c" };

        /// <summary>
        /// Matched by substring of the type name, so derived names such as Melvomex3ComboBox or
        /// DataGridView also get the sub background colour.
        /// </summary>
        private static readonly List<string> _types = new List<string> { "Button", "ComboBox", "DataGrid", "ListBox", "TextBox" };
        #endregion

        #region Private変数...
        /// <summary>
        /// Names of TextBoxes whose focus handlers are already attached. It is keyed by Name, so
        /// boxes that share a name share one entry, and removing a handler that is not attached
        /// does nothing.
        /// </summary>
        private static readonly List<string> _tbxList = new List<string>();
        /// <summary>
        /// Holds the theme from the latest Set call and stays null until Set has run.
        /// </summary>
        private static Theme _theme;
        #endregion

        #region Public関数
        /// <summary>背景色</summary>
        public Color BackColor { get; set; }
        /// <summary>文字色</summary>
        public Color ForeColor { get; set; }

        /// <summary>背景色2</summary>
        public Color BackColorSub { get; set; }
        /// <summary>文字色2</summary>
        public Color ForeColorSub { get; set; }

        /// <summary>Selection背景色</summary>
        public Color SelectionBackColor { get; set; }
        /// <summary>Selection文字色</summary>
        public Color SelectionForeColor { get; set; }

        /// <summary>グラフの色共通化</summary>
        public Color ChartColor { get; set; }

        /// <summary>明るさ（背景色で判定）</summary>
        public bool IsBrightness { get; private set; }
        #endregion

        /// <summary>コンストラクタ</summary>
        public Theme() { }

        /// <summary>スタイル番号よりテーマを取得</summary>
        /// <param name="style">スタイル</param>
        /// <returns>テーマオブジェクト</returns>
        public static Theme Get(Style style = Style.Bright)
        {
            // Bright and any value not listed fall back to the bright palette.
            List<string> rgblist = style switch
            {
                Style.Dark => _dark,     //黒基調
                Style.Ocean => _blue,     //青基調
                Style.Dreamy => _dreamy,   //ゆめかわい
                Style.DarkBlue => _darkBlue,//Darkblue 基調
                Style.Sakura => _sakura,   //ゆめかわい
                Style.Mild => _mild,    //茶色系
                _ => _bright,  //通常
            };
            return Get_Internal(rgblist);
        }

        /// <summary>色配列からテーマを取得</summary>
        /// <param name="RGBList">色配列</param>
        /// <returns>テーマオブジェクト</returns>
        static Theme Get_Internal(List<string> RGBList)
        {
            var thm = new Theme();
            try
            {
                // Theme has eight public properties: the seven colours and IsBrightness.
                var props = typeof(Theme).GetProperties();
                for (int i = 0; i < props.Length; i++)
                {
                    // Stopping after index 6 keeps IsBrightness, at index 7, out of the loop. A
                    // shorter list leaves the remaining colours at their default Color.Empty.
                    if (i >= RGBList.Count || i > 6) break;
                    if (props[i].PropertyType == typeof(Color))
                    {
                        // FromHtml throws on a malformed string. The catch only logs it, so
                        // colours assigned before the failure are kept and the rest stay empty.
                        var c = ColorTranslator.FromHtml(RGBList[i]);
                        props[i].SetValue(thm, c);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                // Putting this in finally computes the flag even after a failure. An empty
                // BackColor has R, G and B all 0, so it counts as dark.
                thm.IsBrightness = TestBrightness(thm.BackColor);
            }
            return thm;
        }

        /// <summary>明るさを判定（背景色で）</summary>
        /// <param name="baseColor">背景色</param>
        /// <param name="threshold">閾値</param>
        /// <returns>明るければtrue</returns>
        public static bool TestBrightness(Color baseColor, int threshold = 128)
        {
            // Uses the integer average of the three channels. For example, #202020 averages 32
            // (false), #FFFFFF averages 255 (true), and an average of exactly 128 is false.
            return (baseColor.R + baseColor.G + baseColor.B) / 3 > threshold;
        }

        /// <summary>コントロールのテーマの設定</summary>
        /// <param name="ctrl">コントロールのインスタンス</param>
        /// <param name="style">スタイル</param>
        /// <param name="theme">テーマ</param>
        /// <param name="font">フォント</param>
        public static void Set(Control ctrl, Style style, Theme theme = null, Font font = null)
        {
            if (font != null) ctrl.Font = font;
            // The resolved theme is passed down to the children, so Get runs only once, at the top
            // of the tree.
            if (theme == null) theme = Get(style);
            _theme = theme;

            // The switch below compares the exact runtime type name, so a subclass with any other
            // name gets only the colour steps.
            var type = ctrl.GetType();
            //背景色、文字色
            ctrl.ForeColor = theme.ForeColor;
            //サブカラー対象
            if (_types.Any(t => type.Name.Contains(t)))
            {
                // Substring matching also catches names such as "Melvomex3Button" and
                // "DataGridView". Other controls get the main BackColor unless they are a
                // PictureBox or are currently Transparent.
                ctrl.BackColor = theme.BackColorSub;
            }
            //透過はNG
            else if (type.Name != "PictureBox" && ctrl.BackColor != Color.Transparent)
                ctrl.BackColor = theme.BackColor;

            //ツールのスタイルに合わせたりフォーマットを行う
            switch (type.Name)
            {
                case "StatusStrip":
                    var ss = ctrl.ToObject<StatusStrip>();
                    // StatusStrip does not match the sub-colour list, so its sub background is set
                    // here explicitly, along with a renderer for the style.
                    ss.Renderer = new Melvomex3Renderer(style);
                    ss.BackColor = theme.BackColorSub;
                    break;
                case "Melvomex3ComboBox":
                    var cb = ctrl.ToObject<Melvomex3ComboBox>();
                    cb.ChartColor = theme.ChartColor;
                    break;
                case "Button":
                // Plain and Melvomex3 buttons share the flat style.
                case "Melvomex3Button":
                    var btn = ctrl.ToObject<System.Windows.Forms.Button>();
                    btn.FlatStyle = FlatStyle.Flat;
                    break;
                case "Melvomex3TabControl":
                    var to = ctrl.ToObject<Melvomex3TabControl>();
                    to.BorderColor = theme.SelectionBackColor;
                    break;
                case "Melvomex3ProgressBar":
                    var pb = ctrl.ToObject<Melvomex3ProgressBar>();
                    pb.BarColor = theme.ChartColor;
                    break;
                case "ListBox":
                    var lb = ctrl.ToObject<ListBox>();
                    lb.BorderStyle = BorderStyle.FixedSingle;
                    break;
                case "TextBox":
                    var tb = ctrl.ToObject<TextBox>();
                    tb.BorderStyle = BorderStyle.FixedSingle;
                    // Only single-line boxes get the focus colour change.
                    if (!tb.Multiline)
                    {
                        // If the name is already recorded, the handlers are removed before being
                        // added again, so repeated Set calls leave one subscription of each
                        // handler instead of stacking them.
                        if (_tbxList.Contains(tb.Name))
                        {
                            tb.GotFocus -= TextBox_GotFocus;
                            tb.LostFocus -= TextBox_LostFocus;
                        }
                        else
                        {
                            _tbxList.Add(tb.Name);
                        }
                        tb.GotFocus += TextBox_GotFocus;
                        tb.LostFocus += TextBox_LostFocus;
                    }
                    break;
                case "DataGridView":
                    var dgv = ctrl.ToObject<DataGridView>();
                    // A plain grid is styled by a helper, while Melvomex3DataGridView is given the
                    // style through its own Style property.
                    UDgv.DgvSetStyle(dgv, style);
                    break;
                case "Melvomex3DataGridView":
                    var dgv_ = ctrl.ToObject<Melvomex3DataGridView>();
                    dgv_.Style = style;
                    break;
                case "LinkLabel":
                    var lkb = ctrl.ToObject<LinkLabel>();
                    lkb.LinkColor = theme.SelectionBackColor;
                    break;
            }

            //子コントロール処理
            foreach (Control c in ctrl.Controls)
            {
                // Children are visited depth-first with the same theme and font, so a whole form
                // can be themed with one call.
                Set(c, style, theme, font);
            }
        }

        /// <summary>テキストボックスがフォーカスを取った時</summary>
        /// <param name="sender">sender情報</param>
        /// <param name="e">パラメータ</param>
        static void TextBox_GotFocus(object sender, EventArgs e)
        {
            var tb = sender.ToObject<TextBox>();
            // Reads _theme when the event fires, so the colour comes from whichever theme Set
            // applied last, not necessarily the one active when the handler was attached.
            tb.BackColor = _theme.BackColorSub.GetAdjustColor(25);
        }

        /// <summary>テキストボックスがフォーカスを失ったとき</summary>
        /// <param name="sender">sender情報</param>
        /// <param name="e">パラメータ</param>
        static void TextBox_LostFocus(object sender, EventArgs e)
        {
            var tb = sender.ToObject<TextBox>();
            // Losing focus restores the plain sub background from the current theme.
            tb.BackColor = _theme.BackColorSub;
        }

        /// <summary>テーマ情報を文字列で返す</summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            // Lists the seven colours only; IsBrightness is not included.
            return
                $"BackGround: {BackColor}, Font: {ForeColor}, BackGroundSub: {BackColorSub}, FontSub: {ForeColorSub}, " +
                $"Selection: {SelectionBackColor}, SelectionForeColor: {SelectionForeColor}, ChartColor: {ChartColor}";
        }
    }
}
