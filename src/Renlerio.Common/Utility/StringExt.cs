using System;
using System.Text;

namespace Renlerio.Common.Utility
{
	/// <summary>
	/// Extension methods of strings.
	/// </summary>
	public static class StringExt
	{
		/// <summary>
		/// Compares two texts ignoring case; two nulls are equal.
		/// </summary>
		public static bool AreEqual(this string text, string other)
		{
			return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The Base64 form of the text's UTF-8 bytes; null stays null.
		/// </summary>
		public static string Base64Encode(this string text)
		{
			return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// The text whose UTF-8 bytes the Base64 form holds; null stays null.
		/// </summary>
		public static string Base64Decode(this string base64)
		{
			return base64 == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(base64));
		}
	}
}
