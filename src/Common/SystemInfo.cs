/*
 * Gathers machine information for display: entries of the Path environment variable, process
 * memory against physical memory, the usage of a drive, and a count of non-blank source lines
 * under a folder. The memory and disk reports format byte counts through FileSize. The disk report
 * joins its pieces with UString.Combine. FindBinPath builds on GetEnvironmentVariables to locate
 * an executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.VisualBasic.Devices;
using System.Threading.Tasks;
using calvaVan.Common.Data;
using calvaVan.Global;

namespace calvaVan.Common
{
	public static class SystemInfo
	{
		static SystemInfo()
		{
		}

		/// <summary> 環境変数を取得する </summary>
		public static List<string> GetEnvironmentVariables( string key = null )
		{
			var dic = Environment.GetEnvironmentVariables();
			// Reads only the Path variable. If it is absent, formatting null gives an empty
			// string, which splits into one empty entry.
			var retList = string.Format( "{0}", dic[ "Path" ] ).Split( ';' ).ToList();

			if( key != null )
			{
				// Compares the last segment of each entry without regard to case, so "bin" matches
				// "C:\tools\Bin" but not "C:\tools\Bin\" with a trailing backslash.
				return retList.Where( v => Path.GetFileName( v ).ToLower() == key.ToLower() ).ToList();
			}
			else
			{
				// Without a key, also prints every entry to the console.
				retList.ForEach( v => Console.WriteLine( v ) );
				return retList;
			}
		}

		/// <summary> 環境変数からアプリケーションを探す </summary>
		public static bool FindBinPath( string directory, string binname, ref string apppath )
		{
			// Takes only the first matching entry. apppath is left untouched when false is
			// returned.
			string tmp = GetEnvironmentVariables( directory ).FirstOrDefault();
			if( tmp != null )
			{
				tmp = Path.Combine( tmp, binname + ".exe" );
				if( File.Exists( tmp ) )
				{
					Console.WriteLine( ">> 環境変数にパスが見つかりました => " + tmp );
					apppath = tmp;
					return true;
				}
			}
			return false;
		}

		/// <summary> 使用メモリーを取得する </summary>
		/// <returns>使用メモリーの内容(使用メモリ(%)/総メモリ)</returns>
		public static string GetMemoryInfo()
		{
			// プロセスが使用しているメモリ
			var workingSetBytes = System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;

			// Visual Basic のクラスを使用して物理メモリを取得
			var my_comp = new ComputerInfo();
			var total = FileSize.Calculation( (long)my_comp.TotalPhysicalMemory );
			var used = FileSize.Calculation( workingSetBytes );
			// The working set as a percentage of total physical memory.
			var rate = FileSize.GeParcent( workingSetBytes, my_comp.TotalPhysicalMemory );

			return $"{used} ({rate:0.00}%) / {total}";
		}

		#region ディスク情報

		public class DiskInfo
		{
			public long Total { get; set; }
			public long Usage { get; set; }
			public long Available { get; set; }
			public DiskInfo() { }
			public DiskInfo( long total, long usage, long available )
			{
				Total = total;
				Usage = usage;
				Available = available;
			}
			public override string ToString()
			{
				return $"Total: {Total} / Usage: {Usage} / Available: {Available}";
			}
		}

		/// <summary> ディスク情報を取得する </summary>
		public static DiskInfo Disk( string currentDirectory )
		{
			var driveinfo = new DriveInfo( currentDirectory );
			if( !driveinfo.IsReady )
			{
				// A drive that is not ready gives all zeros.
				return new DiskInfo();
			}

			var total = driveinfo.TotalSize;
			var available = driveinfo.AvailableFreeSpace;
			var usage = total - available;

			return new DiskInfo( total, usage, available );
		}

		/// <summary> ディスク情報を取得する </summary>
		/// <returns>(現在のドライブ) Total: ? / Usage: ?(??.??%) / Available:(空き容量) ?(??.??%)</returns>
		public static string GetDiskInfo( string currentDirectory )
		{
			if( currentDirectory == null || currentDirectory.Length == 0 )
			{
				// Null or empty input gives placeholder text instead of querying a drive.
				return "Total: _ / Usage: _ / Available: _";
			}

			if( currentDirectory.StartsWith( @"\\" ) )
			{
				// Paths starting with two backslashes are refused up front, because DriveInfo does
				// not accept UNC paths.
				return "未対応のパス形式です";
			}

			var strlst = new List<object>();
			var driveinfo = new DriveInfo( currentDirectory );

			// ドライブの情報をすべて取得
			if( !driveinfo.IsReady )
			{
				// A drive that is not ready gives an empty string, unlike the placeholder above.
				return string.Empty;
			}

			// 合計サイズ
			var total_disksize = driveinfo.TotalSize;
			var fun = FileSize.Calculation( total_disksize );
			strlst.Add( $"Total: {fun}" );

			// 利用可能サイズ
			var available_disksize = driveinfo.AvailableFreeSpace;
			var usage_disksize = total_disksize - available_disksize;
			fun = FileSize.Calculation( usage_disksize );
			strlst.Add( $" / Usage: {fun}" );
			var percent = FileSize.GeParcent( usage_disksize, total_disksize );
			strlst.Add( $" ({percent:00.00}%)" );

			// 容量
			fun = FileSize.Calculation( available_disksize );
			strlst.Add( $" / Available: {fun}" );
			percent = FileSize.GeParcent( available_disksize, total_disksize );
			strlst.Add( $" ({percent:00.00}%)" );

			// Joins the pieces with no separator. Each piece already carries its own " / " or
			// space.
			return UString.Combine( strlst );
		}

		#endregion


		/// <summary>
		/// As async void, this gives the caller nothing to await, and its results appear only on
		/// the console.
		/// </summary>
		public static async void GetSourceCodeCount( string path )
		{
			using( var task =
			Task.Run( async () =>
			{
				// A file is excluded when its directory path contains any of these strings
				// anywhere, so "py" also excludes a folder such as "copy".
				var denyList = new List<string> { ".vs", ".git", "packages", "py", "obj" };
				var extentions = new List<string> { ".cs", ".js", ".php", ".inc", ".html", ".htm" };
				var files = IO.GetAllFileInfo( path );
				var cs = files.Where(
					f =>
						!denyList.Any( p => f.DirectoryName.Contains( p ) ) &&
						extentions.Any( e => f.Extension.EndsWith( e ) )
				)
				.ToList();



				// This query is lazy, so the max, min and sum below each read every file again.
				var line =
					cs.Select(
						f => (
							File: f.FullName,
							Rows: Log.ReadLines( f.FullName, 0, CharCode.UTF8 ).Where( l => l.Trim() != string.Empty ).Count()
						)
					);

				var max = line.OrderByDescending( f => f.Rows ).FirstOrDefault();
				var min = line.OrderBy( f => f.Rows ).FirstOrDefault();
				var totalRows = line.Select( f => f.Rows ).Sum();

				Console.WriteLine( $"files: {cs.Count():#,0}" );
				Console.WriteLine( $"totalRows: {totalRows:#,0}" );
				// Integer average of the row counts, and zero when no files match.
				Console.WriteLine( $"average: {( cs.Count > 0 ? totalRows / cs.Count() : 0 ):#,0}" );
				// With no files, max and min are default tuples, with 0 rows and a null file.
				Console.WriteLine( $"max: {max.Rows:#,0}, {max.File}" );
				Console.WriteLine( $"min: {min.Rows:#,0}, {min.File}" );

				await Task.Delay( 100 );
			} ) )
			{
				await task;
			}
			;
		}
	}
}
