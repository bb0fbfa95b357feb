/*
 * Unit checks for two types, with no server involved. The first checks how a cascade configuration
 * maps its per-action cascade settings to a relationship type. The second checks how a WhoAmI
 * result answers role and team queries once role and team lists have been supplied.
 */
using System;
using Renlerio.Common.Configurator;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Types;
using Xunit;

namespace Renlerio.MSCrm.Core.Tests
{
	public class TypesTests
	{
		/// <summary>
		/// Sets assign, share, unshare and reparent to one value, sets delete separately, and fixes
		/// merge at no cascade, so each case differs only in the two arguments.
		/// </summary>
		private static CrmCascadeConfiguration cascade(CrmRelationshipCascadeType others, CrmRelationshipCascadeType delete)
		{
			return new CrmCascadeConfiguration { Assign = others, Share = others, Unshare = others, Reparent = others, Delete = delete, Merge = CrmRelationshipCascadeType.NoCascade };
		}

		[Fact]
		public void CascadeConfigurationNamesItsRelationshipType()
		{
			// No cascade with cascading delete is System, cascading everything is Parental,
			// RemoveLink on delete is Referential, and Restrict on delete is
			// ReferentialRestrictDelete.
			Assert.Equal(CrmRelationshipType.System, cascade(CrmRelationshipCascadeType.NoCascade, CrmRelationshipCascadeType.Cascade).RelationshipType);
			Assert.Equal(CrmRelationshipType.Parental, cascade(CrmRelationshipCascadeType.Cascade, CrmRelationshipCascadeType.Cascade).RelationshipType);
			Assert.Equal(CrmRelationshipType.Referential, cascade(CrmRelationshipCascadeType.NoCascade, CrmRelationshipCascadeType.RemoveLink).RelationshipType);
			Assert.Equal(CrmRelationshipType.ReferentialRestrictDelete, cascade(CrmRelationshipCascadeType.NoCascade, CrmRelationshipCascadeType.Restrict).RelationshipType);
			var custom = cascade(CrmRelationshipCascadeType.Cascade, CrmRelationshipCascadeType.Cascade);
			// Changing merge alone moves the configuration off these patterns, which yields
			// Custom.
			custom.Merge = CrmRelationshipCascadeType.Cascade;
			Assert.Equal(CrmRelationshipType.Custom, custom.RelationshipType);
		}

		[Fact]
		public void WhoAmIChecksRolesAndTeamsByIdAndName()
		{
			var roleId = Guid.NewGuid();
			var whoAmI = new CrmWhoAmI(Guid.NewGuid(), CrmAccessMode.ReadWrite, Guid.NewGuid(), new CrmEntityIdentifier(new CrmName("businessunit"), Guid.NewGuid()), false);

			// Before SetRoles there is no role data, and HasRole returns false rather than
			// throwing.
			Assert.False(whoAmI.HasRoleInformation);
			Assert.False(whoAmI.HasRole(roleId));
			whoAmI.SetRoles(new[] { new CrmWhoAmI.CrmRole(roleId, Guid.NewGuid(), "Salesperson") });
			whoAmI.SetTeams(new[] { new TypedSecurableId("team", Guid.NewGuid(), "North") });

			Assert.True(whoAmI.HasRoleInformation);
			Assert.True(whoAmI.HasRole(roleId));
			// Role and team names compare case-insensitively, while an empty id list matches
			// nothing.
			Assert.True(whoAmI.HasRole("SALESPERSON"));
			Assert.True(whoAmI.HasAnyRole(new[] { "Manager", "salesperson" }));
			Assert.False(whoAmI.HasAnyRole(new Guid[0]));
			Assert.True(whoAmI.HasTeam("north"));
			Assert.False(whoAmI.HasAnyTeam(new[] { "South" }));
		}
	}
}
