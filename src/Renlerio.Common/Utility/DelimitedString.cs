/*
 * Joins text items with a delimiter, either one at a time through the chainable Append or all at
 * once through Build.
 */
using System.Collections.Generic;
using System.Text;

namespace Renlerio.Common.Utility
{
	/// <summary>
	/// Builds a text of items joined by a delimiter.
	/// </summary>
	public class DelimitedString
	{
		private readonly string _delimiter;
		private readonly StringBuilder _text = new StringBuilder();

		public DelimitedString(string delimiter)
		{
			_delimiter = delimiter;
		}

		public DelimitedString Append(string item)
		{
			// The check is on the text's length, so an empty first item gets no delimiter after
			// it: Append("") then Append("b") gives "b".
			if (_text.Length > 0)
				_text.Append(_delimiter);
			_text.Append(item);
			return this;
		}

		public override string ToString()
		{
			return _text.ToString();
		}

		public static string Build(IEnumerable<string> items, string delimiter)
		{
			return string.Join(delimiter, items);
		}
	}
}
