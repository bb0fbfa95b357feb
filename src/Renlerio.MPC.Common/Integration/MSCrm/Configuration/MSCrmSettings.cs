using System;
using System.Configuration;

namespace Renlerio.MPC.Common.Integration.MSCrm.Configuration
{
	/// <summary>
	/// The CRM connection settings. Values come from the application's configuration file
	/// (appSettings, keys "MSCrm.*"), with plain defaults; a host can also set them from code.
	/// </summary>
	public static class MSCrmSettings
	{
		/// <summary>
		/// The version of the CRM server; appSettings "MSCrm.CrmVersion".
		/// </summary>
		public static MSCrmVersion CrmVersion { get; set; } = read("MSCrm.CrmVersion", MSCrmVersion.Unknown);

		/// <summary>
		/// The service the library prefers for saving records; appSettings "MSCrm.ApiPreference".
		/// </summary>
		public static ApiPreference ApiPreference { get; set; } = read("MSCrm.ApiPreference", ApiPreference.Soap);

		/// <summary>
		/// Whether a proxy identifies its caller by looking up the user of its credentials rather
		/// than asking WhoAmI; appSettings "MSCrm.Auth_IdentifyCaller".
		/// </summary>
		public static bool Auth_IdentifyCaller { get; set; } = read("MSCrm.Auth_IdentifyCaller", false);

		/// <summary>
		/// The settings of the SOAP (SDK) service.
		/// </summary>
		public static class SdkSettings
		{
			/// <summary>
			/// Above 0, SOAP saves run concurrently; above 20, the larger of the two limits also raises
			/// the thread pool's minimum to half of it. appSettings "MSCrm.Sdk.ConcurrencyLimit".
			/// </summary>
			public static int ConcurrencyLimit { get; set; } = read("MSCrm.Sdk.ConcurrencyLimit", 0);

			/// <summary>
			/// How often a failed batch is sent again; appSettings "MSCrm.Sdk.RetryLimit".
			/// </summary>
			public static int RetryLimit { get; set; } = read("MSCrm.Sdk.RetryLimit", 0);
		}

		/// <summary>
		/// The settings of the Web API.
		/// </summary>
		public static class ApiSettings
		{
			/// <summary>
			/// Above 20, the larger of the two limits raises the thread pool's minimum to half of it.
			/// appSettings "MSCrm.Api.ConcurrencyLimit".
			/// </summary>
			public static int ConcurrencyLimit { get; set; } = read("MSCrm.Api.ConcurrencyLimit", 0);
		}

		private static T read<T>(string key, T defaultValue)
		{
			var text = ConfigurationManager.AppSettings[key];
			if (string.IsNullOrEmpty(text))
				return defaultValue;

			return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T));
		}
	}
}
