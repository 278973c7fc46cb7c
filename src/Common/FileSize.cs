/*
 * Scales a byte count into a value and unit by dividing by 1024 while the value exceeds 1000, and
 * stores the result in Size, Unit and Display.
 */
using System;
using System.Collections.Generic;

namespace calvaVan.Common
{
	public class FileSize
	{
		private readonly List<string> _units = new List<string> { "Byte", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB", "RB", "QB" };

		private int _unitIndex;

		public double Size { get; private set; }

		public string Unit { get; private set; }

		public string Display { get; private set; }

		public FileSize( FileSizeUnit startUnit = FileSizeUnit.Byte )
		{
			_unitIndex = (int)startUnit;
			Unit = _units[ _unitIndex ];
		}

		private FileSize Calculation( double size )
		{
			Size = size;
			if( size > 1000 )
			{
				// Scaling stops at the last unit, so huge values stay above 1000 QB.
				if( _unitIndex + 1 < _units.Count )
				{
					_unitIndex++;
					// Rounds to two decimals on each step. For 1,500,000 bytes: 1464.84 KB, then
					// 1.43 MB.
					Size = Math.Round( size / 1024 * 100 ) / 100;
					return Calculation( Size );
				}
			}

			Unit = _units[ _unitIndex ];
			Display = $"{Size}{Unit}";
			return this;
		}


		/// <summary>計算メソッド</summary>
		public static FileSize Calculation( long length )
		{
			var result = new FileSize( FileSizeUnit.Byte );
			return result.Calculation( (double)length );
		}

		public static double GeParcent( double count, double total )
		{
			// A total of zero gives Infinity, or NaN when count is also zero.
			return count / total * 100;
		}

		public override string ToString()
		{
			return Display;
		}

		public enum FileSizeUnit
		{
			Byte,
			KB,
			MB,
			GB,
			TB,
			PB,
			EB,
			ZB,
			YB,
			RB,
			QB,
		}
	}
}
