/*
 * Image helpers built on System.Drawing: loading bitmaps from files, WebP files, base64 text and
 * the clipboard, then resizing, thumbnailing, clipping to a circle, trimming transparent bottom
 * rows, sampling colours, printing and drawing placeholder images. Several loaders copy file data
 * into a memory stream that is left open, since GDI+ reads it for the bitmap's whole life, while
 * the Image.FromFile paths keep the file itself in use. WebP goes through the native library:
 * ReadWebp decodes with GetWebpProperties, then ConvertBitmap copies the pixels and frees the
 * native buffer. The instance part keeps one memory stream alive behind ReadToMemory's bitmap
 * until ReadToMemoryClose or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using calvaVan.Common;
using calvaVan.Controls;
using Image = System.Drawing.Image;

namespace calvaVan.Pictures
{
    public class Images : IDisposable
    {
        /// <summary>
        /// Keys are lower-case extensions with the dot, as Path.GetExtension returns them. Lookups
        /// are case-sensitive, so callers lower-case first, as ResizeAndSave does.
        /// </summary>
        private static readonly Dictionary<string, ImageFormat> _imageFormats = new Dictionary<string, ImageFormat>
        {
            { ".jpg", ImageFormat.Jpeg },
            { ".jpeg", ImageFormat.Jpeg },
            { ".png", ImageFormat.Png },
            { ".gif", ImageFormat.Gif },
            { ".bmp", ImageFormat.Bmp },
            { ".tiff", ImageFormat.Tiff }
        };

        // An "unmanaged" streamsource for our read-only bitmap.
        private MemoryStream _memoryStream;

        #region webp

        /// <summary>
        /// The decoder sets width and height and returns packed BGR, three bytes per pixel, the
        /// byte order of Format24bppRgb. ConvertBitmap copies it row by row and frees it with
        /// WebPFree.
        /// </summary>
        [DllImport("lib\\libwebp_x86.dll", EntryPoint = "WebPDecodeBGR", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr WebPDecodeBGR(IntPtr data, UIntPtr data_size, out int width, out int height);

        /// <summary>
        /// Frees the buffer that WebPDecodeBGR returned; ConvertBitmap calls it after copying the
        /// pixels out.
        /// </summary>
        [DllImport("lib\\libwebp_x86.dll", EntryPoint = "WebPFree", CallingConvention = CallingConvention.Cdecl)]
        private static extern void WebPFree(IntPtr ptr);
        
        /// <summary>
        /// A relative path, so ReadWebp's File.Exists check resolves it against the current working
        /// directory.
        /// </summary>
        private const string _lib_webp = "lib\\libwebp_x86.dll";
        #endregion

        public static ImageFormat GetImageFormat(string extention)
        {
            // An unlisted or upper-case extension, such as ".JPG" or ".webp", falls back to Png.
            return _imageFormats.ContainsKey(extention) ? _imageFormats[extention] : ImageFormat.Png;
        }

        /// <summary>
        /// Repaints a bitmap onto grap as one 1x1 ellipse per pixel, using only the rectangle's
        /// width and height and drawing from the origin. Channels are read as blue, green and red
        /// at byte offsets 0, 1 and 2, so the pixel format must hold at least three bytes per pixel
        /// in that order, and the rectangle must not exceed the locked bitmap.
        /// </summary>
        public static unsafe void Draw(Graphics grap, Bitmap bmp, Rectangle rectangle)
        {
            BitmapData bitmapdata =
                bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            Console.WriteLine($"{bitmapdata.Scan0}, {bitmapdata.Stride}, {bitmapdata.Width}");
            var bytesPerPixel = Image.GetPixelFormatSize(bmp.PixelFormat) / 8;
            var heightInPixels = rectangle.Height;
            var widthInBytes = rectangle.Width * bytesPerPixel;
            var lockObj = new object();
            // Rows are spread over threads, but the lock lets only one row draw at a time on the
            // shared Graphics.
            Parallel.For(0, heightInPixels, y =>
            {
                var scan0 = (byte*) bitmapdata.Scan0.ToPointer();
                var currentLine = scan0 + y * bitmapdata.Stride;
                lock (lockObj)
                {
                    for (var x = 0; x < widthInBytes; x += bytesPerPixel)
                    {
                        var color = Color.FromArgb(255, currentLine[x + 2], currentLine[x + 1], currentLine[x]);

                        using (var brush = new SolidBrush(color))
                        {
                            // x counts bytes, so x / bytesPerPixel is the pixel column: with 3
                            // bytes per pixel, byte 9 is column 3.
                            grap.FillEllipse(brush, new Rectangle(x / bytesPerPixel, y, 1, 1));
                        }
                    }
                }
            });
            // UnlockBits runs once Parallel.For has returned, which is after every row has been
            // drawn.
            bmp.UnlockBits(bitmapdata);
        }

        /// <summary>
        ///     指定したパス上の画像を返す
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Bitmap Read(string path)
        {
            // A missing file gives null; other I/O or image format errors are not caught here.
            if (!File.Exists(path))
            {
                return null;
            }

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // GDI+ reads the stream for the bitmap's whole life, so it gets a copy in memory
                // that stays open, and the file is closed.
                var ms = new MemoryStream();
                fs.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);
                return new Bitmap(ms);
            }
        }

        /// <summary>
        ///     指定したパス上の画像(Gif)を返す
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Bitmap ReadAnime(string path)
        {
            // The extension test ignores case. Image.FromFile keeps the file in use until the
            // bitmap is disposed.
            return File.Exists(path) && path.ToLower().EndsWith(".gif") ? (Bitmap)Image.FromFile(path) : null;
        }

        /// <summary>
        ///     指定したパス上の画像を isAnime パラメーターに画像の種別を含めて返す
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isAnime"></param>
        /// <returns></returns>
        public static Bitmap Read(string path, out bool isAnime)
        {
            // isAnime stays false on every early null return.
            isAnime = false;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            Bitmap bmp;
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // A file of exactly 4132 bytes is returned as null without being decoded.
                    if (fs.Length == 4132)
                    {
                        return null;
                    }

                    // Loaded from the path, as libgdiplus gives EXIF properties only then.
                    using (var bm = new Bitmap(path))
                    {
                        if (!IsAnimateImage(bm))
                        {
                            ImageProcessor.SetOrientationByExif(bm);
                            // The copy does not depend on the file, so it stays usable after bm
                            // frees it.
                            return new Bitmap(bm);
                        }
                    }
                }

                // isAnime is set before loading, so if Image.FromFile throws, null comes back with
                // isAnime still true. The animated image is returned as loaded, and its file stays
                // in use.
                isAnime = true;
                bmp = (Bitmap)Image.FromFile(path);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }

            return bmp;
        }

        public static Bitmap ReadWebp(string path)
        {
            // Returns null for a missing file, a missing native library, or a decode that reports
            // a zero width or height.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            if (!File.Exists(_lib_webp))
            {
                Console.WriteLine($@"{_lib_webp} が見つかりません.");
                return null;
            }

            GetWebpProperties(path, out var rgbData, out var width, out var height);
            if (width == 0 || height == 0)
            {
                return null;
            }

            return ConvertBitmap(rgbData, width, height);
        }
        private static void GetWebpProperties(string path, out IntPtr rgbData, out int width, out int height)
        {
            // The file bytes are copied into an unmanaged buffer for the decoder, and that buffer
            // is freed right after decoding; the decoded pixel buffer stays native until
            // ConvertBitmap frees it.
            var data = File.ReadAllBytes(path);
            var pData = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, pData, data.Length);
            rgbData = WebPDecodeBGR(pData, (UIntPtr)data.Length, out width, out height);
            Marshal.FreeHGlobal(pData);
        }

        private static Bitmap ConvertBitmap(IntPtr rgbData, int width, int height)
        {
            Bitmap bitmap = null;
            try {
                bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                BitmapData bmpData = bitmap.LockBits(
                    new Rectangle(0, 0, width, height),
                    ImageLockMode.WriteOnly, bitmap.PixelFormat);
                // The decoded data has no row padding: a width of 5 gives 15 bytes per row, while
                // the bitmap's Stride is 16, hence the row-by-row copy.
                int size = width * height * 3;
                byte[] data = new byte[size];
                Marshal.Copy(rgbData, data, 0, size);
                // Each bitmap row starts at a multiple of Stride, which pads rows to four bytes.
                for (var y = 0; y < height; y++)
                {
                    Marshal.Copy(data, y * width * 3, bmpData.Scan0 + y * bmpData.Stride, width * 3);
                }
                WebPFree(rgbData);
                bitmap.UnlockBits(bmpData);
            }
            catch (Exception e) {
                // On an exception the error is written out and whatever bitmap was created is
                // returned, or null if the constructor failed.
                Console.WriteLine(e);
            }
            finally
            {
            }

            return bitmap;
        }

        /// <summary>
        ///     指定したパス上の画像を isAnime パラメーターに画像の種別を含めて返す
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isAnime"></param>
        /// <returns></returns>
        public static Bitmap Read2(string path, out bool isAnime)
        {
            // Loads without checks: a missing file throws, and the file stays in use while the
            // bitmap lives.
            var bmp = (Bitmap)Image.FromFile(path);
            isAnime = IsAnimateImage(bmp);
            return bmp;
        }

        public static Bitmap Read3(string path, out bool isAnime)
        {
            // Reads the whole file into memory so the file is released. isAnime is always false
            // here, whatever the image is.
            using (var fs = new FileStream(path, FileMode.Open))
            {
                using (var ms = new MemoryStream())
                {
                    fs.CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    isAnime = false;
                    // The bitmap gets a stream of its own that stays open, as GDI+ reads it later.
                    return new Bitmap(new MemoryStream(ms.ToArray()));
                }
            }
        }

        public static bool IsAnimateImage(Bitmap bmp)
        {
            // A null or zero-sized bitmap counts as not animated; otherwise ImageAnimator decides,
            // as it does for a multi-frame GIF.
            if (bmp == null || bmp.Width == 0 || bmp.Height == 0)
            {
                return false;
            }

            return ImageAnimator.CanAnimate(bmp);
        }

        public static byte[] ImageToByteArray(string imgPath)
        {
            // The image is re-encoded in its own RawFormat, so the bytes need not match the file
            // byte for byte; the using block disposes the image.
            var img = Image.FromFile(imgPath);
            byte[] byteArray;
            using (img)
            using (var ms = new MemoryStream())
            {
                img.Save(ms, img.RawFormat);
                byteArray = ms.ToArray();
            }

            return byteArray;
        }

        /// <summary>
        ///     指定したビットマップの幅が200以上の場合は200pxで
        ///     指定したビットマップの幅が200以下の場合はそのままのサイズ
        ///     指定したビットマップに縦横比を維持して返却する
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static Bitmap GetThumbNail(Bitmap bmp, int width = 200)
        {
            // Returns the same bitmap when it is no wider than width, and a new one otherwise. The
            // input is not disposed, so the caller may end up owning two bitmaps.
            if (bmp == null || bmp.Width == 0 || bmp.Height == 0)
            {
                return null;
            }

            // rate scales both sides alike: 800x600 with width 200 gives a rate of 0.25 and a
            // 200x150 thumbnail.
            var rate = width / (double)bmp.Width;
            if (bmp.Width > width)
            {
                var tbWidth = (int)(bmp.Width * rate);
                var tbHeight = (int)(bmp.Height * rate);
                var thumb = (Bitmap)bmp.GetThumbnailImage(tbWidth, tbHeight, null, IntPtr.Zero);
                // The thumbnail is copied into a new Bitmap, and the GetThumbnailImage result is
                // disposed.
                bmp = new Bitmap(thumb);
                thumb.Dispose();
            }

            return bmp;
        }

        /// <summary>
        ///     縦横比を保持するか
        /// </summary>
        /// <param name="path"></param>
        /// <param name="width"></param>
        public static void ResizeAndSave(string path, int width, SmoothingMode smoothingMode = SmoothingMode.None)
        {
            // Overwrites the file in place with the resized image. A missing file, a width of zero
            // or less, or an unlisted extension leaves the file untouched, and errors are only
            // logged.
            if (!File.Exists(path) || width <= 0)
            {
                return;
            }

            var ext = Path.GetExtension(path);
            if (!_imageFormats.ContainsKey(ext.ToLower()))
            {
                return;
            }

            try
            {
                // Read loads the image through a memory stream and closes the file, so Save can
                // overwrite the same path.
                using (var bmp = Read(path))
                using (var resized = Resize(bmp, width, smoothingMode))
                {
                    resized.Save(path, _imageFormats[ext.ToLower()]);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static Bitmap Resize(Bitmap source, int width,
            SmoothingMode smoothingMode = SmoothingMode.None)
        {
            // Height keeps the aspect ratio using integer division: 1920x1080 at width 640 gives
            // 360.
            var height = width * source.Height / source.Width;
            var rectangle = new Rectangle(0, 0, width, height);
            return Draw_Internal(source, rectangle.Width, rectangle.Height, smoothingMode);
        }

        public static Bitmap ClipInCircle(Bitmap source, int width,
            SmoothingMode smoothingMode = SmoothingMode.None)
        {
            // The square side is the smaller of width and the scaled height. A 400x300 source at
            // width 200 gives height 150, side 150 and an x offset of -25; a portrait source keeps
            // side equal to width and offset 0.
            var height = width * source.Height / source.Width;
            var side = width;
            if (source.Height < source.Width)
            {
                side = height;
            }

            var bmp = new Bitmap(side, side);
            using (var grap = Graphics.FromImage(bmp))
            {
                grap.SetSmoothingMode(smoothingMode, TextRenderingHint.SystemDefault, InterpolationMode.HighQualityBicubic);
                var path = new GraphicsPath(FillMode.Alternate);
                path.AddEllipse(new RectangleF(0, 0, side, side));
                var reg = new Region(path);
                // Everything drawn afterwards is limited to the ellipse inside the side x side
                // square.
                grap.Clip = reg;
                // A landscape image keeps its aspect ratio and is centred, so both sides are cut.
                grap.DrawImage(source, (side - width) / 2, 0, width, height);
                // The bitmap is returned from inside the using, so only the Graphics is disposed,
                // and the caller owns bmp.
                return bmp;
            }
        }

        /// <summary>
        ///     カットなしで指定サイズで作成
        /// </summary>
        /// <param name="source"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="smoothingMode"></param>
        /// <returns></returns>
        private static Bitmap Draw_Internal(Bitmap source, int width, int height, SmoothingMode smoothingMode)
        {
            // Scales the whole source into a width x height bitmap, which stretches it if the
            // ratios differ.
            var bmp = new Bitmap(width, height);
            using (var grap = Graphics.FromImage(bmp))
            {
                grap.SetSmoothingMode(smoothingMode, TextRenderingHint.SystemDefault, InterpolationMode.HighQualityBicubic);
                // The source rectangle starts half a pixel up and to the left, which shifts the
                // sampling by that amount.
                var rectA = new RectangleF(-0.5f, -0.5f, source.Width, source.Height);
                var rectB = new RectangleF(0, 0, width, height);
                grap.DrawImage(source, rectB, rectA, GraphicsUnit.Pixel);
                return bmp;
            }
        }

        /// <summary>
        /// Always encodes as PNG, whatever the source format; a null image or a failed save gives
        /// an empty string.
        /// </summary>
        public static string ToBase64(Image image)
        {
            try
            {
                if (image != null)
                {
                    using (var ms = new MemoryStream())
                    {
                        image.Save(ms, ImageFormat.Png);
                        var bytes = ms.ToArray();
                        return System.Convert.ToBase64String(bytes);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($@"ToBase64 => {e}");
            }

            return string.Empty;
        }

        /// <summary>
        /// Empty text, invalid base64 or image data that cannot be decoded gives null, with the
        /// error logged.
        /// </summary>
        public static Bitmap FromBase64(string base64)
        {
            if (!string.IsNullOrEmpty(base64))
            {
                try
                {
                    var bytes = System.Convert.FromBase64String(base64);
                    // Image.FromStream throws on bad data, which Mono's new Bitmap(stream) does not. The
                    // stream stays open, as GDI+ reads it for the bitmap's whole life.
                    return (Bitmap)Image.FromStream(new MemoryStream(bytes));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            return null;
        }

        /// <summary>
        /// Fits the bitmap inside dstSize, keeping its ratio, by dividing by the larger of the two
        /// side ratios and then applying defaultScale: 1600x900 into 800x600 gives ratios 2 and
        /// 1.5, so 800x450.
        /// </summary>
        public static Size GetScalingSize(Bitmap bmp, Size dstSize, float defaultScale = 1.0f)
        {
            if (bmp == null)
            {
                return new Size(0, 0);
            }

            var w = (double)bmp.Width / dstSize.Width;
            var h = (double)bmp.Height / dstSize.Height;
            var ratio = w > h ? w : h;
            var tw = (int)(bmp.Width / ratio * defaultScale);
            var th = (int)(bmp.Height / ratio * defaultScale);

            return new Size(tw, th);
        }

        /// <summary>
        /// A scaled size that is not landscape and is narrower than dstSize is widened to
        /// dstSize.Width, with height scaled along, so the height can exceed dstSize: 300x600 into
        /// 400x400 scales to 200x400 and then becomes 400x800.
        /// </summary>
        public static Size GetSizeFixedWidth(Bitmap bmp, Size dstSize, float defaultScale = 1.0f)
        {
            var size = GetScalingSize(bmp, dstSize, defaultScale);
            // A zero width (a null bitmap, or one too narrow to scale) is returned unchanged.
            if (size.Width > size.Height || size.Width == 0)
            {
                return size;
            }

            if (size.Width < dstSize.Width)
            {
                var width = dstSize.Width;
                var height = size.Height * width / size.Width;
                return new Size(width, height);
            }

            return size;
        }

        /// <summary>
        /// Shows the print dialog and, on OK, prints the image stretched to the page margins on a
        /// single page.
        /// </summary>
        public static void Print(Image image)
        {
            var doc = new PrintDocument();
            doc.PrintPage += (s, e) =>
            {
                e.Graphics.DrawImage(image, e.MarginBounds);
                e.HasMorePages = false;
            };

            var ppd = new PrintDialog
            {
                Document = doc,
                UseEXDialog = true
            };

            if (ppd.ShowDialog() == DialogResult.OK)
            {
                doc.Print();
            }
        }

        /// <summary>
        ///     描画用の文字の中央表示位置を設定する
        /// </summary>
        /// <param name="horizontalAlign">水平方向の配置</param>
        /// <param name="verticalAlign">垂直方向の配置</param>
        /// <returns></returns>
        public static StringFormat GetStringFormat(StringAlignment horizontalAlign = StringAlignment.Center,
            StringAlignment verticalAlign = StringAlignment.Center)
        {
            // StringFormat is disposable and the caller owns it; GetInitializeImage disposes it
            // with using.
            return new StringFormat
            {
                Alignment = horizontalAlign,
                LineAlignment = verticalAlign
            };
        }

        public static List<Color> GetThinningColorList(Bitmap image, int columnCount)
        {
            var rowList = new List<Color>();

            // Samples every h-th pixel in both directions, where h is one hundredth of width plus
            // height (640x480 gives h = 11), and keeps each distinct sampled colour once.
            var h = Math.Max((image.Width + image.Height) / 100, 1);
            for (var y = 0; y < image.Height; y += h)
            for (var x = 0; x < image.Width; x += h)
            {
                var clr = image.GetPixel(x, y);
                if (rowList.Contains(clr))
                {
                }
                else
                {
                    rowList.Add(clr);
                }
            }

            // Colours are grouped by a quantized key with threshold 256 / columnCount * 4, so 8
            // columns gives 128, two buckets per channel. The first colour of each group is kept,
            // ordered by key descending. A columnCount of zero throws DivideByZeroException.
            return rowList.GroupBy(c => TestSimilarColor(c, 256 / columnCount * 4))
                .OrderByDescending(g => g.Key)
                .Select(c => c.First())
                .ToList();
        }

        private static int TestSimilarColor(Color color, int threshold = 50)
        {
            // GetThinningColorList passes a threshold of zero for more than 256 columns (256 / 257
            // is 0); such values are raised to 1.
            if (threshold <= 0)
            {
                threshold = 1;
            }

            var r = color.R / threshold;
            var g = color.G / threshold;
            var b = color.B / threshold;
            // With a threshold of at least 1, each quotient is at most 255 and fits in 8 bits, so
            // keys sort by red bucket, then green, then blue.
            return (r << 16) | (g << 8) | b;
        }

        /// <summary>
        ///     画像の下部をトリミングする
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static Bitmap Trim(Bitmap bmp)
        {
            // trimHeight ends as one past the lowest row that holds any pixel with nonzero alpha:
            // if row 79 is the lowest such row, the result is 80 rows high.
            var trimHeight = 0;

            for (var y = 0; y < bmp.Height; y++)
            for (var x = 0; x < bmp.Width; x++)
            {
                var px = bmp.GetPixel(x, y);

                if (px.A == 0)
                {
                    continue;
                }

                trimHeight = y + 1;
            }

            if (trimHeight > 0)
            {
                // The full image is drawn into the shorter bitmap, which cuts off the transparent
                // rows below it; a fully transparent image gives null.
                var trimBmp = new Bitmap(bmp.Width, trimHeight);
                using (var g = Graphics.FromImage(trimBmp))
                {
                    g.SetSmoothingMode(SmoothingMode.HighQuality, TextRenderingHint.AntiAlias, InterpolationMode.HighQualityBicubic);
                    g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
                    return trimBmp;
                }
            }

            return null;
        }

        /// <summary>
        ///     テキストから代替画像(白背景)を作成する
        /// </summary>
        /// <param name="text"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Bitmap GetInitializeImage(string text, Size size)
        {
            // Each space becomes a line break, so every word gets its own line, each centred in
            // the image. A null text throws here.
            text = text.Replace(" ", "\n");
            var initBmp = new Bitmap(size.Width, size.Height);
            using (var format = GetStringFormat())
            {
                using (var grap = Graphics.FromImage(initBmp))
                {
                    // Gray text in a fixed 14pt bold font is drawn on AliceBlue, centred both ways
                    // by GetStringFormat's defaults.
                    grap.Clear(Color.AliceBlue);
                    grap.SetSmoothingMode(SmoothingMode.HighQuality, TextRenderingHint.AntiAlias, InterpolationMode.HighQualityBicubic);
                    var ft = new Font("メイリオ", 14.0f, FontStyle.Bold);

                    var sizef = grap.MeasureString(text, ft, initBmp.Width, format);
                    grap.DrawString(text, ft, Brushes.Gray, new RectangleF(0, 0, initBmp.Width, initBmp.Height), format);
                }
            }

            return initBmp;
        }

        /// <summary>
        ///     クリップボードから画像を取得
        /// </summary>
        /// <returns></returns>
        public static Bitmap GetClipBoardImage()
        {
            // Null when the clipboard holds no image. Clipboard access needs an STA thread.
            return Clipboard.ContainsImage() ? (Bitmap)Clipboard.GetImage() : null;
        }

        /// <summary>
        ///     メモリストリームで画像を返す
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        /// <exception cref="FileNotFoundException"></exception>
        public Bitmap ReadToMemory(string path)
        {
            // Unlike the static Read, a missing file throws instead of returning null.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($@"{path} が見つかりません.");
            }

            var bytes = File.ReadAllBytes(path);
            // The stream is kept in the field so it stays open for as long as the bitmap reads
            // from it.
            _memoryStream = new MemoryStream(bytes);
            return new Bitmap(_memoryStream);
        }

        public void ReadToMemoryClose()
        {
            // Closes the stream from the latest ReadToMemory, so call it only once that bitmap is
            // no longer used. A second call finds null and does nothing.
            _memoryStream?.Close();
            _memoryStream?.Dispose();
            _memoryStream = null;
        }

        /// <summary>
        ///     Bitmapインスタンスの開放を試行する
        /// </summary>
        /// <param name="bmp"></param>
        public static void Dispose(Image bmp)
        {
            bmp?.Dispose();
        }

        /// <summary>
        ///     Bitmapインスタンスの開放とnullセットを試行する
        /// </summary>
        /// <param name="bmp"></param>
        public static void Disposing(ref Bitmap bmp)
        {
            // The ref parameter lets the caller's own variable be set to null after disposal.
            bmp?.Dispose();
            bmp = null;
        }

        public void Dispose()
        {
            ReadToMemoryClose();
            // Dispose has already released the stream, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        ~Images()
        {
            // The finalizer goes through the same Dispose and closes any stream still open.
            Dispose();
        }
    }
}
