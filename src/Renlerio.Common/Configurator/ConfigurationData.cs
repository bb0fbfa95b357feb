using System.Xml;
using System.Xml.Serialization;

namespace Renlerio.Common.Configurator
{
	/// <summary>
	/// The header of a stored product configuration: the data part of its XML, as its attributes
	/// and elements.
	/// </summary>
	[XmlRoot("data")]
	public class ConfigurationData
	{
		[XmlAnyAttribute]
		public XmlAttribute[] Attributes { get; set; }

		[XmlAnyElement]
		public XmlElement[] Elements { get; set; }
	}
}
