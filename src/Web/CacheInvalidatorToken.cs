namespace Renlerio.MSCrm.Core.Web
{
	/// <summary>
	/// Named tokens selecting which cached data to invalidate. Values are plain integers, not bit
	/// flags, so tokens cannot be combined with bitwise OR; All is its own value and not the union
	/// of the others.
	/// </summary>
	public enum CacheInvalidatorToken
	{
		/// <summary>
		/// No invalidators.
		/// </summary>
		None = 0,

		/// <summary>
		/// Configurable entities.
		/// </summary>
		ConfigurableEntities = 1,

		/// <summary>
		/// Context properties.
		/// </summary>
		ContextProperties = 2,

		/// <summary>
		/// Inbound mappings.
		/// </summary>
		InboundMappings = 3,

		/// <summary>
		/// Outbound mappings.
		/// </summary>
		OutboundMappings = 4,

		/// <summary>
		/// All invalidators.
		/// </summary>
		All = 5
	}
}
