using System;

namespace calvaVan.Apps
{
    public class StopWatch
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// ThreadStatic gives each thread its own timer. Stop must run on the thread that called
        /// Start, or it throws.
        /// </summary>
        [ThreadStatic]
        static Time _time;

        public StopWatch()
        {
        }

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
}
