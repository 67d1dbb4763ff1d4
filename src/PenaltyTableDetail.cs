using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Utility;

namespace Welririx.Billing
{
	/// <summary>
	/// A node of a penalty table's tree (row of PenaltyTableDetail). Node is the detail's own key;
	/// Branch is its parent's Node, or PenaltyTableRootNode.BranchKey under the table. PenaltyTable
	/// gives the values of the table whose key was set last.
	/// </summary>
	public class PenaltyTableDetail : BusinessComponent, IPenaltyTableDetail
	{
		private readonly PenaltyTable m_objPenaltyTable = new PenaltyTable { IsReference = true };

		public PenaltyTableDetail()
			: base("PenaltyTableDetail", "PenaltyTableDetailKey",
				"PenaltyTableKey", typeof(int), "Branch", typeof(int), "Node", typeof(int),
				"NodeName", typeof(string), "NodeSource", typeof(string), "NodeType", typeof(PenaltyModelType),
				"EffectiveDate", typeof(DateTime), "IsDailyInterest", typeof(bool),
				"MaxAmount", typeof(decimal), "MinAmount", typeof(decimal))
		{
		}

		public int PenaltyTableDetailKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public PenaltyTable PenaltyTable
		{
			get { return m_objPenaltyTable; }
		}

		IPenaltyTable IPenaltyTableDetail.PenaltyTable
		{
			get { return m_objPenaltyTable; }
		}

		public int Branch
		{
			get { return GetValue<int>("Branch"); }
			set { SetValue("Branch", value); }
		}

		public int Node
		{
			get { return GetValue<int>("Node"); }
		}

		public string NodeName
		{
			get { return GetValue<string>("NodeName"); }
			set { SetValue("NodeName", value); }
		}

		public string NodeSource
		{
			get { return GetValue<string>("NodeSource"); }
			set { SetValue("NodeSource", value); }
		}

		public PenaltyModelType NodeType
		{
			get { return GetValue<PenaltyModelType>("NodeType"); }
			set { SetValue("NodeType", value); }
		}

		public DateTime EffectiveDate
		{
			get { return GetValue<DateTime>("EffectiveDate"); }
			set { SetValue("EffectiveDate", value); }
		}

		public bool IsDailyInterest
		{
			get { return GetValue<bool>("IsDailyInterest"); }
			set { SetValue("IsDailyInterest", value); }
		}

		public decimal MaxAmount
		{
			get { return GetValue<decimal>("MaxAmount"); }
			set { SetValue("MaxAmount", value); }
		}

		public decimal MinAmount
		{
			get { return GetValue<decimal>("MinAmount"); }
			set { SetValue("MinAmount", value); }
		}

		/// <summary>
		/// Inserts the detail; its Node becomes its new key.
		/// </summary>
		public override Result Add()
		{
			Result result = Result.Success;
			result += base.Add();
			if (result.IsSuccess)
			{
				SetValue("Node", Key);
				result += base.Update();
			}
			return result;
		}

		public override Result Clear()
		{
			m_objPenaltyTable.Clear();
			return base.Clear();
		}

		/// <summary>
		/// Copies every value of p_objSource, key and table included.
		/// </summary>
		public Result CopyFrom(IPenaltyTableDetail p_objSource)
		{
			PenaltyTableDetail l_objSource = (PenaltyTableDetail)p_objSource;
			l_objSource.OnSaving();
			return CopyValues(l_objSource);
		}

		/// <summary>
		/// Sets p_bHasChildren when a detail of the table has the branch p_iNode.
		/// </summary>
		public Result CheckForChildren(int p_iPenaltyTableKey, int p_iNode, ref bool p_bHasChildren)
		{
			return Database.Exists(this, ref p_bHasChildren,
				"SELECT COUNT(*) FROM PenaltyTableDetail WHERE PenaltyTableKey = @p0 AND Branch = @p1",
				p_iPenaltyTableKey, p_iNode);
		}

