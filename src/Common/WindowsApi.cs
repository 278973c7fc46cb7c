/*
 * Declares imports from user32 and gdi32, with names for shell32 and imageres, plus helpers that
 * center the process's window on its screen, remove the Close command from its system menu, and
 * set the desktop wallpaper. The window helpers use the process's main window handle and fall back
 * to the active window when that is zero. SetWallPaper writes tiling and origin values under the
 * user's Desktop registry key before calling SystemParametersInfo.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

using Microsoft.Win32;

namespace calvaVan.Common
{

    public class WindowsApi
    {
        public const string User32 = @"user32.dll";
        public const string Shell32 = @"shell32.dll";
        public const string Imageres = @"imageres.dll";
        public const string Gdi32 = @"gdi32.dll";


        #region Const

        /// <summary>
        /// Used with _mF_BYCOMMAND, which is 0, so RemoveMenu treats this value as a command ID
        /// rather than a menu position.
        /// </summary>
        const uint _sC_CLOSE = 0xF060;
        private const uint _mF_BYCOMMAND = 0;

        private const int SPI_SETDESKWALLPAPER = 20;
        private const int SPIF_UPDATEINIFILE = 0x1;
        private const int SPIF_SENDWININICHANGE = 0x2;
        /// <summary>
        /// Passing exactly this one-character string to SetWallPaper skips the registry writes but
        /// still calls SystemParametersInfo.
        /// </summary>
        private const string NULLTERMINATOR = "\0";
        #endregion

        #region Struct
        /// <summary>
        /// The fields follow the order of the Win32 RECT so GetWindowRect can fill the structure
        /// directly.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public override string ToString()
            {
                return string.Format(@"{0}, {1}, {2}, {3}", Left, Top, Right, Bottom);
            }
        }

        #endregion

        #region DLL
        [DllImport(Gdi32, SetLastError = true)]
        public static extern IntPtr CreateSolidBrush(int crColor);

        [DllImport(User32, CharSet = CharSet.Auto)]
        public static extern uint GetDoubleClickTime();

        [DllImport(User32, CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport(User32, CharSet = CharSet.Auto)]
        public static extern IntPtr GetActiveWindow();

        [DllImport(User32, CharSet = CharSet.Auto)]
        public static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);


        [DllImport(User32, CharSet = CharSet.Auto)]
        private static extern uint MoveWindow(IntPtr hwnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);


        /// <summary>
        /// ●指定されたウィンドウに関連するメニュー（メニューバーまたはシステムメニュー）への
        /// ハンドルを取得します。
        /// </summary>
        [DllImport(User32, CharSet = CharSet.Auto)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);


        /// <summary>
        /// ●指定したメニュー項目を削除する、またはサブメニューからのリンクを解除する。
        /// メニュー項目が開いたメニューを開始する場合、関数は再帰的にメニューを破棄する。
        /// メニューを再度使用する必要がない場合はこの関数を使用します。
        /// </summary>
        [DllImport(User32, CharSet = CharSet.Auto)]
        private static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);

        [DllImport(User32, SetLastError = true)]
        public static extern bool SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIini);
        #endregion

        public static void SetPosition_Center()
        {
            // MainWindowHandle is zero under Mono; the active window stands in for it then. With
            // neither, GetWindowRect fails and nothing is moved.
            IntPtr hwnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (hwnd == IntPtr.Zero) hwnd = GetActiveWindow();
            if (!GetWindowRect(hwnd, out RECT rect))
            {
                return;
            }
            // A rectangle from (100, 50) to (900, 650) gives a width of 800 and a height of 600.
            int width = rect.Right - rect.Left;
            int height = rect.Bottom - rect.Top;

            // Screen.FromRectangle returns the screen that overlaps the given rectangle the most,
            // or the nearest screen if none does.
            Screen screen = Screen.FromRectangle(new Rectangle(rect.Left, rect.Bottom, width, height));

            Point cPos = Rect.GetCenter_Screen(screen.Bounds, new Size(width, height));
            // Passing the same width and height moves the window without resizing it, and true
            // asks for a repaint.
            MoveWindow(hwnd, cPos.X, cPos.Y, width, height, true);
        }

        #region その他
        public static void DisableCloseButton()
        {
            var hwnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (hwnd == IntPtr.Zero) hwnd = GetActiveWindow();
            // With no main or active window, nothing is changed.
            if (hwnd != IntPtr.Zero)
            {
                // bRevert 0 returns the window's current system menu for editing; removing the
                // Close command also disables the close button in the caption.
                IntPtr hMenu = GetSystemMenu(hwnd, 0);
                RemoveMenu(hMenu, _sC_CLOSE, _mF_BYCOMMAND);
            }
        }

        public static void SetWallPaper(string path, Rectangle bounds)
        {
            if (path != NULLTERMINATOR)
            {
                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
                {
                    if (registryKey == null)
                    {
                        return;
                    }
                    // Tiling is turned on with style 0, and the bounds' X and Y are stored as
                    // origin values; registry values are written as strings.
                    registryKey.SetValue("TileWallpaper", "1");
                    registryKey.SetValue("Wallpaperstyle", "0");
                    registryKey.SetValue("WallpaperOriginX", bounds.X.ToString());
                    registryKey.SetValue("WallpaperOriginY", bounds.Y.ToString());
                    registryKey.SetValue("Wallpaper", path);
                }
            }
            // On Win32NT, the change is only broadcast; on other platforms, the ini file is
            // updated as well.
            var updateType = Environment.OSVersion.Platform == PlatformID.Win32NT ? SPIF_SENDWININICHANGE : (SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
            // This call applies the path; its bool result is not checked.
            SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, path, updateType);
        }
        #endregion
    }
}
