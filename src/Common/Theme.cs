/*
 * Turns lists of seven hex RGB strings into a Theme and paints a Windows Forms control tree with
 * it. Get(Style) only picks one of the preset lists and hands it to Get(List). Get(List) writes
 * the strings into the Color properties by their position in the reflected property array, then
 * derives IsBrightness from BackColor. Set resolves the theme, stores it in a static field, colors
 * each control by its type name and Tag, adds extras per type, and recurses into every child. The
 * TextBox focus handlers read that static field, so they use whichever theme Set applied most
 * recently.
 */
using System.Collections.Generic;
using System.Linq;
using Color = System.Drawing.Color;

namespace calvaVan.Common
{
    /// <summary>背景色や文字色などのテーマ情報を取得</summary>
    public class Theme
    {
        /// <summary>
        /// Preset entries are read by index, so the seven strings follow the order of the Color
        /// properties below, from BackColor to ChartColor.
        /// </summary>
        private static readonly List<string> _defaulSet_Bright = new List<string>() { "#FFFFFF", "#202020", "#F0F0F0", "#202020", "#87CEFA", "#202020", "#87CEFA" };
        private static readonly List<string> _defaulSet_Dark = new List<string>() { "#202020", "#C0C0C0", "#323232", "#C0C0C0", "#F6A400", "#202020", "#8B00F6" };
        /// <summary>
        /// Used for Style.Ocean.
        /// </summary>
        private static readonly List<string> _defaulSet_Bule = new List<string>() { "#02315D", "#CCCCCC", "#00457E", "#CCCCCC", "#0C797C", "#CCCCCC", "#00BFFF" };
        private static readonly List<string> _defaulSet_Dreamy = new List<string>() { "#985DE9", "#191970", "#78A0DF", "#191970", "#DA70D6", "#4B0082", "#E8C780" };
        private static readonly List<string> _defaulSet_DarkBlue = new List<string>() { "#263238", "#FFFFFF", "#37474F", "#FFFFFF", "#f06292", "#000000", "#f06292" };
        private static readonly List<string> _defaulSet_Sakura = new List<string>() { "#f8bbd0", "#000000", "#ffcdd2", "#000000", "#c8e6c9", "#000000", "#c8e6c9" };

        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color BackColorSub { get; set; }
        public Color ForeColorSub { get; set; }
        public Color SelectionBackColor { get; set; }
        public Color SelectionForeColor { get; set; }
        public Color ChartColor { get; set; }
        /// <summary>
        /// Set only by Get(List), from BackColor with a threshold of 128; assigning BackColor later
        /// through its setter does not refresh it.
        /// </summary>
        public bool IsBrightness { get; private set; }


        /// <summary>指定したスタイルのテーマを取得する</summary>
        public static Theme Get(Style style = Style.Bright)
        {
            List<string> list = new List<string>();
            switch (style)
            {
                case Style.Dark: list = _defaulSet_Dark; break;
                case Style.Ocean: list = _defaulSet_Bule; break;
                case Style.Dreamy: list = _defaulSet_Dreamy; break;
                case Style.DarkBlue: list = _defaulSet_DarkBlue; break;
                case Style.Sakura: list = _defaulSet_Sakura; break;
                // Covers Style.Bright and any value outside the enum.
                default: list = _defaulSet_Bright; break;
            }
            return Get(list);
        }

        /// <summary>RGBの16進数リストからテーマを取得する</summary>
        public static Theme Get(List<string> RGBList)
        {
            Theme theme = new Theme();
            try
            {
                var properties = typeof(Theme).GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    // Stops at the list end or after index 6, so at most seven strings are used;
                    // extra strings are ignored, and missing ones leave the remaining colors as
                    // default(Color).
                    if (i >= RGBList.Count || i > 6) break;
                    // Non-Color properties such as IsBrightness are skipped, though they still
                    // take up an index.
                    if (properties[i].PropertyType == typeof(Color))
                    {
                        var color = System.Drawing.ColorTranslator.FromHtml(RGBList[i]);
                        // Rebuilding from R, G and B drops alpha and any named-color identity and
                        // gives an opaque color; for example "#87CEFA" becomes 135, 206, 250.
                        properties[i].SetValue(theme, Color.FromArgb(color.R, color.G, color.B));
                    }
                }
            }
            catch (System.Exception) { }
            finally { theme.IsBrightness = ColorUtility.IsBrightness(theme.BackColor, 128); }
            return theme;
        }

