using System.Collections.Generic;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>
	/// A penalty code (row of PenaltyCode). LoadByKey also loads its tables, ordered by effective
	/// date, each with its code and its details.
	/// </summary>
	public class PenaltyCode : BusinessComponent, IPenaltyCode
	{
		private PenaltyTableCollection m_colPenaltyTables = new PenaltyTableCollection();

		public PenaltyCode()
			: base("PenaltyCode", "PenaltyCodeKey", "Code", typeof(string), "Description", typeof(string))
		{
		}

		public int PenaltyCodeKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public string Code
		{
			get { return GetValue<string>("Code"); }
			set { SetValue("Code", value); }
		}

		public string Description
		{
			get { return GetValue<string>("Description"); }
			set { SetValue("Description", value); }
		}

		public IReadOnlyCollection<IPenaltyTable> PenaltyTables
		{
			get { return m_colPenaltyTables; }
		}

		/// <summary>
		/// Loads the code and, unless it is a reference, its tables with their details.
		/// </summary>
		public override Result LoadByKey()
		{
			Result result = Result.Success;
			result += base.LoadByKey();
			m_colPenaltyTables = new PenaltyTableCollection();
			if (result.IsSuccess && !result.IsNoDataFound && !IsReference)
			{
				DBOperativeCollection l_colOperatives = new DBOperativeCollection();
				l_colOperatives.Add(new IDOperativeByCommonID("Billing", "PenaltyTable.PenaltyCode.PenaltyCodeKey", ComparisonOperator.Equal, Key));
				result += m_colPenaltyTables.SetOrderBy("EffectiveDate", OrderByDirection.Ascending);
				result += m_colPenaltyTables.Load(l_colOperatives);
				foreach (PenaltyTable l_objPenaltyTable in m_colPenaltyTables)
				{
					// Loading each table by key also loads its details.
					result += l_objPenaltyTable.LoadByKey();
				}
			}
			return result;
		}

		public override Result Clear()
		{
			m_colPenaltyTables = new PenaltyTableCollection();
			return base.Clear();
		}
	}

	/// <summary>
	/// Penalty codes, ordered by code.
	/// </summary>
	public class PenaltyCodeCollection : BusinessCollection<PenaltyCode>, IPenaltyCodeCollection
	{
		/// <summary>
		/// Loads every code.
		/// </summary>
		public Result Load()
		{
			Result result = Result.Success;
			result += SetOrderBy("Code", OrderByDirection.Ascending);
			result += LoadWhere("1 = 1");
			return result;
		}

		/// <summary>
		/// Loads the codes equal to p_sCode other than the one with key p_iPenaltyCodeKey.
		/// </summary>
		public Result LoadPenaltyCodes(int p_iPenaltyCodeKey, string p_sCode)
		{
			Result result = Result.Success;
			result += SetOrderBy("Code", OrderByDirection.Ascending);
			result += LoadWhere("Code = @p0 AND PenaltyCodeKey <> @p1", p_sCode, p_iPenaltyCodeKey);
			return result;
		}

		IEnumerator<IPenaltyCode> IEnumerable<IPenaltyCode>.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
