/*
 * Base for CRM entity types that can be configured. Subclasses must supply Name and
 * GetAccessLevel, and may override the virtual field names and capability flags; the defaults
 * describe an entity with no special fields and no children. SupportsChildren is derived from
 * ChildName and in turn drives the child icon and the default child link field. ValidateStatus and
 * ValidatePriceLevel are protected checks that yield FullControl or a ReadOnly access level.
 * GetFieldsForAccessCheck lists the fields those checks read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Renlerio.Common.Security;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Properties;

namespace Renlerio.MSCrm.Core.Types
{
    /// <summary>
    /// Represents a Microsoft CRM entity that can be configured.
    /// </summary>
    public abstract class CrmConfigurableEntityBase
    {
        /// <summary>
        /// By default status value 1 is the only editable status.
        /// </summary>
        private List<int> _editableStatusValues = new List<int>(new[] { 1 });

        protected CrmConfigurableEntityBase(MSCrmVersion targetCrmVersion)
        {
            TargetCrmVersion = targetCrmVersion;
        }

        [Browsable(false)]
        public MSCrmVersion TargetCrmVersion { get; }

        [Description("The logical name of the CRM entity.")]
        [ParenthesizePropertyName(true)]
        public abstract CrmName Name { get;  }

        [Description("The logical collection name of the entity.")]
        [DisplayName("(Plural Name)")]
        public string PluralName => Name.PluralValue;

        [Description("The logical name of the CRM entity, if any.")]
        [DisplayName("Child Name")]
        public virtual CrmName ChildName => CrmName.Empty;

        /// <summary>
        /// Names are compared through their string conversions: the empty name gets the
        /// missing-entity icon and any other name gets the custom-entity icon.
        /// </summary>
        [Description("The 16x16 pixel icon used to represent the entity.")]
        [DisplayName("Icon")]
        [Browsable(false)]
        public virtual Bitmap Image16x16 => (string)Name == (string)CrmName.Empty ? Settings.iconMissingEntity : Settings.iconCustomEntity;

        [Description("The 16x16 pixel icon used to represent the child entity.")]
        [DisplayName("Child Icon")]
        [Browsable(false)]
        public virtual Bitmap ChildImage16x16 => SupportsChildren ? Settings.iconCustomEntity : Settings.iconMissingEntity;

        [Browsable(false)]
        public virtual int MergePriority => 0;

        /// <summary>
        /// The same fixed field name is read by ValidateStatus and listed by
        /// GetFieldsForAccessCheck.
        /// </summary>
        public string StatusCodeFieldName => "statuscode";

        [Description("The name of the primary field on the CRM entity.")]
        [DisplayName("Primary Field")]
        public virtual string PrimaryFieldName => null;

        [Description("The name of the customer field on the CRM entity.")]
        [DisplayName("Customer Field")]
        public virtual string CustomerFieldName => null;

        [Description("The name of the number field on the CRM entity.")]
        [DisplayName("Number Field")]
        public virtual string NumberFieldName => null;

        [Description("The name of the price list field of the CRM entity.")]
        [DisplayName("Price List Field")]
        public virtual string PriceListFieldName => null;

        [Description("The name of the child entity field name used for sequencing detail line items.")]
        [DisplayName("Child Sequence Field")]
        public virtual string ChildSequenceFieldName => null;

        [Description("The name on the child entity (if applicable) of the skip-price-calculation field used for specifying save behavior on detail line items.")]
        [DisplayName("Child Skip-Price-Calculation Field")]
        public virtual string ChildSkipPriceCalculationFieldName => null;

        /// <summary>
        /// The base ChildName is CrmName.Empty, so an entity supports children only when a subclass
        /// overrides ChildName with another name.
        /// </summary>
        [Description("Identifies whether the CRM entity supports child, detail records.")]
        [DisplayName("Supports Children")]
        public bool SupportsChildren => (string)CrmName.Empty != (string)ChildName;

        [Description("Identifies whether the CRM entity supports write-in products.")]
        [DisplayName("Supports Write-ins")]
        public virtual bool SupportsWriteInProducts => false;

        [Description("Identifies whether the CRM entity supports negative prices.")]
        [DisplayName("Supports Negative Prices")]
        public virtual bool SupportsNegativePricing => false;

        [Description("Identifies whether the child entity supports zero quantities.")]
        [DisplayName("Supports Zero Quantity")]
        public virtual bool SupportsZeroQuantity => true;

        [Description("Identifies whether the child entity supports a negative quantity.")]
        [DisplayName("Supports Negative Quantity")]
        public virtual bool SupportsNegativeQuantity => false;

        /// <summary>
        /// The default link field is the entity name plus "id"; for example, a Name of "quote"
        /// gives "quoteid". It is null when the entity has no children.
        /// </summary>
        [Description("The name on the child entity (if applicable) that links it to the parent entity.")]
        [DisplayName("Child Link Field")]
        public virtual string ChildLinkFieldName => SupportsChildren ? (string)Name + "id" : null;

        /// <summary>
        /// Constructs an instance of <see cref="CrmEntity"/> that refers to the record's parent record during child
        /// record processing.
        /// </summary>
        /// <remarks>
        /// The default implementation of this method returns an instance of <see cref="CrmEntity"/> that contains
        /// only an identifier.  For an entity that expects additional information about the parent entity during the
        /// processing of child records, this default implementation should be overridden.
        /// </remarks>
        /// <param name="proxy">
        /// The instance of <see cref="CrmServiceProxy"/> that can be used to retrieve the parent entity.
        /// </param>
        /// <param name="entityId">
        /// The unique identifier for the parent entity.
        /// </param>
        /// <returns>
        /// An instance of <see cref="CrmEntity"/> that contains the parent entity's unique identifier and possibly
        /// additional relevant information.
        /// </returns>
        public virtual CrmEntity GetParentEntity(CrmServiceProxy proxy, CrmEntityIdentifier entityId)
        {
            // The base version ignores proxy and retrieves nothing.
            return new CrmEntity(entityId);
        }

        /// <summary>
        /// The base version leaves the child entity unchanged.
        /// </summary>
        public virtual void PopulateChildEntity(CrmEntity parentEntity, CrmEntity entity, int lineNumber, CrmEntity product, string optionDescription, decimal price, decimal quantity)
        {
        }

        public virtual void PopulateHeaderEntity(CrmEntity entity)
        {
        }

        [Browsable(false)]
        public virtual IEnumerable<int> EditableStatusValues
        {
            get { return _editableStatusValues; }
            // The setter copies the sequence into a new list, so later changes to the caller's
            // collection are not seen. A null value throws from ToList.
            set { _editableStatusValues = value.ToList(); }
        }

        public virtual IEnumerable<string> GetFieldsExcludedFromCopy()
        {
            // NumberFieldName is the one default exclusion; with the base property this yields a
            // single null item.
            yield return NumberFieldName;
        }

        public virtual IEnumerable<string> GetChildFieldsExcludedFromCopy()
        {
            yield break;
        }

        /// <summary>
        /// The delegate takes a list of field names and returns a CrmEntity; implementations return
        /// the access level and hand the entity back through the out parameter.
        /// </summary>
        public abstract UserAccess GetAccessLevel(Func<IEnumerable<string>, CrmEntity> fnRetrieveEntity, out CrmEntity entity);

        protected virtual IEnumerable<string> GetFieldsForAccessCheck()
        {
            // The status code field is always requested; the customer field only when a subclass
            // names one.
            yield return StatusCodeFieldName;
            if (CustomerFieldName != null) yield return CustomerFieldName;
        }

        protected UserAccess ValidateStatus(CrmEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity", "Unable to validate the status of a non-existent CRM entity.");
            // Grants FullControl when the entity's status value is in EditableStatusValues. With
            // the default list, status 1 is editable and status 2 gives ReadOnly with
            // ":CRM_ACCESSRULE_RO".
            return (EditableStatusValues.Contains(entity.GetStatus(StatusCodeFieldName).Value))
                   ? UserAccess.FullControl : UserAccess.ReadOnly(":CRM_ACCESSRULE_RO");
        }

        protected UserAccess ValidatePriceLevel(CrmEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity", "Unable to validate the pricelevel of a non-existent CRM entity.");
            // An entity with no price list field always passes. Otherwise the field must be
            // present and its lookup must have an id, or the result is ReadOnly with
            // ":CRM_NOPRICELIST".
            return ((PriceListFieldName == null) || (entity.ContainsProperty(PriceListFieldName) && entity.GetLookup(PriceListFieldName).HasId))
                   ? UserAccess.FullControl : UserAccess.ReadOnly(":CRM_NOPRICELIST");
        }
    }

}
