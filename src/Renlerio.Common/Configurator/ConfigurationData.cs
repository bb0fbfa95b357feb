namespace Renlerio.Common.Configurator
{
	/// <summary>
	/// The header of a stored product configuration.
	/// </summary>
	public class ConfigurationData
	{
	}
}
