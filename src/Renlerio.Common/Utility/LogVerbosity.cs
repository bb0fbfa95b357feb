namespace Renlerio.Common.Utility
{
	/// <summary>
	/// How detailed a log entry is.
	/// </summary>
	public enum LogVerbosity
	{
		Normal,
		Debug,
	}
}
