/*
 * Console helpers that redraw the current line for progress text and, on Close, count down on
 * screen once per second before ending the process. The static constructor reads Console.CursorTop
 * as a probe and throws when no console cursor is available, so the first use of any member
 * without a real console fails with a TypeInitializationException.
 */
using System;
using System.Timers;

namespace calvaVan.Common
{
    // alleno Console Output

    /// <summary>
    /// Console.Writeの動作特性を改善する目的.
    /// Record->Close()
    /// </summary>
    public class Melvomex3Console
    {
        private static readonly bool _cousorEnable;


        static Melvomex3Console()
        {
            try
            {
                int _ = Console.CursorTop;
                // The type initialises only after this line, so the flag is always true wherever
                // the class is usable.
                _cousorEnable = true;
            }
            catch (Exception)
            {
                throw new Exception("コンソール出力専用のクラスです.");
            }
        }

        public static void ClearLine()
        {
            int y = Console.CursorTop;
            Console.SetCursorPosition(0, y);
            // Blanks a full window width and returns to column 0; text longer than the window is
            // cleared only up to that width.
            Console.Write(new string(' ', Console.WindowWidth));
            Console.SetCursorPosition(0, y);
        }

        public static void Progress(string buffer)
        {
            if (_cousorEnable)
            {
                ClearLine();
                Console.Write(buffer);
                return;
            }

            Console.WriteLine(buffer);
        }

        public static void Close()
        {
            // The cursor position is taken once here, so each tick overwrites the same spot: "5",
            // "4" and so on down to "1".
            int countDown = 5;
            int top = Console.CursorTop;
            int left = Console.CursorLeft;

            //Timerクラスのインスタンスを作成
            Timer timer = new Timer
            {
                //発生間隔をミリ秒単位で設定
                Interval = 1000,

                //Timerを動作させる
                Enabled = true
            };

            //Elapsedイベントにイベントハンドラを追加
            timer.Elapsed += (s, e) =>
            {
                //コンソールにメッセージを表示
                if (countDown > 0)
                {
                    Console.SetCursorPosition(left, top);
                    Console.Write($"{countDown} 秒後に閉じます......");
                    countDown--;
                }
                else
                {
                    // The sixth tick, about six seconds in, disposes the timer and ends the
                    // process with exit code 0.
                    timer.Dispose();
                    Environment.Exit(0);
                }
            };

            //press key
            Console.ReadKey();
        }
    }
}