		/// <summary>
		/// Names Subtree: the nodes of the detail @p1 of the table @p0 and of all its descendants.
		/// </summary>
		internal const string SubtreeQuery =
			"WITH RECURSIVE Subtree (Node) AS (" +
			"SELECT Node FROM PenaltyTableDetail WHERE PenaltyTableKey = @p0 AND PenaltyTableDetailKey = @p1" +
			" UNION SELECT PenaltyTableDetail.Node FROM PenaltyTableDetail JOIN Subtree ON PenaltyTableDetail.Branch = Subtree.Node" +
			" WHERE PenaltyTableDetail.PenaltyTableKey = @p0) ";

		/// <summary>
		/// The detail keys of the nodes in Subtree.
		/// </summary>
		internal const string SubtreeKeys =
			" (SELECT PenaltyTableDetailKey FROM PenaltyTableDetail WHERE PenaltyTableKey = @p0 AND Node IN (SELECT Node FROM Subtree))";

		/// <summary>
		/// Sets p_bIsUsed when a line item penalty stage uses a step of the detail or of its
		/// subtree, which a removal would delete.
		/// </summary>
		public Result CheckIfUsed(ref bool p_bIsUsed)
		{
			return Database.Exists(this, ref p_bIsUsed, SubtreeQuery +
				"SELECT COUNT(*) FROM LineItemPenaltyStage JOIN PenaltyTableFrequency" +
				" ON PenaltyTableFrequency.PenaltyTableFrequencyKey = LineItemPenaltyStage.PenaltyTableFrequencyKey" +
				" WHERE PenaltyTableFrequency.PenaltyTableDetailKey IN" + SubtreeKeys,
				PenaltyTable.PenaltyTableKey, Key);
		}

		/// <summary>
		/// Adds a new version of this node dated today, on the same branch, with copies of its steps
		/// and of its whole subtree. With p_bUpdateNodeBeforeClone the new version takes this
		/// component's current values, else the stored ones; the stored node is not changed. The
		/// tree needs no other sorting: children load ordered by name and date, the default node
		/// last.
		/// </summary>
		public Result CloneNodeAndSortTree(bool p_bUpdateNodeBeforeClone, string p_sDefaultNodeName)
		{
			Result result = Result.Success;
			PenaltyTableDetail l_objSource = this;
			if (!p_bUpdateNodeBeforeClone)
			{
				l_objSource = new PenaltyTableDetail();
				l_objSource.PenaltyTableDetailKey = PenaltyTableDetailKey;
				result += l_objSource.LoadByKey();
			}
			if (result.IsSuccess && !result.IsNoDataFound)
			{
				result += CopyNode(l_objSource, l_objSource.Branch, ServerApplication.GetDateToday(), p_sDefaultNodeName);
			}
			return result;
		}

		/// <summary>
		/// Adds a copy of p_objSource on the branch p_iBranch from p_dEffectiveDate, with copies of
		/// its stored steps and stored children (which keep their dates).
		/// </summary>
		private static Result CopyNode(PenaltyTableDetail p_objSource, int p_iBranch, DateTime p_dEffectiveDate, string p_sDefaultNodeName)
		{
			Result result = Result.Success;
			PenaltyTableDetail l_objCopy = new PenaltyTableDetail();
			result += l_objCopy.CopyFrom(p_objSource);
			l_objCopy.Branch = p_iBranch;
			l_objCopy.EffectiveDate = p_dEffectiveDate;
			result += l_objCopy.Add();

			if (result.IsSuccess)
			{
				DBOperativeCollection l_colOperatives = new DBOperativeCollection();
				l_colOperatives.Add(new IDOperativeByCommonID("Billing", "PenaltyTableFrequency.PenaltyTableDetail.PenaltyTableDetailKey", ComparisonOperator.Equal, p_objSource.PenaltyTableDetailKey));
				PenaltyTableFrequencyCollection l_colSteps = new PenaltyTableFrequencyCollection();
				result += l_colSteps.Load(l_colOperatives);
				foreach (PenaltyTableFrequency l_objStep in l_colSteps)
				{
					PenaltyTableFrequency l_objStepCopy = new PenaltyTableFrequency();
					result += l_objStepCopy.CopyFrom(l_objStep);
					l_objStepCopy.PenaltyTableDetail.PenaltyTableDetailKey = l_objCopy.PenaltyTableDetailKey;
					result += l_objStepCopy.Add();
				}
			}

			if (result.IsSuccess)
			{
				PenaltyTableDetailCollection l_colChildren = new PenaltyTableDetailCollection();
				result += l_colChildren.LoadChildPenaltyTableDetails(p_objSource.PenaltyTable.PenaltyTableKey, p_objSource.Node, p_sDefaultNodeName);
				foreach (PenaltyTableDetail l_objChild in l_colChildren)
				{
					result += CopyNode(l_objChild, l_objCopy.Node, l_objChild.EffectiveDate, p_sDefaultNodeName);
				}
			}
			return result;
		}

