using System;
using System.Security.Cryptography;
using System.Text;

namespace RenriVo.AssistantSystem.J.JInOut
{
	/// <summary>
	/// The body encoding that the game client and its servers share: UTF-8 text (JSON) carried as
	/// Base64. H is the check value a server may send with a body in its HASH header: the MD5 of the
	/// UTF-8 text, as lowercase hex.
	/// </summary>
	public class Encoder
	{
		public static string Encode (string text)
		{
			return Convert.ToBase64String (Encoding.UTF8.GetBytes (text));
		}

		/// <summary>
		/// Text that is not Base64 decodes to an empty string.
		/// </summary>
		public static string Decode (string text)
		{
			if (string.IsNullOrEmpty (text)) {
				return string.Empty;
			}
			try {
				return Encoding.UTF8.GetString (Convert.FromBase64String (text));
			} catch (FormatException) {
				return string.Empty;
			}
		}

		public static string H (string text)
		{
			byte[] hash;
			using (MD5 md5 = MD5.Create ()) {
				hash = md5.ComputeHash (Encoding.UTF8.GetBytes (text));
			}
			StringBuilder sb = new StringBuilder (hash.Length * 2);
			for (int i = 0; i < hash.Length; i++) {
				sb.Append (hash [i].ToString ("x2"));
			}
			return sb.ToString ();
		}
	}
}
