/*
 * Impersonates a caller id on the underlying proxy until disposed, then restores it; a proxy
 * lacking impersonation support is left untouched.
 */
namespace Renlerio.MSCrm.Core {
	public sealed class CrmServiceProxyCallerImpersonator : System.IDisposable {
		private readonly ICrmServiceProxyCallerImpersonator _proxy;

		public CrmServiceProxyCallerImpersonator(CrmServiceProxy proxy, System.Guid callerId) {
			_proxy = proxy.ActualProxy as ICrmServiceProxyCallerImpersonator;
			if (null != _proxy) _proxy.SetCallerId(callerId);
		}
		public void Dispose() {
			if (null != _proxy) _proxy.RestoreCallerId();
		}
	}
}
