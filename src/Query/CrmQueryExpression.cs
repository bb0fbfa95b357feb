/*
 * Full query over an entity: columns, an optional Criteria filter, Distinct and NoLock flags, and
 * top-level links whose source entity is EntityName. Links keep their add order and are returned
 * as a copied array.
 */
using System;
using System.Collections.Generic;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Query
{
	public sealed class CrmQueryExpression : CrmQueryBase
	{
		private List<CrmLinkEntity> _linkEntities;
		
		/// <summary>
		/// A null columns array selects all columns; an empty one gives a column set with no names.
		/// </summary>
		public CrmQueryExpression(CrmName entityName, params string[] columns)
			: base(entityName, columns == null ? CrmColumnSet.All : new CrmColumnSet(columns))
		{

		}

		/// <summary>
		/// Omitting the column set or passing null selects all columns through the shared
		/// CrmColumnSet.All.
		/// </summary>
		public CrmQueryExpression(CrmName entityName, CrmColumnSet columnSet = null)
			: base(entityName, columnSet ?? CrmColumnSet.All)
		{
			
		}

		public CrmLinkEntity[] LinkEntities
		{
			get { return _linkEntities == null ? new CrmLinkEntity[0] : _linkEntities.ToArray(); }
		}

		public CrmFilterExpression Criteria;

		public bool Distinct;

		public bool NoLock { get; set; }

		/// <summary>
		/// Builds an inner join from EntityName to the given entity; the next overload takes the
		/// join type.
		/// </summary>
		public CrmLinkEntity AddLink(CrmName linkToEntityName, String linkFromAttributeName, String linkToAttributeName)
		{
			return AddLink(new CrmLinkEntity(EntityName, linkToEntityName, linkFromAttributeName, linkToAttributeName, CrmJoinOperator.Inner));
		}

		public CrmLinkEntity AddLink(CrmName linkToEntityName, String linkFromAttributeName, String linkToAttributeName, CrmJoinOperator joinOperator)
		{
			return AddLink(new CrmLinkEntity(EntityName, linkToEntityName, linkFromAttributeName, linkToAttributeName, joinOperator));
		}

		public CrmLinkEntity AddLink(CrmLinkEntity linkEntity)
		{
			if (_linkEntities == null) _linkEntities = new List<CrmLinkEntity>();

			_linkEntities.Add(linkEntity);

			return linkEntity;
		}

		public void AddLinks(IEnumerable<CrmLinkEntity> linkEntities)
		{
			addLinks(linkEntities);
		}

		public void AddLinks(params CrmLinkEntity[] linkEntities)
		{
			addLinks(linkEntities);
		}

		private void addLinks(IEnumerable<CrmLinkEntity> linkEntities)
		{
			if (_linkEntities == null) _linkEntities = new List<CrmLinkEntity>();

			_linkEntities.AddRange(linkEntities);
		}
	}
}
