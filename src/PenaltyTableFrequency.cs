using System.Collections.Generic;
using Welririx.Billing.Common.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>
	/// A step of a penalty table detail (row of PenaltyTableFrequency). PenaltyTableDetail gives
	/// the values of the detail whose key was set last; the formula is kept in the step's row.
	/// </summary>
	public class PenaltyTableFrequency : BusinessComponent, IPenaltyTableFrequency
	{
		private readonly PenaltyTableDetail m_objPenaltyTableDetail = new PenaltyTableDetail { IsReference = true };
		private readonly PenaltyFormula m_objFormula;

		public PenaltyTableFrequency()
			: base("PenaltyTableFrequency", "PenaltyTableFrequencyKey",
				"PenaltyTableDetailKey", typeof(int), "FrequencyType", typeof(string), "NumberOfDays", typeof(int),
				"PenaltyPercentage", typeof(decimal), "FlatAmount", typeof(decimal), "PenaltyType", typeof(PenaltyInterest),
				"SortOrder", typeof(int), "FormulaHandlerKey", typeof(int), "FormulaDisplayName", typeof(string))
		{
			m_objFormula = new PenaltyFormula(this);
		}

		public int PenaltyTableFrequencyKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public PenaltyTableDetail PenaltyTableDetail
		{
			get { return m_objPenaltyTableDetail; }
		}

		IPenaltyTableDetail IPenaltyTableFrequency.PenaltyTableDetail
		{
			get { return m_objPenaltyTableDetail; }
		}

		/// <summary>
		/// Stored as "I" (initial) or "R" (recurring).
		/// </summary>
		public PenaltyFrequencyType FrequencyType
		{
			get { return GetValue<string>("FrequencyType") == "R" ? PenaltyFrequencyType.Recurring : PenaltyFrequencyType.Initial; }
			set { SetValue("FrequencyType", value == PenaltyFrequencyType.Recurring ? "R" : "I"); }
		}

		public int NumberOfDays
		{
			get { return GetValue<int>("NumberOfDays"); }
			set { SetValue("NumberOfDays", value); }
		}

		/// <summary>
		/// A fraction: 1 is 100%.
		/// </summary>
		public decimal PenaltyPercentage
		{
			get { return GetValue<decimal>("PenaltyPercentage"); }
			set { SetValue("PenaltyPercentage", value); }
		}

		public decimal FlatAmount
		{
			get { return GetValue<decimal>("FlatAmount"); }
			set { SetValue("FlatAmount", value); }
		}

		public PenaltyInterest PenaltyType
		{
			get { return GetValue<PenaltyInterest>("PenaltyType"); }
			set { SetValue("PenaltyType", value); }
		}

		public int SortOrder
		{
			get { return GetValue<int>("SortOrder"); }
			set { SetValue("SortOrder", value); }
		}

		public PenaltyFormula Formula
		{
			get { return m_objFormula; }
		}

		internal int FormulaHandlerKey
		{
			get { return GetValue<int>("FormulaHandlerKey"); }
			set { SetValue("FormulaHandlerKey", value); }
		}

		internal string FormulaDisplayName
		{
			get { return GetValue<string>("FormulaDisplayName"); }
			set { SetValue("FormulaDisplayName", value); }
		}

		public override Result Clear()
		{
			m_objPenaltyTableDetail.Clear();
			return base.Clear();
		}

		/// <summary>
		/// Copies every value of p_objSource, key and detail included.
		/// </summary>
		public Result CopyFrom(IPenaltyTableFrequency p_objSource)
		{
			PenaltyTableFrequency l_objSource = (PenaltyTableFrequency)p_objSource;
			l_objSource.OnSaving();
			return CopyValues(l_objSource);
		}

		protected override Result OnLoaded()
		{
			m_objPenaltyTableDetail.PenaltyTableDetailKey = GetValue<int>("PenaltyTableDetailKey");
			return Result.Success;
		}

		protected override void OnSaving()
		{
			SetValue("PenaltyTableDetailKey", m_objPenaltyTableDetail.PenaltyTableDetailKey);
		}
	}

	/// <summary>
	/// The formula of a step: a registered formula handler and its display name, kept in the
	/// step's row.
	/// </summary>
	public class PenaltyFormula
	{
		private readonly PenaltyTableFrequency m_objFrequency;

		internal PenaltyFormula(PenaltyTableFrequency p_objFrequency)
		{
			m_objFrequency = p_objFrequency;
		}

		public int HandlerKey
		{
			get { return m_objFrequency.FormulaHandlerKey; }
			set { m_objFrequency.FormulaHandlerKey = value; }
		}

		public string HandlerDisplayName
		{
			get { return m_objFrequency.FormulaDisplayName; }
			set { m_objFrequency.FormulaDisplayName = value; }
		}

		/// <summary>
		/// Removes the formula from the step.
		/// </summary>
		public Result Clear()
		{
			HandlerKey = NullDefault.IntDefault;
			HandlerDisplayName = NullDefault.StringDefault;
			return Result.Success;
		}
	}

	/// <summary>
	/// Steps of penalty table details.
	/// </summary>
	public class PenaltyTableFrequencyCollection : BusinessCollection<PenaltyTableFrequency>, IPenaltyTableFrequencyCollection
	{
		/// <summary>
		/// Adds a step in memory.
		/// </summary>
		public Result Add(IPenaltyTableFrequency p_objPenaltyTableFrequency)
		{
			return AddItem((PenaltyTableFrequency)p_objPenaltyTableFrequency);
		}

		IEnumerator<IPenaltyTableFrequency> IEnumerable<IPenaltyTableFrequency>.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
