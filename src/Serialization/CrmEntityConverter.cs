using System;
using System.Collections.Generic;
using System.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;
using Newtonsoft.Json;

namespace Renlerio.MSCrm.Core.Serialization
{
	public class CrmEntityConverter : JsonConverter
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
		/// These lookups can point to more than one entity type, so their bind name must carry the
		/// target type.
		/// </summary>
		private static readonly string[] _polyEntityReferenceFields = new[] { "customerid", "objectid" };

		/// <summary>
		/// Determines whether this instance can convert the specified object type.
		/// </summary>
		/// <param name="objectType">Type of the object.</param>
		/// <returns><c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.</returns>
		public override bool CanConvert(Type objectType) => objectType == typeof(CrmEntity);

		/// <summary>
		/// Reading is not supported by this converter.
		/// </summary>
		/// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader"/> to read from.</param>
		/// <param name="objectType">Type of the object.</param>
		/// <param name="existingValue">The existing value of object being read.</param>
		/// <param name="serializer">The calling serializer.</param>
		/// <returns>The object value.</returns>
		/// <exception cref="NotSupportedException">Always thrown.</exception>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException("Reading is not supported by CrmEntityConverter");

		/// <summary>
		/// Writes the JSON representation of the object.
		/// </summary>
		/// <param name="writer">The <see cref="T:Newtonsoft.Json.JsonWriter"/> to write to.</param>
		/// <param name="value">The value.</param>
		/// <param name="serializer">The calling serializer.</param>
		/// <exception cref="JsonSerializationException">Invalid data type used in <c>CrmEntityConverter</c></exception>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var jo = new Dictionary<string, object>();

			if (value is CrmEntity entity)
			{
				foreach (var property in entity.EnumProperties())
				{
					string n;

					if (property.DataType == CrmPropType.Key)
					{
						// The primary key is left out of the body, because the record's address
						// carries it.
						continue;
					}

					if (property.DataType == CrmPropType.Lookup || property.DataType == CrmPropType.Customer || property.DataType == CrmPropType.Owner || property.DataType == CrmPropType.RefGuid)
					{
						switch (property.Value)
						{
							case CrmEntityIdentifier id when id.HasId:
							{
								// The bind path needs the entity-set (plural) name, so a missing
								// one cannot be sent.
								if (string.IsNullOrEmpty(id.LogicalName.PluralValue))
								{
									throw new JsonSerializationException($"The entity {id.LogicalName} does not have a logical collection name specified.");
								}

								n = _polyEntityReferenceFields.Contains(property.Name)
									? $"{property.Name}_{id.LogicalName}{Constants.EntityReferenceSuffix}"
									: property.Name + Constants.EntityReferenceSuffix;

								var key = id.SerializeKey();

								// Gives a path such as "/accounts(<guid>)".
								jo[n] = key != null ? $"/{id.LogicalName.PluralValue}({key})" : null;

								break;
							}

							default:
								// A reference that is null or not an identifier is written as a
								// null bind, which sends a cleared lookup.
								n = property.Name + Constants.EntityReferenceSuffix;
								jo[n] = null;
								break;
						}
					}
					else if (property.DataType == CrmPropType.DateTime)
					{
						DateTime date;

						switch (property.Value)
						{
							case DateTime d:
								date = d;
								// Round-trip "o" format keeps the DateTimeKind offset information.
								jo[property.Name] = date.ToString("o");
								break;

							default:
								jo[property.Name] = null;
								break;
						}
					}
					else if (property.DataType == CrmPropType.Picklist || property.DataType == CrmPropType.Status || property.DataType == CrmPropType.State)
					{
						switch (property.Value)
						{
							case CrmNamedValue option:
								// Option sets are sent as their integer value alone.
								jo[property.Name] = option.Value;
								break;

							default:
								jo[property.Name] = null;
								break;
						}
					}
					else
					{
						jo[property.Name] = property.Value;
					}
				}
			}
			else
			{
				throw new JsonSerializationException("Invalid data type used in CrmEntityConverter");
			}

			serializer.Serialize(writer, jo);
		}
	}
}
