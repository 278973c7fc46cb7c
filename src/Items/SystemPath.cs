/*
 * Resolves the program's working folders and CSV files relative to the application startup folder.
 * Its static constructor creates the log, csv, temp, bat and bin folders the first time any member
 * is used. The CSV file paths are only built here, never created.
 */
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using calvaVan;
using calvaVan.Common;
using calvaVan.Global;

namespace calvaVan.Items {
    public static class SystemPath {
        /// <summary>
        /// An I/O failure here surfaces as TypeInitializationException and leaves SystemPath
        /// unusable for the rest of the process.
        /// </summary>
        static SystemPath() {
            if (!Directory.Exists(Binary)) {
                Directory.CreateDirectory(Binary);
            }
            if (!Directory.Exists(CSV)) {
                Directory.CreateDirectory(CSV);
            }
            if (!Directory.Exists(Log)) {
                Directory.CreateDirectory(Log);
            }
            if (!Directory.Exists(Temp)) {
                Directory.CreateDirectory(Temp);
            }

            if (!Directory.Exists(Batch)) {
                Directory.CreateDirectory(Batch);
            }
        }

        public static string Current => Application.StartupPath;

        public static string Log => Path.Combine(Current, "log");
        public static string CSV => Path.Combine(Current, "csv");
        public static string Temp => Path.Combine(Current, "temp");
        public static string Batch => Path.Combine(Current, "bat");
        public static string Binary => Path.Combine(Current, "bin");
        public static string TVDB => Path.Combine(CSV, "tvdb.csv");
        public static string Replace => Path.Combine(CSV, "replace.csv");
        public static string REC => Path.Combine(Log, "rec.csv");
    }
}
