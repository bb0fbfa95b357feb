/*
 * Selects either all columns, through the shared All instance, or a fixed list of column names.
 */
using System;

namespace Renlerio.MSCrm.Core.Query
{
	public sealed class CrmColumnSet
	{
		private readonly bool _allColumns;
		private readonly String[] _columns;

		private static readonly CrmColumnSet _all = new CrmColumnSet();

		private CrmColumnSet()
		{
			_allColumns = true;
		}

		public CrmColumnSet(params String[] columns)
		{
			_allColumns = false;
			_columns = columns;
		}

		public static CrmColumnSet All
		{
			get { return _all; }
		}

		public bool AllColumns
		{
			get { return _allColumns; }
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the stored list; read it only when AllColumns
		/// is false, since the All instance holds no array.
		/// </summary>
		public String[] Columns
		{
			get
			{
				// ReSharper disable AssignNullToNotNullAttribute
				var result = new String[_columns.Length];

				_columns.CopyTo(result, 0);

				return result;
				// ReSharper restore AssignNullToNotNullAttribute
			}
		}
	}
}
