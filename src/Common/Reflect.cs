/*
 * Reflection extensions that read Description and Browsable attributes, and list, print, read and
 * copy the properties and fields of any object. Methods built on typeof(T) see the compile-time
 * type at the call site. GetProperties and ToString use the runtime type through GetType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace calvaVan.Common
{
	public static class Reflect
	{
		/// <summary> Description属性を取得 </summary>
		public static DescriptionAttribute GetFieldDescription( this FieldInfo field )
		{
			return field?.GetCustomAttributes( typeof( DescriptionAttribute ), false ).Cast<DescriptionAttribute>().FirstOrDefault();
		}

		/// <summary> Description属性を取得 </summary>
		public static string GetFieldDescription<T>( this T field )
		{
			// For an enum value, ToString gives the member name, which GetField resolves. With no
			// such field or no attribute, the result is an empty string.
			return GetFieldDescription( typeof( T ).GetField( field.ToString() ) )?.Description ?? string.Empty;
		}

		/// <summary> Browsable属性を取得 </summary>
		public static BrowsableAttribute GetFieldBrowsable( this FieldInfo field )
		{
			return field?.GetCustomAttributes( typeof( BrowsableAttribute ), false ).Cast<BrowsableAttribute>().FirstOrDefault();
		}

		/// <summary> プロパティからDescriptiomを取得する </summary>
		public static string GetPropDescription( this PropertyInfo prop )
		{
			var des = prop.GetCustomAttributes( typeof( DescriptionAttribute ), false ).Cast<DescriptionAttribute>().FirstOrDefault();
			// Returns null both when the attribute is absent and when its text is empty.
			return des != null && des.Description.Length > 0 ? des.Description : null;
		}


		/// <summary> オブジェクトのプロパティ情報を取得 </summary>
		public static IEnumerable<PropertyInfo> GetProperties( this object obj, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance )
		{
			if( obj == null )
			{
				return new List<PropertyInfo>();
			}

			var table = obj.GetType().GetProperties( bindingFlags );
			// Puts first the properties declared by a type that derives straight from object. For
			// B : A : object, A's properties come first, then B's.
			var parent = table.Where( p => p.DeclaringType.BaseType == typeof( object ) );
			var current = table.Except( parent );

			var list = new List<PropertyInfo>();
			list.AddRange( parent );
			list.AddRange( current );
			return list;
		}

		/// <summary> オブジェクトのプロパティ情報を文字列として取得 </summary>
		/// <param name="obj">オブジェクト</param>
		/// <param name="crlf">true=改行</param>
		/// <returns>Name => , Name => </returns>
		public static string ViewProp<T>( this T obj, bool crlf = false )
		{
			string ret;
			try
			{
				var table = typeof( T ).GetProperties();
				var builder = new StringBuilder();

				foreach( var prop in table )
				{
					var val = prop.GetValue( obj );

					//型がList<string>の場合
					if( prop.PropertyType == typeof( List<string> ) )
					{
						// Shows a list like "[0] => a, [1] => b". A null list throws and ends up
						// in the catch below.
						val = string.Join( ", ", ( (List<string>)val ).Select( (x, i) => $"[{i}] => {x}" ) );
					}
					//型がDictionary<string,string>の場合
					else if( prop.PropertyType == typeof( Dictionary<string, string> ) )
					{
						val = string.Join( ", ",
							( (Dictionary<string, string>)val ).Select(
								x => "[" + x.Key + "] => " + ( x.Value ?? x.Value )
							)
						);
					}

					var sprt = crlf ? Environment.NewLine : " | ";
					builder.Append( $"{prop.Name} => {val}{sprt}" );
				}
				// Only newline mode trims its trailing separator. In the other mode the string
				// keeps its last " | ".
				ret = crlf ? builder.ToString().Substring( 0, builder.Length - Environment.NewLine.Length ) : builder.ToString();
			}
			catch( Exception )
			{
				// Any failure falls back to the object's own ToString.
				ret = $"{obj}";
			}
			return ret;
		}

		/// <summary> オブジェクトのフィールドを取得 </summary>
		public static object SearchField<T>( this T obj, string name )
		{
			// Finds only non-public fields, instance or static. Public ones are not found.
			return typeof( T ).GetField( name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic )?.GetValue( obj );
		}

		/// <summary> オブジェクトのプロパティを取得 </summary>
		public static object SearchProperty<T>( this T obj, string name )
		{
			var tp = typeof( T ).GetProperty( name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic );
			return tp?.GetValue( obj );
		}

		/// <summary> プロパティの値をディープコピー </summary>
		public static T Clone<T>( this T obj ) where T : new()
		{
			// Assigns each readable and writable property, so reference-typed values are shared
			// between the copy and the source.
			var ret = new T();
			var tables = typeof( T ).GetProperties();

			foreach( var property in tables )
			{
				if( property.CanWrite && property.CanRead )
				{
					property.SetValue( ret, property.GetValue( obj ) );
				}
			}

			return ret;
		}

		public static string ToString<T>( this T obj )
		{
			// An ordinary obj.ToString() call binds to the instance method. This is reached only
			// through an explicit static or generic call, and it prints one "[ Name ] value" line
			// per runtime property.
			return string.Join( Environment.NewLine, obj.GetType().GetProperties().Select( p => $"[ {p.Name} ] {p.GetValue( obj )}" ) );
		}
	}
}
