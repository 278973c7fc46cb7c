/*
 * Derives the program's working folders from the application startup path, with the CSV files
 * under the csv folder and the record file under log.
 */
using System.IO;
using System.Windows.Forms;

namespace calvaVan.Global {
	public static class SystemPath {
		static SystemPath() {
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

		/// <summary>
		/// Creates each missing folder; call it before writing to these paths, since the properties
		/// only build strings.
		/// </summary>
		public static void Initialize() {
			if (!Directory.Exists(Binary))
				Directory.CreateDirectory(Binary);
			if (!Directory.Exists(CSV))
				Directory.CreateDirectory(CSV);
			if (!Directory.Exists(Log))
				Directory.CreateDirectory(Log);
			if (!Directory.Exists(Temp))
				Directory.CreateDirectory(Temp);
			if (!Directory.Exists(Batch))
				Directory.CreateDirectory(Batch);
		}
	}
}
