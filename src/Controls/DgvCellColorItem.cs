using System.Drawing;
using System.Windows.Forms;
using calvaVan.Global;
namespace calvaVan.Controls
{
    /// <summary>
    /// Melvomex3DataGridViewColorItemクラスで利用する色を指定するクラス
    /// </summary>
    public class DgvCellColorItem
    {
        /// <summary>
        /// セルの背景色
        /// </summary>
        public Color BackColor { get; set; }
        /// <summary>
        /// 隣接するセルの背景色
        /// </summary>
        public Color BackColorAlternate { get; set; }
        /// <summary>
        /// セルの文字色
        /// </summary>
        public Color ForeColor { get; set; }
        /// <summary>
        /// 隣接するセルの文字色
        /// </summary>
        public Color ForeColorAlternate { get; set; }
        /// <summary>
        /// DgvCellColorItemクラスの引数なしコンストラクタ
        /// </summary>
        public DgvCellColorItem() { }
        /// <summary>
        /// DgvCellColorItemの引数つきコンストラクタ
        /// </summary>
        /// <param name="backColor">セルの背景色</param>
        /// <param name="backColorAlternate">隣接するセルの背景色</param>
        /// <param name="foreColor">セルの文字色</param>
        /// <param name="foreColorAlternate">隣接するセルの文字色</param>
        public DgvCellColorItem(Color backColor, Color backColorAlternate, Color foreColor, Color foreColorAlternate)
        {
            // All four colours are set independently; no contrast between them is checked.
            BackColor = backColor;
            BackColorAlternate = backColorAlternate;
            ForeColor = foreColor;
            ForeColorAlternate = foreColorAlternate;
        }
    }
}
