// Stand-in for the configurator web site: its offline sync service (the server side of the
// library's OfflineServiceWse, SOAP 1.1 document/literal, wrapped) and its cache invalidator page,
// served on 127.0.0.1 at the port given at start, for the site folder given at start and the
// settings of its App.config.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Renlerio.MSCrm.Core.OfflineSync;
using Renlerio.MSCrm.Core.Web;

namespace ConfiguratorSite
{
	internal static class Program
	{
		private const string Namespace = "http://renlerio.com/webservices/2008/crmofflinesync";
		private const string PropertyPrefix = "Property.";
		private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private static readonly XNamespace ns = Namespace;

		/// <summary>
		/// An open synchronization: what the client said at its start, the files it may fetch, and
		/// what it sent since.
		/// </summary>
		private sealed class Session
		{
			public OfflineServiceInitData InitData;
			public Dictionary<Guid, FileHeader> Files;
			public ConfigExchange ClientConfig;
			public readonly List<string> Submissions = new List<string>();
			public DateTime LastSeen = DateTime.UtcNow;
		}

		private static readonly ConcurrentDictionary<Guid, Session> _sessions = new ConcurrentDictionary<Guid, Session>();
		private static string _folder;

		/// <summary>
		/// Usage: ConfiguratorSite PORT SITE_FOLDER. Serves until its input closes or it is stopped.
		/// </summary>
		private static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("Usage: ConfiguratorSite PORT SITE_FOLDER");
				return 2;
			}

			_folder = Path.GetFullPath(args[1]);
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
			listener.Start();
			Console.WriteLine("Listening on " + listener.Prefixes.Single());

