// The configuration worker that SysWorker loads by name from the Crm50 binding's assembly, which
// the CRM stand-in provides. It is the product's own logic and works only through ICrmServiceProxy.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Renlerio.Common.Configurator;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Sdk.Crm50.Sys
{
	/// <summary>
	/// Keeps a product configuration in an exp_configuration record related to the configured
	/// record: the XML (compressed as Base64 GZip when asked), and its header part on its own.
	/// </summary>
	public class ConfigurationWorkerImpl : Core.Sys.IConfigurationWorker
	{
		private static readonly CrmName ConfigurationEntity = new CrmName("exp_configuration");
		private const string EntityNameAttribute = "exp_configuredentityname";
		private const string EntityIdAttribute = "exp_configuredentityid";
		private const string ConfigAttribute = "exp_config";
		private const string CompressedAttribute = "exp_compressed";
		private const string HeaderAttribute = "exp_header";

		/// <summary>
		/// The library stores configurations compressed unless told otherwise.
		/// </summary>
		private const bool CompressByDefault = true;

		public ConfigurationData GetConfigurationHeader(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId)
		{
			var record = find(proxy, configuredEntityName, configuredEntityId, HeaderAttribute);
			return record == null ? null : readHeader(record.GetString(HeaderAttribute));
		}

		public string GetConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId)
		{
			var record = find(proxy, configuredEntityName, configuredEntityId, ConfigAttribute, CompressedAttribute);
			if (record == null)
				return null;

			var text = record.GetString(ConfigAttribute);
			return record.GetBoolean(CompressedAttribute) == true ? decompress(text) : text;
		}

		public string GetConfigurationEx(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, out ConfigurationData data)
		{
			var configuration = GetConfiguration(proxy, configuredEntityName, configuredEntityId);
			data = configuration == null ? null : readHeader(headerOf(configuration));
			return configuration;
		}

		public void SaveConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, string configuration, int saveAttempts)
		{
			SaveConfiguration(proxy, configuredEntityName, configuredEntityId, configuration);
		}

		public void SaveConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, string configuration, bool compress, int saveAttempts)
		{
			SaveConfiguration(proxy, configuredEntityName, configuredEntityId, configuration, compress);
		}

		public void DeleteConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, int saveAttempts)
		{
			DeleteConfiguration(proxy, configuredEntityName, configuredEntityId);
		}

		public void SaveConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, string configuration)
		{
			SaveConfiguration(proxy, configuredEntityName, configuredEntityId, configuration, CompressByDefault);
		}

		/// <summary>
		/// Creates the configuration record, or updates the one the configured record has.
		/// </summary>
		public void SaveConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, string configuration, bool compress)
		{
			var existing = find(proxy, configuredEntityName, configuredEntityId);
			var record = existing == null ? new CrmEntity(ConfigurationEntity) : new CrmEntity(ConfigurationEntity, existing.Id);
			record.SetString(EntityNameAttribute, (string)configuredEntityName);
			record.SetGuid(EntityIdAttribute, configuredEntityId);
			record.SetString(ConfigAttribute, compress ? ConfigurationWorkerImpl.compress(configuration) : configuration);
			record.SetBoolean(CompressedAttribute, compress);
			record.SetString(HeaderAttribute, headerOf(configuration));
			proxy.Save(record);
		}

		public void DeleteConfiguration(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId)
		{
			var existing = find(proxy, configuredEntityName, configuredEntityId);
			if (existing != null)
				proxy.Delete(ConfigurationEntity, existing.Id);
		}

		private static CrmEntity find(ICrmServiceProxy proxy, CrmName configuredEntityName, Guid configuredEntityId, params string[] columns)
		{
			var query = new CrmQueryExpression(ConfigurationEntity, columns)
			{
				Criteria = new CrmFilterExpression(
					new CrmConditionExpression(EntityNameAttribute, CrmConditionOperator.Equal, (string)configuredEntityName),
					new CrmConditionExpression(EntityIdAttribute, CrmConditionOperator.Equal, configuredEntityId))
			};
			return proxy.Query(query).FirstOrDefault();
		}

		/// <summary>
		/// The header part of a configuration: its root's data element; null when it has none.
		/// </summary>
		private static string headerOf(string configuration)
		{
			return XElement.Parse(configuration).Element("data")?.ToString(SaveOptions.DisableFormatting);
		}

		private static ConfigurationData readHeader(string header)
		{
			return string.IsNullOrEmpty(header) ? null : (ConfigurationData)new XmlSerializer(typeof(ConfigurationData)).Deserialize(new StringReader(header));
		}

		private static string compress(string text)
		{
			using (var buffer = new MemoryStream())
			{
				using (var gzip = new GZipStream(buffer, CompressionMode.Compress))
				{
					var bytes = Encoding.UTF8.GetBytes(text);
					gzip.Write(bytes, 0, bytes.Length);
				}
				return Convert.ToBase64String(buffer.ToArray());
			}
		}

		private static string decompress(string text)
		{
			using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress))
			using (var reader = new StreamReader(gzip, Encoding.UTF8))
				return reader.ReadToEnd();
		}
	}
}
