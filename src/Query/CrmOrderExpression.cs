/*
 * Pairs an attribute name with a CrmOrderType for a query's ordering.
 */
namespace Renlerio.MSCrm.Core.Query
{
	public sealed class CrmOrderExpression
	{
		public string AttributeName;

		public CrmOrderType OrderType;

		public CrmOrderExpression()
		{

		}

		public CrmOrderExpression(string attributeName, CrmOrderType orderType)
		{
			AttributeName = attributeName;
			OrderType = orderType;
		}
	}
}
