/*
 * Changes bitmaps by Exif rotation, by recolouring (gray, two levels, sepia, night tint, inverted
 * colours), by smoothing block edges and by shifting brightness. Decolor sends each pixel of a
 * bitmap wider than 8 bits per pixel through GenerateColor, or each palette entry for narrower
 * formats. Invert wraps Decolor by raising the static inversion flag around the call. Brightness
 * keeps static state across calls: the running brightness total, the Tag of the image it belongs
 * to, the limit flags that IsMax and IsMin read, and the cancellation source of the running task.
 * It hands a copy to AdjustBrightness, which draws it through a colour matrix on a thread-pool
 * thread. Because this state is static, it follows one image at a time for the whole program.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace calvaVan.Picture
{
    public static class ImageFilter
    {
        /// <summary>
        /// GenerateColor tests Night, Gray, Binary and Sepia each by equality; None leaves colours
        /// unchanged apart from inversion.
        /// </summary>
        [Flags()]
        public enum Mode
        {
            [DescriptionAttribute("なし")]
            None = 0,
            [DescriptionAttribute("グレイ")]
            Gray = 1,
            [DescriptionAttribute("バイナリ")]
            Binary = 2,
            [DescriptionAttribute("セピア")]
            Sepia = 3,
            [DescriptionAttribute("ナイト")]
            Night = 4,
        }

        /// <summary>
        /// 反転
        /// </summary>
        private static bool _invert;
        /// <summary>
        /// 最大処理フラグ(画面遷移時のリセットに使う)
        /// </summary>
        private static bool _isMax;
        /// <summary>
        /// 最小処理フラグ(画面遷移時のリセットに使う)
        /// </summary>
        private static bool _isMin;
        /// <summary>
        /// キャンセルトークン
        /// </summary>
        private static CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// キャンセルトークン
        /// </summary>
        private static CancellationToken _cancellationToken;
        /// <summary>
        /// 処理中フラグ
        /// </summary>
        private static bool _isProcess;
        /// <summary>
        /// 明るさの最大値
        /// </summary>
        private const float _maxBrightness = 60;
        /// <summary>
        /// 明るさの最小値
        /// </summary>
        private const float _minBrightness = -60;
        /// <summary>
        /// 累積の明るさ
        /// </summary>
        private static float _totalBrightnessScale = 0;
        /// <summary>
        /// 現在の画像の名前
        /// </summary>
        private static object? _currentImageTag;

        /// <summary>
        /// Exifの回転情報に従って画像を回転させる
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static bool SetOrientationFromExif(this Bitmap bmp, bool isCheck = false, ToolStripStatusLabel? lbl_status = null)
        {
            // Returns false for a null bitmap or one without metadata; false always means the
            // bitmap was not rotated.
            if (bmp == null || bmp.PropertyItems.Length == 0)
            {
                return false;
            }
            const int ExifOrientationTag = 0x0112;
            var item = bmp.PropertyItems.FirstOrDefault(item => item.Id == ExifOrientationTag);
            if (item == null)
            {
                return false;
            }
            // The value (1-8) fills one byte of the SHORT, the first in Intel and the second in
            // Motorola byte order, so the larger byte is read.
            var value = item.Value.Max();
            // Values 1 and 2 need no rotation, so nothing is done.
            if (value < 3)
            {
                return false;
            }

            // With isCheck false the bitmap is left as is; the status label, if given, only
            // reports that rotation data exists.
            if (isCheck == false)
            {
                if (lbl_status != null)
                {
                    lbl_status.Text = "回転情報があります。Exif回転補正を有効にすると自動回転します。";
                }
                return false;
            }

            // 3 turns 180°, 6 turns 90° clockwise and 8 turns 270° clockwise; 4, 5 and 7 match no
            // case but the method still returns true.
            switch (value)
            {
                case 3:
                    bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 6:
                    bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case 8:
                    bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }
            return true;
        }

        /// <summary>
        /// 高速な除色処理。
        /// ピクセルフォーマットが 8 bit indexed 形式の場合は高速に処理し、
        /// その他の形式の場合は通常の方法で処理する。
        /// </summary>
        /// <param name="bmp">除色するBitmap。直接書き換えられる。</param>
        /// <param name="mode"></param>
        /// <param name="threshold"></param>
        public static unsafe void Decolor(this Bitmap bmp, Mode mode = Mode.Gray, byte threshold = 0x84)
        {
            if (bmp == null)
            {
                return;
            }

            // GetPixelFormatSize counts bits, so 24-bit RGB gives 3 and 32-bit ARGB gives 4.
            // Indexed formats of 8 bits or fewer give 1 or 0 and take the palette path below.
            var bytesPerPixel = Image.GetPixelFormatSize(bmp.PixelFormat) / 8;

            if (1 < bytesPerPixel)
            {
                // 通常の方法でピクセルを書き換える
                try
                {
                    // Lock the bitmap's bits.  
                    var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                    // Locking in the bitmap's own format lets the loop write bytes straight back;
                    // the finally block unlocks even if a row throws.
                    BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
                    try
                    {
                        var heightInPixels = bmpData.Height;
                        var widthInBytes = bmpData.Width * bytesPerPixel;

                        //ピクセルデータの走査
                        Parallel.For(0, heightInPixels, (y) =>
                        {
                            // Rows are handled in parallel, and Stride, not Width, steps from row
                            // to row because rows can be padded.
                            var PtrFirstPixel = (byte*)bmpData.Scan0;
                            var currentLine = PtrFirstPixel + (y * bmpData.Stride);

                            // x steps one whole pixel at a time. Only the pixel's first three
                            // bytes are rewritten, so a fourth byte is kept.
                            for (int x = 0; x < widthInBytes; x += bytesPerPixel)
                            {
                                var oldBlue = currentLine[x + 2];
                                var oldGreen = currentLine[x + 1];
                                var oldRed = currentLine[x + 0];

                                // The byte at x + 2 goes in as GenerateColor's r argument and the
                                // byte at x as b. R and B are written back to those same offsets,
                                // so each byte keeps its position.
                                Color newColor = GenerateColor(oldBlue, oldGreen, oldRed, mode, threshold);

                                currentLine[x + 2] = newColor.R; //R
                                currentLine[x + 1] = newColor.G; //G
                                currentLine[x] = newColor.B;     //B
                            }
                        });
                    }
                    finally
                    {
                        // Unlock the bits.
                        bmp.UnlockBits(bmpData);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including one from LockBits, is shown in a message box and the
                    // method returns normally.
                    MessageBox.Show(e.ToString());
                }

                return;
            }

            //パレットの走査
            ColorPalette plt = bmp.Palette;
            // Indexed pixels refer to palette entries, so recolouring each entry recolours every
            // pixel that uses it without touching pixel data.
            for (int i = 0; i < plt.Entries.Length; i++)
            {
                var oldRed = plt.Entries[i].R;
                var oldGreen = plt.Entries[i].G;
                var oldBlue = plt.Entries[i].B;

                Color newColor = GenerateColor(oldRed, oldGreen, oldBlue, mode, threshold);

                plt.Entries[i] = newColor;
            }
            // The Palette getter hands back a copy, so the changes only take effect once it is
            // assigned back.
            bmp.Palette = plt;
        }

        /// <summary>
        /// ブロックノイズ除去
        /// </summary>
        /// <param name="bmp"></param>
        public static void Median(this Bitmap bmp)
        {
            // Copies all pixels first so the median reads original colours, not ones already
            // rewritten in this pass.
            Color[][] colorArray = new Color[bmp.Height][];
            for (int height = 0; height < bmp.Height; height++)
            {
                #region 2次元配列の生成
                colorArray[height] = new Color[bmp.Width];
                for (int width = 0; width < bmp.Width; width++)
                {
                    colorArray[height][width] = bmp.GetPixel(width, height);
                }
                #endregion
            }

            var block_size = 10;
            for (int i = 0; i < colorArray.Length; i++)
            {
                // At column 0, Skip(-1) acts like Skip(0), so columns 0 to 2 are used. At a last
                // column only two are taken, and Skip(1) picks the brighter. In a one-pixel-wide
                // row nothing is left after Skip(1), so DefaultIfEmpty keeps the pixel's own
                // colour.
                for (int j = 0; j < colorArray[i].Length; j++)
                {
                    // Block noise lies on the block edges, so a column at a multiple of block_size
                    // takes the median (by brightness) of itself and its neighbours in the row; the
                    // other columns keep their colour.
                    Color newColor = j % block_size == 0
                        ? colorArray[i].Skip(j - 1).Take(3).OrderBy(c => c.GetBrightness()).Skip(1).DefaultIfEmpty(colorArray[i][j]).First()
                        : colorArray[i][j];
                    // Every pixel is written back, changed or not, with one SetPixel call each.
                    bmp.SetPixel(j, i, newColor);
                }
            }

        }

        /// <summary>
        /// 最大かどうか
        /// ※ここのnameは呼び出し元(resultsの配列のインデックス)
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsMax(object name)
        {
            // Both operands are object, so != compares references. A Tag equal in text but a
            // different instance counts as another image and gives false.
            if(name != _currentImageTag)
            {
                return false;
            }
            // Returns the flag set by the last Brightness call for this image.
            return _isMax;
        }

        /// <summary>
        /// 最小かどうか
        /// ※ここのnameは呼び出し元(resultsの配列のインデックス)
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsMin(object name)
        {
            // Uses the same reference check as IsMax.
            if (name != _currentImageTag)
            {
                return false;
            }
            return _isMin;
        }

        /// <summary>
        /// 明るくする
        /// ※スレッドを使っている
        /// </summary>
        /// <param name="image"></param>
        /// <param name="contrast"></param>
        /// <returns></returns>
        public static async Task<Bitmap?> Brightness(this Bitmap? image, float contrast = 1)
        {
            if (image == null)
            {
                return null;
            }

            // An image without a Tag is returned unchanged, since the Tag is what keys the running
            // brightness state.
            if (image.Tag == null)
            {
                return image;
            }

            // 画像の内容は変えたくない！
            // 非同期は内容が変わるから処理前の複製したものを渡す
            Bitmap newBmp = new Bitmap(image);

            // 処理中にボタンを押したらそれはスルー
            if (_cancellationTokenSource != null && _isProcess)
            {
                // 前回の処理をキャンセル
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = null;

                _isProcess = false;
                Console.WriteLine("前回のスレッドはキャンセルされました");

                // This call is dropped as well: it returns null without starting work, and the
                // next call starts afresh with _isProcess cleared.
                return null;
            }

            // ファイル名が異なる場合は最大最小フラグを落とす || 初回（_currentImageは最初、nullが入る）
            if (image.Tag != _currentImageTag)
            {
                // A different Tag reference starts again from zero with both limit flags cleared.
                _isMax = false;
                _isMin = false;

                _totalBrightnessScale = 0;

                // 前回分の処理が残っているならキャンセルしておく
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource = null;
                }
                Console.WriteLine($"リセットしました: {_currentImageTag}");
            }

            // Marks a run in progress; a call that arrives before the run ends cancels it instead
            // of starting another.
            _isProcess = true;

            // 今回の画像をとっておく
            _currentImageTag = image.Tag;

            // 変化量（累積）
            _totalBrightnessScale += contrast;

            // 最大最小処理フラグ（最大最小の場合はそれ以上はその量を変更しない）
            if (_totalBrightnessScale < _maxBrightness && _totalBrightnessScale >= _minBrightness)
            {
                _isMax = false;
                _isMin = false;
            }
            // The limit checks look one step ahead. With steps of 20 the totals run 20, 40, 60; at
            // 60 the first check fails (60 is not below 60), and 60 + 20 = 80 > 60 sets _isMax.
            // The total itself is not clamped here, and callers read the flags through IsMax and
            // IsMin.
            if (_totalBrightnessScale + contrast > _maxBrightness)
            {
                _isMax = true;
                _isMin = false;
            }
            // Likewise _isMin is set once the next step would go below -60.
            if (_totalBrightnessScale + contrast < _minBrightness)
            {
                _isMax = false;
                _isMin = true;
            }

            // Makes a fresh source for each run, so an earlier Cancel does not reach this one.
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            //もし、task1をキャンセルしたかったら、呼び出し元でキャンセルを送る。
            Task<Bitmap?> task = Task.Run(() => AdjustBrightness(newBmp, _totalBrightnessScale), _cancellationToken);
            // The token goes only to Task.Run, not to AdjustBrightness. It can keep the work from
            // starting but does not stop it once it runs. Only the copy is changed, never the
            // caller's image.
            newBmp = await task;

            if (_cancellationTokenSource != null)
            {
                // Disposing and clearing the source after the await means a later call no longer
                // finds a run to cancel.
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }

            // ストリーム閉じた後にアクセスするとエラー起きるからレイヤーの部分は閉じるのと同時にTagを付与する
            newBmp.Tag = _currentImageTag;

            // Cleared last, after the Tag is set, so the next call proceeds normally.
            _isProcess = false;

            return newBmp;
        }

        private static Bitmap? AdjustBrightness(Bitmap? bmp, float contrast = 5)
        {
            if (bmp == null)
            {
                return null;
            }

            try
            {
                // Drawing the bitmap onto itself through the matrix replaces every pixel with its
                // shifted colour.
                using (var graphics = Graphics.FromImage(bmp))
                {
                    // Contrast 20 adds t = 0.2 to each channel on the 0..1 scale (51 of 255) and
                    // keeps scale 1, so the image is brightened without changing its contrast.
                    float scale = 1;

                    // The cumulative total from Brightness arrives as contrast, so the limits ±60
                    // give t = ±0.6, about 153 of 255. Results are clamped to the 0..1 range, so
                    // at -60 a red of 100 drops to 0.
                    float t = contrast / 100;

                    ColorMatrix imageAttributes = new ColorMatrix(new[]
                    {
                        new float[] {scale, 0, 0, 0, 0},
                        new float[] {0, scale, 0, 0, 0},
                        new float[] {0, 0, scale, 0, 0},
                        new float[] {0, 0, 0, 1, 0},
                        new float[] {t, t, t, 0, 1}
                    });
                    ImageAttributes attributes = new ImageAttributes();
                    attributes.SetColorMatrix(imageAttributes);
                    graphics.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height),
                        0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attributes);


                    attributes.Dispose();

                    imageAttributes = null;
                    attributes = null;
                }

                return bmp;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, and null goes back to Brightness.
                MessageBox.Show(ex.ToString());
            }

            return null;
        }


        /// <summary>
        /// Given channel values from 0 to 255, every branch keeps results in that range, so
        /// Color.FromArgb accepts them.
        /// </summary>
        private static Color GenerateColor(int r, int g, int b, Mode mode = Mode.None, byte threshold = 0x84)
        {
            // ナイト
            if (mode == Mode.Night)
            {
                // Night keeps red and scales green by 235/255 and blue by 189/255 with integer
                // division: (200, 200, 200) becomes (200, 184, 148).
                b = b * 189 / 255;
                g = g * 235 / 255;
                r = r * 255 / 255;
            }
            else if (mode != Mode.None)
            {

                // Computes luma from the 0.299/0.587/0.114 weights, truncated: pure red (255, 0,
                // 0) gives 76.
                int y = (int)((r * 0.299) + (g * 0.587) + (b * 0.114));

                // グレイ
                if (mode == Mode.Gray)
                {
                    b = g = r = y;
                }

                // ２値化
                if (mode == Mode.Binary)
                {
                    // With the default threshold 0x84 (132), luma 131 turns black and 132 turns
                    // white.
                    if (y < threshold)
                    {
                        b = g = r = 0;
                    }
                    else
                    {
                        b = g = r = 0xFF;
                    }
                }

                // セピア
                if (mode == Mode.Sepia)
                {
                    // Sepia applies the night ratios to the luma: y = 200 gives (200, 184, 148).
                    b = y * 189 / 255;
                    g = y * 235 / 255;
                    r = y * 255 / 255;
                }
            }


            // 色反転
            if (_invert)
            {
                // XOR with 0xFF flips each channel: 200 becomes 55.
                r = r ^ 0xFF;
                g = g ^ 0xFF;
                b = b ^ 0xFF;
            }

            return Color.FromArgb(r, g, b);
        }

        public static void Invert(this Bitmap bmp)
        {
            // The invert flag is set for this call only, so later Decolor calls do not invert.
            _invert = true;
            // Mode.None keeps colours, so inversion is the only change; the threshold is unused in
            // this mode. The flag is static, so a Decolor running on another thread while it is
            // raised is inverted too.
            Decolor(bmp, Mode.None, 132);
            _invert = false;
        }
    }
}
