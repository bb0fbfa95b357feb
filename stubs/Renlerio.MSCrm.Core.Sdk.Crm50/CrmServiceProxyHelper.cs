// Stand-in for the CRM server and its version-specific SDK binding: the service proxy's helper
// calls, read from the records of the in-memory organization.
using System;
using System.Globalization;
using System.Linq;
using Renlerio.Common;
using Renlerio.Common.Configurator;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.Query;
using Renlerio.MSCrm.Core.Query;

namespace Renlerio.MSCrm.Core.Sdk.Crm50
{
	internal sealed class CrmServiceProxyHelper : CrmServiceProxyHelperBase
	{
		private readonly CrmServiceProxyImpl _proxy;

		public CrmServiceProxyHelper(CrmServiceProxyImpl proxy)
			: base(proxy)
		{
			_proxy = proxy;
		}

		/// <summary>
		/// The licence server refuses every request.
		/// </summary>
		public override LicenseInfo GetLicense()
		{
			// A real licence lookup returns licence information. This stub throws on every call,
			// so callers only ever meet the refusal path.
			throw new CrmException("The licence server refused the request: no licence is assigned to organization '" + _proxy.Org.Name + "'.");
		}

		public override CrmWhoAmI WhoAmI(CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple)
		{
			return WhoAmI(_proxy.ActingUserId, flags);
		}

		public override CrmWhoAmI WhoAmI(string userName, CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple)
		{
			Record user;
			lock (_proxy.Org.SyncRoot)
				user = _proxy.FindUser(userName) ?? throw new CrmException("No system user has the domain name '" + userName + "'.");
			return WhoAmI(user.Id, flags);
		}

		public override CrmWhoAmI WhoAmI(Guid systemuserid, CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple)
		{
			var org = _proxy.Org;
			lock (org.SyncRoot)
			{
				var user = org.Get(Organization.SystemUser, systemuserid);
				var businessUnit = user.Get("businessunitid") as CrmEntityIdentifier ?? CrmEntityIdentifier.Null;
				var accessMode = (CrmAccessMode)((user.Get("accessmode") as CrmNamedValue)?.Value ?? 0);
				var isDisabled = user.Get("isdisabled") as bool? ?? false;
				var result = flags.HasFlag(CrmWhoAmIFlags.BasicInformation)
					? new CrmWhoAmI(user.Id, accessMode, org.Id, businessUnit, isDisabled, user.Get("siteid") as CrmEntityIdentifier ?? CrmEntityIdentifier.Null, user.Get("territoryid") as CrmEntityIdentifier ?? CrmEntityIdentifier.Null, user.Get("domainname") as string, user.Get("fullname") as string)
					: new CrmWhoAmI(user.Id, accessMode, org.Id, businessUnit, isDisabled);

				if (flags.HasFlag(CrmWhoAmIFlags.IncludeRoles))
					result.SetRoles(org.AssociatedWith("systemuserroles_association", user.Identifier)
						.Select(r => org.Find(r.LogicalName, r.Id)).Where(r => r != null)
						.Select(r => new CrmWhoAmI.CrmRole(r.Id, (r.Get("parentrootroleid") as CrmEntityIdentifier)?.Id ?? r.Id, r.Get("name") as string)));

				if (flags.HasFlag(CrmWhoAmIFlags.IncludeTeams))
					result.SetTeams(org.AssociatedWith("teammembership_association", user.Identifier)
						.Select(t => org.Find(t.LogicalName, t.Id)).Where(t => t != null)
						.Select(t => new TypedSecurableId((string)t.Name, t.Id, t.Get("name") as string)));

				var settings = flags.HasFlag(CrmWhoAmIFlags.IncludeUserSettings) ? org.Find(new CrmName("usersettings"), user.Id) : null;
				if (settings != null)
					result.UserSettings = new CrmWhoAmI.CrmUserSettings(Organization.ToReadOnly(settings, null), timeZone(settings.Get("timezonecode") as int?), culture(settings.Get("localeid") as int?), culture(settings.Get("uilanguageid") as int?));

				return result;
			}
		}

		public override int RetrieveFirstAggregateValue(string fetchXml)
		{
			lock (_proxy.Org.SyncRoot)
				return FetchXml.FirstAggregateValue(_proxy.Org, fetchXml);
		}

		/// <summary>
		/// The query of the entity's records that hold every attribute value given, with the
		/// columns and the page asked for.
		/// </summary>
		public override object BuildNativeQueryExpressionFromSimpleQuery(SimpleQuery query)
		{
			var result = new CrmQueryExpression(new CrmName(query.EntityName), query.Columns.Count == 0 ? CrmColumnSet.All : new CrmColumnSet(query.Columns.ToArray()))
			{
				Criteria = new CrmFilterExpression(query.AttributeValues.Select(a => new CrmConditionExpression(a.Key, CrmConditionOperator.Equal, a.Value)))
			};
			if (query.PageSize > 0)
				result.PageInfo = new CrmPagingInfo { Count = query.PageSize, PageNumber = query.PageNumber, ReturnTotalRecordCount = true };
			return result;
		}

		/// <summary>
		/// The time zone of a CRM time zone code, found by its Windows name; null when the machine
		/// does not know it.
		/// </summary>
		private static TimeZoneInfo timeZone(int? code)
		{
			if (code == null || !Enum.IsDefined(typeof(CrmTimeZoneCode), code.Value))
				return null;

			var name = string.Concat(((CrmTimeZoneCode)code.Value).ToString().Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : c.ToString()));
			try
			{
				return TimeZoneInfo.FindSystemTimeZoneById(name);
			}
			catch (TimeZoneNotFoundException)
			{
				return null;
			}
		}

		private static CultureInfo culture(int? lcid)
		{
			return lcid == null ? null : new CultureInfo(lcid.Value);
		}
	}
}
