using System.Windows.Forms;

namespace calvaVan.Controls
{
    /// <summary>
    /// 標準のメッセージボックスを表示する
    /// </summary>
    public static class Melvomex3MessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
            => MessageBox.Show(text, caption, buttons, MessageBoxIcon.None, defaultButton);
    }
}
