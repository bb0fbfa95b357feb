using System.Xml.Serialization;

namespace Renlerio.MSCrm.Core.OfflineSync
{
	/// <summary>
	/// A setting of the configurator site, by name and value.
	/// </summary>
	public sealed class ServerSetting
	{
		public ServerSetting()
		{
		}

		public ServerSetting(string name, string value)
		{
			Name = name;
			Value = value;
		}

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("value")]
		public string Value { get; set; }
	}
}
