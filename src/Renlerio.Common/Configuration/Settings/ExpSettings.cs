namespace Renlerio.Common.Configuration.Settings
{
	/// <summary>
	/// The application's settings.
	/// </summary>
	public static class ExpSettings
	{
		/// <summary>
		/// The diagnostics settings.
		/// </summary>
		public static class Diagnostics
		{
			/// <summary>
			/// How much diagnostic logging is written; 0 for none. appSettings "Diagnostics.Level".
			/// </summary>
			public static int Level { get; set; } = int.TryParse(System.Configuration.ConfigurationManager.AppSettings["Diagnostics.Level"], out var level) ? level : 0;
		}
	}
}
