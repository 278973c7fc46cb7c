/*
 * Draws one bitmap into a PictureBox's own image through a Matrix that fits, pans and zooms it,
 * and filters each draw with ImageProcessor. The constructor keeps the bitmap and a new matrix,
 * then calls CreateGraphic, which has CalcPbxSize reset the matrix to a centred fit and then
 * builds a new target image and Graphics. DrawImage filters a copy of the current bitmap, maps its
 * corners through the matrix and paints it. Move and Scale change the matrix and redraw, while
 * ScaleAt only changes it. After Dispose, or a failed constructor, DrawImage only writes to the
 * console.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calvaVan.Pictures
{
    /// <summary>
    /// 左右反転などの演出のためのクラス
    /// Dispose実装済み
    /// </summary>
    public class Draw : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        public bool IsDisposed { get; protected set; } = false;

        /// <summary>
        /// 現在のビットマップイメージ
        /// </summary>
        protected Bitmap _currentBmp;
        /// <summary>
        /// この描画メソッドが適用されるPictureBox
        /// </summary>
        protected PictureBox _pbx;
        /// <summary>
        /// これらはIDisposableを実装しているクラスのメンバ参照
        /// </summary>
        protected Graphics _g;
        private Matrix _mat;
        private object _id;
        private bool _drawBackGround;

        /// <summary>
        /// Holds the filter of the last DrawImage call; Move and Scale redraw with it.
        /// </summary>
        public ImageFilters Effect { get; set; }

        /// <summary>
        /// pictures内で描画を行います
        /// ただし、幅高さなどのサイズはpictureBox本体に依存します
        /// グラフィックスオブジェクト、マトリクスオブジェクトを保持し、リサイズに合わせて初期化を伴う新規作成処理を行います
        /// </summary>
        /// <param name="pbx">modelPbxではなく、このクラスをインスタンス化するクラスが所有するもの</param>
        /// <param name="fit">画像の縦横比に合わせて(元のPictureBoxの大きさのまま)pictureboxの大きさが変わります</param>
        public Draw(ref PictureBox pbx, Bitmap bmp, bool fit = false)
        {
            // Any exception here, including one from CreateGraphic, is caught below: a message box
            // is shown and IsDisposed is set, so the object draws nothing afterwards.
            try
            {
                if (bmp == null || pbx == null || !pbx.Visible || pbx.Width == 0 || pbx.Height == 0)
                {
                    throw new ArgumentException();
                }

                _id = bmp.Tag;
                // Kept by reference, not copied; Dispose and SetBmp dispose it, so the caller
                // gives up this bitmap.
                _currentBmp = bmp; //necessary
                _pbx = pbx;
                _mat = new Matrix();
                CreateGraphic(_pbx, bmp, fit);      // _mat

            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("初期化に失敗しました");
                IsDisposed = true;
            }
        }

        /// <summary>
        /// PictureBoxの大きさに合わせて変換行列を作り直し、描画先のイメージとGraphicsを新規作成する
        /// 横幅に合わせて変換したい時はfit = trueにして使う
        /// </summary>
        /// <param name="pbx">描画先のPictureBox</param>
        /// <param name="bmp">fitの計算に使われる画像 nullはcurrentbmpを代入</param>
        /// <param name="fit">The fit.</param>
        public void CreateGraphic(PictureBox pbx, Bitmap bmp = null, bool fit = false)
        {
            if (bmp == null)
            {
                bmp = _currentBmp;
            }

            // Runs first because it also resets _mat to the centred fit for the size it returns.
            // The size is read from pbx, so this must be called again after the PictureBox changes
            // size if drawing is to match it.
            var size = CalcPbxSize(pbx, bmp, fit);

            // Only the size of the shown image changes here; the PictureBox's own Size is not set.
            Images.Dispose(pbx.Image);
            pbx.Image = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // The old Graphics belongs to the image just released, so a new one is made on the new
            // image; every later DrawImage paints through _g.
            _g?.Dispose();
            _g = null;
            _g = Graphics.FromImage(pbx.Image);
            _g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        }

        /// <summary>
        /// 現在の変換行列で画像を描画する
        /// 破棄済み、または描画できない状態の時はコンソールに出力して何もしない
        /// </summary>
        /// <param name="bmp">This param ignore value of _currentBmp</param>
        public void DrawImage(Bitmap bmp = null, ImageFilters effect = ImageFilters.None, bool flip = false)
        {
            if (IsDisposed)
            {
                Console.WriteLine("捨てられました");
            }
            else if (_currentBmp == null || _pbx == null || !_pbx.Visible || _pbx.Width == 0 || _pbx.Height == 0 || _g == null || _mat == null)
            {
                Console.WriteLine("お返しします @ DrawImage");
            }
            else
            {
                // The filter below changes the bitmap in place, and it is disposed after
                // drawing. A bitmap passed in must not be reused by the caller. When none is
                // given, a copy of _currentBmp is used.
                if (bmp == null) bmp = new Bitmap(_currentBmp);

                try
                {
                    _g?.Clear(_pbx.BackColor); //drawing

                    // Computes the source rectangle and the three destination corners from the
                    // current matrix; this may also adjust _mat for the next draw.
                    GenerateRectangle(bmp, out RectangleF srcRect, out PointF[] points);
                    Effect = effect;
                    // Even ImageFilters.None goes through Decolor.
                    bmp.Decolor(Effect);
                    // libgdiplus ignores flips on a bitmap a Graphics was made on (as on the copy
                    // above), so a clone of it is flipped.
                    if (flip) using (var old = bmp) (bmp = (Bitmap)old.Clone()).RotateFlip(RotateFlipType.RotateNoneFlipX);
                    // With three points, GDI+ maps srcRect's upper-left, upper-right and
                    // lower-left corners onto them, so the matrix's scale and offset decide where
                    // the image lands.
                    _g.DrawImage(bmp, points, srcRect, GraphicsUnit.Pixel);

                    _pbx.Refresh(); bmp.Dispose();
                }
                catch (Exception err) { Console.WriteLine(err); }
            }
        }

        /// <summary>
        /// nullでなければ変換行列を差し替える
        /// </summary>
        /// <param name="mat"></param>
        public void SetMatrix(Matrix mat)
        {
            if (mat == null) { } else _mat = mat;
        }

        public bool GetdrawBackGround()
        {
            return _drawBackGround;
        }
        public void SetdrawBackGround(bool value)
        {
            _drawBackGround = value;
        }
        /// <summary>  
        /// 現在の画像を破棄し、渡された画像のコピーに置き換える
        /// </summary>  
        /// <param name="bmp"></param>  
        public void SetBmp(Bitmap bmp)
        {
            // Null is ignored. The old bitmap is disposed before the copy is made, and any
            // exception is swallowed without a message.
            if (bmp == null) { } else
            {
                try
                {

                    Images.Dispose(_currentBmp);
                    _currentBmp = new Bitmap(bmp);
                }
                catch (Exception) { } 
            }
        }

        /// <summary>
        /// 画像がPictureBoxに収まるように変換行列を初期化し、描画先の大きさを返す
        /// </summary>
        /// <param name="pbx"></param>
        /// <param name="bmp"></param>
        /// <param name="fit"></param>
        /// <returns></returns>
        private Size CalcPbxSize(PictureBox pbx, Bitmap bmp, bool fit)
        {
            // Resetting first makes the scale and shift below the whole transform, so any earlier
            // pan or zoom is dropped.
            if (_mat != null)
            {
                _mat.Reset();
            }
            float s;
            int width; int height;
            float half1 = 2, half2 = 2;
            
            int bmpW = bmp.Width;
            int bmpH = bmp.Height;

            if (fit)
            {
                var v = Images.GetScalingSize(bmp, pbx.Size);  // サイズリファレンス
                width = v.Width; height = v.Height;
                half1 = bmpH; half2 = bmpW;
            }
            else
            {
                width = pbx.Width; height = pbx.Height;
            }

            // Cross-multiplying compares aspect ratios without division and is true when the
            // bitmap is wider than the target. Example: a 400x300 target and an 800x400 bitmap
            // give 160000 < 240000, so s = 0.5, the drawn height is 200 and the shift down is (300
            // - 200) / 2 = 50.
            if (bmpH * width < height * bmpW)  // 上下に余白ができる時
            {
                s = (float)width / bmpW;
                _mat.Scale(s, s, MatrixOrder.Append);//拡大縮小
                _mat.Translate(0, (height - bmpH * s) / half1, MatrixOrder.Append);  //下シフト
            }
            else
            {
                // A 400x300 target and a 300x300 bitmap land here: s = 1 and the shift right is
                // (400 - 300) / 2 = 50. With fit, the leftover is divided by the bitmap's width
                // instead of 2.
                s = (float)height / bmpH;
                _mat.Scale(s, s, MatrixOrder.Append);//拡大縮小
                _mat.Translate((width - bmpW * s) / half2, 0, MatrixOrder.Append);   //右シフト
            }

            return new Size(width, height);
        }

        private void GenerateRectangle(Bitmap bmp, out RectangleF srcRect, out PointF[] points)
        {
            if (bmp == null)
            {
                throw new ArgumentNullException();
            }
            srcRect = new RectangleF(-0.5f, -0.5f, bmp.Width, bmp.Height);
            points = new PointF[]
            {
                new PointF(srcRect.Left, srcRect.Top),
                new PointF(srcRect.Right, srcRect.Top),
                new PointF(srcRect.Left, srcRect.Bottom),
            };
            TransformPoints(bmp, points);
        }
        private void TransformPoints(Bitmap bmp, PointF[] points)
        {
            _mat.TransformPoints(points);
            // Only an offset past the right or bottom edge is corrected. An appended translation
            // adds to the offset, so an OffsetX of 900 in an 800-wide box goes back to 0.
            if (_mat.OffsetX > _pbx.Width)
            {
                _mat.Translate(_mat.OffsetX * -1, 0, MatrixOrder.Append);
            }
            else if (_mat.OffsetY > _pbx.Height)
            {
                // Leaves OffsetY at half the bitmap height (integer division): 700 with a
                // 400-pixel bitmap gives a shift of -500 and an offset of 200.
                _mat.Translate(0, (_mat.OffsetY - (bmp.Height / 2)) * -1, MatrixOrder.Append);

            }
        }
        public void Move(int x, int y, PointF _oldPoint)
        {
            using (var bmp = new Bitmap(_currentBmp))
            {
                // Pans by the pointer's movement since _oldPoint. The translation is appended
                // after the zoom, so it is in screen pixels. flip is not passed, so the redraw is
                // not mirrored.
                _mat.Translate(x - _oldPoint.X, y - _oldPoint.Y, MatrixOrder.Append);
                DrawImage(bmp, Effect);
            }
        }

        /// <summary>
        /// ドラッグ＋拡大 OR 移動 OR ドラッグ＋縮小コンボに使用    
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="center"></param>
        public void ScaleAt(float scale, PointF center)
        {
            // Moving the center to the origin, scaling and moving back keeps the point under the
            // cursor fixed. With center (100, 50) and scale 2, (110, 50) goes to (10, 0), then
            // (20, 0), then (120, 50), while (100, 50) stays put.
            _mat.Translate(-center.X, -center.Y, MatrixOrder.Append);//左上に運ぶ   
            _mat.Scale(scale, scale, MatrixOrder.Append);            //拡大    
            _mat.Translate(center.X, center.Y, MatrixOrder.Append);  //カーソルのある位置に移動    
        }

        /// <summary>  
        /// ウインドウ内画像の位置を基準に、スクロールした量だけ拡大縮小  
        /// </summary>  
        /// <param name="delta">スクロール量</param>  
        /// <param name="location">カーソル位置</param>  
        /// <returns>変更された倍率</returns>  
        public float Scale(int delta, PointF location)
        {
            // A negative delta zooms out by 2/3; any other value, zero included, zooms in by 3/2.
            // The two factors cancel, so one step each way restores the scale.
            if (delta < 0)
            {
                // Elements[0] is the x scale while the matrix holds only scaling and translation.
                // From 0.12, one step out gives 0.08, and further steps out then do nothing.
                if (_mat.Elements[0] > 0.1)                             //マトリックス行列の左上要素が0.1以下に成りすぎないように (必要ないかも)
                {
                    ScaleAt(50f / 75, location);
                }
            }
            else
            {
                if (_mat.Elements[0] < 150)                             //マトリックス行列の左上要素が150以上に成りすぎないように (必要ないかも)
                {
                    ScaleAt(3f / 2, location);
                }
            }

            using (var bmp = new Bitmap(_currentBmp))
            {
                DrawImage(bmp, Effect);
            }

            return _mat.Elements[0] * 100; //matrix行列の左上はスケール比（横）に相当
        }
        #region Havoc
        #region IdisposeImplements
        /// <summary>
        /// disposingがtrueの時はマネージドオブジェクトも破棄する
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
            } 
            else
            {
                // From the finalizer only the flag is set. The PictureBox image made by
                // CreateGraphic is not disposed here.
                if (disposing)
                {
                    _currentBmp?.Dispose();
                    _currentBmp = null;
                    _g?.Dispose();
                    _g = null;
                    _mat?.Dispose();
                    _mat = null;
                }

                IsDisposed = true;

                GC.SuppressFinalize(this);
            }
        }


        ~Draw()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// 保持している画像、Graphics、変換行列を破棄する
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Combine matter
        /// <summary>
        /// 2つの画像を横に並べて結合し、描画する
        /// </summary>
        public void ImageCombine(string path1 = null, string path2 = null, ImageFilters effect = ImageFilters.None)
        {
            Bitmap img1 = null, img2 = null;

            if (path1 != null)
            {
                img1 = Images.Read(path1);
            }
            if (path2 != null)
            {
                img2 = Images.Read(path2);
            }

            // A missing path is replaced by a blank bitmap of the other image's size, so at least
            // one path must be given.
            if (img1 == null)
            {
                img1 = new Bitmap(img2.Width, img2.Height);
            }
            if (img2 == null)
            {
                img2 = new Bitmap(img1.Width, img1.Height);
            }

            int height;
            if (img1.Height > img2.Height)
            {
                height = img1.Height;
            }
            else
            {
                height = img2.Height;
            }

            // Example: images of 300x200 (first) and 400x250 (second) give a 700x250 canvas. The
            // second sits at x 0 to 400 and the first at 400 to 700, both at the top, with white
            // below the first.
            var width = img1.Width + img2.Width;
            var bmp = new Bitmap(width, height);

            using (var gp = Graphics.FromImage(bmp))
            {
                gp.Clear(Color.White);
                if (path2 == null)
                {
                    gp.DrawImage(img1, img2.Width, 0, img1.Width, img1.Height);
                }
                else
                {
                    gp.DrawImage(img2, 0, 0, img2.Width, img2.Height);
                    if (path1 == null)
                    {

                    }
                    else
                    {
                        gp.DrawImage(img1, bmp.Width - img1.Width, 0, img1.Width, img1.Height);
                    }
                }
            }
            img1.Dispose(); img2.Dispose();

            // SetBmp keeps a copy, so DrawImage may dispose bmp after drawing. The matrix is not
            // refitted, so the wider image is drawn with the current transform.
            SetBmp(bmp);
            DrawImage(bmp, effect);
        }
        #endregion

        #endregion
    }
}
