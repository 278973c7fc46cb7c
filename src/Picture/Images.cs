/*
 * Loads image files into Bitmaps in several ways and also draws pixels, makes thumbnails, exports
 * bytes and saves JPEGs. Most loaders copy the whole file into memory and give the Bitmap its own
 * MemoryStream, so the file is released once loading returns. Animated images are instead reopened
 * with Image.FromFile, which keeps the file open for the life of the Bitmap. Loaders that set Tag
 * to the file path give ImageFilter.Brightness the key it tracks images by. ReadStream keeps its
 * stream in a static field until CloseStream runs, so the two must be paired and the Bitmap not
 * used after closing.
 */
using calvaVan.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;

namespace calvaVan.Picture
{
    public static class Images
    {
        // 保存時のデフォルトファイル名
        private const string _defaultSaveName = "image.jpg";
        /// <summary>
        /// Holds the stream behind the bitmap from the latest ReadStream call; each new call
        /// replaces the reference.
        /// </summary>
        private static MemoryStream? ms;

        #region バイナリデータから読み込み
        public static unsafe void DrawingImage(this Graphics grap, Bitmap bmp, Rectangle rectangle)
        {
            // Locks the bits read-only in the bitmap's own format; they are read directly below
            // and unlocked at the end.
            BitmapData bitmapdata = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);

            Console.WriteLine($"{bitmapdata.Scan0}, {bitmapdata.Stride}, {bitmapdata.Width}");

            // 3 for 24-bit and 4 for 32-bit formats. Bytes x + 2, x + 1 and x become R, G and B,
            // and alpha is fixed at 255.
            int bytesPerPixel = Image.GetPixelFormatSize(bmp.PixelFormat) / 8;
            // Only the part of the rectangle that the bitmap covers is read from the locked bits.
            var heightInPixels = Math.Min(rectangle.Height, bmp.Height);
            // The loop steps x by bytes, so the drawing position is x / bytesPerPixel.
            var widthInBytes = Math.Min(rectangle.Width, bmp.Width) * bytesPerPixel;

            // Graphics objects are not meant for use from several threads at once, so the whole
            // row loop holds this lock and rows are drawn one at a time even under Parallel.For.
            var lockObject = new object();

            Parallel.For(0, heightInPixels, (y) =>
            {
                var PtrFirstPixel = (byte*)bitmapdata.Scan0;
                var currentLine = PtrFirstPixel + (y * bitmapdata.Stride);

                lock (lockObject)
                {
                    for (int x = 0; x < widthInBytes; x += bytesPerPixel)
                    {
                        Color clr = Color.FromArgb(255, currentLine[x + 2], currentLine[x + 1], currentLine[x + 0]);
                        using (SolidBrush myBrush = new SolidBrush(clr))
                        {
                            // Each pixel is drawn as a 1×1 filled ellipse with its own brush. In a
                            // 4-byte format, byte offset 12 is pixel column 3.
                            grap.FillEllipse(myBrush, new Rectangle(x / bytesPerPixel, y, 1, 1));
                        }
                    }
                }
            });

            // Unlocks only after Parallel.For has finished every row.
            bmp.UnlockBits(bitmapdata);
        }
        #endregion

