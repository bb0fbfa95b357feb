/*
 * Carries two configuration strings through XML serialization as the site and settings elements
 * under a config root. The fields hold the encoded text: the Encoded properties read and write it
 * unchanged for the serializer, while SiteConfiguration and SiteSettingsConfiguration run
 * Base64Encode on set and Base64Decode on get.
 */
using System;
using System.Xml.Serialization;
using Renlerio.Common.Utility;

namespace Renlerio.MSCrm.Core.OfflineSync
{
	[XmlRoot("config")]
	public sealed class ConfigExchange
	{
		private String _siteConfiguration;

		private String _siteSettingsConfiguration;

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create instances when
		/// reading XML.
		/// </summary>
		public ConfigExchange()
		{
			
		}

		public ConfigExchange(String siteConfiguration, String siteSettingsConfiguration)
		{
			SiteConfiguration = siteConfiguration;
			SiteSettingsConfiguration = siteSettingsConfiguration;
		}

		[XmlElement("site")]
		public String SiteConfigurationEncoded
		{
			get { return _siteConfiguration; }
			set { _siteConfiguration = value; }
		}

		[XmlIgnore]
		public String SiteConfiguration
		{
			get { return _siteConfiguration.Base64Decode(); }
			set { _siteConfiguration = value.Base64Encode(); }
		}

		[XmlElement("settings")]
		public String SiteSettingsConfigurationEncoded
		{
			get { return _siteSettingsConfiguration; }
			set { _siteSettingsConfiguration = value; }
		}

		[XmlIgnore]
		public String SiteSettingsConfiguration
		{
			get { return _siteSettingsConfiguration.Base64Decode(); }
			set { _siteSettingsConfiguration = value.Base64Encode(); }
		}
	}
}
