using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Welririx.Billing.Common.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>
	/// How a penalty table detail charges; stored as its name.
	/// </summary>
	public enum PenaltyModelType
	{
		NONE,
		Periodic,
		Monthly,
		OneTime,
		OTHER
	}

	/// <summary>
	/// The IDs of the fixed nodes of the penalty tree. A detail directly under a table has the
	/// branch BranchKey; the schema reserves that key, so no detail's node equals it.
	/// </summary>
	public static class PenaltyTableRootNode
	{
		public const string NodeID = "Root";
		public const string NodeCodeID = "Code";
		public const string NodeTableID = "Table";
		public const int BranchKey = 1;
	}

	/// <summary>
	/// The default node that each branch of details gets besides the chosen values.
	/// </summary>
	public static class PenaltyTableDefaultNode
	{
		public const string NodeName = "Default";
		public static readonly bool IsChildrenAllowed = true;
		public static readonly bool IsRemovalAllowed = true;
	}

	/// <summary>
	/// A penalty code; LoadByKey also loads its tables.
	/// </summary>
	public interface IPenaltyCode
	{
		int PenaltyCodeKey { get; set; }
		string Code { get; }
		string Description { get; }
		IReadOnlyCollection<IPenaltyTable> PenaltyTables { get; }
		Result LoadByKey();
		Result Add();
		Result Update();
		Result Delete();
		Result Clear();
	}

	/// <summary>
	/// The penalty codes.
	/// </summary>
	public interface IPenaltyCodeCollection : IReadOnlyCollection<IPenaltyCode>
	{
		Result Load();
		Result LoadPenaltyCodes(int p_iPenaltyCodeKey, string p_sCode);
	}

	/// <summary>
	/// A penalty table of a code, from an effective date; LoadByKey also loads its details.
	/// </summary>
	public interface IPenaltyTable
	{
		int PenaltyTableKey { get; set; }
		IPenaltyCode PenaltyCode { get; }
		DateTime EffectiveDate { get; }
		IReadOnlyCollection<IPenaltyTableDetail> PenaltyTableDetails { get; }
		Result LoadByKey();
		Result Add();
		Result Update();
		Result Delete();
		Result Clear();
	}

	/// <summary>
	/// The penalty tables.
	/// </summary>
	public interface IPenaltyTableCollection
	{
		Result CheckPenaltyCodeAndEffectiveDate(int p_iPenaltyTableKey, string p_sCode, DateTime p_dEffectiveDate, ref bool p_bExists);
	}

	/// <summary>
	/// A node of a penalty table's tree: a value of a node source (an account type, a state, ...)
	/// from an effective date.
	/// </summary>
	public interface IPenaltyTableDetail
	{
		int PenaltyTableDetailKey { get; set; }
		IPenaltyTable PenaltyTable { get; }
		int Branch { get; set; }
		int Node { get; }
		string NodeName { get; set; }
		string NodeSource { get; set; }
		PenaltyModelType NodeType { get; set; }
		DateTime EffectiveDate { get; set; }
		bool IsDailyInterest { set; }
		decimal MaxAmount { set; }
		decimal MinAmount { set; }
		Result LoadByKey();
		Result Update();
		Result Clear();
		bool IsDirty();
		Result CopyFrom(IPenaltyTableDetail p_objSource);
		Result CheckForChildren(int p_iPenaltyTableKey, int p_iNode, ref bool p_bHasChildren);
		Result CheckIfUsed(ref bool p_bIsUsed);
		Result CloneNodeAndSortTree(bool p_bUpdateNodeBeforeClone, string p_sDefaultNodeName);
	}

	/// <summary>
	/// Penalty table details, and the lists of node sources and their values.
	/// </summary>
	public interface IPenaltyTableDetailCollection : IReadOnlyCollection<IPenaltyTableDetail>
	{
		Result Add(IPenaltyTableDetail p_objPenaltyTableDetail);
		Result AddPenaltyTableDetailNodes(int p_iPenaltyTableKey, string p_sDefaultNodeName);
		Result LoadChildPenaltyTableDetails(int p_iPenaltyTableKey, int p_iBranch, string p_sDefaultNodeName);
		Result RemovePenaltyTableDetailNodes(int p_iPenaltyTableKey, int p_iPenaltyTableDetailKey, string p_sDefaultNodeName);
		Result ValidateNodeNameAndEffectiveDate(int p_iPenaltyTableKey, int p_iPenaltyTableDetailKey, int p_iBranch, string p_sNodeName, DateTime p_dEffectiveDate, ref bool p_bIsDuplicate);
		Result LoadNodeDetailList(string p_sProductFamily, string p_sTableName, string p_sColumnName, ref DataSet p_dsNodeDetails);
		Result LoadAccountAddressOrServiceList(string p_sConfigElement, ref DataTable p_dtList);
	}

	/// <summary>
	/// A step of a detail: from a number of days, a percentage, a flat amount or a formula.
	/// </summary>
	public interface IPenaltyTableFrequency
	{
		int PenaltyTableFrequencyKey { get; set; }
		IPenaltyTableDetail PenaltyTableDetail { get; }
		PenaltyFrequencyType FrequencyType { get; set; }
		int NumberOfDays { set; }
		decimal PenaltyPercentage { get; set; }
		decimal FlatAmount { set; }
		PenaltyInterest PenaltyType { get; set; }
		int SortOrder { set; }
		PenaltyFormula Formula { get; }
		Result LoadByKey();
		Result Add();
		Result Update();
		Result Delete();
		Result CopyFrom(IPenaltyTableFrequency p_objSource);
	}

	/// <summary>
	/// The steps of a detail.
	/// </summary>
	public interface IPenaltyTableFrequencyCollection : IReadOnlyCollection<IPenaltyTableFrequency>
	{
		Result SetOrderBy(string p_sColumn, OrderByDirection p_eDirection);
		Result Load(DBOperativeCollection p_colOperatives);
		Result Add(IPenaltyTableFrequency p_objPenaltyTableFrequency);
		Result FindByKey(int p_iKey, out IComponent p_objFound);
		Result RemoveByKey(int p_iKey);
	}

	/// <summary>
	/// The line item setups.
	/// </summary>
	public interface ILineItemSetupCollection
	{
		int Count { get; }
		Result LoadPenaltyCodes(int p_iPenaltyCodeKey);
	}
}

namespace Welririx.Billing.Common.Data
{
	/// <summary>
	/// Whether a step is initial or recurring; stored as "I" or "R".
	/// </summary>
	public enum PenaltyFrequencyType
	{
		Initial,
		Recurring
	}

	/// <summary>
	/// Whether a step charges a penalty or interest; stored as its name.
	/// </summary>
	public enum PenaltyInterest
	{
		IsPenalty,
		IsInterest
	}
}

namespace Welririx.Billing.Common.Components
{
	/// <summary>
	/// The line item penalty stages.
	/// </summary>
	public interface ILineItemPenaltyStageCollection
	{
		int Count { get; }
		Result LoadPenaltyTableFrequencies(int p_iPenaltyTableFrequencyKey);
	}
}
