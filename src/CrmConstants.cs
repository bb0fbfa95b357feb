/*
 * Shared constants: three security role names, each paired with a fixed root role id, a marker
 * string for null values, and the default port and refresh interval of the offline client with
 * their allowed bounds.
 */
using System;

namespace Renlerio.MSCrm.Core {
	public static class CrmConstants {
		internal const string NullString = "[NULL]";

		public const string Role_User					= "Renlerio Configurator - User";
		public const string Role_Publisher				= "Renlerio Configurator - Publisher";
		public const string Role_CustomizationsOnly		= "Renlerio Configurator - Customizations Only";

        public static readonly Guid Role_UserRootId                 = new Guid("C094778F-FD6C-E011-B57D-00155D5C9F35");
		public static readonly Guid Role_PublisherRootId			= new Guid("C6992B54-58C7-E011-B022-00155D5C9F35");
		public static readonly Guid Role_CustomizationsOnlyRootId	= new Guid("19D9B7BD-E6E3-E011-B022-00155D5C9F35");

		public const int OfflineClient_DefaultPort          = 2526;
		/// <summary>
		/// The port bounds span the full TCP port range, 0 through 65535.
		/// </summary>
		public const int OfflineClient_MinPort              = 0;
		public const int OfflineClient_MaxPort              = 65535;
		public const int OfflineClient_DefaultInterval      = 15;
		public const int OfflineClient_MinInterval          = 0;
		public const int OfflineClient_MaxInterval          = 34560; 
	}
}
