/*
 * Describes one join from an attribute of a source entity to an attribute of a target entity, with
 * optional columns, alias and link criteria. Links nest into a tree: AddLink creates a child whose
 * source entity is this link's target, so a link from A to B followed by AddLink(C, ...) joins B
 * to C. Nested links keep insertion order and are returned as a copied array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Query
{
	public sealed class CrmLinkEntity
	{
		private List<CrmLinkEntity> _linkEntities;

		/// <summary>
		/// Starts with empty entity names, null attribute names and an inner join, to be filled
		/// through the properties.
		/// </summary>
		public CrmLinkEntity()
			: this(CrmName.Empty, CrmName.Empty, null, null, CrmJoinOperator.Inner)
		{

		}

		public CrmLinkEntity(CrmName linkFromEntityName, CrmName linkToEntityName, String linkFromAttributeName, String linkToAttributeName)
			: this(linkFromEntityName, linkToEntityName, linkFromAttributeName, linkToAttributeName, CrmJoinOperator.Inner)
		{
			
		}

		public CrmLinkEntity(CrmName linkFromEntityName, CrmName linkToEntityName, String linkFromAttributeName, String linkToAttributeName, CrmJoinOperator joinOperator)
		{
			LinkFromEntityName = linkFromEntityName;
			LinkToEntityName = linkToEntityName;
			LinkFromAttributeName = linkFromAttributeName;
			LinkToAttributeName = linkToAttributeName;
			JoinOperator = joinOperator;
		}

		public CrmColumnSet Columns { get; set; }

		public String EntityAlias { get; set; }

		public CrmJoinOperator JoinOperator{ get; set; }

		public CrmFilterExpression LinkCriteria { get; set; }

		/// <summary>
		/// Empty until the first link is added, since the list is created lazily.
		/// </summary>
		public CrmLinkEntity[] LinkEntities
		{
			get { return _linkEntities == null ? new CrmLinkEntity[0] : _linkEntities.ToArray(); }
		}

		public CrmName LinkFromEntityName { get; set; }
		public CrmName LinkToEntityName { get; set; }
		public String LinkFromAttributeName { get; set; }

		public String LinkToAttributeName { get; set; }

		/// <summary>
		/// Nested links start from the entity this link reaches, its LinkToEntityName. The
		/// attribute name is cast from CrmName to a string.
		/// </summary>
		public CrmLinkEntity AddLink(CrmName linkToEntityName, CrmName linkFromAttributeName, String linkToAttributeName)
		{
			return AddLink(new CrmLinkEntity(LinkToEntityName, linkToEntityName, (String)linkFromAttributeName, linkToAttributeName, CrmJoinOperator.Inner));
		}

		/// <summary>
		/// Works like the three-argument overload but takes the from-attribute as a string and lets
		/// the caller choose the join.
		/// </summary>
		public CrmLinkEntity AddLink(CrmName linkToEntityName, String linkFromAttributeName, String linkToAttributeName, CrmJoinOperator joinOperator)
		{
			return AddLink(new CrmLinkEntity(LinkToEntityName, linkToEntityName, linkFromAttributeName, linkToAttributeName, joinOperator));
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

		/// <summary>
		/// Shared by both AddLinks overloads; List.AddRange throws ArgumentNullException for a null
		/// sequence.
		/// </summary>
		private void addLinks(IEnumerable<CrmLinkEntity> linkEntities)
		{
			if (_linkEntities == null) _linkEntities = new List<CrmLinkEntity>();

			_linkEntities.AddRange(linkEntities);
		}
	}
}
