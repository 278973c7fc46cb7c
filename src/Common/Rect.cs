/*
 * Geometry helpers for WinForms layout: centering a size in a rectangle, screen or container, and
 * scaling sizes by aspect ratio. The screen overloads all lead into GetCenter_Screen(Rectangle,
 * Size). GetSizeFixedWidth(Bitmap) builds on the bitmap overload of GetScalingSize.
 */
using System.Drawing;
using System.Windows.Forms;

namespace calvaVan.Common
{
	public class Rect
	{
		public Rect()
		{
		}

		/// <summary> 画面サイズの中央位置を求める </summary>
		public static Point GetCenter_Screen( Rectangle parent, Size size )
		{
			// Adds parent.X and parent.Y so the point is correct on screens whose origin is not
			// 0,0. A child larger than the parent gives negative coordinates.
			return new Point( ( parent.Width - size.Width ) / 2 + parent.X, ( parent.Height - size.Height ) / 2 + parent.Y );
		}

		/// <summary> 画面サイズの中央位置を求める(0以下を返さない) </summary>
		public static Point GetCenter_Screen_Adjust( Rectangle parent, Size size )
		{
			var pt = GetCenter_Screen( parent, size );
			return new Point( pt.X > 0 ? pt.X : 0, pt.Y > 0 ? pt.Y : 0 );
		}

		public static Point GetCenter_Screen( Form form, bool mouseArea = false )
		{
			return GetCenter_Screen( form as Control, mouseArea );
		}

		public static Point GetCenter_Screen( Control ctrl, bool mouseArea = false )
		{
			// mouseArea picks the screen under the cursor. Otherwise the primary screen is used.
			var bounds = mouseArea
				? Screen.GetBounds( Control.MousePosition )
				: Screen.PrimaryScreen.Bounds;
			return GetCenter_Screen( bounds, ctrl.Size );
		}

		/// <summary> 親サイズの中央位置を求める </summary>
		public static Point GetCenter_Container( Size parent, Size child )
		{
			return new Point( ( parent.Width - child.Width ) / 2, ( parent.Height - child.Height ) / 2 );
		}

		public static Point GetCenter_Container_Horizontal( Rectangle parent, Rectangle child )
		{
			// Leaves out the vertical scrollbar width before centering, and keeps the child's Y.
			return new Point( ( parent.Width - child.Width - SystemInformation.VerticalScrollBarWidth ) / 2, child.Y );
		}

		/// <summary>比率指定の縮小サイズを返す</summary>
		public static Size GetScalingSize( Size parent, Size child )
		{
			// Uses integer division. For parent 1920x1080 and child 400x400: w=711 and h=225, and
			// 711>400, so the result is 400x225.
			int w = ( parent.Width * child.Height ) / parent.Height;
			int h = ( parent.Height * child.Width ) / parent.Width;

			return w <= child.Width ? new Size( w, child.Height ) : new Size( child.Width, h );
		}

		public static Size GetSizeFixedWidth( Size size, int dstWidth, int additional = 0 )
		{
			return new Size( dstWidth, ( ( size.Height * dstWidth ) / size.Width ) + additional );
		}

		/// <summary> 引数 width に対する比が w / h となるサイズを求める </summary>
		public static int CalculationFromRatio( int width, double w = 16, double h = 9 )
		{
			// With the defaults, width 1920 gives 1080.
			return (int)( width / ( w / h ) );
		}

		/// <summary> 画像のサイズを変更 </summary>
		private static Size _defaultSize = new Size( 512, 512 );

		public static Size GetScalingSize( Bitmap bmp, Size dstSize, float defaultScale = 1f )
		{
			if( bmp == null )
			{
				return _defaultSize;
			}

			int w, h;
			var zoomX = (double)bmp.Width / dstSize.Width;
			var zoomY = (double)bmp.Height / dstSize.Height;
			// Divides by the larger ratio so the result fits both limits. Example: 2000x1000 into
			// 500x500 gives zoom 4, so 500x250.
			var zoom = zoomX > zoomY ? zoomX : zoomY;
			w = (int)( bmp.Width / zoom * defaultScale );
			h = (int)( bmp.Height / zoom * defaultScale );
			return new Size( w, h );
		}

		/// <summary> 幅を固定したサイズ返すを求める </summary>
		public static Size GetSizeFixedWidth( Bitmap bmp, Size dstSize, float defaultScale = 1f )
		{
			var size = GetScalingSize( bmp, dstSize, defaultScale );
			// Landscape results are returned as they are. A portrait result narrower than the
			// target is widened to the target width, and its height grows by the same factor.
			if( size.Width > size.Height )
			{
				return size;
			}

			if( size.Width < dstSize.Width )
			{
				var width = dstSize.Width;
				var height = size.Height * width / size.Width;
				return new Size( width, height );
			}

			return size;
		}
	}
}
