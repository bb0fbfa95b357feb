using System;
using System.Collections.Generic;

namespace Renlerio.MPC.Common.Integration.MSCrm
{
	/// <summary>
	/// The logical name of a CRM entity, with the collection name the Web API knows it by.
	/// </summary>
	public struct CrmName : IEquatable<CrmName>
	{
		#region Static Fields
		/// <summary>
		/// Collection names of the well-known entities, by logical name.
		/// </summary>
		private static readonly Dictionary<string, string> _pluralNames = new Dictionary<string, string>
		{
			{ "account", "accounts" },
			{ "annotation", "annotations" },
			{ "businessunit", "businessunits" },
			{ "contact", "contacts" },
			{ "contract", "contracts" },
			{ "contractdetail", "contractdetails" },
			{ "exp_configuration", "exp_configurations" },
			{ "exp_setting", "exp_settings" },
			{ "opportunity", "opportunities" },
			{ "opportunityproduct", "opportunityproducts" },
			{ "pricelevel", "pricelevels" },
			{ "product", "products" },
			{ "quote", "quotes" },
			{ "quotedetail", "quotedetails" },
			{ "role", "roles" },
			{ "systemuser", "systemusers" },
			{ "team", "teams" },
		};

		public static readonly CrmName Empty = new CrmName(null);
		public static readonly CrmName annotation = new CrmName("annotation");
		public static readonly CrmName contract = new CrmName("contract");
		public static readonly CrmName contractdetail = new CrmName("contractdetail");
		public static readonly CrmName exp_setting = new CrmName("exp_setting");
		public static readonly CrmName opportunity = new CrmName("opportunity");
		public static readonly CrmName opportunityproduct = new CrmName("opportunityproduct");
		public static readonly CrmName role = new CrmName("role");
		#endregion

		#region .ctors
		public CrmName(string logicalName)
		{
			// An empty text is the same as no name, so both compare equal to Empty.
			Value = string.IsNullOrEmpty(logicalName) ? null : logicalName;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// The logical name; null for Empty.
		/// </summary>
		public string Value { get; }

		/// <summary>
		/// The entity's collection name for the Web API; null when not known.
		/// </summary>
		public string PluralValue
		{
			get
			{
				string plural;
				return Value != null && _pluralNames.TryGetValue(Value, out plural) ? plural : null;
			}
		}

		/// <summary>
		/// The name of the entity's primary key attribute.
		/// </summary>
		public string KeyPropertyName => Value + "id";
		#endregion

		#region Public Methods
		public bool IsEmpty()
		{
			return Value == null;
		}

		public static explicit operator string(CrmName name)
		{
			return name.Value;
		}

		public static bool operator ==(CrmName lhs, CrmName rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(CrmName lhs, CrmName rhs)
		{
			return !lhs.Equals(rhs);
		}

		public bool Equals(CrmName other)
		{
			return string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return obj is CrmName && Equals((CrmName)obj);
		}

		public override int GetHashCode()
		{
			return Value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
		}

		public override string ToString()
		{
			return Value;
		}
		#endregion
	}
}
