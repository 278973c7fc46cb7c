/*
 * Pulls icons out of a system DLL through ExtractIconEx and turns them into managed Icon objects,
 * which it can also save as PNG files. The DLL path and its icon count are shared static state set
 * by Initialize. The static constructor first points them at imageres.dll in the system folder.
 * GetIcon, GetAllIcons and Save then read whichever DLL was set last. Each native handle is
 * wrapped and cloned into a managed Icon, then freed with DestroyIcon, so the returned icons do
 * not depend on the handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace calvaVan.Common
{
	public class Icons
	{
		#region Win32API

		[DllImport( "shell32.dll", CharSet = CharSet.Auto )]
		private static extern uint ExtractIconEx( string lpszFile, int nIconIndex, IntPtr phiconLarge, IntPtr[] phiconSmall, uint nIcons );

		[DllImport( "shell32.dll", CharSet = CharSet.Auto )]
		private static extern uint ExtractIconEx( string lpszFile, int nIconIndex, IntPtr phiconLarge, IntPtr phiconSmall, uint nIcons );

		[DllImport( "shell32.dll", CharSet = CharSet.Auto )]
		private static extern uint ExtractIconEx( string lpszFile, int nIconIndex, out IntPtr phiconLarge, out IntPtr phiconSmall, int nIcons );

		[DllImport( "user32.dll", CharSet = CharSet.Auto )]
		private static extern bool DestroyIcon( IntPtr handle );

		#endregion

		public Icon Large { get; set; }

		public Icon Small { get; set; }

		public int TotalCount { get; set; }

		public static bool IsDisposed { get; private set; }

		private static string _dllPath;

		private static uint _count;

		/// <summary>パス</summary>
		private static readonly string _defaultSystemPath;

		static Icons()
		{
			_defaultSystemPath = Environment.GetFolderPath( Environment.SpecialFolder.System );
			Initialize( "imageres.dll" );
		}

		public Icons()
		{
			// Copies the count at construction time, so a later Initialize call does not update
			// instances that already exist.
			TotalCount = (int)_count;
		}

		public Icons( Icon large, Icon small ) : this()
		{
			Large = large;
			Small = small;
		}

		/// <summary>処理する前のメソッド</summary>
		public static void Initialize( string value )
		{
			_dllPath = Path.Combine( _defaultSystemPath, value ?? "" );
			// An index of -1 with null output pointers makes ExtractIconEx return the number of
			// icons in the file without extracting any.
			_count = ExtractIconEx( _dllPath, -1, IntPtr.Zero, IntPtr.Zero, 1 );
		}

		/// <summary>アイコンを保存する </summary>
		/// <returns>true=保存された</returns>
		public static bool Save( Icon icon, string fileName, string saveDirectory )
		{
			if( !Directory.Exists( saveDirectory ) )
			{
				// A missing directory throws, while a failure during the write only returns false.
				throw new Exception( $"saveDirectory が存在しません. => {saveDirectory}" );
			}
			try
			{
				var fileFullPath = Path.Combine( saveDirectory, fileName );
				using( var b = icon.ToBitmap() )
				{
					// Always writes PNG data, whatever extension fileName has.
					b.Save( fileFullPath, ImageFormat.Png );
				}
				return true;
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
				return false;
			}
		}

		public static void Save( string saveDirectory )
		{
			if( !Directory.Exists( saveDirectory ) )
			{
				Directory.CreateDirectory( saveDirectory );
			}

			var iconList = GetAllIcons();
			if( iconList.Count == 0 )
			{
				return;
			}

			for( int i = 0; i < iconList.Count; i++ )
			{
				var icon = iconList[ i ];
				// Names files by list position, such as 005.png. These positions shift after any
				// null handle that GetAllIcons skipped.
				Save( icon, $"{i:#000}.png", saveDirectory );
			}
		}

		/// <summary>指定IDxのアイコンを返す</summary>
		public static Icons GetIcon( int idx )
		{
			Icon iconLarge = null;
			Icon iconSmall = null;

			try
			{
				// アイコン抜き出し
				var count = ExtractIconEx( _dllPath, idx, out var iconLargePtr, out var iconSmallPtr, 1 );
				// When nothing is extracted, the result has null Large and Small.
				if( count == 0 )
				{
					return new Icons();
				}

				// アイコンから Icon タイプのオブジェクトに変更
				using( var buf1 = Icon.FromHandle( iconLargePtr ) )
				using( var buf2 = Icon.FromHandle( iconSmallPtr ) )
				{
					// Clones before the using blocks end and the handles are destroyed, so the
					// returned icons keep their own copies.
					iconLarge = (Icon)buf1.Clone();
					iconSmall = (Icon)buf2.Clone();

					// 破棄
					DestroyIcon( iconLargePtr );
					DestroyIcon( iconSmallPtr );
				}
			}
			catch( Exception e )
			{
				Console.WriteLine( e );
			}
			// After an exception, either icon may still be null.
			return new Icons( iconLarge, iconSmall );
		}

		/// <summary> 指定IDxのアイコンを返す </summary>
		public static Icon GetIconSmall( int idx )
		{
			try
			{ return GetIcon( idx ).Small; }
			catch { return null; }
		}

		/// <summary>指定IDxのアイコンを返す</summary>
		public static Icon GetIconLarge( int idx )
		{
			try
			{ return GetIcon( idx ).Large; }
			catch { return null; }
		}

		/// <summary>.dll内のix全てを返す</summary>
		public static List<Icon> GetAllIcons()
		{
			var arrays = new List<Icon>();
			if( _count == 0 )
			{
				return arrays;
			}

			var icons = new IntPtr[ (int)_count ];
			// Fetches only small icons, for every index, in one call.
			ExtractIconEx( _dllPath, 0, IntPtr.Zero, icons, _count );

			for( uint i = 0; i < _count; i++ )
			{
				if( icons[ i ] == IntPtr.Zero ) continue;

				using( var icon = Icon.FromHandle( icons[ i ] ) )
				{
					arrays.Add( (Icon)icon.Clone() );
					DestroyIcon( icons[ i ] );
				}
			}

			return arrays;
		}
	}
}