		protected override Result OnLoaded()
		{
			m_objPenaltyTable.PenaltyTableKey = GetValue<int>("PenaltyTableKey");
			return Result.Success;
		}

		protected override void OnSaving()
		{
			SetValue("PenaltyTableKey", m_objPenaltyTable.PenaltyTableKey);
		}
	}

	/// <summary>
	/// Penalty table details, and the node sources of the PenaltyInfo configuration with the
	/// values each offers.
	/// </summary>
	public class PenaltyTableDetailCollection : BusinessCollection<PenaltyTableDetail>, IPenaltyTableDetailCollection
	{
		/// <summary>
		/// Adds a detail in memory; AddPenaltyTableDetailNodes inserts it.
		/// </summary>
		public Result Add(IPenaltyTableDetail p_objPenaltyTableDetail)
		{
			return AddItem((PenaltyTableDetail)p_objPenaltyTableDetail);
		}

		/// <summary>
		/// Inserts every detail added, in the table p_iPenaltyTableKey. The caller adds the default
		/// node itself when the branch needs one.
		/// </summary>
		public Result AddPenaltyTableDetailNodes(int p_iPenaltyTableKey, string p_sDefaultNodeName)
		{
			Result result = Result.Success;
			foreach (PenaltyTableDetail l_objDetail in this)
			{
				if (l_objDetail.PenaltyTable.PenaltyTableKey != p_iPenaltyTableKey)
				{
					l_objDetail.PenaltyTable.PenaltyTableKey = p_iPenaltyTableKey;
				}
				result += l_objDetail.Add();
			}
			return result;
		}

		/// <summary>
		/// Loads the details of the table on the branch, by name then effective date, the default
		/// node last.
		/// </summary>
		public Result LoadChildPenaltyTableDetails(int p_iPenaltyTableKey, int p_iBranch, string p_sDefaultNodeName)
		{
			Result result = Result.Success;
			result += SetOrderBy("NodeName = @p2, NodeName, EffectiveDate", OrderByDirection.Ascending);
			result += LoadWhere("PenaltyTableKey = @p0 AND Branch = @p1", p_iPenaltyTableKey, p_iBranch, p_sDefaultNodeName);
			return result;
		}

		/// <summary>
		/// Deletes the detail, its whole subtree and their steps; no data found when the table has
		/// no such detail.
		/// </summary>
		public Result RemovePenaltyTableDetailNodes(int p_iPenaltyTableKey, int p_iPenaltyTableDetailKey, string p_sDefaultNodeName)
		{
			Result result = Result.Success;
			try
			{
				Database.Execute(PenaltyTableDetail.SubtreeQuery +
					"DELETE FROM PenaltyTableFrequency WHERE PenaltyTableDetailKey IN" + PenaltyTableDetail.SubtreeKeys,
					p_iPenaltyTableKey, p_iPenaltyTableDetailKey);
				if (Database.Execute(PenaltyTableDetail.SubtreeQuery +
					"DELETE FROM PenaltyTableDetail WHERE PenaltyTableKey = @p0 AND Node IN (SELECT Node FROM Subtree)",
					p_iPenaltyTableKey, p_iPenaltyTableDetailKey) == 0)
				{
					result += Result.NoDataFound;
				}
			}
			catch (Exception l_objException)
			{
				result += new Result(this, 3, ResultSeverity.Error, l_objException.Message);
			}
			return result;
		}

