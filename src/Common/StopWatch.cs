/*
 * Times nested operations with a stack of Stopwatch objects: Start pushes a running one, and Stop
 * halts and pops the most recent, so calls must pair in last-in, first-out order. _index always
 * points at the top entry. Stop with nothing running returns an empty Time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System;
using System.Text;
using calvaVan.Apps;

namespace calvaVan.Common
{
    /// <summary>
    /// 処理時間を計るクラス
    /// </summary>
    public static class StopWatch
    {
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
            // Returns the wall-clock start time, while the measurement itself comes from the
            // Stopwatch.
            return DateTime.Now;
        }

        /// <summary>
        /// 計測終了
        /// </summary>
        public static Time Stop()
        {
            if (_swList.Count == 0 || _index < 0 || _index >= _swList.Count) return new Time();

            var sw = _swList[_index];
            sw.Stop();
            var ts = sw.Elapsed;

            _swList.RemoveAt(_index);
            --_index;

            return new Time(Time.Format(ts), ts.TotalSeconds);
        }
    }
}
