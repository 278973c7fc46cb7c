/*
 * Recursive Euclid; Gcd(12, 18) returns 6.
 */
namespace calvaVan.Common
{
	public class MathEx
	{
		public static long Gcd( long x, long y )
		{
			if( y == 0 ) return x;
			return Gcd( y, x % y );
		}
	}
}
