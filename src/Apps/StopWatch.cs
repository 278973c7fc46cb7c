/*
 * Measures elapsed time and formats it as text, and gives the current date and time as a string.
 * StopWatch.Start creates a Time whose Stopwatch starts when it is built and stores it in a
 * per-thread field; StopWatch.Stop ends that measurement. Stop must therefore follow Start on the
 * same thread.
 */
using System;
using System.Diagnostics;
using System.Text;
using calvaVan.Global;

namespace calvaVan.Apps
{
    public class StopWatch
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Each thread has its own value, so Stop on a thread that never called Start sees null and
        /// throws.
        /// </summary>
        [ThreadStatic]
        static Time _time;

        public StopWatch()
        {
        }

        /// <summary>
        /// Each call replaces this thread's earlier measurement.
        /// </summary>
        public static Time Start()
        {
            lock (_lock)
            {
                _time = new Time();
            }
            return _time;
        }

        public static Time Stop()
        {
            lock (_lock)
            {
                if (_time == null) throw new Exception("Start を先に呼んでください.");
                _time.MeasureEnd();
            }
            return _time;
        }

    }

    /// <summary>
    /// 処理時間情報を返す
    /// </summary>
    public class Time
    {
        public string Display { get; set; }

        public double TotalSeconds { get; set; }

        /// <summary>
        /// Starts when the object is built, for either constructor.
        /// </summary>
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// 計測を開始する
        /// </summary>
        public Time() { }

        /// <summary>
        /// Sets the values directly, but MeasureEnd would overwrite them with the running
        /// stopwatch's time.
        /// </summary>
        public Time(string test, double ttete)
        {
            Display = test;
            TotalSeconds = ttete;
        }

        /// <summary>
        /// 計測終了
        /// </summary>
        public void MeasureEnd()
        {
            _stopwatch.Stop();
            Display = Format(_stopwatch.Elapsed);
            TotalSeconds = _stopwatch.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// Shows only the non-zero parts. Days are dropped, because Hours is the hour part only.
        /// Example: 1 h 0 min 5 s gives "1時間5秒", and 0.4 ms gives "0.4ミリ秒" through the fallback.
        /// </summary>
        internal static string Format(TimeSpan ts)
        {
            var timeString = new StringBuilder();
            if (ts.Hours > 0) timeString.Append($"{ts.Hours}時間");

            if (ts.Minutes > 0) timeString.Append($"{ts.Minutes}分");

            if (ts.Seconds > 0) timeString.Append($"{ts.Seconds}秒");

            if (ts.Milliseconds > 0) timeString.Append($"{ts.Milliseconds}ミリ秒");

            if (timeString.Length == 0)
            {
                timeString.Append($"{ts.TotalMilliseconds}ミリ秒");
            }

            return timeString.ToString();
        }

        /// <summary>
        /// 現在の日時 (曜日付き)
        /// </summary>
        public static string GetNow(bool withSeconds)
        {
            var now = DateTime.Now;
            // The day-of-week label comes from Const.DayOfWeek, indexed by the DayOfWeek value.
            return $"{now:yyyy/MM/dd}({Const.DayOfWeek[now.DayOfWeek]}) {now.ToString(withSeconds ? "HH:mm:ss" : "HH:mm")}";
        }

        public override string ToString()
        {
            return Display;
        }
    }
}