        #region ファイルから読み込み
        public static Bitmap? Read(string filePath)
        {
            // A missing path gives null rather than an exception.
            if (File.Exists(filePath) == false)
            {
                // 空きファイル
                return null;
            }

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Bitmap needs its stream kept open, so it reads a copy in memory that lives as long as it.
                return new Bitmap(new MemoryStream(new BinaryReader(fs).ReadBytes((int)fs.Length)));
            }
        }

        /// <summary>
        /// Returns null for a missing file or for one of exactly 4132 bytes.
        /// </summary>
        public static Bitmap? Read(string filePath, out bool isAnime)
        {
            isAnime = false;
            if (File.Exists(filePath) == false)
            {
                // 空きファイル
                return null;
            }

            Bitmap? bmp;

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Rejects a file of exactly this size without decoding it.
                if (fs.Length == 4132)
                {
                    // 空白画像
                    fs.Dispose();
                    return null;
                }

                // Bitmap needs its stream kept open, so it reads a copy in memory that lives as long as it.
                bmp = new Bitmap(new MemoryStream(new BinaryReader(fs).ReadBytes((int)fs.Length)));

                // An animated image is discarded and reloaded with Image.FromFile, which keeps the
                // file open while the Bitmap lives; isAnime tells the caller which kind it got.
                if (IsAnimateImage(bmp))
                {
                    // アニメーション
                    bmp.Dispose();
                    bmp = (Bitmap)Image.FromFile(filePath);
                    isAnime = true;
                }
            }

            return bmp;
        }

        /// <summary>
        /// The int parameter only selects this overload. Here any failure to read or decode is
        /// caught, logged and turned into null.
        /// </summary>
        public static Bitmap? Read(string filePath, out bool isAnime, int test)
        {
            if (File.Exists(filePath) == false)
            {
                isAnime = false;
                return null;
            }

            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // メモリにコピー
                    using (var binaryReader = new BinaryReader(fs))
                    using (var ms = new MemoryStream(binaryReader.ReadBytes((int)fs.Length)))
                    {
                        // 開かないことあるから例外キャッチする（ファイルを開いたまま異常終了した場合など）
                        // ファイルが開けるならそれを使う。ダメな場合別の方法で開く
                        // ms is closed on return, so the bitmap reads its own copy that lives as long as it.
                        Bitmap? bmp = new Bitmap(new MemoryStream(ms.ToArray()), useIcm: false);
                        // Tag briefly holds the metadata count and is overwritten with the path in
                        // both branches below.
                        bmp.Tag = bmp.PropertyItems.Length;
                        if (IsAnimateImage(bmp) == false)
                        {
                            isAnime = false;
                            // ストリーム閉じた後にアクセスするとエラー起きるからレイヤーの部分は閉じるのと同時にTagを付与する
                            bmp.Tag = filePath;
                            return bmp;
                        }

                        // Disposes the in-memory copy before the file is reopened with
                        // Image.FromFile.
                        bmp.Dispose();

                        bmp = null;
                        // アニメーション
                        bmp = (Bitmap)Image.FromFile(filePath);
                        isAnime = true;
                        // ストリーム閉じた後にアクセスするとエラー起きるからレイヤーの部分は閉じるのと同時にTagを付与する
                        bmp.Tag = filePath;

                        return bmp;
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine(filePath + " は開けません");
                isAnime = false;
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Has no existence check, so a missing path lets Image.FromFile throw. The file stays
        /// locked until the returned Bitmap is disposed.
        /// </summary>
        public static Bitmap? Read(bool test, string filePath, out bool isAnime)
        {
            // ファイルを閉じないでずっと Bitmapを利用する
            Bitmap bmp = (Bitmap)Image.FromFile(filePath);

            // ストリーム閉じた後にアクセスするとエラー起きるからレイヤーの部分は閉じるのと同時にTagを付与する
            bmp.Tag = filePath;

            isAnime = IsAnimateImage(bmp);

            return bmp;
        }

        /// <summary>
        /// isAnime is always false here; the image is never tested for animation, and Tag is left
        /// unset.
        /// </summary>
        public static Bitmap? Read(int test, string filePath, out bool isAnime)
        {
            using (var ms = new MemoryStream())
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                fileStream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);
                isAnime = false;
                // ms is closed on return, so the bitmap reads its own copy that lives as long as it.
                return new Bitmap(new MemoryStream(ms.ToArray()));
            }
        }
        #endregion

        #region サイズ調整

        public static Bitmap? Read(string filePath, string test)
        {
            // Times the load through StopWatch, which is stopped just before returning.
            calvaVan.Common.StopWatch.Start("Read");
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var binaryReader = new BinaryReader(fs))
            using (var ms = new MemoryStream(binaryReader.ReadBytes((int)fs.Length)))
            {
                // useIcm false skips colour-profile correction; this Bitmap is only used to size
                // the image and test it for animation.
                var bmpBefore = new Bitmap(ms, false);

                int size = 1000;
                int newWidth = bmpBefore.Width;
                int newHeight = bmpBefore.Height;

                // Only widths of 2000 or more are scaled, to 1000 wide with the same ratio:
                // 4000×3000 becomes 1000×750, while a width of 1999 stays as is.
                if (bmpBefore.Width >= 2000)
                {
                    var per = (double)size / bmpBefore.Width;
                    newWidth = (int)(bmpBefore.Width * per);
                    newHeight = (int)(bmpBefore.Height * per);
                }

                Bitmap? bmpResize;
                // Animated files are reloaded from disk at full size, not resized. Tag records
                // true for animated and false for resized stills.
                if (IsAnimateImage(bmpBefore))
                {
                    bmpBefore.Dispose();
                    bmpBefore = null;

                    bmpResize = (Bitmap)Image.FromFile(filePath);
                    bmpResize.Tag = true;
                }
                else
                {
                    // Drawing into a new Bitmap makes the result independent of ms, which closes
                    // when the method returns.
                    bmpResize = new Bitmap(newWidth, newHeight);
                    using (var graphics = Graphics.FromImage(bmpResize))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                        graphics.DrawImage(bmpBefore, 0, 0, newWidth, newHeight);
                    }
                    bmpResize.Tag = false;
                }

                StopWatch.Stop();

                return bmpResize;
            }
        }

        /// <summary>
        /// アニメ画像？
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static bool IsAnimateImage(Bitmap bmp)
        {
            // A null or zero-size bitmap counts as not animated; otherwise ImageAnimator decides
            // from the image's frame data.
            if (bmp == null || bmp.Width == 0 || bmp.Height == 0)
            {
                return false;
            }
            return ImageAnimator.CanAnimate(bmp);
        }
        #endregion

        public static byte[] ImageToByteArray(string imgPath)
        {
            // FromFile keeps the file open until the image is disposed below.
            Image img = Image.FromFile(imgPath);
            byte[] buffer;
            using (MemoryStream ms = new MemoryStream())
            {
                // Saving in RawFormat re-encodes the image in its own format, so the bytes need
                // not equal the file's bytes.
                img.Save(ms, img.RawFormat);
                buffer = ms.ToArray();
            }
            // Disposing the image releases the file, which FromFile keeps locked.
            img.Dispose();
            return buffer;
        }

        #region 読み込み小さいサイズ取得
        /// <summary>
        /// 小さいサイズ取得
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        public static Bitmap? GetThumbNail(this Bitmap bmp, int width = 200)
        {
            if (bmp == null || bmp.Width == 0 || bmp.Height == 0)
            {
                return null;
            }

            // Only wider images shrink: 800×600 with the default 200 gives scale 0.25 and 200×150.
            // A narrower image comes back as the same object, not a copy.
            double scale = (double)width / bmp.Width;
            if (bmp.Width > width)
            {
                var newWidth = (int)(bmp.Width * scale);
                var newHeight = (int)(bmp.Height * scale);
                Image tmp = bmp.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);
                // The new Bitmap is a separate copy; the source is not disposed, so the caller
                // still owns it.
                bmp = new Bitmap(tmp);
                tmp.Dispose();
            }
            return bmp;
        }
        #endregion

        /// <summary>
        /// 画像を保存
        /// </summary>
        /// <param name="saveName"></param>
        public static bool Save(this Bitmap? bmp, string? saveName = null)
        {
            if (bmp == null)
            {
                return false;
            }

            // Without a name, the file is written as "image.jpg" relative to the current
            // directory.
            if (saveName == null)
            {
                saveName = _defaultSaveName;
            }

            // Always encodes JPEG, whatever the name's extension; any exception is swallowed and
            // reported only as false.
            try
            {
                // 保存する
                bmp.Save(saveName, ImageFormat.Jpeg);

                return true;
            }
            catch
            {
            }

            return false;
        }

        #region デコード読み込み
        /// <summary>
        /// 各種画像を閉じていない状態で画像を渡す / ANIMEは使っていない
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static Bitmap? ReadStream(string filePath)
        {
            // Reads the whole file at once. The stream stays open in ms because the Bitmap reads
            // from it for its whole life.
            var bytes = File.ReadAllBytes(filePath);
            ms = new MemoryStream(bytes);
            return new Bitmap(ms);
        }

        /// <summary>
        /// ストリーム閉じるやつ
        /// </summary>
        public static void CloseStream()
        {
            // Closes the stream of the latest ReadStream call, after which that Bitmap must not be
            // used; with no stream open it does nothing.
            ms?.Close();
            ms?.Dispose();
            ms = null;
        }
        #endregion
    }
}
