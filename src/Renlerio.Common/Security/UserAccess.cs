namespace Renlerio.Common.Security
{
	/// <summary>
	/// A user's access to a record, with the reason when it is read-only.
	/// </summary>
	public sealed class UserAccess
	{
		public static readonly UserAccess FullControl = new UserAccess(AccessLevel.CreateReadReadWrite, null);

		private UserAccess(AccessLevel level, string reason)
		{
			Level = level;
			Reason = reason;
		}

		public static UserAccess ReadOnly(string reason)
		{
			return new UserAccess(AccessLevel.ReadOnly, reason);
		}

		public AccessLevel Level { get; }

		/// <summary>
		/// Why the access is read-only; null for full control.
		/// </summary>
		public string Reason { get; }
	}
}
