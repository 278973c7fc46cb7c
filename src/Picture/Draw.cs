/*
 * Renders a bitmap into a PictureBox's own Image through one Graphics and a Matrix holding pan and
 * zoom. CreateGraphic replaces the PictureBox image with a fresh ARGB canvas sized by CalcPbxSize,
 * which also resets the matrix so the bitmap fits and is centered. DrawImage clears that canvas,
 * maps the bitmap's corners through the matrix and draws it. Move, Scale and ImageCombine change
 * the matrix or CurrentBmp and then call DrawImage. A failed constructor leaves IsDisposed true,
 * so DrawImage does nothing.
 */
using calvaVan.Common;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;



namespace calvaVan.Picture {

	public class Draw : IDisposable {
		public bool IsDisposed { get; set; }
		public Bitmap CurrentBmp { get; set; }
		public ImageFilter.Mode Effect { get; set; }
		private PictureBox _pbx;
		private Graphics _g;
		private Matrix _mat;
		private Object _id;
		private bool _drawBackGround;

		/// <summary>
		/// Lays two images side by side on a white canvas as wide as both together and as tall as
		/// the taller: 300x200 and 400x100 give 700x200. Path2's image sits at the left and path1's
		/// is right-aligned. With only path1, a blank of its size fills the left. At least one path
		/// is required.
		/// </summary>
		public void ImageCombine(string path1 = null, string path2 = null, ImageFilter.Mode effect = ImageFilter.Mode.None) {
			System.Drawing.Bitmap bitmap1 = null, bitmap2 = null;
			if (path1 != null) {
				bitmap1 = Images.Read(path1);
			}
			if (path2 != null) {
				bitmap2 = Images.Read(path2);
			}
			if (bitmap1 == null) {
				bitmap1 = new Bitmap(bitmap2.Width, bitmap2.Height);
			}
			if (bitmap2 == null) {
				bitmap2 = new Bitmap(bitmap1.Width, bitmap1.Height);
			}
			var maxHeight = 0;
			if (bitmap1.Height > bitmap2.Height) {
				maxHeight = bitmap1.Height;
			}
			else {
				maxHeight = bitmap2.Height;
			}
			var sumWidth = bitmap1.Width + bitmap2.Width;
			var combineBitmap = new System.Drawing.Bitmap(sumWidth, maxHeight);
			using (var g = Graphics.FromImage(combineBitmap)) {
				g.Clear(Color.White);
				if (path2 == null) {
					g.DrawImage(bitmap1, bitmap2.Width, 0, bitmap1.Width, bitmap1.Height);
				}
				else {
					g.DrawImage(bitmap2, 0, 0, bitmap2.Width, bitmap2.Height);
					if (path1 != null) {
						g.DrawImage(bitmap1, combineBitmap.Width - bitmap1.Width, 0, bitmap1.Width, bitmap1.Height);
					}
				}
			}
			// SetBmp keeps its own copy, and DrawImage disposes combineBitmap after drawing.
			bitmap1.Dispose(); bitmap2.Dispose();
			this.SetBmp(combineBitmap);
			this.DrawImage(combineBitmap, effect);
		}

		public Draw(ref PictureBox pbx, Bitmap bmp, bool fit = false) {
			try {
				if (bmp == null || pbx == null || pbx.Visible == false || pbx.Width == 0 || pbx.Height == 0) {
					throw new ArgumentException();
				}
				this._id = bmp.Tag;
				this.CurrentBmp = bmp;
				this._pbx = pbx;
				this._mat = new Matrix();
				this.CreateGraphic(this._pbx, bmp, fit);
			}
			catch {
				MessageBox.Show("初期化に失敗しました");
				this.IsDisposed = true;
			}
		}
		/// <summary>
		/// Disposes the previous Graphics and PictureBox image before creating replacements; a null
		/// bmp falls back to CurrentBmp.
		/// </summary>
		public void CreateGraphic(PictureBox pbx, Bitmap bmp = null, bool fit = false) {
			if (this._g != null) {
				this._g.Dispose();
				this._g = null;
			}

			if (pbx.Image != null) {
				pbx.Image.Dispose();
				pbx.Image = null;
			}

			if (bmp == null) {
				bmp = this.CurrentBmp;
			}

			var size = this.CalcPbxSize(pbx, bmp, fit);
			pbx.Image = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			this._g = Graphics.FromImage(pbx.Image);
			this._g.InterpolationMode = InterpolationMode.HighQualityBicubic;
		}

