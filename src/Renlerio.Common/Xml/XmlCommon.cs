using System.IO;
using System.Xml.XPath;

namespace Renlerio.Common.Xml
{
	/// <summary>
	/// Reading values out of XML text.
	/// </summary>
	public static class XmlCommon
	{
		/// <summary>
		/// A navigator over the XML text.
		/// </summary>
		public static XPathNavigator GetNavigator(string xml)
		{
			using (var reader = new StringReader(xml))
				return new XPathDocument(reader).CreateNavigator();
		}

		/// <summary>
		/// The text of the first node the XPath expression selects, or the default when none.
		/// </summary>
		public static string GetNodeValue(XPathNavigator navigator, string xpath, string defaultValue)
		{
			var node = navigator.SelectSingleNode(xpath);
			return node == null ? defaultValue : node.Value;
		}

		/// <summary>
		/// The value of the current element's attribute, or the default when it has none.
		/// </summary>
		public static string GetAttributeValue(this XPathNavigator navigator, string name, string defaultValue)
		{
			if (!navigator.MoveToAttribute(name, string.Empty))
				return defaultValue;

			var value = navigator.Value;
			navigator.MoveToParent();
			return value;
		}
	}
}
