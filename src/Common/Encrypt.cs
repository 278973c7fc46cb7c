/*
 * Encrypts and decrypts strings with Rijndael using a key and IV derived from a password, and
 * makes random hex strings. Encode and Decode both call GenerateKeyFromPassword with the scheme's
 * default key and block sizes, so text encoded under one password decodes only with the same
 * password. Encode returns Base64, and Decode expects Base64.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace calvaVan.Common
{
	public static class Encrypt
	{
		static Encrypt()
		{
		}

		/// <summary> パスワードを発行して返す </summary>
		public static string GeneratePassWord()
		{
			// Keeps the first 10 of the 32 hex digits that a GUID gives in "N" format, which has
			// no hyphens.
			string password = Guid.NewGuid().ToString( "N" ).Substring( 0, 10 ); // パスワード作成

			var sha256 = SHA256.Create();
			var data = Encoding.UTF8.GetBytes( password );
			var nives = sha256.ComputeHash( data );
			// Returns the SHA-256 of those 10 characters as 64 lowercase hex digits, not the
			// 10-character string itself.
			return string.Concat( nives.Select( b => $"{b:x2}" ) );
		}


		#region 初期化
		private static byte[][] GenerateKeyFromPassword( string password, int keySize, int blockSize )
		{
			var salt = Encoding.UTF8.GetBytes( "melvomex3testdesu" );
			// Both GetBytes calls read one PBKDF2 stream in turn. With a 256-bit key and a 128-bit
			// block, the key is the first 32 bytes and the IV is the next 16.
			var key = new Rfc2898DeriveBytes( password, salt ) { IterationCount = 999 };
			return new byte[][]
			{
				key.GetBytes( keySize / 8 ), key.GetBytes( blockSize / 8 ),
			};
		}
		#endregion

		/// <summary> 暗号化 </summary>
		public static string Encode( string inputString, string password )
		{
			if( inputString == null )
			{
				return null;
			}

			var scheme = new RijndaelManaged();
			var key = GenerateKeyFromPassword( password, scheme.KeySize, scheme.BlockSize );

			scheme.Key = key[0];
			scheme.IV = key[1];
			var src = Encoding.UTF8.GetBytes( inputString );

			string outputString;
			using( var encryptor = scheme.CreateEncryptor() )
			{
				// The final transform pads the last block, so even an empty string yields one full
				// block of ciphertext.
				var encrypt = encryptor.TransformFinalBlock( src, 0, src.Length );
				outputString = System.Convert.ToBase64String( encrypt );
			}
			return outputString;
		}

		/// <summary> 複合化 </summary>
		public static string Decode( string inputString, string password )
		{
			if( inputString == null )
			{
				return null;
			}
			try
			{
				var scheme = new RijndaelManaged();
				var key = GenerateKeyFromPassword( password, scheme.KeySize, scheme.BlockSize );
				scheme.Key = key[0];
				scheme.IV = key[1];
				var src = System.Convert.FromBase64String( inputString );

				string outputString;
				using( var encryptor = scheme.CreateDecryptor() )
				{
					var encrypt = encryptor.TransformFinalBlock( src, 0, src.Length );
					outputString = Encoding.UTF8.GetString( encrypt );
				}
				return outputString;
			}
			catch( FormatException )
			{
				// Text that is not valid Base64 comes back unchanged. A wrong password fails at
				// the padding check instead, and that exception is not caught here.
				return inputString;
			}
		}
	}
}
