using System;
using System.Diagnostics;
using System.Text;
using calvaVan.Global;

namespace calvaVan.Common.Data
{
    /// <summary>
    /// 外部プログラムを実行する
    /// </summary>
    public static class Command
    {
        /// <summary>
        /// 出力の各行で DataReceived を呼び出す
        /// </summary>
        public static ProgressInvoker ProgressInvoker { get; } = new ProgressInvoker();

        /// <summary>
        /// シェルもウィンドウも使わずに実行し, 終了を待って標準出力と標準エラーを返す.
        /// 起動できなければ string.Empty.
        /// </summary>
        public static string Run(string fileName, string arguments, ProcessPriorityClass priority, string caller)
        {
            var output = new StringBuilder();
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (var process = new Process { StartInfo = info })
            {
                DataReceivedEventHandler received = (sender, e) =>
                {
                    if (e.Data == null) return;
                    lock (output) output.AppendLine(e.Data);
                    ProgressInvoker.OnDataReceived(sender, e);
                };
                process.OutputDataReceived += received;
                process.ErrorDataReceived += received;

                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"{caller}: {ex.Message}");
                    return string.Empty;
                }

                try
                {
                    process.PriorityClass = priority;
                }
                catch (Exception) when (process.HasExited)
                {
                    // 優先度を設定する前に終了した. 出力は読み取る.
                }
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
            }
            return output.ToString();
        }
    }
}
