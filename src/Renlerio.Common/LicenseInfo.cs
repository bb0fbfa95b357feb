namespace Renlerio.Common
{
	/// <summary>
	/// The client licence assigned to an organization, as the licence server grants it.
	/// </summary>
	public class LicenseInfo
	{
	}
}
