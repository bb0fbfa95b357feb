#region Usings
using System;
using Renlerio.Common;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.Query;
#endregion

namespace Renlerio.MSCrm.Core {
	/// <summary>
	/// Derived helpers get the proxy through the protected Proxy property; the reference is fixed
	/// at construction.
	/// </summary>
	public abstract class CrmServiceProxyHelperBase : ICrmServiceProxyHelper {
		// ************************************************************************
		#region Fields
		private readonly ICrmServiceProxy _proxy;

		#endregion


		// ************************************************************************
		#region Constructors

		/// <summary>
		/// Initializes the helper for the specified service <see cref="ICrmServiceProxy" /> instance.
		/// </summary>
		protected CrmServiceProxyHelperBase(ICrmServiceProxy proxy) { _proxy = proxy; }
		#endregion


		// ************************************************************************
		#region Properties

		/// <summary>
		/// Returns the <see cref="ICrmServiceProxy" /> used to initialize this helper instance.
		/// </summary>
        protected ICrmServiceProxy Proxy { get { return _proxy; } }

		#endregion


		#region ICrmServiceProxyHelper Members
		/// <summary>
		/// Retrieves the license information.
		/// </summary>
		public abstract LicenseInfo GetLicense();

		/// <summary>
		/// Returns information about the caller (current logged-in user).
		/// </summary>
		public abstract CrmWhoAmI WhoAmI(CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple);

		/// <summary>
		/// Returns information about the specified user object.
		/// </summary>
		public abstract CrmWhoAmI WhoAmI(string userName, CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple);

		/// <summary>
		/// Returns information about the specified user object.
		/// </summary>
		public abstract CrmWhoAmI WhoAmI(Guid systemuserid, CrmWhoAmIFlags flags = CrmWhoAmIFlags.Simple);

		/// <summary>
		/// Extracts the first aggregate value returned by the specified FetchXml aggregate query.
		/// </summary>
        public abstract int RetrieveFirstAggregateValue(string fetchXml);
        /// <summary>
        /// Converts the shared SimpleQuery into the query object native to the concrete proxy's
        /// SDK, typed as object so this layer needs no SDK reference.
        /// </summary>
        public abstract object BuildNativeQueryExpressionFromSimpleQuery(SimpleQuery query);
		#endregion
	}
}
