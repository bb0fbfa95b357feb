namespace Renlerio.MPC.Common.CustomFunctions
{
	/// <summary>
	/// Which part of a source value to read.
	/// </summary>
	public enum SourceAttribute
	{
		Default,
		OptionSetText,
		OptionSetValue,
		Id,
		LogicalName,
		EntityText,
	}
}
