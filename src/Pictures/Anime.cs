using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using calvaVan.Common;
using calvaVan.Global;

namespace calvaVan.Pictures {
	/// <summary>
	/// Loops an animated GIF by selecting one frame per timer tick and drawing a copy of it. Frame
	/// info is reported through ProgressInvoker.
	/// </summary>
	public class Anime : Draw {
		/// <summary>
		/// フレームごとにディメンション
		/// </summary>
		private FrameDimension _frameDimension;
		/// <summary>
		/// フレーム数
		/// </summary>
		private int _frameCount;
		/// <summary>
		/// 再生/停止のフラグ
		/// </summary>
		private bool _playState;
		/// <summary>
		/// 現在のフレーム
		/// </summary>
		private int _currentFrame;
		/// <summary>
		/// 1フレームごとにかかる時間(ミリ秒)
		/// </summary>
		private int _interval;
		/// <summary>
		/// アニメ用タイマー
		/// </summary>
		private Timer _gifPlayTimer;
		/// <summary>
		/// アニメの計算時間がないときようの値
		/// </summary>
		private readonly int _defaultInterval = 100;
		private readonly ProgressEventArgs _args;

		/// <summary>
		/// ProgressInvoker
		/// <br> <inheritdoc cref="ProgressInvoker.OnProgressChanged(ProgressEventArgs)"/> </br>
		/// </summary>
		public ProgressInvoker ProgressInvoker {
			get;
			private set;
		} = new ProgressInvoker(caller: $@"W:\Development\CS\melvomex3Project\calvaVan\Picture\Anime.cs");

		/// <summary>
		/// アニメーション描画.
		/// </summary>
		/// <param name="pbx"></param>
		/// <param name="bmp"></param>
		/// <param name="fit"></param>
		/// <exception cref="Exception"></exception>
		public Anime(ref PictureBox pbx, Bitmap bmp, bool fit = false) : base(ref pbx, bmp, fit) {
			// A non-animated bitmap throws here, before any timer is created.
			if (!Images.IsAnimateImage(bmp)) {
				throw new Exception("アニメGIFではありません");
			}

			_playState = true;
			_currentFrame = 0;
			_currentBmp = bmp;
			_interval = GetInterval(bmp);
			// A Windows Forms timer ticks on the UI thread, so playback starts as soon as the
			// message loop runs.
			_gifPlayTimer = new Timer() { Interval = _interval };
			_gifPlayTimer.Tick += GifPlayTimer_Tick;
			_gifPlayTimer.Start();
			_args = new ProgressEventArgs();
		}

		private int GetInterval(Bitmap bmp) {
			_frameDimension = new FrameDimension(bmp.FrameDimensionsList[0]);
			_frameCount = bmp.GetFrameCount(_frameDimension);
			var totalDuration = 0;
			for (var i = 0; i < _frameCount; i++) {
				bmp.SelectActiveFrame(FrameDimension.Time, i);
				// Each duration is multiplied by 10 to get milliseconds before summing.
				var duration = BitConverter.ToInt32(bmp.GetPropertyItem(0x5100).Value, 0) * 10;
				totalDuration += duration;
			}
			// With no timing data the interval falls back to 100 ms.
			if (totalDuration == 0) return _defaultInterval;
			// For example, 10 frames totalling 500 ms give 0.5 s, 20 fps and a 50 ms interval,
			// which is the average frame time.
			double totalTime = ((double)totalDuration / 1000);
			double fps = (double)_frameCount / totalTime;
			return (int)Math.Round(1000 / fps);
		}

		/// <summary>
		/// 再生用タイマーのTickイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GifPlayTimer_Tick(object? sender, EventArgs e) {
			Play(effect: this.Effect);
		}

		public void SetInterval(int value = 0) {
			// A change that would bring the interval to zero or below is ignored, since a timer
			// interval must be positive.
			if (_interval + value <= 0) return;
			_interval += value;
			_gifPlayTimer.Interval = _interval;
			FrameInfo();
		}

		public void Stop() {
			_gifPlayTimer.Stop();
		}

		public bool Pause() {
			if (_playState) {
				_gifPlayTimer.Stop();
				Console.WriteLine("Stop.");
			}
			else {
				_gifPlayTimer.Start();
				Console.WriteLine("Play.");
			}
			_playState = !_playState;

			return _playState;
		}

		public void Next() {
			_currentFrame += 1;
		}

		public void Back() {
			// Before the first frame it wraps to the last, as Play wraps after the last.
			_currentFrame = _currentFrame > 0 ? _currentFrame - 1 : _frameCount - 1;
		}

		public void Play(ImageFilters effect = ImageFilters.None) {
			if (this.IsDisposed) {
				Console.WriteLine($"{this} は破棄されました");
				return;
			}
			if (this._currentBmp == null) return;

			try {
				// 停止してない場合は進める
				if (_playState) {
					// This wraps to frame 0 after the last frame, so playback loops.
					if (!(_currentFrame < _frameCount))
						_currentFrame = 0;
					_currentBmp.SelectActiveFrame(_frameDimension, _currentFrame);
					_currentFrame++;
				}

				// The effect is stored so the next tick, which passes Effect, keeps the same
				// filter.
				Effect = effect;
				// Drawing works on a copy of the active frame; DrawImage disposes the copy.
				DrawImage(new Bitmap(_currentBmp), Effect);

				FrameInfo();
			}
			catch (Exception ex) {
				Console.WriteLine(ex);
			}
			finally {
			}
		}

		private void FrameInfo() {
			// For example, frame 7 of 24 at interval 50 gives "007 / 024 [20.0 fps]".
			var list = new List<dynamic> {
				_currentFrame.ToString("000"),
				" / ",
				_frameCount.ToString("000"),
				" [",
				(1000f / _interval).ToString("0.0"),
				" fps]"
			};
			this._args.Message = list.Combine("");
			// The same args object is raised every time, so a handler that keeps it sees later
			// messages.
			ProgressInvoker.OnProgressChanged(_args);
		}

		/// <summary>
		/// コンストラクタで作成したインスタンスを破棄する
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) {
			// A second call returns at once. The tick handler is removed before the timer is
			// disposed.
			if (this.IsDisposed) return;
			if (disposing) {
				_gifPlayTimer.Tick -= GifPlayTimer_Tick;
				_gifPlayTimer.Dispose();
				_gifPlayTimer = null!;

				base.Dispose(disposing: true);
			}
			IsDisposed = true;
			GC.SuppressFinalize(this);
		}

		~Anime() {
			// From the finalizer, only the disposed flag is set; the timer is released only
			// through Dispose.
			Dispose(false);
		}
	}
}
