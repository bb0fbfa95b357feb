/*
 * Covers the proxy factory and basic record operations against new organizations. It checks how
 * the calling user is identified, save, retrieve and delete in sync and async forms, caller
 * impersonation, and copying a retrieved record into a new one.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.MSCrm.Configuration;
using Xunit;
using static Renlerio.MSCrm.Core.Tests.Organizations;

namespace Renlerio.MSCrm.Core.Tests
{
	public class ServiceProxyTests
	{
		[Fact]
		public void FactoryIdentifiesTheUserByTheChosenMode()
		{
			var identifier = NewIdentifier();
			var proxy = CrmServiceProxyFactory.CreateServiceProxy(identifier);
			var explicitId = Guid.NewGuid();

			Assert.Equal("CONTOSO\\admin", proxy.Helper.WhoAmI(CrmWhoAmIFlags.BasicInformation).UserLogin);
			Assert.Equal(proxy.UserId, CrmServiceProxyFactory.CreateServiceProxy(identifier, CrmUserIdentificationMode.Lookup).UserId);
			// An explicit user mode takes the given id as the user, without looking it up.
			Assert.Equal(explicitId, CrmServiceProxyFactory.CreateServiceProxy(identifier, new ExplicitUserMode(explicitId)).UserId);
			// The setting is process-wide, so the finally block restores it for later tests.
			MSCrmSettings.Auth_IdentifyCaller = true;
			try
			{
				Assert.Equal(proxy.UserId, CrmServiceProxyFactory.CreateServiceProxy(identifier, CrmUserIdentificationMode.AutoDetect).UserId);
			}
			finally
			{
				MSCrmSettings.Auth_IdentifyCaller = false;
			}
			// An unknown user is refused, a null credential throws ArgumentNullException, the
			// online version fails with a "missing dependency" message, and an unknown version is
			// refused.
			Assert.Throws<UnauthorizedAccessException>(() => CrmServiceProxyFactory.CreateServiceProxy(identifier, new NetworkCredential("guest", "x", "CONTOSO")));
			Assert.Throws<ArgumentNullException>(() => CrmServiceProxyFactory.CreateServiceProxy(identifier, (NetworkCredential)null));
			Assert.Contains("missing dependency", Assert.Throws<InvalidOperationException>(() => Connect(MSCrmVersion.CrmOnline)).Message);
			Assert.Throws<ArgumentException>(() => Connect(MSCrmVersion.Unknown));
		}

		[Fact]
		public void RecordsAreSavedRetrievedAndDeleted()
		{
			var proxy = Connect();
			var account = Record("account", ("name", "Contoso"), ("numberofemployees", 10));

			// SaveEntity writes the new id back into the record.
			var id = proxy.SaveEntity(account);
			Assert.Equal(id, account.Id);
			// An update holding only the changed attribute; the name saved earlier is kept.
			var update = new CrmEntity(account.Name, id);
			update.SetInt("numberofemployees", 12);
			proxy.SaveEntity(update);

			// A column list gives a read-only record with just those columns plus the key.
			var read = proxy.RetrieveEntity(account.Name, id, new[] { "numberofemployees" });
			Assert.True(read.IsReadOnly);
			Assert.Equal(12, read.GetInt("numberofemployees"));
			Assert.False(read.ContainsProperty("name"));
			Assert.Equal(id, read.GetGuid("accountid"));
			Assert.Equal("Contoso", proxy.RetrieveEntity(account.GetIdentifier()).GetString("name"));
			// Exists also hands out the record found, whose owner is the proxy's user.
			Assert.True(proxy.ActualProxy.Exists(account.GetIdentifier(), out var existing));
			Assert.Equal(proxy.UserId, existing.GetLookup("ownerid").Id);

			var second = Record("account", ("name", "Fabrikam"));
			var secondId = proxy.SaveEntityAsync(second, CancellationToken.None).Result;
			Assert.True(proxy.ActualProxy.Exists(second.Name, secondId, out _));
			Assert.True(proxy.ActualProxy.Exists(second.Name, proxy.SaveNative(Record("account", ("name", "Northwind"))), out _));
			// A token that is already cancelled fails the save with OperationCanceledException or
			// a subclass.
			Assert.ThrowsAny<OperationCanceledException>(() => proxy.SaveEntityAsync(Record("account"), new CancellationToken(true)).GetAwaiter().GetResult());

			proxy.DeleteEntity(account);
			proxy.DeleteEntityAsync(second, CancellationToken.None).Wait();
			Assert.False(proxy.ActualProxy.Exists(account.Name, id, out _));
			// Once the record is deleted, deleting or updating it again throws, and SaveNative
			// refuses anything that is not a record.
			Assert.Throws<CrmException>(() => proxy.DeleteEntity(account));
			Assert.Throws<CrmException>(() => proxy.SaveEntity(update));
			Assert.Throws<CrmException>(() => proxy.SaveNative("not a record"));
		}

		[Fact]
		public void CallerImpersonationActsAsAnotherUser()
		{
			var proxy = Connect();
			var other = proxy.SaveEntity(Record("systemuser", ("domainname", "CONTOSO\\sales")));
			var note = Record("annotation", ("subject", "hello"));

			// The caller is switched only inside the using block. The note saved there is created
			// by the other user, and the next save is created by the proxy's own user again.
			using (new CrmServiceProxyCallerImpersonator(proxy, other))
				proxy.SaveEntity(note);
			var after = Record("annotation", ("subject", "again"));
			proxy.SaveEntity(after);

			Assert.Equal(other, proxy.RetrieveEntity(note.GetIdentifier()).GetLookup("createdby").Id);
			Assert.Equal(proxy.UserId, proxy.RetrieveEntity(after.GetIdentifier()).GetLookup("createdby").Id);
		}

		[Fact]
		public void RetrievedRecordsBecomeWritableForTheirVersion()
		{
			var proxy = Connect();
			var quote = Record("quote", ("name", "Q-1"), ("exp_linenumber", 4));
			quote.SetCustomer("customerid", new CrmEntityIdentifier(new CrmName("account"), proxy.SaveEntity(Record("account", ("name", "A")))));
			proxy.SaveEntity(quote);

			// The converter for Crm2016 turns source types into writable ones. ForNew drops the
			// key and fields such as createdon, so saving creates a second quote with a new id
			// that keeps the customer.
			var copy = proxy.RetrieveEntity(quote.GetIdentifier()).MakeWritable(CrmEntity.GetPropTypeConverterFn(MSCrmVersion.Crm2016), CrmEntityMakeWritableFlag.ForNew);
			proxy.SaveEntity(copy);

			var saved = proxy.RetrieveEntity(copy.GetIdentifier());
			Assert.NotEqual(quote.Id, copy.Id);
			Assert.Equal("Q-1", saved.GetString("name"));
			Assert.Equal(quote.GetCustomer("customerid"), saved.GetLookup("customerid"));
			Assert.Equal(CrmPropType.Customer, copy.EnumProperties().Single(p => p.Name == "customerid").DataType);
			Assert.False(copy.ContainsProperty("createdon"));
		}
	}
}