			while (true)
			{
				var context = listener.GetContext();
				try
				{
					handle(context);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		private static string setting(string name, string defaultValue)
		{
			return ConfigurationManager.AppSettings["ConfiguratorSite." + name] ?? defaultValue;
		}

		private static IEnumerable<ServerSetting> properties()
		{
			return ConfigurationManager.AppSettings.AllKeys.Where(k => k.StartsWith(PropertyPrefix))
				.Select(k => new ServerSetting(k.Substring(PropertyPrefix.Length), ConfigurationManager.AppSettings[k]));
		}

		private static void handle(HttpListenerContext context)
		{
			var path = context.Request.Url.AbsolutePath;
			if (path.EndsWith("/site/pages/CacheInvalidator.ashx", StringComparison.OrdinalIgnoreCase))
				invalidateCache(context);
			else if (path.EndsWith("/site/services/CrmOfflineSync.asmx", StringComparison.OrdinalIgnoreCase) && context.Request.HttpMethod == "POST")
				offlineSync(context);
			else
				write(context.Response, 404, "text/plain", "Not found: " + path);
		}

		/// <summary>
		/// Drops the named cache: 200 for a cache the library names, 400 for anything else.
		/// </summary>
		private static void invalidateCache(HttpListenerContext context)
		{
			CacheInvalidatorToken token;
			var target = context.Request.QueryString["target"];
			if (target == null || !Enum.TryParse(target, false, out token) || !Enum.IsDefined(typeof(CacheInvalidatorToken), token))
				write(context.Response, 400, "text/plain", "Unknown cache: " + target);
			else
				write(context.Response, 200, "text/plain", "Invalidated " + token);
		}

		/// <summary>
		/// Runs the operation that the SOAP body's wrapper element names, answering its response
		/// element, or a fault.
		/// </summary>
		private static void offlineSync(HttpListenerContext context)
		{
			XElement call;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				call = XElement.Parse(reader.ReadToEnd()).Element(soap + "Body").Elements().First();

			object[] result;
			try
			{
				result = operation(call.Name.LocalName, call);
			}
			catch (Exception ex)
			{
				var faultCode = ex is SoapException ? "soap:Client" : "soap:Server";
				var fault = new XElement(soap + "Fault", new XElement("faultcode", faultCode), new XElement("faultstring", ex.Message), new XElement("detail"));
				write(context.Response, 500, "text/xml; charset=utf-8", envelope(fault));
				return;
			}

			var response = new XElement(ns + (call.Name.LocalName + "Response"), result);
			write(context.Response, 200, "text/xml; charset=utf-8", envelope(response));
		}

		private static object[] operation(string name, XElement call)
		{
			switch (name)
			{
				case "GetOfflineSyncServiceState": return result(name, setting("State", "Ready"));
				case "GetOfflineSyncVersion": return result(name, setting("Version", "1.0"));
				case "GetProperty": return result(name, ConfigurationManager.AppSettings[PropertyPrefix + (string)call.Element(ns + "propertyName")]);
				case "InitializeSync": return new object[] { serialize(initializeSync((string)call.Element(ns + "initDataString")), "data") };
				case "KeepAlive":
					foreach (var open in _sessions.Values)
						open.LastSeen = DateTime.UtcNow;
					return new object[0];
				case "Done":
					session(call);
					Session closed;
					_sessions.TryRemove(token(call), out closed);
					return new object[0];
				case "RetrieveFile": return result(name, retrieveFile(session(call), XmlConvert.ToGuid((string)call.Element(ns + "fileId"))));
				case "UpdateWebConfiguration":
					var updated = session(call);
					// The configuration follows the session token, named after its parameter or its type.
					updated.ClientConfig = deserialize<ConfigExchange>(call.Elements().ElementAt(1));
					// The answer is named after its type, as the client's serializer reads it.
					return new object[] { serialize(siteConfig(updated), "config") };
				case "SubmitOfflineConfiguration":
					session(call).Submissions.Add((string)call.Element(ns + "fileName"));
					return new object[0];
				default:
					throw new SoapException("Unknown operation " + name + ".", SoapException.ClientFaultCode);
			}
		}

		private static object[] result(string name, string value)
		{
			return new object[] { value == null ? null : new XElement(ns + (name + "Result"), value) };
		}

		private static Guid token(XElement call)
		{
			return XmlConvert.ToGuid((string)call.Element(ns + "sessionToken"));
		}

		private static Session session(XElement call)
		{
			Session result;
			if (!_sessions.TryGetValue(token(call), out result))
				throw new SoapException("Unknown synchronization session " + token(call).ToString("B") + ".", SoapException.ClientFaultCode);
			result.LastSeen = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Opens a session for the client and answers the site folder's files and the site's
		/// settings.
		/// </summary>
		private static SynchronizationData initializeSync(string initDataString)
		{
			var initData = (OfflineServiceInitData)new XmlSerializer(typeof(OfflineServiceInitData)).Deserialize(new StringReader(initDataString));
			var headers = FileHeaderBrowser.ServerBrowser(null, setting("UIStyle", "default"), new List<Guid>()).GetFileHeaders(_folder);
			var sessionToken = Guid.NewGuid();
			_sessions[sessionToken] = new Session { InitData = initData, Files = headers.ToDictionary(h => h.FileId) };
			return new SynchronizationData(sessionToken, headers, properties().ToArray()) { SyncAllowed = true };
		}

		/// <summary>
		/// The content of a file of the session's listing, in Base64.
		/// </summary>
		private static string retrieveFile(Session open, Guid fileId)
		{
			FileHeader header;
			if (!open.Files.TryGetValue(fileId, out header))
				throw new SoapException("Unknown file " + fileId.ToString("B") + ".", SoapException.ClientFaultCode);
			return Convert.ToBase64String(File.ReadAllBytes(Path.Combine(_folder, header.GetServerFilePath())));
		}

		/// <summary>
		/// The site's own configuration: its name, version and client's organization, and its
		/// settings.
		/// </summary>
		private static ConfigExchange siteConfig(Session open)
		{
			var site = new XElement("site", new XAttribute("name", setting("Name", "Configurator")), new XAttribute("version", setting("Version", "1.0")), new XAttribute("organization", open.InitData.CrmOrganizationName ?? string.Empty));
			var settings = new XElement("settings", properties().Select(p => new XElement("setting", new XAttribute("name", p.Name), new XAttribute("value", p.Value ?? string.Empty))));
			return new ConfigExchange(site.ToString(SaveOptions.DisableFormatting), settings.ToString(SaveOptions.DisableFormatting));
		}

		private static XElement serialize<T>(T value, string elementName)
		{
			var document = new XDocument();
			using (var writer = document.CreateWriter())
				new XmlSerializer(typeof(T), new XmlRootAttribute(elementName) { Namespace = Namespace }).Serialize(writer, value);
			return document.Root;
		}

		private static T deserialize<T>(XElement element)
		{
			using (var reader = element.CreateReader())
				return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(element.Name.LocalName) { Namespace = Namespace }).Deserialize(reader);
		}

		private static string envelope(XElement body)
		{
			return new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", body))).ToString(SaveOptions.DisableFormatting);
		}

		private static void write(HttpListenerResponse response, int statusCode, string contentType, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = statusCode;
			response.ContentType = contentType;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}
	}
}
