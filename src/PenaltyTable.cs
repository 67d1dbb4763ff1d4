using System;
using System.Collections.Generic;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>
	/// A penalty table of a code from an effective date (row of PenaltyTable). PenaltyCode gives
	/// the values of the code whose key was set last; LoadByKey also loads the table's details.
	/// </summary>
	public class PenaltyTable : BusinessComponent, IPenaltyTable
	{
		private readonly PenaltyCode m_objPenaltyCode = new PenaltyCode { IsReference = true };
		private PenaltyTableDetailCollection m_colPenaltyTableDetails = new PenaltyTableDetailCollection();

		public PenaltyTable()
			: base("PenaltyTable", "PenaltyTableKey", "PenaltyCodeKey", typeof(int), "EffectiveDate", typeof(DateTime))
		{
		}

		public int PenaltyTableKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public PenaltyCode PenaltyCode
		{
			get { return m_objPenaltyCode; }
		}

		IPenaltyCode IPenaltyTable.PenaltyCode
		{
			get { return m_objPenaltyCode; }
		}

		public DateTime EffectiveDate
		{
			get { return GetValue<DateTime>("EffectiveDate"); }
			set { SetValue("EffectiveDate", value); }
		}

		public IReadOnlyCollection<IPenaltyTableDetail> PenaltyTableDetails
		{
			get { return m_colPenaltyTableDetails; }
		}

		/// <summary>
		/// Loads the table and, unless it is a reference, its details.
		/// </summary>
		public override Result LoadByKey()
		{
			Result result = Result.Success;
			result += base.LoadByKey();
			m_colPenaltyTableDetails = new PenaltyTableDetailCollection();
			if (result.IsSuccess && !result.IsNoDataFound && !IsReference)
			{
				DBOperativeCollection l_colOperatives = new DBOperativeCollection();
				l_colOperatives.Add(new IDOperativeByCommonID("Billing", "PenaltyTableDetail.PenaltyTable.PenaltyTableKey", ComparisonOperator.Equal, Key));
				result += m_colPenaltyTableDetails.Load(l_colOperatives);
			}
			return result;
		}

		public override Result Clear()
		{
			m_colPenaltyTableDetails = new PenaltyTableDetailCollection();
			m_objPenaltyCode.Clear();
			return base.Clear();
		}

		protected override Result OnLoaded()
		{
			m_objPenaltyCode.PenaltyCodeKey = GetValue<int>("PenaltyCodeKey");
			return Result.Success;
		}

		protected override void OnSaving()
		{
			SetValue("PenaltyCodeKey", m_objPenaltyCode.PenaltyCodeKey);
		}
	}

	/// <summary>
	/// Penalty tables.
	/// </summary>
	public class PenaltyTableCollection : BusinessCollection<PenaltyTable>, IPenaltyTableCollection
	{
		/// <summary>
		/// Sets p_bExists when a table other than p_iPenaltyTableKey has the code p_sCode and the
		/// effective date p_dEffectiveDate.
		/// </summary>
		public Result CheckPenaltyCodeAndEffectiveDate(int p_iPenaltyTableKey, string p_sCode, DateTime p_dEffectiveDate, ref bool p_bExists)
		{
			return Database.Exists(this, ref p_bExists,
				"SELECT COUNT(*) FROM PenaltyTable JOIN PenaltyCode ON PenaltyCode.PenaltyCodeKey = PenaltyTable.PenaltyCodeKey" +
				" WHERE PenaltyCode.Code = @p0 AND PenaltyTable.EffectiveDate = @p1 AND PenaltyTable.PenaltyTableKey <> @p2",
				p_sCode, p_dEffectiveDate, p_iPenaltyTableKey);
		}
	}
}
