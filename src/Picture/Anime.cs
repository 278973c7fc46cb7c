/*
 * Plays an animated GIF through Draw's canvas. A WinForms Timer calls Play every interval. Play
 * copies _interval into the timer, selects the current frame on CurrentBmp, draws a copy with the
 * effect, advances the frame and rebuilds the caption. Pause toggles the timer, and while paused
 * Play only redraws the current frame. Dispose unhooks and drops the timer, after which Play
 * returns early.
 */
using calvaVan.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;



namespace calvaVan.Picture {
	public class Anime : Draw {
		private FrameDimension _fd;
		private Timer _gifPlayTimer;
		private bool _playMode;
		private int _currentFrame;
		private int _frameCount;
		private int _interval;
		private string _caption;
		private readonly int _defaultInterval = 55;

		/// <summary>
		/// The base constructor runs first; a bitmap that Images.IsAnimateImage rejects throws
		/// here.
		/// </summary>
		public Anime(ref PictureBox pbx, System.Drawing.Bitmap bmp, bool fit = false) : base(ref pbx, bmp, fit) {
			if (Images.IsAnimateImage(bmp) == false) {
				Console.WriteLine("アニメGIFではありません");
				throw new Exception();
			}

			this._currentFrame = 0;
			this._playMode = true;
			this._interval = this._defaultInterval;
			this.CurrentBmp = bmp;
			this._fd = new FrameDimension(bmp.FrameDimensionsList[0]);
			this._frameCount = bmp.GetFrameCount(this._fd);
			this._gifPlayTimer = new Timer {
				Interval = this._interval,
			};
			this._gifPlayTimer.Tick += new EventHandler(this.GifPlayTimer_Tick);
			this._gifPlayTimer.Start();
		}

		public string GetCaption() {
			return this._caption;
		}

		/// <summary>
		/// Adds a signed delta, ignoring any that would leave the interval at or below zero: from
		/// 55, -20 gives 35 and -60 is ignored. The timer takes the new value on Play's next tick.
		/// </summary>
		public void SetInterval(int value = 0) {
			if (this._interval + value <= 0) {
				return;
			}
			else {
				this._interval += value;
			}
		}

		public void Stop() {
			this._gifPlayTimer.Stop();
			Console.WriteLine("停止");
		}

		public bool Pause() {
			if (this._playMode == true) {
				_gifPlayTimer.Stop();
				Console.WriteLine("停止");
			}
			else {
				this._gifPlayTimer.Start();
				Console.WriteLine("再生");
			}
			this._playMode = !this._playMode;
			return this._playMode;
		}
		public void Feed() {
			this._currentFrame++;
		}

		public void Play(ImageFilter.Mode effect = ImageFilter.Mode.None) {
			if (this.CurrentBmp == null) {
				return;
			}
			if (this.IsDisposed == true) {
				Console.WriteLine(string.Format("{0} は破棄されました", this));
				return;
			}

			if (this._gifPlayTimer == null) {
				Console.WriteLine(IsDisposed);
				return;
			}

			if (this._playMode == false) {
				this.Effect = effect;
				var f = new Bitmap(this.CurrentBmp);
				this.DrawImage(f, effect);
				return;
			}
			try {
				if (this._gifPlayTimer.Interval != this._interval) {
					this._gifPlayTimer.Interval = this._interval;
				}

				// Wraps after the last frame, including when Feed pushed the index past it.
				if (this._currentFrame >= this._frameCount) {
					this._currentFrame = 0;
				}

				this.CurrentBmp.SelectActiveFrame(this._fd, this._currentFrame);

				this.Effect = effect;
				using (var f = new Bitmap(this.CurrentBmp)) {
					this.DrawImage(f, this.Effect);
				}
				this._currentFrame++;
				// Shows the frame just drawn, counted from one: frame index 0 of 10 at 55 ms gives
				// "001", "010" and 1000/55 ≈ "18.2" fps.
				var listArray = new List<object>() {
					this._currentFrame.ToString("000"), " / ", this._frameCount.ToString("000"), " [", (1000.00f / this._interval).ToString("0.0"), " fps]"
				};
				this._caption = StringUtility.Combine(listArray);
			}
			catch (Exception e) {
				Console.WriteLine(e);
			}

		}
		protected override void Dispose(bool disposing) {
			if (this.IsDisposed) {
				return;
			}

			// Only a disposing call touches the timer. The handler is removed before disposal, and
			// the null field stops later Play calls.
			if (disposing == true) {
				this._gifPlayTimer.Tick -= this.GifPlayTimer_Tick;
				this._gifPlayTimer.Dispose();
				this._gifPlayTimer = null;
				base.Dispose(disposing: true);
			}
			this.IsDisposed = true;
		}
		private void GifPlayTimer_Tick(object sender, EventArgs e) {
			this.Play(this.Effect);
		}

		~Anime() {
			this.Dispose(false);
		}
	}
}
