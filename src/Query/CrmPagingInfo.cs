/*
 * Holds a query's paging fields: Count, PageNumber, PagingCookie and whether to return a total
 * record count.
 */
namespace Renlerio.MSCrm.Core.Query
{
	public sealed class CrmPagingInfo
	{
		public int Count;

		public int PageNumber;

		public string PagingCookie;

		public bool ReturnTotalRecordCount;
	}
}
