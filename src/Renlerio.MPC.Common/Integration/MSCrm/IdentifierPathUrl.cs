namespace Renlerio.MPC.Common.Integration.MSCrm
{
	/// <summary>
	/// The addresses a configurator identifier gives.
	/// </summary>
	public enum IdentifierPathUrl
	{
		/// <summary>
		/// The configurator web site's base address, without a trailing slash.
		/// </summary>
		CfgWebSiteUrl,
	}
}
