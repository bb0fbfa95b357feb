using System;

namespace Renlerio.Common.Configurator
{
	/// <summary>
	/// A securable object (such as a team) by type, id and name.
	/// </summary>
	public class TypedSecurableId
	{
		public TypedSecurableId(string objectType, Guid objectId, string objectName)
		{
			ObjectType = objectType;
			ObjectId = objectId;
			ObjectName = objectName;
		}

		public string ObjectType { get; }
		public Guid ObjectId { get; }
		public string ObjectName { get; }
	}
}
