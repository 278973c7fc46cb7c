/*
 * Tests the Pictures image helpers and the older Picture namespace (aliased Old) against files the
 * class makes in a temp folder: banded bitmaps saved as PNG or JPEG, a two-frame GIF and a WebP
 * produced by running ffmpeg, and JPEGs with a hand-built Exif block. The static constructor
 * clears that folder once per run, so cached files such as the GIF are made again. Colour checks
 * use the loose IsRed and IsBlue tests because JPEG coding and scaling shift pixel values. Viewer
 * and animation tests run inside a shown form and use Pump to run the message loop so that timers
 * fire. The print test answers the dialog from a timer and then polls lpstat for the new completed
 * job.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using calvaVan.Pictures;
using Xunit;
using Old = calvaVan.Picture;

namespace calvaVan.Tests
{
    /// <summary>Pictures (and the older Picture) on libgdiplus: jobs J43-J48.</summary>
    public class ImageTests
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "calvaVan-images");
        /// <summary>
        /// Built from explicit ARGB values, so that ToArgb comparisons with pixels read back are
        /// exact.
        /// </summary>
        static readonly Color Red = Color.FromArgb(255, 255, 0, 0), Blue = Color.FromArgb(255, 0, 0, 255);

        /// <summary>
        /// Runs once before the first test; the recursive delete removes files left by earlier
        /// runs, so Gif cannot reuse a stale file.
        /// </summary>
        static ImageTests()
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
        }

        // Images made here: columns split into equal colour bands, left to right.
        static Bitmap Bands(int w, int h, params Color[] colors)
        {
            // 24bpp has no alpha channel, so every band pixel is opaque. The band index is x *
            // colours / width: with width 40 and two colours, x 0-19 gives index 0 and x 20-39
            // gives index 1.
            var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            for (var y = 0; y < h; y++)
            for (var x = 0; x < w; x++) bmp.SetPixel(x, y, colors[x * colors.Length / w]);
            return bmp;
        }

        static string Save(Bitmap bmp, string name, ImageFormat format = null)
        {
            var path = Path.Combine(Dir, name);
            // The bitmap is disposed once it is saved, so callers keep only the path and must not
            // use the bitmap afterwards.
            using (bmp) bmp.Save(path, format ?? ImageFormat.Png);
            return path;
        }

        static string Ffmpeg(string name, string args)
        {
            var path = Path.Combine(Dir, name);
            // With UseShellExecute false, ffmpeg is looked up on PATH. "-y" overwrites an existing
            // output, "-v error" keeps the log quiet, and the path comes last as the output file.
            using (var p = Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -y {args} {path}") { UseShellExecute = false }))
                p.WaitForExit();
            return path;
        }

        // Two frames of 20x10, red then blue, 20/100 s each.
        static string Gif() => File.Exists(Path.Combine(Dir, "anime.gif")) ? Path.Combine(Dir, "anime.gif") : Ffmpeg("anime.gif",
            "-f lavfi -i color=red:s=20x10:d=0.2:r=5 -f lavfi -i color=blue:s=20x10:d=0.2:r=5 " +
            "-filter_complex [0][1]concat=n=2:v=1,split[a][b];[a]palettegen[p];[b][p]paletteuse");

        // A 16x8 JPEG, left half red, with an APP1 Exif block holding only the orientation tag,
        // in Intel byte order or (mm) in Motorola byte order.
        static string Jpeg(int orientation, bool mm = false)
        {
            // The file name includes the orientation and the byte-order flag, so each variant is
            // written to its own file.
            var path = Save(Bands(16, 8, Red, Blue), $"exif{orientation}{mm}.jpg", ImageFormat.Jpeg);
            // Only the orientation byte differs between calls; the rest of each array is fixed.
            var exif = mm ? new byte[] { 0xFF, 0xE1, 0, 34, 0x45, 0x78, 0x69, 0x66, 0, 0, 0x4D, 0x4D, 0, 42, 0, 0, 0, 8,
                0, 1, 1, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0 }
                : new byte[] { 0xFF, 0xE1, 0, 34, 0x45, 0x78, 0x69, 0x66, 0, 0, 0x49, 0x49, 42, 0, 8, 0, 0, 0,
                1, 0, 0x12, 1, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0 };
            var bytes = File.ReadAllBytes(path);
            // The block is placed right after the first two bytes of the file, the JPEG
            // start-of-image marker, so it becomes the first segment, ahead of those the encoder
            // wrote.
            File.WriteAllBytes(path, bytes.Take(2).Concat(exif).Concat(bytes.Skip(2)).ToArray());
            return path;
        }

        /// <summary>
        /// The thresholds are loose so that colours softened by JPEG coding or resampling still
        /// count.
        /// </summary>
        static bool IsRed(Color c) => c.R > 180 && c.G < 80 && c.B < 80;
        static bool IsBlue(Color c) => c.B > 180 && c.R < 80 && c.G < 80;
        /// <summary>
        /// Assumes the image, for example PictureBox.Image, really is a Bitmap.
        /// </summary>
        static Color Px(Image img, int x, int y) => ((Bitmap)img).GetPixel(x, y);

        // A shown form with a 200x100 PictureBox; the body runs on this thread.
        static void Shown(Action<PictureBox> body)
        {
            using (var form = new Form { ClientSize = new Size(200, 100) })
            {
                var pbx = new PictureBox { Size = new Size(200, 100), BackColor = Color.White };
                form.Controls.Add(pbx);
                form.Show();
                // Lets the form finish showing before the body draws; disposing the form at the
                // end also disposes the PictureBox.
                Application.DoEvents();
                body(pbx);
            }
        }

        // Runs the message loop (and so the timers) until done, for at most three seconds.
        static bool Pump(Func<bool> done)
        {
            // Polls every 10 ms. The final call to done lets the caller assert whether the
            // condition was met before the three-second limit.
            for (var sw = Stopwatch.StartNew(); !done() && sw.ElapsedMilliseconds < 3000; Thread.Sleep(10)) Application.DoEvents();
            return done();
        }

        [Fact]
        public void J43_Read_EachForm_Base64_Bytes_Format_Clipboard()
        {
            var png = Save(Bands(4, 2, Red, Blue), "read.png");
            var gif = Gif();
            // Column 3 of a 4-wide, two-band image maps to 3 * 2 / 4 = 1, which is the blue band.
            Assert.True(IsBlue(Images.Read(png).GetPixel(3, 1)));
            Assert.Null(Images.Read(Path.Combine(Dir, "none.png")));
            using (var bmp = Images.Read(png, out var anime)) Assert.False(anime || bmp == null);
            // Orientation 6 turns the 16x8 image into 8x16, and the red left half ends up on top.
            using (var bmp = Images.Read(Jpeg(6, true), out _)) Assert.True(bmp.Size == new Size(8, 16) && IsRed(bmp.GetPixel(4, 2)));
            using (var bmp = Images.Read(gif, out var anime)) Assert.True(anime && bmp.GetFrameCount(FrameDimension.Time) == 2);
            File.WriteAllText(Path.Combine(Dir, "bad.png"), "not an image");
            // A file that is not an image gives null rather than an exception.
            Assert.Null(Images.Read(Path.Combine(Dir, "bad.png"), out _));
            using (var bmp = Images.Read2(gif, out var anime)) Assert.True(anime);
            using (var bmp = Images.Read3(png, out var anime)) Assert.True(!anime && IsRed(bmp.GetPixel(0, 0)));
            using (var bmp = Images.ReadAnime(gif)) Assert.NotNull(bmp);
            Assert.Null(Images.ReadAnime(png));

            var b64 = Images.ToBase64(Images.Read(png));
            Assert.True(IsBlue(Images.FromBase64(b64).GetPixel(2, 0)));
            Assert.Null(Images.FromBase64("!!"));
            // The text is valid base64, but its bytes are not an image, so the result is still
            // null.
            Assert.Null(Images.FromBase64(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
            // These four bytes are the start of the PNG signature, so the bytes come straight from
            // the file.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Images.ImageToByteArray(png).Take(4));
            Assert.Equal(ImageFormat.Jpeg, Images.GetImageFormat(".jpeg"));
            // An unknown extension such as ".webp" falls back to PNG.
            Assert.Equal(ImageFormat.Png, Images.GetImageFormat(".webp"));

            // Mono's X11 clipboard hands back no image (README), so only the text case runs here.
            Clipboard.SetText("text");
            Assert.Null(Images.GetClipBoardImage());

            // The older Picture.Images: its Read forms and Save.
            Assert.True(IsRed(Old.Images.Read(png).GetPixel(0, 0)));
            using (var bmp = Old.Images.Read(gif, out bool anime)) Assert.True(anime);
            // This form of Read puts the file path in Tag.
            using (var bmp = Old.Images.Read(png, out bool anime, 0)) Assert.Equal(png, bmp.Tag);
            using (var bmp = Old.Images.Read(true, gif, out var anime)) Assert.True(anime);
            using (var bmp = Old.Images.Read(0, png, out var anime)) Assert.Equal(4, bmp.Width);
            // A 2000x10 image is read back at half its size.
            using (var bmp = Old.Images.Read(Save(Bands(2000, 10, Red), "wide.png"), "test")) Assert.Equal(new Size(1000, 5), bmp.Size);
            var jpg = Path.Combine(Dir, "saved.jpg");
            // Save picks the format from the ".jpg" extension; reading the file back and checking
            // RawFormat confirms it.
            Assert.True(Old.Images.Save(Images.Read(png), jpg));
            Assert.Equal(ImageFormat.Jpeg, Image.FromFile(jpg).RawFormat);
        }

        // The completed jobs of the CUPS queue that .ci/run makes the default printer.
        static string[] CompletedJobs()
        {
            // Lists the completed jobs of the calvaVan queue, one line each; the first word of a
            // line is "calvaVan-" followed by the job number.
            using (var p = Process.Start(new ProcessStartInfo("lpstat", "-W completed -o calvaVan") { UseShellExecute = false, RedirectStandardOutput = true }))
                return p.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void J43_Print_SendsAPostScriptPageToTheQueue()
        {
            // Jobs completed before this test are taken away later, so only the new job is left.
            var before = CompletedJobs();
            using (var bmp = Bands(20, 10, Red, Blue))
            using (var timer = new System.Windows.Forms.Timer { Interval = 300 })
            {
                // the print dialog is the last open form: its accept button answers OK
                timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().LastOrDefault()?.AcceptButton?.PerformClick();
                timer.Start();
                Images.Print(bmp);
            }
            string[] jobs = null;
            // The jobs variable is assigned inside the lambda, so after Pump it holds the new jobs
            // seen on the last poll.
            Pump(() => (jobs = CompletedJobs().Except(before).ToArray()).Length > 0);
            var id = int.Parse(Assert.Single(jobs).Split(' ')[0].Substring("calvaVan-".Length));
            // CUPS keeps a job's first document as d, the five-digit job number and "-001"; for
            // example, job 42 reads d00042-001.
            var page = File.ReadAllText($"/var/spool/cups/d{id:D5}-001");
            Assert.StartsWith("%!PS-Adobe-3.0", page);
            Assert.Contains("%%Pages: 1", page);
        }

        [Fact]
        public void J43_ReadWebp_DecodesLibwebpInColourOrderAndStride()
        {
            // 3 pixels a row gives 9 bytes, while the bitmap's rows are 12 bytes apart.
            var png = Save(Bands(3, 2, Red, Color.Lime, Blue), "webp.png");
            // Lossless coding from BGRA keeps the colours exact, so the test compares ToArgb
            // values rather than using the colour thresholds.
            var bmp = Images.ReadWebp(Ffmpeg("image.webp", $"-i {png} -c:v libwebp -lossless 1 -pix_fmt bgra"));
            for (var y = 0; y < 2; y++)
                Assert.Equal(new[] { Red, Color.Lime, Blue }.Select(c => c.ToArgb()), new[] { 0, 1, 2 }.Select(x => bmp.GetPixel(x, y).ToArgb()));
            Assert.Null(Images.ReadWebp(Path.Combine(Dir, "none.webp")));
        }

        [Fact]
        public void J44_Thumbnail_Resize_Save_Clip_Trim_Colours_Draw()
        {
            // The width is capped at 200 and the height scaled to match: 100 * 200 / 300 = 66.7,
            // kept as 66.
            Assert.Equal(new Size(200, 66), Images.GetThumbNail(Bands(300, 100, Red)).Size);
            var small = Bands(100, 50, Red);
            // An image already within the thumbnail size comes back as the same instance.
            Assert.Same(small, Images.GetThumbNail(small));
            using (var r = Images.Resize(Bands(40, 20, Red, Blue), 20))
                Assert.True(r.Size == new Size(20, 10) && IsRed(r.GetPixel(2, 5)) && IsBlue(r.GetPixel(17, 5)));
            var png = Save(Bands(40, 20, Red), "resize.png");
            // The file is overwritten in place at width 10, so the 40x20 image becomes 10x5.
            Images.ResizeAndSave(png, 10);
            using (var bmp = Images.Read(png)) Assert.Equal(new Size(10, 5), bmp.Size);

            // A landscape image keeps its proportions in the circle: the middle band shows.
            using (var c = Images.ClipInCircle(Bands(60, 20, Red, Color.Lime, Blue), 60))
            {
                // The circle's side is the shorter edge, 20, so the corner outside the circle is
                // transparent and the centre shows the lime middle third.
                Assert.Equal(new Size(20, 20), c.Size);
                Assert.Equal(0, c.GetPixel(0, 0).A);
                Assert.True(c.GetPixel(3, 10).G > 200 && c.GetPixel(3, 10).R < 80);
            }

            // Rows 0-3 hold opaque pixels (row 3 not in column 0); rows 4-5 are transparent.
            var t = new Bitmap(4, 6);
            for (var y = 0; y < 4; y++)
            for (var x = y == 3 ? 1 : 0; x < 4; x++) t.SetPixel(x, y, Red);
            // Trimming drops the two transparent rows and keeps all four columns, because rows 0-2
            // reach column 0.
            Assert.Equal(new Size(4, 4), Images.Trim(t).Size);
            // A fully transparent bitmap trims to nothing and gives null.
            Assert.Null(Images.Trim(new Bitmap(3, 3)));

            // A two-colour image yields exactly two colours in the list.
            Assert.Equal(2, Images.GetThinningColorList(Bands(10, 10, Red, Blue), 8).Count);

            // Draw copies a bitmap pixel by pixel onto a Graphics, in both versions.
            foreach (var old in new[] { false, true })
            using (var dst = new Bitmap(8, 4))
            using (var g = Graphics.FromImage(dst))
            {
                // Four one-pixel bands: columns 0-1 are red and columns 2-3 are blue; column 4 of
                // the target is never drawn, so it stays transparent.
                var src = Bands(4, 2, Red, Red, Blue, Blue);
                if (old) Old.Images.DrawingImage(g, src, new Rectangle(0, 0, 4, 2));
                else Images.Draw(g, src, new Rectangle(0, 0, 4, 2));
                Assert.True(IsRed(dst.GetPixel(1, 1)) && IsBlue(dst.GetPixel(2, 0)) && dst.GetPixel(4, 0).A == 0);
            }
            // Picture: a rectangle larger than the bitmap draws the bitmap's pixels only.
            using (var dst = new Bitmap(8, 4))
            using (var g = Graphics.FromImage(dst))
            {
                Old.Images.DrawingImage(g, Bands(4, 2, Red), new Rectangle(0, 0, 8, 4));
                // Only the 4x2 source pixels are drawn, so (4,0) and (0,2) stay transparent.
                Assert.True(IsRed(dst.GetPixel(3, 1)) && dst.GetPixel(4, 0).A == 0 && dst.GetPixel(0, 2).A == 0);
            }
        }

        [Fact]
        public void J44_ScalingSizes()
        {
            // 80x60 fits 40x40 at scale 0.5, which gives 40x30.
            Assert.Equal(new Size(40, 30), Images.GetScalingSize(new Bitmap(80, 60), new Size(40, 40)));
            // 8x6 fits 40x40 as 40x30, and the extra factor 1.5 then gives 60x45.
            Assert.Equal(new Size(60, 45), Images.GetScalingSize(new Bitmap(8, 6), new Size(40, 40), 1.5f));
            Assert.Equal(new Size(0, 0), Images.GetScalingSize(null, new Size(40, 40)));
            Assert.Equal(new Size(40, 30), Images.GetSizeFixedWidth(new Bitmap(80, 60), new Size(40, 40)));
            // The width is fixed at 40 and the height follows without a cap: 30x60 becomes 40x80.
            Assert.Equal(new Size(40, 80), Images.GetSizeFixedWidth(new Bitmap(30, 60), new Size(40, 40)));
            Assert.Equal(new Size(0, 0), Images.GetSizeFixedWidth(null, new Size(40, 40)));
        }

        [Fact]
        public void J45_Filters_PixelResults_BothVersions()
        {
            // (200, 100, 50) has the gray value 124.
            var cases = new Dictionary<ImageFilters, Color>
            {
                { ImageFilters.None, Color.FromArgb(200, 100, 50) }, { ImageFilters.Gray, Color.FromArgb(124, 124, 124) },
                { ImageFilters.Binary, Color.FromArgb(0, 0, 0) }, { ImageFilters.Sepia, Color.FromArgb(124, 114, 91) },
                { ImageFilters.Night, Color.FromArgb(200, 92, 37) }
            };
            // Each filter is a flag of its own: gray and binary together are not sepia.
            Assert.False(ImageFilters.Sepia.HasFlag(ImageFilters.Gray) || (ImageFilters.Gray | ImageFilters.Binary) == ImageFilters.Sepia);
            foreach (var c in cases)
            {
                var a = Bands(2, 1, Color.FromArgb(200, 100, 50));
                var b = Bands(2, 1, Color.FromArgb(200, 100, 50));
                a.Decolor(c.Key);
                // The new filter is mapped to the old Mode by name, so both enums need the same
                // member names.
                Old.ImageFilter.Decolor(b, (Old.ImageFilter.Mode)Enum.Parse(typeof(Old.ImageFilter.Mode), c.Key.ToString()));
                Assert.Equal(c.Value.ToArgb(), a.GetPixel(1, 0).ToArgb());
                Assert.Equal(c.Value.ToArgb(), b.GetPixel(1, 0).ToArgb());
            }
            var w = Bands(2, 1, Color.FromArgb(200, 100, 50));
            // With 100 passed as the second argument, the same pixel turns white instead of black.
            w.Decolor(ImageFilters.Binary, 100);
            Assert.Equal(Color.White.ToArgb(), w.GetPixel(0, 0).ToArgb());

            // An indexed GIF changes its palette.
            using (var gif = Images.Read(Gif(), out _))
            {
                gif.Decolor(ImageFilters.Gray);
                var p = gif.GetPixel(0, 0);
                // A GIF holds palette indices, so graying has to act on the palette; the pixel
                // read back is an even gray.
                Assert.True(p.R == p.G && p.G == p.B && p.R > 60 && p.R < 90);
            }

            // Invert inverts the colours for that call only.
            foreach (var old in new[] { false, true })
            {
                var o = Bands(2, 1, Color.FromArgb(200, 100, 50));
                if (old) Old.ImageFilter.Invert(o); else o.Invert();
                if (old) Old.ImageFilter.Decolor(o, Old.ImageFilter.Mode.None); else o.Decolor(ImageFilters.None);
                // Each channel becomes 255 minus its value: 255 - 200 = 55, 255 - 100 = 155 and
                // 255 - 50 = 205.
                Assert.Equal(Color.FromArgb(55, 155, 205).ToArgb(), o.GetPixel(0, 0).ToArgb());
            }

            // Median: the block edge (column 10) takes the median of its row neighbours, the rest stay.
            foreach (var old in new[] { false, true })
            {
                var n = Bands(12, 1, Red);
                // A single white pixel among red ones should not survive the median.
                n.SetPixel(10, 0, Color.White);
                if (old) Old.ImageFilter.Median(n); else n.Median();
                Assert.True(new[] { 0, 1, 10, 11 }.All(x => IsRed(n.GetPixel(x, 0))));
            }
        }

        [Fact]
        public async Task J45_Brightness_Accumulates_PerTag()
        {
            var src = Bands(2, 1, Color.FromArgb(200, 200, 200));
            // A bitmap with no Tag comes back as the same instance, unchanged.
            Assert.Same(src, await src.Brightness(10));
            src.Tag = "a";
            var a = await src.Brightness(10);
            // With a Tag, the result is a new bitmap that keeps the Tag, and the source pixel
            // stays at 200.
            Assert.True(a.GetPixel(0, 0).R > 210 && src.GetPixel(0, 0).R == 200 && (string)a.Tag == "a");
            Assert.False(ImageProcessor.IsMax("a"));
            await src.Brightness(45);
            // Steps of 10 and 45 under the same tag "a" add up until IsMax reports the limit.
            Assert.True(ImageProcessor.IsMax("a"));
            var old = Bands(2, 1, Color.FromArgb(200, 200, 200));
            old.Tag = "b";
            // Each call uses its own tag, so the steps for "a" do not carry over.
            Assert.True((await Old.ImageFilter.Brightness(old, -20)).GetPixel(0, 0).R < 190);
            // A positive step brightens a dark pixel too.
            var dark = Bands(2, 1, Color.FromArgb(50, 50, 50));
            dark.Tag = "c";
            Assert.True((await Old.ImageFilter.Brightness(dark, 10)).GetPixel(0, 0).R > 60);
            dark.Tag = "d";
            Assert.True((await dark.Brightness(10)).GetPixel(0, 0).R > 60);
        }

        [Fact]
        public void J45_ExifOrientation()
        {
            // Orientation 1 needs no change, so the call returns false.
            using (var b = (Bitmap)Image.FromFile(Jpeg(1))) Assert.False(b.SetOrientationByExif());
            using (var b = (Bitmap)Image.FromFile(Jpeg(3)))
                Assert.True(b.SetOrientationByExif() && IsBlue(b.GetPixel(2, 4)) && IsRed(b.GetPixel(13, 4)));
            foreach (var mm in new[] { false, true })
            {
                using (var b = (Bitmap)Image.FromFile(Jpeg(6, mm)))
                    Assert.True(b.SetOrientationByExif() && b.Size == new Size(8, 16) && IsRed(b.GetPixel(4, 2)), $"mm {mm}");
                using (var b = (Bitmap)Image.FromFile(Jpeg(6, mm)))
                    Assert.True(Old.ImageFilter.SetOrientationFromExif(b, true) && b.Size == new Size(8, 16), $"old mm {mm}");
            }
            using (var b = (Bitmap)Image.FromFile(Jpeg(8)))
                Assert.True(b.SetOrientationByExif() && IsRed(b.GetPixel(4, 13)));
            using (var b = (Bitmap)Image.FromFile(Jpeg(3)))
            {
                var label = new ToolStripStatusLabel();
                // With false, the old method leaves the image as it is, returns false and puts a
                // message in the label; the next call with true then turns the same bitmap.
                Assert.False(Old.ImageFilter.SetOrientationFromExif(b, false, label));
                Assert.NotEmpty(label.Text);
                Assert.True(Old.ImageFilter.SetOrientationFromExif(b, true) && IsBlue(b.GetPixel(2, 4)) && IsRed(b.GetPixel(13, 4)));
            }
        }

        [Fact]
        public void J46_Draw_Viewer_BothVersions() => Shown(pbx =>
        {
            // 100x50 fills the 200x100 box at scale 2: red on the left, blue on the right.
            using (var d = new Draw(ref pbx, Bands(100, 50, Red, Blue)))
            {
                d.DrawImage();
                Assert.True(IsRed(Px(pbx.Image, 50, 50)) && IsBlue(Px(pbx.Image, 150, 50)));
                // Flipped: blue on the left.
                d.DrawImage(null, ImageFilters.Gray, true);
                // Gray of pure blue is 0.114 * 255 = 29 and gray of pure red is 0.299 * 255 = 76,
                // so blue on the left shows the flip.
                Assert.Equal(Color.FromArgb(29, 29, 29).ToArgb(), Px(pbx.Image, 50, 50).ToArgb());
                Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), Px(pbx.Image, 150, 50).ToArgb());
                d.Move(20, 0, new PointF(0, 0));
                // After the move, the left 20 screen pixels are empty and white; the gray red band
                // starts further right.
                Assert.True(Px(pbx.Image, 10, 50).ToArgb() == Color.White.ToArgb() && Px(pbx.Image, 40, 50).R == 76);
                Assert.Equal(300f, d.Scale(1, new PointF(0, 0)), 3);
                d.ScaleAt(0.5f, new PointF(0, 0));
                // SetBmp replaces the image, so the next draw shows the lime bitmap.
                d.SetBmp(Bands(100, 50, Color.Lime));
                d.DrawImage();
                Assert.True(Px(pbx.Image, 50, 50).G > 200 && Px(pbx.Image, 50, 50).R < 80);
            }
            var p1 = Save(Bands(10, 10, Red), "left.png");
            var p2 = Save(Bands(10, 20, Blue), "right.png");
            using (var d = new Draw(ref pbx, Bands(100, 50, Red)))
            {
                // 20x20 combined at scale 2: path2 on the left, path1 on the right, white below it.
                d.ImageCombine(p1, p2);
                // At scale 2, path1's 10 rows cover 20 screen rows, so (30,30) lies below it on
                // the white fill.
                Assert.True(IsBlue(Px(pbx.Image, 5, 5)) && IsRed(Px(pbx.Image, 30, 5)) && Px(pbx.Image, 30, 30).ToArgb() == Color.White.ToArgb());
            }

            // Picture.Draw: a square image leaves margins, which the background flag tints red.
            using (var d = new Old.Draw(ref pbx, Bands(50, 50, Red, Blue)))
            {
                d.DrawImage();
                // 50x50 at scale 2 is 100x100, centred with 50-pixel margins on each side, so x 10
                // is margin and x 60 is image.
                Assert.True(IsRed(Px(pbx.Image, 60, 50)) && Px(pbx.Image, 10, 50).ToArgb() == Color.White.ToArgb());
                d.DrawImage(null, Old.ImageFilter.Mode.None, true);
                Assert.True(IsBlue(Px(pbx.Image, 60, 50)) && IsRed(Px(pbx.Image, 140, 50)));
                d.SetdrawBackGround(true);
                d.Move(0, 0, new PointF(0, 0));
                // With the background flag set, the redraw tints the margin red while the image
                // stays red.
                Assert.True(Px(pbx.Image, 10, 50).R > 200 && Px(pbx.Image, 10, 50).G < 150 && IsRed(Px(pbx.Image, 60, 50)));
                // Move with a number draws a copy too, so CurrentBmp stays for the Scale below.
                d.Move(0, 0, new PointF(0, 0), 0);
                Assert.Equal(300f, d.Scale(1, new PointF(0, 0)), 3);
                d.ImageCombine(p1, p2, Old.ImageFilter.Mode.Gray);
                // 20x20 at scale 5 fills x 50-150, so x 80 is in path2's blue part, which in gray
                // reads 29.
                Assert.Equal(Color.FromArgb(29, 29, 29).ToArgb(), Px(pbx.Image, 80, 10).ToArgb());
            }
        });

        [Fact]
        public void J47_Anime_Plays_Steps_Caption() => Shown(pbx =>
        {
            var messages = new List<string>();
            using (var a = new Anime(ref pbx, Images.Read(Gif(), out _)))
            {
                a.ProgressInvoker.ProgressChanged += e => messages.Add(e.Message);
                // Stopping first sets a known frame and no running timer before the steps below.
                a.Stop();
                // Back before the first frame goes to the last one.
                a.Back();
                a.Play();
                // Each frame lasts 20/100 s, which gives 5 fps.
                Assert.Equal("002 / 002 [5.0 fps]", messages.Last());
                Assert.True(IsBlue(Px(pbx.Image, 100, 50)));
                a.Next();
                a.Play();
                Assert.True(messages.Last() == "001 / 002 [5.0 fps]" && IsRed(Px(pbx.Image, 100, 50)));
                a.SetInterval(-100);
                // Cutting the interval by 100 ms, from 200 to 100, gives 10 fps.
                Assert.EndsWith("[10.0 fps]", messages.Last());
                a.SetInterval(-100);
                Assert.False(a.Pause());
                Assert.True(a.Pause());
                messages.Clear();
                // Once playing, the timer reports each new frame, so at least two messages must
                // arrive within Pump's limit.
                Assert.True(Pump(() => messages.Count >= 2));
            }

            using (var a = new Old.Anime(ref pbx, Old.Images.Read(Gif(), out bool _)))
            {
                a.Stop();
                a.Play();
                Assert.True(a.GetCaption() == "001 / 002 [18.2 fps]" && IsRed(Px(pbx.Image, 100, 50)));
                a.Feed();
                a.SetInterval(45);
                a.Play();
                // SetInterval(45) gives 10 fps in the old caption.
                Assert.Equal("001 / 002 [10.0 fps]", a.GetCaption());
                Assert.False(a.Pause());
                a.Play(Old.ImageFilter.Mode.Gray);
                Assert.Equal("001 / 002 [10.0 fps]", a.GetCaption());
                Assert.True(a.Pause());
                // The old animation advances on its own timer until the caption shows the second
                // frame.
                Assert.True(Pump(() => a.GetCaption() == "002 / 002 [10.0 fps]"));
            }
        });

        [Fact]
        public void J48_InitializeImage_DrawsText()
        {
            var bmp = Images.GetInitializeImage("画像 なし ありません", new Size(160, 90));
            bmp.Save(Path.Combine(Dir, "initialize.png"), ImageFormat.Png);
            // The corner pixel shows that the background is AliceBlue.
            Assert.Equal(Color.AliceBlue.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
            // GetStringFormat centres the three lines (one a word) on the image, each line on its own.
            var ink = Enumerable.Range(0, 160 * 90).Where(i => bmp.GetPixel(i % 160, i / 160).ToArgb() != Color.AliceBlue.ToArgb()).ToList();
            Assert.True(ink.Count > 100, $"{ink.Count} pixels of text");
            // The middle between the first and last ink rows lies in 40-50, which is near half of
            // the height of 90.
            Assert.InRange((ink.First() / 160 + ink.Last() / 160) / 2, 40, 50);
            // Rows of ink split by blank rows make the lines.
            var rows = ink.GroupBy(i => i / 160).ToList();
            // Consecutive ink rows share the same row number minus list index, so each run is one
            // line: rows 30-32 at indices 0-2 give 30, and rows 40-41 at indices 3-4 give 37.
            var lines = rows.GroupBy(r => r.Key - rows.IndexOf(r), r => r.Select(i => i % 160)).Select(l => l.SelectMany(x => x).ToList());
            var centres = lines.Select(l => (l.Min() + l.Max()) / 2).ToList();
            // Each line's horizontal middle must lie in 75-85, around half of the width of 160.
            Assert.True(centres.Count == 3 && centres.All(x => x >= 75 && x <= 85), string.Join(", ", centres));
        }
    }
}
