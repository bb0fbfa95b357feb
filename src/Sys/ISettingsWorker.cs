/*
 * Declares loading, committing and single-setting retrieval of settings, each made through a CRM
 * service proxy.
 */
namespace Renlerio.MSCrm.Core.Sys
{
	public interface ISettingsWorker
	{
		Settings LoadSettings(ICrmServiceProxy proxy);

		void CommitSettings(ICrmServiceProxy proxy, Settings settings, out int affectedCount);

		T RetrieveSetting<T>(ICrmServiceProxy proxy, string settingName, T defaultValue);
	}
}
