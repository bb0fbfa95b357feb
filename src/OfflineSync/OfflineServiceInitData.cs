/*
 * XML-serializable record of when offline service initialization ran, for which CRM organization
 * and on which machine.
 */
using System;
using System.Xml.Serialization;

namespace Renlerio.MSCrm.Core.OfflineSync
{
	[XmlRoot]
	public class OfflineServiceInitData
	{
		[XmlAttribute("initDateTime")]
		public DateTime InitDateTime { get; set; }

		[XmlElement("crmOrganizationName")]
		public String CrmOrganizationName { get; set; }

		[XmlElement("machineName")]
		public String MachineName { get; set; }
	}
}
