using Renlerio.Common.Configurator;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Represents information about the current CRM user context.
    /// </summary>
    public sealed class CrmWhoAmI
    {
        /// <exclude/>
        public sealed class CrmRole
        {
            /// <exclude/>
            public CrmRole(Guid roleId, Guid rootRoleId, string roleName)
            {
                // The root role id can be shared by roles copied across business units.
                this._roleId = roleId;
                this._rootRoleId = rootRoleId;
                this._roleName = roleName;
            }
            private readonly Guid _roleId;

            /// <exclude/>
            public Guid RoleId { get { return _roleId; } }

            private readonly Guid _rootRoleId;

            /// <exclude/>
            public Guid RootRoleId { get { return _rootRoleId; } }

            private readonly string _roleName;

            /// <exclude/>
            public string RoleName { get { return _roleName; } }
        }

        /// <summary>
        /// A null list means the information was never loaded, which differs from an empty list;
        /// see HasRoleInformation.
        /// </summary>
        private List<CrmRole> _roles;
        /// <summary>
        /// As with roles, null means not loaded, not no teams.
        /// </summary>
        private List<TypedSecurableId> _teams;

        /// <summary>
        /// An instance representing unknown user information.
        /// </summary>
        public static CrmWhoAmI Unspecified { get; } = new CrmWhoAmI(Guid.Empty, CrmAccessMode.ReadOnly, Guid.Empty, CrmEntityIdentifier.Null, false);

        /// <exclude/>
        public CrmWhoAmI(Guid userId, CrmAccessMode accessMode, Guid organizationId, CrmEntityIdentifier businessUnit, bool isDisabled)
            : this(userId, accessMode, organizationId, businessUnit, isDisabled, CrmEntityIdentifier.Null, CrmEntityIdentifier.Null, null, null)
        {
        }

        /// <exclude/>
        public CrmWhoAmI(Guid userId, CrmAccessMode accessMode, Guid organizationId, CrmEntityIdentifier businessUnit, bool isDisabled, CrmEntityIdentifier site, CrmEntityIdentifier territory, string userLogin, string fullName)
        {
            // The site and territory may be Null instances; the login and full name may be null.
            this.UserId = userId;
            this.OrganizationId = organizationId;
            this.BusinessUnit = businessUnit;
            this.IsDisabled = isDisabled;
            this.Site = site;
            this.Territory = territory;
            this.AccessMode = accessMode;
            this.UserLogin = userLogin;
            this.FullName = fullName;
        }

        /// <summary>
        /// The user's unique identifier.
        /// </summary>
        public Guid UserId { get; }

        /// <summary>
        /// The organization's unique identifier.
        /// </summary>
        public Guid OrganizationId { get; }

        /// <summary>
        /// The user's business unit.
        /// </summary>
        public CrmEntityIdentifier BusinessUnit { get; }

        /// <summary>
        /// The user's site.
        /// </summary>
        public CrmEntityIdentifier Site { get; }

        /// <summary>
        /// The user's territory.
        /// </summary>
        public CrmEntityIdentifier Territory { get; }

        /// <summary>
        /// Indicates if the use has read/write, or read-only access.
        /// </summary>
        public CrmAccessMode AccessMode { get; }

        /// <summary>
        /// Indicates if the user's account is active or inactive.
        /// </summary>
        public bool IsDisabled { get; }

        /// <inheritdoc cref="systemuser.domainname"/>
        public string UserLogin { get; }

        /// <inheritdoc cref="systemuser.fullname"/>
        public string FullName { get; }

        /// <summary>
        /// A collection of roles that this user belongs to (including inherited).
        /// </summary>
        public IEnumerable<CrmRole> Roles => _roles ?? Enumerable.Empty<CrmRole>();

        /// <summary>
        /// A collection of teams that this user belongs to.
        /// </summary>
        public IEnumerable<TypedSecurableId> Teams => _teams ?? Enumerable.Empty<TypedSecurableId>();

        /// <exclude/>
        public void SetRoles(IEnumerable<CrmRole> roles)
        {
            // Copied into a list, so later changes to the source do not show; a null argument
            // throws.
            this._roles = roles.ToList();
        }

        /// <exclude/>
        public void SetTeams(IEnumerable<TypedSecurableId> teams)
        {
            // Copied as with roles; calling it marks team information as available, even if empty.
            this._teams = teams.ToList();
        }

        /// <exclude/>
        public CrmUserSettings UserSettings { get; set; }

        /// <exclude/>
        public sealed class CrmUserSettings
        {
            /// <exclude/>
            public CrmUserSettings(CrmEntity userSettings, TimeZoneInfo timeZoneInfo, CultureInfo formattingCulture, CultureInfo languageCulture)
            {
                this._userSettings = userSettings;
                this._timeZoneInfo = timeZoneInfo;
                this._formattingCulture = formattingCulture;
                this._languageCulture = languageCulture;
            }

            private readonly CrmEntity _userSettings;

            /// <exclude/>
            public CrmEntity All { get { return this._userSettings; } }

            private readonly TimeZoneInfo _timeZoneInfo;

            /// <exclude/>
            public TimeZoneInfo TimeZoneInfo { get { return _timeZoneInfo; } }

            private readonly CultureInfo _formattingCulture;

            /// <exclude/>
            public CultureInfo FormattingCulture { get { return this._formattingCulture; } }

            private readonly CultureInfo _languageCulture;

            /// <exclude/>
            public CultureInfo LanguageCulture { get { return this._languageCulture; } }
        }

        /// <summary>
        /// Indicates if roles information is available.
        /// </summary>
        public bool HasRoleInformation { get { return this._roles != null; } }

        /// <summary>
        /// Indicates if teams information is available.
        /// </summary>
        public bool HasTeamInformation { get { return this._teams != null; } }

        /// <exclude/>
        public bool HasRole(Guid roleId)
        {
            // Before SetRoles, all role checks return false, since Roles is empty.
            return this.Roles.Any(r => r.RoleId == roleId);
        }

        /// <exclude/>
        public bool HasAnyRole(IEnumerable<Guid> roleIds)
        {
            // Compares each role against the whole id set; an empty set returns false.
            return this.Roles.Any(r => roleIds.Any(id => r.RoleId == id));
        }

        /// <exclude/>
        public bool HasRole(string roleName)
        {
            // Matching follows AreEqual on the role name; a null role name may fail here.
            return this.Roles.Any(r => r.RoleName.AreEqual(roleName));
        }

        /// <exclude/>
        public bool HasAnyRole(IEnumerable<string> roleNames)
        {
            return this.Roles.Any(r => roleNames.Any(name => r.RoleName.AreEqual(name)));
        }

        /// <exclude/>
        public bool HasTeam(string teamName)
        {
            // Teams are matched by name only, through AreEqual.
            return this.Teams.Any(t => t.ObjectName.AreEqual(teamName));
        }

        /// <exclude/>
        public bool HasAnyTeam(IEnumerable<string> teamNames)
        {
            return this.Teams.Any(t => teamNames.Any(name => t.ObjectName.AreEqual(name)));
        }
    }
}
