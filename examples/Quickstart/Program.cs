/*
 * Connects to a CRM organization through a service proxy and saves an opportunity with two product
 * lines linked to it. It then reads the opportunity back, lists its lines and saves two linked
 * notes in one batch call. After the proxy is disposed, it lists the configurable entity metadata,
 * purges it and looks one entity up again.
 */
using System;
using System.Linq;
using System.Net;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core;
using Renlerio.MSCrm.Core.Query;
using Renlerio.MSCrm.Core.Types;

namespace Quickstart
{
	/// <summary>
	/// Connects to an organization of the CRM stand-in, saves, reads and queries records, and saves
	/// a batch through the data engine.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			var url = args.Length > 0 ? args[0] : "http://localhost/quickstart";
			// The service address is the web address with the organization service path appended,
			// and no discovery address is given.
			var identifier = new CrmIdentifier(MSCrmVersion.Version60, url, url + "/XRMServices/2011/Organization.svc", null, new NetworkCredential("admin", "secret", "CONTOSO"));

			using (var proxy = CrmServiceProxyFactory.CreateServiceProxy(identifier))
			{
				Console.WriteLine("Connected as " + proxy.Helper.WhoAmI(CrmWhoAmIFlags.BasicInformation).UserLogin);

				var opportunity = new CrmEntity(CrmName.opportunity);
				opportunity.SetString("name", "Office chairs");
				// Saved before the lines are built, since each line links to it through
				// GetIdentifier.
				proxy.SaveEntity(opportunity);

				// Each tuple gives one line: ten chairs at 120 and two desks at 300.
				foreach (var (product, price, quantity) in new[] { ("Chair", 120m, 10), ("Desk", 300m, 2) })
				{
					var line = new CrmEntity(CrmName.opportunityproduct);
					line.SetString("productdescription", product);
					line.SetMoney("priceperunit", price);
					line.SetInt("quantity", quantity);
					line.SetLookup("opportunityid", opportunity.GetIdentifier());
					proxy.SaveEntity(line);
				}

				var read = proxy.RetrieveEntity(opportunity.GetIdentifier(), new[] { "name" });
				Console.WriteLine("Retrieved: " + read.GetString("name") + " " + read.Id.ToString("B"));

				// The condition is on this opportunity's Id, so only lines linked to it are
				// listed.
				foreach (var line in proxy.RetrieveWhere(CrmName.opportunityproduct, new CrmConditionExpression("opportunityid", CrmConditionOperator.Equal, opportunity.Id)))
					Console.WriteLine("Line: " + line.GetString("productdescription") + " " + line.GetInt("quantity") + " x " + line.GetMoney("priceperunit"));

				// Select is lazy, so ToList builds both notes before the batch call receives them.
				var notes = new[] { "Call back", "Send quote" }.Select(text =>
				{
					var note = new CrmEntity(CrmName.annotation);
					note.SetString("subject", text);
					note.SetLookup("objectid", opportunity.GetIdentifier());
					return note;
				}).ToList();
				var result = CrmEntityDataEngine.SaveMultiple(new CrmSaveParameters { Proxy = proxy }, 10, notes, null, null);
				// The count has no condition, so it covers every note in the organization, not
				// just these two.
				Console.WriteLine("Batch saved: " + result.Success + ", notes: " + proxy.RetrieveWhere(CrmName.annotation, new CrmConditionExpression[0]).Length);
			}

			// The configurable entity definitions are found beside this program.
			foreach (var entity in CrmConfigurableEntityMetadata.GetConfigurableEntities(MSCrmVersion.Crm2016))
				Console.WriteLine("Configurable entity: " + describe(entity));
			Console.WriteLine("Invoice configurable: " + (CrmConfigurableEntityMetadata.GetConfigurableEntity(new CrmName("invoice"), MSCrmVersion.Crm2016) != null));
			CrmConfigurableEntityMetadata.Purge();
			// describe reads the entity's members directly, so a null lookup here throws.
			Console.WriteLine("Reloaded: " + describe(CrmConfigurableEntityMetadata.GetConfigurableEntity(new CrmName("quote"), MSCrmVersion.Crm2016)));

			return 0;
		}

		private static string describe(CrmConfigurableEntityBase entity)
		{
			// Image16x16 is dereferenced, so every entity passed here must have an icon.
			return entity.Name + " (children: " + entity.ChildName + " by " + entity.ChildLinkFieldName + ", priority " + entity.MergePriority + ", icon " + entity.Image16x16.Width + "x" + entity.Image16x16.Height + ")";
		}
	}
}
