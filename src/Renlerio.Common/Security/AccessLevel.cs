namespace Renlerio.Common.Security
{
	/// <summary>
	/// What a user may do with a record.
	/// </summary>
	public enum AccessLevel
	{
		ReadOnly,
		CreateReadReadWrite,
	}
}
