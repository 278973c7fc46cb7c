/*
 * Extension methods that change bitmaps in place or in a copy: EXIF rotation, per-pixel colour
 * filters, a median pass on every tenth column, a brightness shift run on a worker task, and
 * inversion. Decolor is the shared filter path. It rewrites the palette of indexed images or runs
 * ParallelTask over locked pixel rows, and both routes get each colour from GenerateColor. Invert
 * sets the static _invert flag around a Decolor call. Brightness keeps a running total per image
 * Tag in static fields, and all of this state is shared by every caller.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static System.GC;

namespace calvaVan.Pictures
{
    public static class ImageProcessor
    {
        private static bool _invert;
        /// <summary>
        /// These bound the running total only for the IsMax and IsMin flags; the total itself is
        /// not clamped and goes to AdjustBrightness as it is.
        /// </summary>
        private const float _maxBrightness = 60;
        private const float _minBrightness = -60;
        /// <summary>
        /// True while a Brightness call awaits its task; another call in that time cancels it and
        /// returns null.
        /// </summary>
        private static bool _isProcess = false;
        private static bool _isMax = false;
        private static bool _isMin = false;
        private static float _totalBrightnessScale = 0;
        private static object _currentImageTag;
        private static CancellationTokenSource _cancellationTokenSource;
        private static CancellationToken _cancellationToken;
        /// <summary>
        /// Non-null while Decolor runs; any Decolor call arriving then returns at once and leaves
        /// its bitmap unchanged.
        /// </summary>
        private static object _lock =null;

        public static bool SetOrientationByExif(this Bitmap bmp)
        {
            // The EXIF Orientation tag.
            const int orientationTagId = 0x0112;

            if (bmp == null || bmp.PropertyItems == null || bmp.PropertyItems.Length == 0)
            {
                return false;
            }

            var item = bmp.PropertyItems.FirstOrDefault(s => s.Id == orientationTagId);
            if (item == null)
            {
                return false;
            }

            // The value (1-8) fills one byte of the SHORT, the first in Intel and the second in
            // Motorola byte order, so the larger byte is read.
            var orientationData = item.Value.Max();
            // Values 1 and 2 give false. Value 3 turns the image 180 degrees, 6 turns it 90 and 8
            // turns it 270, all clockwise. Values 4, 5 and 7 match no case, so the bitmap stays as
            // it is but true is still returned.
            if (orientationData < 3)
            {
                return false;
            }

            switch (orientationData)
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
        /// ビットマップ画像をから色を取り除く操作
        /// </summary>
        /// <param name="bmp">何らかの・ビットマップ画像オブジェクト</param>
        /// <param name="mode">入力を取らない場合、グレースケール表示になる</param>
        /// <param name="threshold">二値化指定の入力を取らない場合、閾値は132(標準)</param>
        public static void Decolor(this Bitmap bmp, ImageFilters mode = ImageFilters.Gray, byte threshold = 132)
        {
            if (bmp == null||_lock != null)
            {
                return;
            }
            else _lock = new object();

            // Integer division gives 0 or 1 for 1-, 4- and 8-bit formats, so indexed images take
            // the palette route; 24-bit gives 3 and 32-bit gives 4.
            var bytesPerPixel = (Image.GetPixelFormatSize(bmp.PixelFormat) / 8); // 画像のピクセルフォーマットからバイト数を求める
                                                                                 // インデックスモード(GIF)ならパレットを置き換える

            if (bytesPerPixel <= 1)
            {
                // Only palette entries change and the pixel indices stay, so each colour is
                // converted once rather than once per pixel.
                ReplacePalette(bmp, mode, threshold);   // パレットを置き換える操作
                    _lock = null;
                return;
            }

            try
            {
                // The bits are locked in their own format so the bytes are used unconverted.
                // UnlockBits in the finally runs even if a row throws.
                var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite,
                    bmp.PixelFormat); // 書き込むピクセルに対してreadwriteモード
                try
                {
                    var heightInPixels = data.Height;   //  高さ
                    var widthInBytes = data.Width * bytesPerPixel; //データの幅(バイト)

                    // Rows are independent, so each runs on its own thread; widthInBytes stops
                    // before the padding at each row's end.
                    Parallel.For(0, heightInPixels, (y) =>
                    {
                        ParallelTask(mode, threshold, y, bytesPerPixel, data, widthInBytes);
                    });
                }
                catch (Exception err)
                {
                    MessageBox.Show($"{err}");
                }
                finally
                {
                    bmp.UnlockBits(data);   // 開放
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}", ex));
            }
            finally
            {
                _lock = null;
            }
        }
        /// <summary>
        /// 1行分のピクセルの色を変換する
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="threshold"></param>
        /// <param name="y"></param>
        /// <param name="bytesPerPixel"></param>
        /// <param name="data"></param>
        /// <param name="widthInBytes"></param>
        private static unsafe void ParallelTask(ImageFilters mode, byte threshold, int y, int bytesPerPixel, BitmapData data, int widthInBytes)
        {
            var ptrFirstPixel = (byte*)data.Scan0;
            // Stride is a row's byte length including padding, so rows are found from Scan0 by
            // multiplying by Stride rather than by the width.
            var currentLine = ptrFirstPixel + (y * data.Stride);

            for (int x = 0; x < widthInBytes; x = x + bytesPerPixel)
            {
                // GDI+ stores 24- and 32-bit pixels as blue, green, red. Byte x+2 is therefore
                // red: it goes in as GenerateColor's first (r) argument, and newColor.R is written
                // back to it. An alpha byte is left untouched.
                int oldBlue = currentLine[x + 2];
                int oldGreen = currentLine[x + 1];
                int oldRed = currentLine[x];

                Color newColor = GenerateColor(oldBlue, oldGreen, oldRed, mode, threshold);

                currentLine[x + 2] = newColor.R;
                currentLine[x + 1] = newColor.G;
                currentLine[x] = newColor.B;
            }
        }

        private static void ReplacePalette(Bitmap bmp, ImageFilters mode, byte threshold)
        {
            // The edited palette is assigned back at the end so the bitmap uses it. Entries come
            // back fully opaque because GenerateColor builds colours from red, green and blue
            // only.
            ColorPalette cp = bmp.Palette;  // 画像で使う色の一覧

            for (int i = 0; i < cp.Entries.Length; i++)
            {
                int red = (int)cp.Entries[i].R;
                int green = (int)cp.Entries[i].G;
                int blue = (int)cp.Entries[i].B;

                var newColor = GenerateColor(red, green, blue, mode, threshold);

                cp.Entries[i] = newColor;
            }

            bmp.Palette = cp;
        }
        private static Color GenerateColor(int r, int g, int b, ImageFilters mode = ImageFilters.None, byte threshold = 132)
        {
            if (mode == ImageFilters.None)
            {
            }
            else if (mode == ImageFilters.Night)
            {
                //0 189 255
                b = b * 189 / 255;
                // Integer scaling darkens blue most, darkens green slightly and keeps red. White
                // becomes red 255, green 235 and blue 189.
                g = g * 235 / 255;
                r = r * 255 / 255;

            }
            else
            {
                // RGBにグレースケールの要素を与えた結果をRGBに再出力しただけのこと 0-255
                var gray = (int)((r * 0.299) + (g * 0.587) + (b * 0.114));

                // gray uses the BT.601 luma weights and truncates the result, so pure red (255, 0,
                // 0) gives 76.
                if (mode == ImageFilters.Gray)
                {
                    r = g = b = gray;
                }
                else if (mode == ImageFilters.Binary)
                {
                    // With the default of 132, a gray of 132 or more turns white and anything less
                    // turns black, so pure red (76) becomes black.
                    if (gray >= threshold)
                    {
                        b = g = r = 255;
                    }
                    else
                    {
                        b = g = r = 0;
                    }
                }
                else if (mode == ImageFilters.Sepia)
                {
                    //0 189 255
                    b = gray * 189 / 255;
                    // The same tint applied to gray: a gray of 200 gives red 200, green 184 and
                    // blue 148.
                    g = gray * 235 / 255;
                    r = gray * 255 / 255;

                }
            }

            // _invert is set by Invert for its own call only.
            if (_invert)
            {
                // For values 0 to 255, XOR with 0xFF equals 255 minus the value, so 100 becomes
                // 155, and Color.FromArgb always receives a value in range.
                r = r ^ 0xFF;
                g = g ^ 0xFF;
                b = b ^ 0xFF;
            }

            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// 水平方向に10ピクセルごとの画素だけを残し、それ以外を空の色にする
        /// </summary>
        public static void Median(this Bitmap bmp)
        {
            // ビットマップからピクセル要素を取り出して格納する 
            var srcPixel = new Color[bmp.Height][];                                                 //1次元目の配列に高さの変数を代入
            for (var hIdx = 0; hIdx < bmp.Height; hIdx++)
            {
                srcPixel[hIdx] = new Color[bmp.Width];                                              // 2次元目の配列に幅の変数を代入
                for (var wIdx = 0; wIdx < bmp.Width; wIdx++)
                {
                    srcPixel[hIdx][wIdx] = bmp.GetPixel(wIdx, hIdx);
                }
            }

            // Block noise lies on the block edges, so columns 0, 10, 20 and so on take the median (by
            // brightness) of themselves and their neighbours in the row; the other columns keep their
            // colour. Pixels are read into srcPixel before any are written.
            int Hdiv = 10;// 水平方向の分割幅 
            for (var sign = 0; sign < srcPixel.Length; sign++)
            {
                for (var i = 0; i < srcPixel[sign].Length; i++) //色の配列の長さだけ回る
                {                                               
                    Color c;      
                    
                    if(i % Hdiv == 0)
                    {
                        // Skip(i - 1).Take(3) gives columns i-1 to i+1; at i = 0, a negative Skip
                        // skips nothing, so columns 0 to 2 are used. Skipping one after sorting
                        // picks the middle of three, or the brighter of two at a row's end. A
                        // one-pixel row keeps its own colour through DefaultIfEmpty.
                        c = srcPixel[sign].Skip(i - 1).Take(3).OrderBy(p => p.GetBrightness()).Skip(1).DefaultIfEmpty(srcPixel[sign][i]).First();
                    }else { c = srcPixel[sign][i]; }
    
                    bmp.SetPixel(i, sign, c);
                }
            }
        }
        #region returnBeenAssigned
        /// <summary>
        /// Both compare tags by reference, since the operands are typed object, and report the
        /// flags only for the image last given to Brightness.
        /// </summary>
        public static bool IsMax(object name) => name == _currentImageTag && _isMax;
        public static bool IsMin(object name) => name == _currentImageTag && _isMin;
        #endregion
        public async static Task<Bitmap> Brightness(this Bitmap image, float contrast = 1)
        {
            #region diemondprocessing
            // An image without a Tag comes back as the same object, unchanged, because totals are
            // kept per Tag.
            if (image == null) return null;
            if (image.Tag == null) return image;
            var newBmp = new Bitmap(image);    // 外部参照防止

            //二重イベントキャンセル
            if (_cancellationTokenSource != null && _isProcess)
            {
                // This call does no work and returns null; the earlier call, once resumed, still
                // finishes and returns its result.
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = null;
                _isProcess = false;
                Console.WriteLine($"前回のスレッドはキャンセルされました");
                return null;
            }
            
            #endregion

            // A different tag, compared by reference, starts a fresh total and fresh flags.
            if (image.Tag != _currentImageTag) {
                _isMax = false;
                _isMin = false;
                _totalBrightnessScale = 0;
                _cancellationTokenSource?.Cancel();         // 中身がnullじゃなければ直前までの処理は無駄なのでキャンセル
                _cancellationTokenSource = null;
                Console.WriteLine($"リセットしました: {_currentImageTag}"); 
            }

            _isProcess = true;
            _currentImageTag = image.Tag;

            // The flags look one step ahead. With contrast 10 and a previous total of 40, the
            // total becomes 50 and both flags stay false, because 60 is not over 60. From 50 the
            // total becomes 60: the range check fails and 60 + 10 > 60 sets _isMax.
            _totalBrightnessScale += contrast;
            if (_totalBrightnessScale < _maxBrightness && _totalBrightnessScale >= _minBrightness)
            {
                _isMax = false;
                _isMin = false;
            }
            if (_totalBrightnessScale + contrast > _maxBrightness)
            {
                _isMax = true;
                _isMin = false;
            }
            if (_totalBrightnessScale + contrast < _minBrightness)
            {
                _isMax = false;
                _isMin = true;
            }
            
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
            // The token can only stop the task before it starts, in which case the await throws;
            // AdjustBrightness never checks it. The lambda reads the static total when the task
            // runs.
            using (Task<Bitmap> task = Task.Run(() => AdjustBrightness(newBmp, _totalBrightnessScale), _cancellationToken))
            {
                var res = await task;
                newBmp = res;

            }
            
            _cancellationTokenSource?.Dispose(); 
            _cancellationTokenSource = null; 
            // The result carries the current tag, so a later call with it continues the same
            // total.
            newBmp.Tag = _currentImageTag;
            _isProcess = false;
            return newBmp;
            
        }
        private static Bitmap AdjustBrightness(Bitmap bmp, float contrast = 5f)
        {
            if (bmp == null) return null;
            try
            {
                // The bitmap is drawn onto itself through the colour matrix, so the copy made by
                // Brightness changes in place.
                using (var g = Graphics.FromImage(bmp))
                {
                    // A value of 10 adds ca = 0.1 to each channel on the 0..1 scale (25.5 of 255)
                    // and keeps c = 1, so the image is brightened without changing its contrast.
                    float c = 1f;
                    // A negative total darkens: -20 gives ca = -0.2, about 51 of 255 off each
                    // channel.
                    float ca = contrast / 100.0f;
                    var m = new ColorMatrix(
                        new float[][] {
                            new float[] { c, 0, 0, 0, 0 },    // R
                            new float[] { 0, c, 0, 0, 0 },    // G
                            new float[] { 0, 0, c, 0, 0 },    // B
                            new float[] { 0, 0, 0, 1, 0 },    // A
                            new float[] { ca, ca, ca, 0, 1 }  // 平行移動
                    });

                    var att = new ImageAttributes();
                    att.SetColorMatrix(m);

                    g.DrawImage(bmp
                        , new Rectangle(0, 0, bmp.Width, bmp.Height)
                        , 0, 0, bmp.Width, bmp.Height
                        , GraphicsUnit.Pixel, att);
                    att?.Dispose();
                    m = null;
                    att = null;
                }
                return bmp;
            }
            catch (Exception err)
            {
                // Any failure, such as a bitmap that Graphics.FromImage cannot draw on, shows the
                // exception and returns null.
                MessageBox.Show(err.ToString());
                return null;
            }
        }

        /// <summary>
        /// 以後の色変換で色を反転させ、グレースケールで変換する
        /// </summary>
        public static void Invert(this Bitmap bmp)
        {
            // The static flag is set for this call only, so later conversions do not invert.
            _invert = true;
            // None keeps the colours, so the inversion is the only change. If another Decolor call
            // is running, this call returns through the lock check and nothing is inverted.
            Decolor(bmp, ImageFilters.None);
            _invert = false;
        }
    }
}