		/// <summary>
		/// Sets p_bIsDuplicate when a detail other than p_iPenaltyTableDetailKey, of the table and
		/// branch, has the name and the effective date.
		/// </summary>
		public Result ValidateNodeNameAndEffectiveDate(int p_iPenaltyTableKey, int p_iPenaltyTableDetailKey, int p_iBranch, string p_sNodeName, DateTime p_dEffectiveDate, ref bool p_bIsDuplicate)
		{
			return Database.Exists(this, ref p_bIsDuplicate,
				"SELECT COUNT(*) FROM PenaltyTableDetail WHERE PenaltyTableKey = @p0 AND PenaltyTableDetailKey <> @p1" +
				" AND Branch = @p2 AND NodeName = @p3 AND EffectiveDate = @p4",
				p_iPenaltyTableKey, p_iPenaltyTableDetailKey, p_iBranch, p_sNodeName, p_dEffectiveDate);
		}

		/// <summary>
		/// Allocates p_dsNodeDetails with one table: the distinct values of p_sTableName.p_sColumnName,
		/// ordered. p_sColumnName may list two columns ("Meter, MeterUOM"): the distinct pairs are
		/// given then, ordered by the first column, then the second. One database serves every
		/// product family.
		/// </summary>
		public Result LoadNodeDetailList(string p_sProductFamily, string p_sTableName, string p_sColumnName, ref DataSet p_dsNodeDetails)
		{
			Result result = Result.Success;
			p_dsNodeDetails = new DataSet();
			try
			{
				p_dsNodeDetails.Tables.Add(Database.Query("SELECT DISTINCT " + p_sColumnName + " FROM " + p_sTableName + " ORDER BY " + p_sColumnName));
			}
			catch (Exception l_objException)
			{
				result += new Result(this, 2, ResultSeverity.Error, l_objException.Message);
			}
			return result;
		}

		/// <summary>
		/// Appends a row per entry of the element p_sConfigElement of the configuration file,
		/// filling the first six columns in this order: display name, qualified column
		/// (Table.Column), product family, node source, can have children ("Yes"/"No") and penalty
		/// type.
		/// </summary>
		public Result LoadAccountAddressOrServiceList(string p_sConfigElement, ref DataTable p_dtList)
		{
			Result result = Result.Success;
			try
			{
				XmlDocument l_xmlConfig = new XmlDocument();
				l_xmlConfig.Load(Settings.ConfigFile);
				XmlNodeList l_xmlElements = l_xmlConfig.GetElementsByTagName(p_sConfigElement);
				if (l_xmlElements.Count == 0)
				{
					result += new Result(this, 2, ResultSeverity.Error, "No element " + p_sConfigElement + " in " + Settings.ConfigFile + ".");
				}
				else
				{
					foreach (XmlElement l_xmlEntry in l_xmlElements[0].SelectNodes("add"))
					{
						p_dtList.Rows.Add(new object[] {
							l_xmlEntry.GetAttribute("name"),
							l_xmlEntry.GetAttribute("qualifiedColumn"),
							l_xmlEntry.GetAttribute("productFamily"),
							l_xmlEntry.GetAttribute("nodeSource"),
							l_xmlEntry.GetAttribute("canHaveChildren"),
							l_xmlEntry.GetAttribute("penaltyType") });
					}
				}
			}
			catch (Exception l_objException)
			{
				result += new Result(this, 2, ResultSeverity.Error, l_objException.Message);
			}
			return result;
		}

		IEnumerator<IPenaltyTableDetail> IEnumerable<IPenaltyTableDetail>.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
