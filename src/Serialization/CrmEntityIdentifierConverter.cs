using System;
using System.Collections.Generic;
using Renlerio.MPC.Common.Integration.MSCrm;
using Newtonsoft.Json;

namespace Renlerio.MSCrm.Core.Serialization
{
	public class CrmEntityIdentifierConverter : JsonConverter
	{
		/// <summary>
		/// Gets a value indicating whether this <see cref="T:Newtonsoft.Json.JsonConverter"/> can read JSON.
		/// </summary>
		/// <value><c>true</c> if this <see cref="T:Newtonsoft.Json.JsonConverter"/> can read JSON; otherwise, <c>false</c>.</value>
		public override bool CanRead => true;

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:Newtonsoft.Json.JsonConverter"/> can write JSON.
		/// </summary>
		/// <value><c>true</c> if this <see cref="T:Newtonsoft.Json.JsonConverter"/> can write JSON; otherwise, <c>false</c>.</value>
		public override bool CanWrite => true;

		/// <summary>
		/// Determines whether this instance can convert the specified object type.
		/// </summary>
		/// <param name="objectType">Type of the object.</param>
		/// <returns><c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.</returns>
		public override bool CanConvert(Type objectType) => objectType == typeof(CrmEntityIdentifier);

		/// <summary>
		/// Reading is not supported by this converter.
		/// </summary>
		/// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader"/> to read from.</param>
		/// <param name="objectType">Type of the object.</param>
		/// <param name="existingValue">The existing value of object being read.</param>
		/// <param name="serializer">The calling serializer.</param>
		/// <returns>The object value.</returns>
		/// <exception cref="NotSupportedException">Always thrown.</exception>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException("Reading is not supported by CrmEntityIdentifierConverter");

		/// <summary>
		/// Writes the JSON representation of the object.
		/// </summary>
		/// <param name="writer">The <see cref="T:Newtonsoft.Json.JsonWriter"/> to write to.</param>
		/// <param name="value">The value.</param>
		/// <param name="serializer">The calling serializer.</param>
		/// <exception cref="JsonSerializationException">Invalid data type used in <c>CrmEntityIdentifierConverter</c></exception>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var jo = new Dictionary<string, object>();

			if (value is CrmEntityIdentifier entityReference)
			{
				var entityType = entityReference.LogicalName;
				jo[entityType.KeyPropertyName] = entityReference.SerializeKey();
				// Example: an account reference gives "@odata.type":
				// "Microsoft.Dynamics.CRM.account", along with its key property set to the id.
				jo[Constants.EntityReferenceTypeField] = $"{Constants.StrongTypePrefix}{entityType}";
			}
			else
			{
				throw new JsonSerializationException("Invalid data type used in CrmEntityIdentifierConverter");
			}

			serializer.Serialize(writer, jo);
		}
	}
}
