namespace Renlerio.MSCrm.Core.Query
{
	/// <summary>
	/// How a condition compares an attribute with its values.
	/// </summary>
	public enum CrmConditionOperator
	{
		Equal,
		NotEqual,
		GreaterThan,
		GreaterEqual,
		LessThan,
		LessEqual,
		Like,
		In,
		Null,
		NotNull,
	}
}
