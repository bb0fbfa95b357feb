using System;

namespace Renlerio.Common.Utility
{
	/// <summary>
	/// Extension methods of Guids.
	/// </summary>
	public static class GuidExt
	{
		public static bool IsEmpty(this Guid id)
		{
			return id == Guid.Empty;
		}
	}
}
