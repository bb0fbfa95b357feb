namespace Renlerio.MPC.Common.Integration.MSCrm.Configuration
{
	/// <summary>
	/// Which CRM service the library prefers for saving records.
	/// </summary>
	public enum ApiPreference
	{
		Soap,
		WebApi,
	}
}
