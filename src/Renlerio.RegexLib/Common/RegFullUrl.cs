using System.Text.RegularExpressions;

namespace Renlerio.RegexLib.Common
{
	/// <summary>
	/// Matches a full http or https URL: scheme, host, optional port, path and query.
	/// </summary>
	public class RegFullUrl : Regex
	{
		public RegFullUrl()
			: base(@"^https?://[A-Za-z0-9](?:[A-Za-z0-9\-\.]*[A-Za-z0-9])?(?::\d{1,5})?(?:[/?#][^\s]*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline)
		{
		}
	}
}
