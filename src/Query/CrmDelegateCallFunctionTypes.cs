namespace Renlerio.MSCrm.Core.Query
{
    /// <summary>
    /// CRM join operator constants.
    /// </summary>
    public enum CrmJoinOperator
    {
        /// <summary>
        /// Return only the below level's rows that have matching values in both tables.
        /// </summary>
        Inner,
        /// <summary>
        /// Return all the above level's rows, along with any matching rows in the below level.
        /// </summary>
        LeftOuter,
        /// <summary>
        /// Join to the below level one time only on any column with a matching name and compatible data type.
        /// </summary>
        Natural
    }

    /// <summary>
    /// CRM logical operator constants.
    /// </summary>
    public enum CrmLogicalOperator
    {
        /// <summary>
        /// And is 0, so an unassigned CrmLogicalOperator means And. Inserting a member before it
        /// would change that default.
        /// </summary>
        And, Or
    }

    /// <summary>
    /// CRM order type constants.
    /// </summary>
    public enum CrmOrderType
    {
        /// <summary>
        /// Order by column values in ascending (0-9 or A-Z) order.
        /// </summary>
        Ascending,
        /// <summary>
        /// Order by column values in descending (9-0 or Z-A) order.
        /// </summary>
        Descending
    }
}