        /// <summary>
        /// Matched with Contains on the type name, so derived names such as Melvomex3Button or
        /// DataGridView also get BackColorSub.
        /// </summary>
        private static readonly List<string> _types = new List<string>() { "Button", "ComboBox", "DataGrid", "ListBox", "TextBox" }; // Melvomex3系はこの名前を含むひとつ下の色とする
        /// <summary>
        /// Holds the names of single-line TextBoxes that already have focus handlers, so a repeated
        /// Set can detach them before attaching again.
        /// </summary>
        private static readonly List<string> _tbxList = new List<string>();
        /// <summary>
        /// Holds the last theme passed through Set, shared by the focus handlers across all forms.
        /// </summary>
        private static Theme _theme;
        /// <summary>指定したテーマの背景色や文字色をコントロールに設定する</summary>
        /// <param name="ctrl">ベースとなるコントロール</param>
        /// <param name="style">スタイル</param>
        /// <param name="theme">省略した場合はstyleから書き込む</param>
        public static void Set(System.Windows.Forms.Control ctrl, Style style, Theme theme = null)
        {
            // A supplied theme decides the colors, but style is still passed to the StatusStrip
            // renderer and the DataGridView styling.
            if (theme == null) theme = Get(style);
            _theme = theme;
            var ctrlType = ctrl.GetType();
            ctrl.ForeColor = theme.ForeColor;
            // Any type name containing one of the entries gets BackColorSub; a PictureBox, matched
            // by exact name, keeps its own background; every other control gets BackColor.
            if (_types.Any(t => ctrlType.Name.Contains(t)))
                ctrl.BackColor = theme.BackColorSub;
            else if (ctrlType.Name != nameof(System.Windows.Forms.PictureBox))
                ctrl.BackColor = theme.BackColor;
            // Tag overrides the background chosen above: a Color tag is used as is, and any other
            // tag is read as a Theme property name, so Tag "ChartColor" paints theme.ChartColor;
            // an unknown name changes nothing.
            if (ctrl.Tag != null)
            {
                if (ctrl.Tag.GetType() == typeof(Color)) ctrl.BackColor = (Color)ctrl.Tag;
                else
                {
                    var pi = theme.GetType().GetProperty(ctrl.Tag.ToString());
                    if (pi != null) ctrl.BackColor = (Color)pi.GetValue(theme);
                }
            }
            // Unlike the substring match above, these cases need the exact type name, so a
            // subclass with another name gets no extras.
            switch (ctrlType.Name)
            {
                case nameof(System.Windows.Forms.StatusStrip):
                    var ss = Convert.ToObject<System.Windows.Forms.StatusStrip>(ctrl);
                    // Style is converted to Controls.Style by numeric value, so both enums must
                    // keep a matching order.
                    ss.Renderer = new Controls.Melvomex3Renderer((Controls.Style)style);
                    // Overrides the background from the generic and Tag steps above.
                    ss.BackColor = theme.BackColorSub;
                    break;
                case nameof(Controls.Melvomex3ComboBox):
                    Convert.ToObject<Controls.Melvomex3ComboBox>(ctrl).ChartColor = theme.ChartColor;
                    break;
                case nameof(System.Windows.Forms.Button):
                case nameof(Controls.Melvomex3Button):
                    Convert.ToObject<System.Windows.Forms.Button>(ctrl).FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                    break;
                case nameof(Controls.Melvomex3TabControl):
                    Convert.ToObject<Controls.Melvomex3TabControl>(ctrl).BorderColor = theme.SelectionBackColor;
                    break;
                case nameof(Controls.Melvomex3ProgressBar):
                    Convert.ToObject<Controls.Melvomex3ProgressBar>(ctrl).BarColor = theme.ChartColor;
                    break;
                case nameof(System.Windows.Forms.ListBox):
                    Convert.ToObject<System.Windows.Forms.ListBox>(ctrl).BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    break;
                case nameof(System.Windows.Forms.TextBox):
                    var textBox = Convert.ToObject<System.Windows.Forms.TextBox>(ctrl);
                    textBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    // Multiline boxes get the border but no focus highlighting.
                    if (!textBox.Multiline)
                    {
                        // Detaching first keeps one handler pair per box when Set runs again over
                        // the same form; on the first visit the name is only recorded.
                        if (_tbxList.Contains(textBox.Name))
                        {
                            textBox.GotFocus -= TextBox_GotFocus;
                            textBox.LostFocus -= TextBox_LostFocus;
                        }
                        else _tbxList.Add(textBox.Name);
                        textBox.GotFocus += TextBox_GotFocus;
                        textBox.LostFocus += TextBox_LostFocus;
                    }
                    break;
                case nameof(System.Windows.Forms.DataGridView):
                    calvaVan.Controls.DataGridViewUtility.SetStyle(Convert.ToObject<System.Windows.Forms.DataGridView>(ctrl), (Controls.Style)style, false);
                    break;
                default: break;
            }
            // Children are painted after their parent with the already resolved theme, so Get runs
            // at most once per call tree.
            foreach (System.Windows.Forms.Control childCtrl in ctrl.Controls) Set(childCtrl, style, theme);
        }

        /// <summary>
        /// The focus color is BackColorSub adjusted by 25 through ColorUtility, read from _theme
        /// when the event fires.
        /// </summary>
        private static void TextBox_GotFocus(object sender, System.EventArgs e) => Convert.ToObject<System.Windows.Forms.TextBox>(sender).BackColor = ColorUtility.GetAdjustColor(_theme.BackColorSub, 25);
        /// <summary>
        /// Restores BackColorSub, not any Tag-based color the box had before.
        /// </summary>
        private static void TextBox_LostFocus(object sender, System.EventArgs e) => Convert.ToObject<System.Windows.Forms.TextBox>(sender).BackColor = _theme.BackColorSub;
        public override string ToString() => $"BackGround: {BackColor}, Font: {ForeColor}, BackGroundSub: {BackColorSub}, FontSub: {ForeColorSub}, " + $"Selection: {SelectionBackColor}, SelectionForeColor: {SelectionForeColor}, ChartColor: {ChartColor}";
    }

    /// <summary>アプリで利用するスタイル</summary>
    public enum Style
    {
        /// <summary>
        /// Values run 0 to 5 in this order; Set casts them to Controls.Style by number, and
        /// Description gives each one's Japanese display name.
        /// </summary>
        [System.ComponentModel.Description("ブライト")] Bright,
        [System.ComponentModel.Description("ダーク")] Dark,
        [System.ComponentModel.Description("ダークブルー")] DarkBlue,
        [System.ComponentModel.Description("オーシャン")] Ocean,
        [System.ComponentModel.Description("ドリーミー")] Dreamy,
        [System.ComponentModel.Description("桜")] Sakura
    }
}
