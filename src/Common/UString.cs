/*
 * String extensions for repeating a character, counting a character against a limit, joining
 * sequences without empty items, case-insensitive search, slash conversion, GUID format checks and
 * re-encoding. EscapeTilda also renames a file on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace calvaVan.Common
{
	/// <summary> String メソッド機能 </summary>
	public static class UString
	{
		/// <summary> 文字列を x 個リピート </summary>
		public static string Repeat( char chara, int times = 2 )
		{
			// A count below 1 still gives one character, so Repeat('-', 0) returns "-".
			if( times < 1 ) return chara.ToString();
			var str = new string( chara, times );
			return str;
		}

		/// <summary> 文字の数をチェック </summary>
		public static bool ContainsCount( this string str, char chara, int count, Compare compare = Compare.EQU )
		{
			switch( compare )
			{
				case Compare.EQU:
					return str.Where( c => c == chara ).Count() == count;
				case Compare.GTR:
					return str.Where( c => c == chara ).Count() > count;
				default:
					// Any value other than EQU or GTR, LSS included, means "fewer than".
					return str.Where( c => c == chara ).Count() < count;
			}
		}

		/// <summary> 文字列を結合する </summary>
		/// <param name="separater">区切り文字</param>
		public static string Combine<T>( this IEnumerable<T> strings, string separater = "" )
		{
			// A null sequence passes this check and then throws in Where.
			if( strings != null && strings.Count() == 0 )
			{
				return string.Empty;
			}

			// Drops items whose text is null or empty, so {"a", "", null, 3} becomes "a3".
			return string.Join( separater, strings.Where( s => !string.IsNullOrEmpty( s?.ToString() ) ) );
		}

		/// <summary> 文字列を結合する </summary>
		public static string Combine( string format, IEnumerable<dynamic> strings )
		{
			if( strings == null )
			{
				throw new NullReferenceException();
			}

			var builder = new StringBuilder();
			// The items fill the {0}, {1}, … placeholders in order.
			builder.AppendFormat( format, strings.ToArray() );
			return builder.ToString();
		}

		/// <summary> 文字列の包含を判定 </summary>
		public static bool Contains( this string str, string compare, StringComparison comparison = StringComparison.OrdinalIgnoreCase )
		{
			// A one-argument call such as s.Contains("x") binds to the case-sensitive instance
			// method. This extension is reached only when a comparison is passed.
			return str.IndexOf( compare, comparison ) != -1;
		}

		/// <summary> スラッシュをバックスラッシュに置き換える </summary>
		public static string Backslash( this string value )
		{
			return value.Replace( "/", @"\" );
		}

		/// <summary> バックスラッシュをスラッシュに置き換える </summary>
		public static string Slash( this string value )
		{
			return value.Replace( @"\", "/" );
		}

		public static string EscapeTilda( this string srcts )
		{
			try
			{
				// Swaps the wave dash (U+301C) for the fullwidth tilde (U+FF5E), then renames the
				// file to match. Any exception leaves the original path as the result.
				var newts = srcts.Replace( "〜", "～" );
				System.IO.File.Move( srcts, newts );
				srcts = newts;
			}
			catch { }
			return srcts;
		}

		/// <summary>
		/// Matches the bare 8-4-4-4-12 hex form, with no braces.
		/// </summary>
		private static readonly Regex _regexGuid = new Regex(
			@"^[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}$"
		);

		public static bool IsGuid( string value )
		{
			return _regexGuid.IsMatch( value );
		}

		/// <summary> エンコーディングを変換する </summary>
		public static string ConvertEncoding( this string source, Encoding destination )
		{
			// Encodes through Shift_JIS before converting, so characters that Shift_JIS cannot
			// represent do not come through intact.
			var original = Encoding.GetEncoding( "Shift_JIS" );
			var bytes = original.GetBytes( source );
			var convertedBytes = Encoding.Convert( original, destination, bytes );

			return destination.GetString( convertedBytes );
		}

		public enum Compare
		{
			/// <summary>等しい</summary>
			EQU,
			/// <summary>より大きい</summary>
			GTR,
			/// <summary>より少ない</summary>
			LSS,
		}
	}
}
