/*
 * Tests URL validation for CRM and configurator identifiers. A valid address returns true. A blank
 * or null address throws InvalidUrlException with IsBlankUrl set. An unusable address throws
 * MalformedUrlException, which carries the address.
 */
using Renlerio.MPC.Common.Integration.MSCrm;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class CrmIdentifierUtilTests
	{
		/// <summary>
		/// Derives the service URL from the given address and leaves the last two arguments null.
		/// </summary>
		private static CrmIdentifier crm(string url)
		{
			return new CrmIdentifier(MSCrmVersion.Crm2016, url, url + "/XRMServices/2011/Organization.svc", null, null);
		}

		[Fact]
		public void UrlsAreCheckedForBlankAndMalformedAddresses()
		{
			Assert.True(CrmIdentifierUtil.CheckCrmUrl(crm("https://crm.example.test:8443/org")));
			Assert.True(CrmIdentifierUtil.CheckCfgUrl(new CrmConfiguratorIdentifier("http://localhost/cpq")));

			Assert.True(Assert.Throws<InvalidUrlException>(() => CrmIdentifierUtil.CheckCrmUrl(crm(""))).IsBlankUrl);
			// ftp is expected to be rejected even though it is a well-formed absolute URI.
			Assert.Equal("ftp://crm", Assert.Throws<MalformedUrlException>(() => CrmIdentifierUtil.CheckCrmUrl(crm("ftp://crm"))).BadUrl);
			Assert.True(Assert.Throws<InvalidUrlException>(() => CrmIdentifierUtil.CheckCfgUrl(new CrmConfiguratorIdentifier(null))).IsBlankUrl);
			Assert.Equal("cpq site", Assert.Throws<MalformedUrlException>(() => CrmIdentifierUtil.CheckCfgUrl(new CrmConfiguratorIdentifier("cpq site"))).BadUrl);
		}
	}
}
