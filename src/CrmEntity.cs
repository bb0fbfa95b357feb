/*
 * Holds one CRM record in memory: a logical name, a record id and a name-keyed set of typed
 * property values. Values enter through the typed Set methods, which tag each value with its CRM
 * type, or through Set with a type and an untyped object, which first converts strings and boxed
 * values into the expected CLR type using fixed en-US number formats. Every write goes through one
 * private setter that refuses changes on read-only entities. CreateReadOnly builds read-only
 * entities, and MakeWritable copies one into a new writable entity, asking a per-version delegate
 * from GetPropTypeConverterFn for each property's target type. Typed getters cast the stored value
 * or fall back to a caller-supplied default when the name is absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Serialization;
using Newtonsoft.Json;

namespace Renlerio.MSCrm.Core
{
	#region class CrmEntity
	/// <summary>
	/// The debugger display shows name and id, and JSON serialization goes through
	/// CrmEntityConverter.
	/// </summary>
	[DebuggerDisplay("Entity: {Name}, {Id}")]
	[JsonConverter(typeof(CrmEntityConverter))]
	public sealed class CrmEntity
	{
		#region Static Fields
		/// <summary>
		/// A fixed culture makes numeric strings parse the same whatever the thread culture is; for
		/// example "1,234" gives 1234 for int, and "1,234.5" gives 1234.5 for decimal.
		/// </summary>
		private static readonly CultureInfo _culture = new CultureInfo("en-US");
		#endregion

		#region Fields
		/// <summary>
		/// Properties are keyed by their name, so a name appears at most once and a later write to
		/// the same name replaces the earlier property.
		/// </summary>
		private readonly Dictionary<string, CrmProperty> _props = new Dictionary<string, CrmProperty>();
		private readonly CrmName _name;

		/// <summary>
		/// Not readonly because UpdateId may fill it in once while the entity is still new.
		/// </summary>
		private Guid _id;
		/// <summary>
		/// Stays null until RelatedEntites is first read on a writable entity or the internal
		/// setter assigns it.
		/// </summary>
		private List<CrmRelatedEntitySet> _relatedEntities;
		#endregion

		#region .ctors
		public CrmEntity(CrmName entityName)
			: this(entityName, Guid.Empty)
		{
		}

		/// <summary>
		/// Guid.Empty as id marks the entity as new (see IsNew); an empty name throws
		/// ArgumentNullException.
		/// </summary>
		public CrmEntity(CrmName entityName, Guid id)
		{
			if (entityName.IsEmpty())
				throw new ArgumentNullException("entityName");
			_name = entityName;
			_id = id;
		}

		/// <summary>
		/// Requires a non-null identifier whose HasId is true; anything else throws
		/// ArgumentException.
		/// </summary>
		public CrmEntity(CrmEntityIdentifier entityId)
		{
			if (null == entityId || !entityId.HasId)
				throw new ArgumentException("Invalid CrmEntityIdentifier for new CrmEntity instance.");

			_name = entityId.LogicalName;
			_id = entityId.Id;
		}

		public static CrmEntity CreateReadOnly(CrmName entityName, Guid id, IEnumerable<CrmProperty> props)
		{
			return CreateReadOnly(new CrmEntityIdentifier(entityName, id), props);
		}

		/// <summary>
		/// Builds the entity and marks it read-only before filling it; properties go straight into
		/// _props, bypassing set, whose read-only check would reject them. Dictionary.Add throws
		/// ArgumentException when two incoming properties share a name, so the input must have
		/// unique names.
		/// </summary>
		public static CrmEntity CreateReadOnly(CrmEntityIdentifier entityId, IEnumerable<CrmProperty> props)
		{
			var rv = new CrmEntity(entityId) { IsReadOnly = true };
			foreach (var p in props)
				rv._props.Add(p.Name, p); // verifies that props has no dupe keys.

			return rv;
		}
		#endregion

		#region Public Properties
		public Guid Id
		{
			get { return _id; }
		}

		public CrmName Name
		{
			get { return _name; }
		}

		public List<CrmRelatedEntitySet> RelatedEntites
		{
			// Read-only entities report null rather than a list; writable ones get a list created
			// on first access, so callers can add to it directly.
			get { return IsReadOnly ? null : (_relatedEntities ?? (_relatedEntities = new List<CrmRelatedEntitySet>())); }
			
			internal set { _relatedEntities = value; }
		}

		public string KeyPropertyName
		{
			get { return Name.KeyPropertyName; }
		}

		public static string CalcKeyPropertyName(string entityName)
		{
			return new CrmName(entityName).KeyPropertyName;
		}

		/// <summary>
		/// New entities, those with an empty Id, yield CrmEntityIdentifier.Null instead of an
		/// identifier carrying Guid.Empty.
		/// </summary>
		public CrmEntityIdentifier GetIdentifier()
		{
            return IsNew ? CrmEntityIdentifier.Null : new CrmEntityIdentifier(Name, Id);
        }

		public int PropertyCount
		{
			get { return _props.Count; }
		}

		/// <summary>
		/// An empty Id is the only test of newness; it drives GetIdentifier, UpdateId and
		/// ToDiagString.
		/// </summary>
		public bool IsNew { get { return Id.IsEmpty(); } }

		public bool IsReadOnly { get; private set; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Assigns the id only while Id is still empty; once it is non-empty, later calls are
		/// ignored without error, so an existing record's id cannot be replaced this way.
		/// </summary>
		public void UpdateId(Guid newId)
		{
			if (Id.IsEmpty())
				_id = newId;
		}

		public bool TryGetProperty(string propertyName, out CrmProperty result)
		{
			return _props.TryGetValue(propertyName, out result);
		}

		public bool ContainsProperty(string propertyName)
		{
			return _props.ContainsKey(propertyName);
		}

		/// <summary>
		/// Lazy iterator over the live dictionary; adding or removing properties while a caller is
		/// still enumerating makes the dictionary enumerator throw.
		/// </summary>
		public IEnumerable<CrmProperty> EnumProperties()
		{
			foreach (var prop in _props)
				yield return prop.Value;
		}

		/// <summary>
		/// Removing a name that is not present does nothing.
		/// </summary>
		public void RemoveProperty(string propertyName)
		{
			_props.Remove(propertyName);
		}

		/// <summary>
		/// Single write path for every typed setter: it blocks read-only entities, wraps the value
		/// with CrmProperty.ForTarget under the given type, and stores it under the name,
		/// overwriting any earlier property of that name.
		/// </summary>
		private CrmProperty set(string propertyName, object value, CrmPropType propType)
		{
			if (IsReadOnly)
				throw new ArgumentException("Unable to assign property values on a read-only entity.");

			var prop = CrmProperty.ForTarget(propertyName, value, propType);
			_props[propertyName] = prop;
			return prop;
		}

		/// <summary>
		/// Only properties built for a target are accepted; the stored property is rebuilt from the
		/// given one's name, value and data type rather than kept as passed in.
		/// </summary>
		public CrmProperty Set(CrmProperty property)
		{
			if (!property.IsForTarget)
				throw new ArgumentException("Unable to assign property not created for the target.");

			return set(property.Name, property.Value, property.DataType);
		}

		public CrmProperty SetKey(string propertyName, Guid? value)
		{
			return set(propertyName, value, CrmPropType.Key);
		}

		public CrmProperty SetString(string propertyName, string value)
		{
			return set(propertyName, value, CrmPropType.String);
		}

		public CrmProperty SetInt(string propertyName, int? value)
		{
			return set(propertyName, value, CrmPropType.Number);
		}

		public CrmProperty SetLong(string propertyName, long? value)
		{
			return set(propertyName, value, CrmPropType.Long);
		}

		public CrmProperty SetBoolean(string propertyName, bool? value)
		{
			return set(propertyName, value, CrmPropType.Boolean);
		}

		public CrmProperty SetDateTime(string propertyName, DateTime? value)
		{
			return set(propertyName, value, CrmPropType.DateTime);
		}

		public CrmProperty SetDecimal(string propertyName, decimal? value)
		{
			return set(propertyName, value, CrmPropType.Decimal);
		}

		public CrmProperty SetDouble(string propertyName, double? value)
		{
			return set(propertyName, value, CrmPropType.Double);
		}

		public CrmProperty SetFloat(string propertyName, float? value)
		{
			return set(propertyName, value, CrmPropType.Float);
		}

		public CrmProperty SetMoney(string propertyName, decimal? value)
		{
			return set(propertyName, value, CrmPropType.Money);
		}

		/// <summary>
		/// A null picklist is stored as CrmNamedValue.Null, not as null; the Lookup, Customer and
		/// Owner setters below do the same with CrmEntityIdentifier.Null.
		/// </summary>
		public CrmProperty SetPicklist(string propertyName, CrmNamedValue value)
		{
			return set(propertyName, value ?? CrmNamedValue.Null, CrmPropType.Picklist);
		}

		public CrmProperty SetMultiSelect(string propertyName, CrmMultiSelect value)
		{
			return set(propertyName, value, CrmPropType.MultiSelectOptionSet);
		}

		public CrmProperty SetGuid(string propertyName, Guid? value)
		{
			return set(propertyName, value, CrmPropType.UniqueIdentifier);
		}

		public CrmProperty SetLookup(string propertyName, CrmEntityIdentifier refEntity)
		{
			return set(propertyName, refEntity ?? CrmEntityIdentifier.Null, CrmPropType.Lookup);
		}

		public CrmProperty SetCustomer(string propertyName, CrmEntityIdentifier refEntity)
		{
			return set(propertyName, refEntity ?? CrmEntityIdentifier.Null, CrmPropType.Customer);
		}

		public CrmProperty SetOwner(string propertyName, CrmEntityIdentifier refEntity)
		{
			return set(propertyName, refEntity ?? CrmEntityIdentifier.Null, CrmPropType.Owner);
		}

		public CrmProperty SetBooleanManaged(string propertyName, CrmBooleanManagedProperty value)
		{
			return set(propertyName, value, CrmPropType.BooleanManaged);
		}

		/// <summary>
		/// Untyped entry point. A null value goes straight to the matching typed setter with null,
		/// with no conversion. A non-null value is passed to a private converter chosen by type,
		/// which accepts the CLR type itself or a string form of it and throws ArgumentException
		/// naming the accepted types when it cannot convert. Types outside the listed cases raise
		/// the bad-target exception in either branch.
		/// </summary>
		public CrmProperty Set(string propertyName, CrmPropType propertyType, object value)
		{
			if (value == null)
			{
				switch (propertyType)
				{
					case CrmPropType.Key:
						return SetKey(propertyName, null);
					case CrmPropType.String:
						return SetString(propertyName, null);
					case CrmPropType.Number:
						return SetInt(propertyName, null);
					case CrmPropType.Long:
						return SetLong(propertyName, null);
					case CrmPropType.Boolean:
						return SetBoolean(propertyName, null);
					case CrmPropType.DateTime:
						return SetDateTime(propertyName, null);
					case CrmPropType.Decimal:
						return SetDecimal(propertyName, null);
					case CrmPropType.Double:
						return SetDouble(propertyName, null);
					case CrmPropType.Float:
						return SetFloat(propertyName, null);
					case CrmPropType.Money:
						return SetMoney(propertyName, null);
					case CrmPropType.Picklist:
						return SetPicklist(propertyName, null);
					case CrmPropType.MultiSelectOptionSet:
						return SetMultiSelect(propertyName, null);
					case CrmPropType.UniqueIdentifier:
						return SetGuid(propertyName, null);
					case CrmPropType.Lookup:
					case CrmPropType.Customer:
						return SetLookup(propertyName, null);
					case CrmPropType.Owner:
						return SetOwner(propertyName, null);
					case CrmPropType.BooleanManaged:
						return SetBooleanManaged(propertyName, null);
					default:
						throw getException_BadTarget(propertyName, propertyType, null);
				}
			}

			// All converters share one signature, so this switch only picks a delegate and the
			// single call below runs it.
			Func<string, CrmPropType, object, CrmProperty> setter;
			switch (propertyType)
			{
				case CrmPropType.Key: setter = setKey; break;
				case CrmPropType.String: setter = setString; break;
				case CrmPropType.Number: setter = setInt; break;
				case CrmPropType.Long: setter = setLong; break;
				case CrmPropType.Boolean: setter = setBoolean; break;
				case CrmPropType.DateTime: setter = setDateTime; break;
				case CrmPropType.Decimal: setter = setDecimal; break;
				case CrmPropType.Double: setter = setDouble; break;
				case CrmPropType.Float: setter = setFloat; break;
				case CrmPropType.Money: setter = setMoney; break;
				case CrmPropType.Picklist: setter = setPicklist; break;
				case CrmPropType.MultiSelectOptionSet: setter = setMultiSelect; break;
				case CrmPropType.UniqueIdentifier: setter = setGuid; break;
				case CrmPropType.Lookup:
				case CrmPropType.Customer: setter = setLookup; break;
				case CrmPropType.Owner: setter = setOwner; break;
				case CrmPropType.BooleanManaged: setter = setBooleanManaged; break;
				default:
					throw getException_BadTarget(propertyName, propertyType, value);
			}

			return setter(propertyName, propertyType, value);
		}

		private ArgumentException getException_BadTarget(string propertyName, CrmPropType propertyType, object value)
		{
			// The message names the entity and attribute as Name.propertyName, the requested type,
			// the value (or CrmConstants.NullString for null) and, for non-null values, the
			// value's runtime type.
			return new ArgumentException(string.Format("Target invalid for assignment.\nAttribute: {0}.{1}\nType:      {2}\nValue:     {3}{4}", this.Name, propertyName, propertyType, value ?? CrmConstants.NullString, value == null ? string.Empty : " (" + value.GetType().FullName + ")"));
		}

		/// <summary>
		/// expectedTypes lists the CLR types the failing converter accepts, joined with ", " in the
		/// message.
		/// </summary>
		private ArgumentException getException_BadValue(string propertyName, CrmPropType propertyType, object value, params Type[] expectedTypes)
		{
			return new ArgumentException(
				string.Format("Unable to assign value to attribute.\nAttribute: {0}.{1}\nType: {2} ({3})\nValue: {4}{5}",
				this.Name,
				propertyName,
				propertyType,
				DelimitedString.Build(expectedTypes.Select(t => t.FullName), ", "),
				value ?? CrmConstants.NullString,
				value == null ? string.Empty : " (" + value.GetType().FullName + ")"));
		}

		private CrmProperty setBoolean(string propertyName, CrmPropType propertyType, object value)
		{
			bool b;
			if (!tryGetBoolean(value, out b))
				throw getException_BadValue(propertyName, propertyType, value, typeof(bool));

			return SetBoolean(propertyName, b);
		}

		/// <summary>
		/// value is non-null here because Set handles null earlier. Besides a boxed bool, "1" gives
		/// true, "0" gives false, and other strings go to bool.TryParse, so "True" or "false" parse
		/// but "yes" fails.
		/// </summary>
		private static bool tryGetBoolean(object value, out bool result)
		{
			if (value is bool)
				result = (bool)value;
			else
			{
				var str = value.ToString();
				if ("1" == str) result = true;
				else if ("0" == str) result = false;
				else if (!bool.TryParse(str, out result))
					return false;
			}

			return true;
		}

		private CrmProperty setDateTime(string propertyName, CrmPropType propertyType, object value)
		{
			DateTime d;
			if (!tryGetDateTime(value, out d))
				throw getException_BadValue(propertyName, propertyType, value, typeof(DateTime));

			return SetDateTime(propertyName, d);
		}

		/// <summary>
		/// A boxed DateTime is kept with whatever Kind it has. A parsed string is turned into UTC:
		/// a Local result is converted with ToUniversalTime, while an Unspecified or Utc result
		/// only has its Kind set to Utc, leaving the clock value unchanged.
		/// </summary>
		private static bool tryGetDateTime(object value, out DateTime result)
		{
			if (value is DateTime)
				result = (DateTime)value;
			else if (DateTime.TryParse(value.ToString(), out result))
				result = result.Kind == DateTimeKind.Local ? result.ToUniversalTime() : DateTime.SpecifyKind(result, DateTimeKind.Utc);
			else
				return false;

			return true;
		}

		private CrmProperty setDecimal(string propertyName, CrmPropType propertyType, object value)
		{
			decimal d;
			if (!tryGetDecimal(value, out d))
				throw getException_BadValue(propertyName, propertyType, value, typeof(decimal));

			return SetDecimal(propertyName, d);
		}

		/// <summary>
		/// Parsing uses NumberStyles.Number with en-US formatting, which allows a sign, a decimal
		/// point and thousands separators but no currency symbol; "-1,234.50" gives -1234.50 while
		/// "$5" fails.
		/// </summary>
		private static bool tryGetDecimal(object value, out decimal result)
		{
			if (value is decimal)
				result = (decimal)value;
			else if (!decimal.TryParse(value.ToString(), NumberStyles.Number, _culture.NumberFormat, out result))
				return false;

			return true;
		}

		private CrmProperty setDouble(string propertyName, CrmPropType propertyType, object value)
		{
			double d;
			if (!tryGetDouble(value, out d))
				throw getException_BadValue(propertyName, propertyType, value, typeof(double));

			return this.SetDouble(propertyName, d);
		}

		/// <summary>
		/// Only a boxed double is taken as is; any other value, a boxed float or int included, is
		/// converted through its ToString form and parsed.
		/// </summary>
		private static bool tryGetDouble(object value, out double result)
		{
			if (value is double)
				result = (double)value;
			else if (!double.TryParse(value.ToString(), NumberStyles.Number, _culture.NumberFormat, out result))
				return false;

			return true;
		}

		private CrmProperty setFloat(string propertyName, CrmPropType propertyType, object value)
		{
			float d;
			if (!tryGetFloat(value, out d))
				throw getException_BadValue(propertyName, propertyType, value, typeof(float));

			return SetFloat(propertyName, d);
		}

		/// <summary>
		/// Same pattern as tryGetDouble: only a boxed float is taken directly, everything else goes
		/// through its string form.
		/// </summary>
		private static bool tryGetFloat(object value, out float result)
		{
			if (value is float)
				result = (float)value;
			else if (!float.TryParse(value.ToString(), NumberStyles.Number, _culture.NumberFormat, out result))
				return false;

			return true;
		}

		private CrmProperty setGuid(string propertyName, CrmPropType propertyType, object value)
		{
			Guid g;
			if (!tryGetGuid(value, out g))
				throw getException_BadValue(propertyName, propertyType, value, typeof(Guid));

			return SetGuid(propertyName, g);
		}

		/// <summary>
		/// Accepts a boxed Guid or any string Guid.TryParse understands, such as the hyphenated or
		/// braced forms.
		/// </summary>
		private static bool tryGetGuid(object value, out Guid result)
		{
			if (value is Guid)
				result = (Guid)value;
			else if (!Guid.TryParse(value.ToString(), out result))
				return false;

			return true;
		}

		private CrmProperty setInt(string propertyName, CrmPropType propertyType, object value)
		{
			int d;
			if (!tryGetInt(value, out d))
				throw getException_BadValue(propertyName, propertyType, value, typeof(int));

			return SetInt(propertyName, d);
		}

		/// <summary>
		/// A boxed long is not unboxed here; it is parsed from its string form, so a value outside
		/// int range fails and raises the bad-value error.
		/// </summary>
		private static bool tryGetInt(object value, out int result)
		{
			if (value is int)
				result = (int)value;
			else if (!int.TryParse(value.ToString(), NumberStyles.Number, _culture.NumberFormat, out result))
				return false;

			return true;
		}

		private CrmProperty setLong(string propertyName, CrmPropType propertyType, object value)
		{
			long d;
			if (!tryGetLong(value, out d))
				throw getException_BadValue(propertyName, propertyType, value, typeof(long), typeof(int));

			return SetLong(propertyName, d);
		}

		/// <summary>
		/// Boxed long and boxed int are both accepted; the int is unboxed as int before widening,
		/// because unboxing a boxed int directly as long would throw InvalidCastException.
		/// </summary>
		private static bool tryGetLong(object value, out long result)
		{
			if (value is long || value is int)
				result = value is long ? (long)value : (int)value;
			else if (!long.TryParse(value.ToString(), NumberStyles.Number, _culture.NumberFormat, out result))
				return false;

			return true;
		}

		/// <summary>
		/// Any non-null object is accepted and stored as its ToString result, so a boxed 42 becomes
		/// "42".
		/// </summary>
		private CrmProperty setString(string propertyName, CrmPropType propertyType, object value)
		{
			return SetString(propertyName, value.ToString());
		}

		/// <summary>
		/// Key values use the same Guid conversion as UniqueIdentifier values; only the stored
		/// property type differs.
		/// </summary>
		private CrmProperty setKey(string propertyName, CrmPropType propertyType, object value)
		{
			Guid g;
			if (!tryGetGuid(value, out g))
				throw getException_BadValue(propertyName, propertyType, value, typeof(Guid));

			return SetKey(propertyName, g);
		}

		private CrmProperty setMoney(string propertyName, CrmPropType propertyType, object value)
		{
			decimal d;
			if (!tryGetDecimal(value, out d))
				throw getException_BadValue(propertyName, propertyType, value, typeof(decimal));

			return SetMoney(propertyName, d);
		}

		private CrmProperty setOwner(string propertyName, CrmPropType propertyType, object value)
		{
			CrmEntityIdentifier r;
			if (!tryGetLookup(value, out r))
				throw getException_BadValue(propertyName, propertyType, value, typeof(CrmEntityIdentifier));

			return SetOwner(propertyName, r);
		}

		private CrmProperty setLookup(string propertyName, CrmPropType propertyType, object value)
		{
			CrmEntityIdentifier r;
			if (!tryGetLookup(value, out r))
				throw getException_BadValue(propertyName, propertyType, value, typeof(CrmEntityIdentifier));

			return SetLookup(propertyName, r);
		}

		/// <summary>
		/// Lookup and Owner accept only an actual CrmEntityIdentifier; strings and Guids are not
		/// converted and fail.
		/// </summary>
		private static bool tryGetLookup(object value, out CrmEntityIdentifier result)
		{
			result = value as CrmEntityIdentifier;
			return result != null;
		}

		private CrmProperty setBooleanManaged(string propertyName, CrmPropType propertyType, object value)
		{
			CrmBooleanManagedProperty result;
			if (!tryGetBooleanManaged(value, out result))
				throw getException_BadValue(propertyName, propertyType, value, typeof(CrmBooleanManagedProperty));
			
			return SetBooleanManaged(propertyName, result);
		}
		
		private bool tryGetBooleanManaged(object value, out CrmBooleanManagedProperty result)
		{
			result = value as CrmBooleanManagedProperty;
			return result != null;
		}

		private CrmProperty setPicklist(string propertyName, CrmPropType propertyType, object value)
		{
			CrmNamedValue result;
			if (!tryGetPicklist(value, out result))
				throw getException_BadValue(propertyName, propertyType, value, typeof(CrmNamedValue), typeof(int));

			return SetPicklist(propertyName, result);
		}

		/// <summary>
		/// Takes a CrmNamedValue as is; otherwise it falls back to int conversion and wraps the
		/// number, so "3" or a boxed 3 both become new CrmNamedValue(3).
		/// </summary>
		private static bool tryGetPicklist(object value, out CrmNamedValue result)
		{
			result = value as CrmNamedValue;
			if (result == null)
			{
				int i;
				if (tryGetInt(value, out i))
					result = new CrmNamedValue(i);
				else
					return false;
			}

			return true;
		}

		private CrmProperty setMultiSelect(string propertyName, CrmPropType propertyType, object value)
		{
			CrmMultiSelect result;
			if (!tryGetMultiSelect(value, out result))
				throw getException_BadValue(propertyName, propertyType, value, typeof(CrmMultiSelect));

			return SetMultiSelect(propertyName, result);
		}

		private bool tryGetMultiSelect(object value, out CrmMultiSelect result)
		{
			result = value as CrmMultiSelect;
			return result != null;
		}

		/// <summary>
		/// Looks up the name and casts the stored value to T. The default delegate runs only when
		/// the name is absent; a present property holding null returns null even if a default was
		/// given. A stored value of another type, for example a long read through GetInt, throws
		/// InvalidCastException, since unboxing must match the exact type.
		/// </summary>
		private T get<T>(string propertyName, Func<T> defaultValue)
		{
			CrmProperty p;
			return _props.TryGetValue(propertyName, out p)
				   ? (T)p.Value
				   : defaultValue();
		}

		public Guid? GetKey(string propertyName)
		{
			return get(propertyName, () => default(Guid?));
		}

		public string GetString(string propertyName, string defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		/// <summary>
		/// The Func overloads defer computing a default until a lookup misses.
		/// </summary>
		public string GetString(string propertyName, Func<string> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public int? GetInt(string propertyName, int? defaultValue = default(int?))
		{
			return get(propertyName, () => defaultValue);
		}

		public int? GetInt(string propertyName, Func<int?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public long? GetLong(string propertyName, long? defaultValue = default(long?))
		{
			return get(propertyName, () => defaultValue);
		}

		public long? GetLong(string propertyName, Func<long?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public bool? GetBoolean(string propertyName, bool? defaultValue = default(bool?))
		{
			return get(propertyName, () => defaultValue);
		}

		public bool? GetBoolean(string propertyName, Func<bool?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public DateTime? GetDateTime(string propertyName, DateTime? defaultValue = default(DateTime?))
		{
			return get(propertyName, () => defaultValue);
		}

		public DateTime? GetDateTime(string propertyName, Func<DateTime?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public decimal? GetDecimal(string propertyName, decimal? defaultValue = default(decimal?))
		{
			return get(propertyName, () => defaultValue);
		}

		public decimal? GetDecimal(string propertyName, Func<decimal?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public float? GetFloat(string propertyName, float? defaultValue = default(float?))
		{
			return get(propertyName, () => defaultValue);
		}

		public float? GetFloat(string propertyName, Func<float?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public double? GetDouble(string propertyName, double? defaultValue = default(double?))
		{
			return get(propertyName, () => defaultValue);
		}

		public double? GetDouble(string propertyName, Func<double?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public decimal? GetMoney(string propertyName, decimal? defaultValue = default(decimal?))
		{
			return get(propertyName, () => defaultValue);
		}

		public decimal? GetMoney(string propertyName, Func<decimal?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public CrmNamedValue GetPicklist(string propertyName, CrmNamedValue defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmNamedValue GetPicklist(string propertyName, Func<CrmNamedValue> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public CrmMultiSelect GetMultiSelect(string propertyName, CrmMultiSelect defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmMultiSelect GetMultiSelect(string propertyName, Func<CrmMultiSelect> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public Guid? GetGuid(string propertyName, Guid? defaultValue = default(Guid?))
		{
			return get(propertyName, () => defaultValue);
		}

		public Guid? GetGuid(string propertyName, Func<Guid?> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public CrmEntityIdentifier GetLookup(string propertyName, CrmEntityIdentifier defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmEntityIdentifier GetLookup(string propertyName, Func<CrmEntityIdentifier> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public CrmEntityIdentifier GetCustomer(string propertyName, CrmEntityIdentifier defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmEntityIdentifier GetCustomer(string propertyName, Func<CrmEntityIdentifier> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public CrmEntityIdentifier GetOwner(string propertyName, CrmEntityIdentifier defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmEntityIdentifier GetOwner(string propertyName, Func<CrmEntityIdentifier> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		/// <summary>
		/// Status and state values are read as CrmNamedValue, the same way as picklists.
		/// </summary>
		public CrmNamedValue GetStatus(string propertyName, CrmNamedValue defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmNamedValue GetStatus(string propertyName, Func<CrmNamedValue> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public CrmNamedValue GetState(string propertyName, CrmNamedValue defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmNamedValue GetState(string propertyName, Func<CrmNamedValue> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		public CrmBooleanManagedProperty GetBooleanManaged(string propertyName, CrmBooleanManagedProperty defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmBooleanManagedProperty GetBooleanManaged(string propertyName, Func<CrmBooleanManagedProperty> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		/// <summary>
		/// Reads any value stored as CrmEntityIdentifier, which covers what the Lookup, Customer
		/// and Owner setters write.
		/// </summary>
		public CrmEntityIdentifier GetEntityReference(string propertyName, CrmEntityIdentifier defaultValue = null)
		{
			return get(propertyName, () => defaultValue);
		}

		public CrmEntityIdentifier GetEntityReference(string propertyName, Func<CrmEntityIdentifier> defaultValue)
		{
			return get(propertyName, defaultValue);
		}

		/// <summary>
		/// Produces a writable copy of a read-only entity; calling it on a writable entity throws.
		/// With ForNew the copy has an empty id and no key property, and status and state
		/// properties are dropped. With ForUpdate the id is kept and the key property is copied as
		/// a Key-typed value. Every other property is retyped by fnGetTargetDataType, and a result
		/// of Ignore drops it.
		/// </summary>
		public CrmEntity MakeWritable(Func<CrmProperty, CrmPropType> fnGetTargetDataType, CrmEntityMakeWritableFlag flag = CrmEntityMakeWritableFlag.ForUpdate)
		{
			if (!IsReadOnly)
				throw new ArgumentException("The CrmEntity is already writable and cannot be converted.");

			var keyPropName = KeyPropertyName;

			// Create the writable entity.
			var id = CrmEntityMakeWritableFlag.ForNew == flag ? Guid.Empty : Id;
			// The copy is writable because IsReadOnly stays false on entities made by the
			// constructor.
			var newEntity = new CrmEntity(Name, id);

			if (CrmEntityMakeWritableFlag.ForUpdate == flag) // we only care about the id in an update scenario.
			{
				// Move the ID field over WITHOUT cloning it.
				// We can depend on the flag setting above to sanitize the base entitye for new conditions.
				var p = _props[keyPropName];
				newEntity._props.Add(p.Name, CrmProperty.ForTarget(p.Name, p.Value, CrmPropType.Key));
			}

			// NOTE: We don't need to guard against adding the key again -
			//       it would just replace the existing one.
			foreach (var prop in _props.Values.Where(p => p.Name != keyPropName))
			{
				// The delegate chooses the target type for each property, as the one from
				// GetPropTypeConverterFn does; returning Ignore, Status or State triggers the
				// skips below.
				var type = fnGetTargetDataType(prop);

				// Handle special processing cases.
				if (CrmPropType.Ignore == type)
					continue; // skip this property.
				if ((CrmPropType.Status == type || CrmPropType.State == type) && flag == CrmEntityMakeWritableFlag.ForNew)
					continue; // don't apply status or state fields if creating new entities (causes invalid transition errors).

				// By default make a deep clone of the value.
				var source = prop.Value as ICloneable;
				// Values implementing ICloneable are cloned so changes to the copy do not reach
				// the read-only source; other values are reused by reference. The Add below cannot
				// collide, because source names are unique and the key name is excluded from the
				// loop.
				var value = (null == source ? prop.Value : source.Clone());

				// Add the converted value to the target entity.
				newEntity._props.Add(prop.Name, CrmProperty.ForTarget(prop.Name, value, type));
			}

			return newEntity;
		}

		/// <summary>
		/// Maps a CRM version to a static GetTargetPropType method in a type resolved by
		/// assembly-qualified name at run time. Versions 2011 through 365 share one assembly, the
		/// online preview uses another, and Unknown or any other value throws ArgumentException.
		/// The returned delegate suits MakeWritable's fnGetTargetDataType.
		/// </summary>
		public static Func<CrmProperty, CrmPropType> GetPropTypeConverterFn(MSCrmVersion crmVersion)
		{
			Type converterType;
			switch (crmVersion)
			{
				case MSCrmVersion.Crm2011:
				case MSCrmVersion.Crm2013:
				case MSCrmVersion.Crm2015:
				case MSCrmVersion.Crm2016:
				case MSCrmVersion.Crm365:
					converterType = Type.GetType("Renlerio.MSCrm.Core.Sdk.Crm50.ExtensionMethods, Renlerio.MSCrm.Core.Sdk.Crm50");
					break;

				case MSCrmVersion.CrmOnlinePreview:
					converterType = Type.GetType("Renlerio.MSCrm.Core.Sdk.CrmPreview.ExtensionMethods, Renlerio.MSCrm.Core.Sdk.CrmPreview");
					break;

				case MSCrmVersion.Unknown:
				default:
					throw new ArgumentException("Unexpected CRM version.");
			}

			// Binding needs the named assembly to load and to expose a public static
			// GetTargetPropType taking exactly one CrmProperty and returning CrmPropType; if
			// Type.GetType returns null or the method is missing, GetMethod or CreateDelegate
			// throws.
			var m = converterType.GetMethod("GetTargetPropType", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, new[] { typeof(CrmProperty) }, null);
			return (Func<CrmProperty, CrmPropType>)Delegate.CreateDelegate(typeof(Func<CrmProperty, CrmPropType>), m);
		}

		/// <summary>
		/// Builds multi-line text for logs: the name, the id in braced "B" form or "(NEW RECORD)"
		/// for new entities, a divider, then one line per property sorted by name.
		/// </summary>
		public string ToDiagString()
		{
			var sb = new StringBuilder();

			sb.Append("Entity: ");
			sb.AppendLine((string)Name);
			
			sb.Append("ID: ");
			sb.AppendLine(IsNew ? "(NEW RECORD)" : Id.ToString("B"));

			sb.AppendLine("------------------------------");

			foreach (var p in EnumProperties().OrderBy(p => p.Name))
			{
				sb.Append(p.Name);
				sb.Append(" (");
				// Target properties show their CrmPropType; others show the CLR type name of their
				// actual value.
				sb.Append(p.IsForTarget ? p.DataType.ToString() : p.ActualDataType.Name);
				sb.Append("): ");
				// Null values print as CrmConstants.NullString so a missing value is
				// distinguishable from an empty string.
				var val = (p.Value == null ? CrmConstants.NullString : p.Value.ToString());
				sb.AppendLine(val);
			}

			return sb.ToString();
		}
		#endregion
	}
	#endregion
}
