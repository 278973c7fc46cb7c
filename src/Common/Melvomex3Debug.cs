/*
 * Logs an exception along with the calling member and line number to Exception.txt in the path
 * from Settings.GetLogPath, then passes that file to IO.Open. The entry is built in a shared
 * StringBuilder that is cleared after each write.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using calvaVan.Common.Data;
using calvaVan.Global;

namespace calvaVan.Common
{
    public static class Melvomex3Debug
    {
        private static readonly StringBuilder _builder = new StringBuilder();
        private static readonly string _exceptLogPath = Settings.GetLogPath("Exception.txt");

        /// <summary>
        /// LOGフォルダにExceptを出力する
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="member">関数名のみ</param>
        /// <param name="number"></param>
        public static void Dump(Exception ex, [CallerMemberName] string member = null, [CallerLineNumber] int number = -1)
        {
            // member and number are filled from the call site by the caller-info attributes; the
            // console gets the full exception, but the file gets only its stack trace.
            Console.WriteLine(ex);
            _builder.AppendLine($"[{DateTime.Now}]");
            _builder.AppendLine("CallerMemberName: " + member);
            _builder.AppendLine($"CallerLineNumber: {number}");
            _builder.AppendLine("Exception: \n" + ex.StackTrace);
            _builder.AppendLine("--------------------------");
            _builder.AppendLine();

            Log.Write(_exceptLogPath, _builder.ToString(), true, 1024_000);
            // Clearing after the write keeps each log entry to this one exception.
            _builder.Clear();
            IO.Open(_exceptLogPath, FileType.File, true);
        }
    }
}
