namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// A paged query result.
    /// </summary>
    public sealed class CrmEntityPage
    {
        #region Private fields
        /// <summary>
        /// Results may be null or empty; callers must check before they enumerate.
        /// </summary>
        private readonly CrmEntity[] _results;
        private readonly bool _moreRecords;
        private readonly string _pagingCookie;
        private readonly int _totalRecordCount;
        #endregion


        #region Public ctors
        /// <exclude/>
        public CrmEntityPage(CrmEntity[] results, bool moreRecords, string pagingCookie)
        {
            // With the three-argument constructor, the total count stays at zero.
            this._results = results;
            this._moreRecords = moreRecords;
            // The paging cookie is passed back to the query to fetch the next page; it means
            // little when MoreRecords is false.
            this._pagingCookie = pagingCookie;
        }

        /// <exclude/>
        public CrmEntityPage(CrmEntity[] results,
            bool moreRecords,
            string pagingCookie,
            int totalRecordCount)
            : this(results, moreRecords, pagingCookie)
        {
            // Zero here can mean either no records or that the query engine did not return a
            // count.
            this._totalRecordCount = totalRecordCount;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The results associated with this paged result.
        /// </summary>
        /// <remarks>May be empty or null.</remarks>
        public CrmEntity[] Results { get { return this._results; } }

        /// <summary>
        /// Indicates whether more records are available for this paged result.
        /// </summary>
        public bool MoreRecords { get { return this._moreRecords; } }

        /// <summary>
        /// Supplies the paging cookie for additional results page.
        /// </summary>
        public string PagingCookie { get { return this._pagingCookie; } }

        /// <summary>
        /// Supplies the total record count for the query, regardless of paging.
        /// </summary>
        /// <remarks>
        /// This piece of information must be explicitly returned via the query engine,
        /// otherwise the field defaults to zero.
        /// </remarks>
        public int TotalRecordCount { get { return this._totalRecordCount; } }
        #endregion

    }
}