		/// <summary>
		/// Takes ownership of bmp and disposes it after drawing; a null bmp draws a copy of
		/// CurrentBmp. Exceptions are written to the console.
		/// </summary>
		public void DrawImage(Bitmap bmp = null, ImageFilter.Mode effect = ImageFilter.Mode.None, bool flip = false) {
			if (this.IsDisposed) {
				Console.WriteLine("捨てられました");
				return;
			}
			if (this.CurrentBmp == null || this._pbx == null || this._pbx.Visible == false || this._pbx.Width == 0 || this._pbx.Height == 0 || this._g == null || this._mat == null) {
				Console.WriteLine("お返しします @ DrawImage");
				return;
			}
			if (bmp == null) {
				bmp = new Bitmap(this.CurrentBmp);
			}

			try {
				this._g?.Clear(this._pbx.BackColor);
				this.GenerateRectangle(bmp, out var srcRect, out var points);
				if (this.GetdrawBackGround()) {
					// Translucent red fill (alpha 125) over the whole box when the background flag
					// is set.
					using (var b = new SolidBrush(Color.FromArgb(125, Color.Red))) {
						var rect = new Rectangle(0, 0, this._pbx.Width, this._pbx.Height);
						this._g.FillRectangle(b, rect);
						b.Dispose();
					}
				}
				this.Effect = effect;
				// The filter changes bmp itself, which is why callers pass copies.
				ImageFilter.Decolor(bmp, this.Effect);

				if (flip == true) {
					// libgdiplus ignores flips on a bitmap a Graphics was made on (as on a copy),
					// so a clone of it is flipped.
					using (var old = bmp) {
						bmp = (Bitmap)old.Clone();
					}
					bmp.RotateFlip(RotateFlipType.RotateNoneFlipX);
				}

				this._g.DrawImage(bmp, points, srcRect, GraphicsUnit.Pixel);
				this._pbx.Refresh();
				bmp.Dispose();
			}
			catch (Exception e) {
				Console.WriteLine(e);
			}
		}
		public void SetMatrix(System.Drawing.Drawing2D.Matrix mat) {
			if (mat == null) {
				return;
			}
			this._mat = mat;
		}
		public bool GetdrawBackGround() {
			return this._drawBackGround;
		}
		public void SetdrawBackGround(bool value) {
			this._drawBackGround = value;
		}

		public void SetBmp(Bitmap bmp) {
			if (bmp == null) {
				return;
			}

			try {
				if (this.CurrentBmp != null) {
					this.CurrentBmp.Dispose();
					this.CurrentBmp = null;
				}
				// Stores a copy, so the caller keeps ownership of bmp.
				this.CurrentBmp = new Bitmap(bmp);
			}
			catch (Exception) {
			}
		}
		public void Move(int x, int y, PointF _oldPoint) {

			using (var bmp = new Bitmap(this.CurrentBmp)) {
				// Appends the pointer's movement: going from (10,10) to (15,8) translates by
				// (5,-2), applied after any existing scaling.
				this._mat.Translate(x - _oldPoint.X, y - _oldPoint.Y, MatrixOrder.Append);
				this.DrawImage(bmp, this.Effect);
			}
		}

