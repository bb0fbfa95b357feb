/*
 * Holds the common part of a query: the entity name and column set, fixed at construction, plus
 * optional paging and a list of order expressions. Orders are appended in call order through
 * private helpers and returned as a copied array, which stays empty until the first order is
 * added.
 */
using System;
using System.Collections.Generic;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Query
{
	public abstract class CrmQueryBase
	{
		private readonly CrmColumnSet _columnSet;
		private List<CrmOrderExpression> _orders;

		public readonly CrmName EntityName;
		/// <summary>
		/// Null unless the caller assigns paging.
		/// </summary>
		public CrmPagingInfo PageInfo;
		
		protected CrmQueryBase(CrmName entityName, CrmColumnSet columnSet)
		{
			EntityName = entityName;
			_columnSet = columnSet;
		}

		public CrmColumnSet ColumnSet
		{
			get { return _columnSet; }
		}

		public CrmOrderExpression[] Orders
		{
			get { return _orders == null ? new CrmOrderExpression[0] : _orders.ToArray(); }
		}

		public void AddOrders(IEnumerable<CrmOrderExpression> orders)
		{
			addOrders(orders);
		}

		public void AddOrders(params CrmOrderExpression[] orders)
		{
			addOrders(orders);
		}

		public CrmOrderExpression AddOrder(CrmOrderExpression order)
		{
			return addOrder(order);
		}

		public CrmOrderExpression AddOrder(String attributeName, CrmOrderType orderType)
		{
			return addOrder(new CrmOrderExpression(attributeName, orderType));
		}

		/// <summary>
		/// Creates the list on first use; a null sequence makes List.AddRange throw
		/// ArgumentNullException.
		/// </summary>
		private void addOrders(IEnumerable<CrmOrderExpression> orders)
		{
			if (_orders == null) _orders = new List<CrmOrderExpression>();

			_orders.AddRange(orders);
		}

		private CrmOrderExpression addOrder(CrmOrderExpression orderExpression)
		{
			if (_orders == null) _orders = new List<CrmOrderExpression>();

			_orders.Add(orderExpression);

			return orderExpression;
		}
	}
}
