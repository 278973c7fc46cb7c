using calvaVan.Collections;
using calvaVan.Common;
using calvaVan.Common.Data;
using calvaVan.Global;
using calvaVan.Items;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace calvaVan.Controls
{
    public class ModalWindow : Form
    {
        /// <summary>
        /// ダイアローグを表示するためのクラス
        /// Form親からの表示を想定しているがUControl.GetMainWindowからメインWindowを取得し、
        /// UControl.GetMainWindowでメインWindowが取得できなかった場合（メッセージボックスウィンドウ）は独自に親フォームを作成しています。
        /// </summary>
        private static float _fontSize;
        private static float _defaultFontSize;
        private Form _parent;
        private TextBox _textbox;
        private Melvomex3DataGridView _dgv;
        private Button _button;
        /// <summary>
        /// True when no main window was found and _parent is a Form created here. OnLoad and
        /// Dispose branch on it.
        /// </summary>
        private readonly bool _isParentNull;
        private string _currentDirectory;
        private string _destination;
        private ImeStatus _ime;
        public Style Style { get; set; }
        History<string> _history = new History<string>();

        public ModalWindow(bool needButton = false)
        {
            _parent = UControl.GetMainWindow();
            if (_parent == null)
            {
                _isParentNull = true;
                _parent = new Form();
            }
            this.BackColor = _parent.BackColor;
            this.ForeColor = _parent.ForeColor;
            // Later windows are built with the zoomed size left by Textbox_KeyDown, not with the
            // parent's own font size.
            if (_fontSize == 0)
            {
                Font = _parent.Font;
                _fontSize = Font.Size;
                _defaultFontSize = Font.Size;
            }
            else
            {
                Font = new Font(_parent.Font.FontFamily, _fontSize);
            }
            // The bottom-docked button exists only when requested, and only ReName gives it a
            // caption and a click action.
            if (needButton)
            {
                _button = new Button
                {
                    Text = "実行",
                    Height = 50,
                    BackColor = ForeColor,
                    ForeColor = BackColor,
                    Dock = DockStyle.Bottom,
                    FlatStyle = FlatStyle.Flat
                };
                Controls.Add(_button);
            }
        }

        private void AddTextBox(bool readOnly, bool wordWrap)
        {
            _textbox = new TextBox
            {
                BackColor = _parent.BackColor,
                ForeColor = _parent.ForeColor,
                BorderStyle = BorderStyle.FixedSingle,
                Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right),
                Dock = DockStyle.Fill,
                ScrollBars = ScrollBars.Both,
                Multiline = true,
                AcceptsTab = true,
                WordWrap = wordWrap,
                ReadOnly = readOnly,
                Font = Font
            };
            // Every text box added here closes the window on Escape, whatever mode it was added
            // for.
            _textbox.KeyDown += new KeyEventHandler(KeyDown_Dispose);
            Controls.Add(_textbox);
        }

        private void Textbox_GotFocus(object sender, EventArgs e)
        {
            // Used only by the read-only viewer, which hides the caret again each time the box
            // gets focus.
            UControl.HideCaret(_textbox);
        }

        private void KeyDown_Dispose(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Dispose();
            }
        }

        public void ViewText(string filePath, CharCode charCode = CharCode.ShiftJIS, bool WordWrap = false)
        {
            ViewText_Internal(Log.Read(filePath, charCode), WordWrap);
        }

        public void ViewText(List<string> list, bool WordWrap = false)
        {
            ViewText_Internal(string.Join(Items.Const.CRLF, list), WordWrap);
        }

        private void ViewText_Internal(string text, bool WordWrap)
        {
            AddTextBox(true, WordWrap);
            _textbox.KeyDown += new KeyEventHandler(Textbox_KeyDown);
            _textbox.GotFocus += new EventHandler(Textbox_GotFocus);
            // Null or empty text is replaced with a placeholder message, and the caret is moved to
            // the end so the view opens at the last line.
            _textbox.Text = string.IsNullOrEmpty(text) ? $"データがありません." : text;
            _textbox.SelectionStart = _textbox.Text.Length;
            Show();
        }

        /// <summary>
        /// Home resets the zoom, numpad + and - scale it by 1.2 or 0.8; any other key but Escape
        /// still reapplies the current size and hides the caret.
        /// </summary>
        private void Textbox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Escape has already disposed the window and its text box in KeyDown_Dispose.
                case Keys.Escape:
                    return;
                case Keys.Home:
                    {
                        _fontSize = _defaultFontSize;
                        break;
                    }
                case Keys.Add:
                case Keys.Subtract:
                    {
                        // Example: 12 * 1.2 = 14.4 is applied, while 10 * 0.8 = 8 is below 9, so
                        // the key is ignored and the size stays 10. Only steps that land within 9
                        // to 55 are kept.
                        float tempSize = _fontSize;
                        tempSize *= (e.KeyCode == Keys.Subtract ? 0.8f : 1.2f);
                        if (tempSize < 9 || tempSize > 55)//min:9,max:55
                        {
                            return;
                        }
                        _fontSize = tempSize;
                        break;
                    }
            }
            // The text box gets a new Font at the shared size on every key that reaches here,
            // which is how Home and the zoom keys take effect.
            _textbox.Font = new Font(Font.FontFamily, _fontSize);
            UControl.HideCaret(_textbox);
        }

        public void EditText(string filePath, CharCode charCode = CharCode.UTF8, bool WordWrap = false)
        {
            AddTextBox(false, WordWrap);

            _textbox.KeyDown += new KeyEventHandler((s, e) =>
            {
                // Ctrl+Z and Ctrl+Y move through the history and suppress the key press so the
                // text box's own handling does not also run. Ctrl+S saves with the same encoding
                // the file was read with and returns without touching the history.
                if (e.Control)
                {
                    bool stateChanged = false;
                    switch (e.KeyCode)
                    {
                        case Keys.Z:
                            stateChanged = _history.Back();
                            e.SuppressKeyPress = true;
                            break;
                        case Keys.Y:
                            stateChanged = _history.Next();
                            e.SuppressKeyPress = true;
                            break;
                        case Keys.S:
                            Log.Write(filePath, _textbox.Text, charCode);
                            Melvomex3MessageBox.Show("保存しました.", "確認", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                            return;
                    }
                    if (stateChanged)
                    {
                        // The text box text is replaced with the value History gives for
                        // GetValue(-1), and only when Back or Next reported a change.
                        _textbox.Text = _history.GetValue(-1);
                        // カーソル位置の移動処理
                        _textbox.SelectionStart = _textbox.Text.Length;
                    }
                }
            });

            _textbox.KeyUp += new KeyEventHandler((s, e) =>
              {
                  // Every key release records the current text, so each typed change becomes a
                  // history step.
                  _history.Add(_textbox.Text);
              });

            _textbox.Text = Log.Read(filePath, charCode);
            _textbox.SelectionStart = _textbox.Text.Length;
            // The history is recreated after the file is loaded, so its starting entry is the
            // file's content rather than an empty text box.
            _history = new History<string>(_textbox.Text);
            Show();
        }

        public void ReName(string currentDirectory, string destination)
        {
            AddTextBox(false, true);
            _ime = new ImeStatus();
            _currentDirectory = currentDirectory;
            _destination = destination;
            _textbox.Text = destination;
            // Example: for "report.txt" (10 characters) the caret goes to 6, just before ".txt".
            // Names shorter than 4 characters put it at 0.
            _textbox.SelectionStart = Math.Max(0, _textbox.Text.Length - 4);
            _textbox.ScrollToCaret();
            _textbox.KeyPress += new KeyPressEventHandler(Textbox_KeyPress);
            if (_button != null)
            {
                _button.Text = "リネーム";
                _button.Click += new EventHandler((s, e) =>
                {
                    ReNameInternal();
                });
            }
            _textbox.Select();
            // The call blocks until the window closes, which happens through a completed rename or
            // Escape.
            ShowDialog();
        }

        private void ReNameInternal()
        {
            // The original name is made into a full path inside the same directory, and this is
            // the source for the File.Move below.
            _destination = Path.Combine(_currentDirectory, _destination);
            string destination = Path.Combine(_currentDirectory, _textbox.Text);
            if (File.Exists(destination))
            {
                Melvomex3MessageBox.Show("同じ名前のファイルがあります.", "確認", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
            }
            else if (!Check(destination, _currentDirectory))
            {
                Melvomex3MessageBox.Show("ファイル名が不正です.", "確認", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
            }
            else if (Melvomex3MessageBox.Show("ファイル名を変更しますか？", "確認", MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {
                Console.WriteLine($"{_destination}, {destination}");
                // The move happens only if the source file still exists. Either way the window
                // closes once the user confirms.
                if (File.Exists(_destination))
                {
                    File.Move(_destination, destination);
                }
                Dispose();
            }
        }

        private void Textbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (_ime.Compositing)
            {
                return;
            }
            // KeyChar 13 is Enter. Enter starts the rename instead of inserting a line break. Keys
            // pressed during IME composition are left to the IME by the check above.
            if (e.KeyChar == 13)
            {
                e.Handled = true;
                ReNameInternal();
            }
            else
            {
                // Characters typed while the caret is at the very start or the very end of the
                // text are swallowed. Only characters typed inside the name get through.
                e.Handled = (_textbox.SelectionStart == 0 || _textbox.SelectionStart == _textbox.Text.Length);
            }
        }

        private bool Check(string path, string currentDirectory)
        {
            // ファイル名の形式や、存在しないすべてのパスでの存在チェック
            if (!PathInfo.Check(path))
            {
                return false;
            }
            bool exists = Directory.Exists(currentDirectory);
            string directory = currentDirectory;
            // The relative part is split on backslashes. Segments containing a dot are skipped,
            // and each remaining segment is appended in turn, so exists ends up reflecting only
            // the last folder checked.
            path.Replace(directory, "").Split('\\').Where(p => !p.Contains(".")).ForEach(p =>
            {
                directory = Path.Combine(directory, p);
                exists = Directory.Exists(directory);
            });
            return exists;
        }

        public void DataGridView<T>(T obj, Style style) where T : class
        {
            _dgv = new Melvomex3DataGridView();
            Controls.Add(_dgv);
            _dgv.KeyDown += new KeyEventHandler(KeyDown_Dispose);
            _dgv.ViewDesign = new DGVProperties
            {
                Columns = new List<string>
                {
                    "項目", "データ"
                },
                Dock = DockStyle.Fill,
                Style = style
            };
            _dgv.Tag = obj;
            var pros = typeof(T).GetProperties();
            foreach (var pro in pros)
            {
                string data = Reflect.GetPropDescription(pro);
                if (string.IsNullOrEmpty(data))
                {
                    continue;
                }
                // Properties without a description are skipped. A null value is shown as "no
                // value", and a long value gets thousand separators, for example 1234567 becomes
                // "1,234,567 byte".
                var value = pro.GetValue(obj);
                if (value == null)
                {
                    value = "no value";
                }
                else if (value.GetType() == typeof(long))
                {
                    value = $"{value:#,0} byte";
                }
                int index = _dgv.Rows.Add(data, value);
                // The label column is bold, using a new Font built from the window's font for each
                // row.
                _dgv.Rows[index].Cells[0].Style.Font = new Font(Font, FontStyle.Bold);
            }
            // The first column is sized and the current cell cleared only after Show, once the
            // grid is displayed.
            Show();
            _dgv.AutoResizeSpecifyColumn(0);
            _dgv.ClearCurrentCell();
        }

        public void DataGridView(string log)
        {
            _dgv = new Melvomex3DataGridView();
            Controls.Add(_dgv);
            _dgv.KeyDown += new KeyEventHandler(KeyDown_Dispose);
            // This overload takes the colours from the Style property, so Style must be set before
            // it is called. The columns come from the CSV text rather than being fixed.
            _dgv.ViewDesign = new DGVProperties
            {
                Dock = DockStyle.Fill,
                Style = Style,
                Type = DataGridViewCustomType.Customize
            };
            Show();
            Items.CSV.View(_dgv, log, true);
            _dgv.AutoReSizeColumns();
            _dgv.ClearCurrentCell();
        }

        protected override void OnLoad(EventArgs e)
        {
            if (_isParentNull)
            {
                CenterToScreen();
            }
            else
            {
                Location = Rect.GetCenter_Screen(_parent.Bounds, Size);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _dgv?.Dispose();
            _dgv = null;
            _textbox?.Dispose();
            _textbox = null;
            _button?.Dispose();
            _button = null;
            // A parent created by the constructor is owned by this window and disposed with it. A
            // real main window is only reactivated so focus returns to it.
            if (_isParentNull)
            {
                _parent?.Dispose();
                _parent = null;
            }
            else
            {
                _parent?.Activate();
            }
            base.Dispose(disposing);
        }
    }
}