		public void Move(int x, int y, PointF _oldPoint, int test) {
			this._mat.Translate(x - _oldPoint.X, y - _oldPoint.Y, MatrixOrder.Append);
			// Passes null, so DrawImage draws (and disposes) a copy of CurrentBmp, not CurrentBmp itself.
			this.DrawImage(null, this.Effect);
		}
		public void ScaleAt(float scale, PointF center) {
			// Moves center to the origin, scales, then moves back, so the point under center stays
			// fixed.
			this._mat.Translate(-center.X, -center.Y, MatrixOrder.Append);
			this._mat.Scale(scale, scale, MatrixOrder.Append);
			this._mat.Translate(center.X, center.Y, MatrixOrder.Append);
		}
		/// <summary>
		/// Elements[0] is the matrix's horizontal scale. It zooms out only while above 0.1 and in
		/// only while below 150. The result is returned as a percentage: from 1, a positive delta
		/// gives 1.5 and returns 150.
		/// </summary>
		public float Scale(int delta, PointF location) {
			if (delta < 0) {
				if (this._mat.Elements[0] > 0.1) {
					this.ScaleAt(1 / 1.5f, location);
				}
			}
			else {
				if (this._mat.Elements[0] < 150.0f) {
					this.ScaleAt(1.5f, location);
				}
			}

			using (var bmp = new Bitmap(this.CurrentBmp)) {
				this.DrawImage(bmp, this.Effect);
			}
			return this._mat.Elements[0] * 100.0f;
		}
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Resets the matrix, then fits the bitmap by comparing aspect ratios through
		/// cross-multiplication. A 400x200 bitmap in a 300x300 box gives 60000 &lt; 120000, so the
		/// scale is 0.75, the height 150 and the vertical offset (300-150)/2 = 75. With fit, the
		/// canvas size comes from Rect.GetScalingSize, and the leftover is divided by the bitmap's
		/// height or width instead of 2.
		/// </summary>
		private Size CalcPbxSize(PictureBox pbx, Bitmap bmp, bool fit) {
			if (this._mat != null) {
				this._mat.Reset();
			}
			float magni;
			int pbxWidth, pbxHeight;
			var divideConstVerti = 2.00f;
			var divideConstLateral = 2.00f;
			var bmpWidth = bmp.Width;
			var bmpHeight = bmp.Height;

			if (fit) {
				var size = Rect.GetScalingSize(bmp, pbx.Size);
				pbxWidth = size.Width;
				pbxHeight = size.Height;
				divideConstVerti = bmpHeight;
				divideConstLateral = bmpWidth;
			}
			else {
				pbxWidth = pbx.Width; pbxHeight = pbx.Height;
			}

			if (bmpHeight * pbxWidth < pbxHeight * bmpWidth) {
				magni = (float)pbxWidth / bmpWidth;
				this._mat.Scale(magni, magni, MatrixOrder.Append);
				this._mat.Translate(0, (pbxHeight - bmpHeight * magni) / divideConstVerti, MatrixOrder.Append);
			}
			else {
				magni = (float)pbxHeight / bmpHeight;		//倍率
				this._mat.Scale(magni, magni, MatrixOrder.Append);		//倍率
				this._mat.Translate((pbxWidth - bmpWidth * magni) / divideConstLateral, 0, MatrixOrder.Append);
			}
			return new Size(pbxWidth, pbxHeight);
		}

		private void GenerateRectangle(Bitmap bmp, out RectangleF srcRect, out PointF[] points) {
			if (bmp == null) {
				throw new ArgumentNullException();
			}
			// The source is shifted by half a pixel. The three points are upper-left, upper-right
			// and lower-left, the parallelogram form that Graphics.DrawImage takes.
			srcRect = new RectangleF(-0.5f, -0.5f, bmp.Width, bmp.Height);
			points = new PointF[] {
				new PointF(srcRect.Left, srcRect.Top),
				new PointF(srcRect.Right, srcRect.Top),
				new PointF(srcRect.Left, srcRect.Bottom)
			};
			this.TransformPoints(bmp, points);
		}

		private void TransformPoints(Bitmap bmp, PointF[] points) {
			this._mat.TransformPoints(points);
			// The points are already mapped, so these corrections only affect later draws. An X
			// offset past the canvas width is moved back to 0. Otherwise, a Y offset past the
			// canvas height is set to half the bitmap height: 500 with a bitmap height of 200
			// becomes 100.
			if (this._mat.OffsetX > this._pbx.Width) {
				this._mat.Translate(this._mat.OffsetX * -1, 0, MatrixOrder.Append);
			}
			else
			if (this._mat.OffsetY > this._pbx.Height) {
				this._mat.Translate(0, (this._mat.OffsetY - (bmp.Height / 2)) * -1, MatrixOrder.Append);
			}
		}
		protected virtual void Dispose(bool disposing) {
			if (this.IsDisposed) {
				return;
			}

			// Managed resources are released only on an explicit Dispose; repeat calls return
			// early.
			if (disposing) {
				this.CurrentBmp.Dispose();
				this._g.Dispose();
				this._mat.Dispose();
			}
			this.IsDisposed = true;
		}

		~Draw() {
			this.Dispose(false);
		}
	}
}
