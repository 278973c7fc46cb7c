using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System;
using System.Text;

namespace calvaVan.Common
{
    /// <summary>
    /// 処理時間を計るクラス
    /// </summary>
    public static class StopWatch
    {
        /// <summary>
        /// A stack of stopwatches held in shared static state with no locking. Stop always ends the
        /// most recent Start, so calls must nest and come from one thread.
        /// </summary>
        private static readonly List<Stopwatch> _swList;
        private static int _index;

        static StopWatch()
        {
            _index = -1;
            _swList = new List<Stopwatch>();
        }

        /// <summary>
        /// 処理時間を計測する
        /// </summary>
        /// <param name="callerMethodName"></param>
        /// <returns></returns>
        public static DateTime Start([CallerMemberName] string callerMethodName = "")
        {
            var sw = new Stopwatch();
            sw.Start();
            _swList.Add(sw);
            ++_index;
            return DateTime.Now;
        }

        /// <summary>
        /// 計測終了
        /// </summary>
        public static Time Stop()
        {
            // Stop without a matching Start returns a Time with a null Display and 0 seconds.
            if (_swList.Count == 0 || _index < 0 || _index >= _swList.Count) return new Time();

            var sw = _swList[_index];
            sw.Stop();
            var ts = sw.Elapsed;

            _swList.RemoveAt(_index);
            --_index;

            var timeString = new StringBuilder();
            if (ts.Hours > 0) timeString.Append($"{ts.Hours}時間");

            if (ts.Minutes > 0) timeString.Append($"{ts.Minutes}分");

            if (ts.Seconds > 0) timeString.Append($"{ts.Seconds}秒");

            if (ts.Milliseconds > 0) timeString.Append($"{ts.Milliseconds}ミリ秒");

            // Under one millisecond every component is zero, so the fractional total is shown
            // instead, e.g. "0.4321ミリ秒".
            if (timeString.Length == 0)
            {
                timeString.Append($"{ts.TotalMilliseconds}ミリ秒");
            }

            return new Time(timeString.ToString(), ts.TotalSeconds);
        }
    }

    /// <summary>
    /// 処理時間情報を返す
    /// </summary>
    public class Time
    {
        public string Display { get; set; }

        public double TotalSeconds { get; set; }

        public Time() { }

        public Time(string test, double ttete)
        {
            Display = test;
            TotalSeconds = ttete;
        }

        public override string ToString()
        {
            return Display;
        }
    }
}
