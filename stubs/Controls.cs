// Stand-in for the product's web framework: the page, its controls, the grid and tree states and
// the commands a page sends to the browser. Each command prints as one readable line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core.Business;
using Welririx.UI.Web.Layout;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A page: the commands added to it go to the browser. A view's code-behind class derives
	/// from it.
	/// </summary>
	public class Page : System.Web.UI.Page
	{
		internal Window m_objWindow;

		public Result AddCommand(Command p_objCommand)
		{
			if (m_objWindow != null)
			{
				m_objWindow.Receive(p_objCommand);
			}
			return Result.Success;
		}

		internal void Start()
		{
			// Runs just the Init and Load stages by calling OnInit and OnLoad directly, with no
			// request. ASP.NET's own lifecycle, driven by ProcessRequest, also raises PreInit,
			// InitComplete, PreLoad, LoadComplete, PreRender, rendering and Unload, and none of
			// those run here.
			OnInit(EventArgs.Empty);
			OnLoad(EventArgs.Empty);
		}
	}

	/// <summary>
	/// A control of a view, found by its ID; DataField binds it to a component property.
	/// </summary>
	public abstract class Control
	{
		internal string m_sID;
		internal string m_sText = "";
		internal string m_sDataField;
		internal string m_sMessage;
		internal bool m_bPosted;
		internal bool m_bVisible = true;
		internal bool m_bEnabled = true;
		internal Type m_tValueType = typeof(string);
	}

	public class EditBox : Control
	{
		public string Text
		{
			get { return m_sText; }
		}
	}

	public class Label : Control
	{
	}

	public class NavigationBar : Control
	{
	}

	public class GroupArea : Control
	{
	}

	public class RadioButtonArray : Control
	{
		internal string m_sValues;
	}

	internal class CheckBox : Control
	{
	}

	internal class Button : Control
	{
		internal string m_sRule;
	}

	/// <summary>
	/// Holds the user control that SwapView loads into it.
	/// </summary>
	internal class Container : Control
	{
		internal List<Control> m_lstChildren = new List<Control>();
		internal string m_sView;
	}

	/// <summary>
	/// A tree; its state is built by the tree commands the page receives.
	/// </summary>
	internal class Tree : Control
	{
		internal List<TreeNodeState> m_lstNodes = new List<TreeNodeState>();
		internal TreeSelectionState m_objSelection = new TreeSelectionState();

		internal TreeNodeState Find(string p_sNodeID)
		{
			return TreeNodeState.Find(m_lstNodes, p_sNodeID);
		}
	}

	internal class TreeNodeState
	{
		internal string m_sID;
		internal string m_sText;
		internal string m_sIcon;
		internal bool m_bNoChildren;
		internal List<TreeNodeState> m_lstChildren = new List<TreeNodeState>();
		internal List<MenuCommand> m_lstMenu = new List<MenuCommand>();

		internal static TreeNodeState Find(List<TreeNodeState> p_lstNodes, string p_sNodeID)
		{
			foreach (TreeNodeState l_objNode in p_lstNodes)
			{
				TreeNodeState l_objFound = l_objNode.m_sID == p_sNodeID ? l_objNode : Find(l_objNode.m_lstChildren, p_sNodeID);
				if (l_objFound != null)
				{
					return l_objFound;
				}
			}
			return null;
		}

		internal static bool Remove(List<TreeNodeState> p_lstNodes, string p_sNodeID)
		{
			foreach (TreeNodeState l_objNode in p_lstNodes)
			{
				if (l_objNode.m_sID == p_sNodeID)
				{
					return p_lstNodes.Remove(l_objNode);
				}
				if (Remove(l_objNode.m_lstChildren, p_sNodeID))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// The tree's value: the node the user acted on.
	/// </summary>
	public class TreeSelectionState
	{
		public string ActionNodeId { get; set; }
	}

	public class TreeNodeWeb
	{
		public TreeNodeWeb(string p_sID, string p_sText)
		{
			ID = p_sID;
			Text = p_sText;
		}

		internal string ID { get; private set; }

		internal string Text { get; private set; }

		public string IconUrl { get; set; }
	}

	public class MenuCommand
	{
		public MenuCommand(string p_sText, string p_sServerRuleName)
		{
			Text = p_sText;
			ServerRuleName = p_sServerRuleName;
		}

		internal string Text { get; private set; }

		internal string ServerRuleName { get; private set; }

		public int ViewAccessId { get; set; }

		public string ServerRuleParameter { get; set; }
	}

	public class MenuCommandCollection : List<MenuCommand>
	{
	}

	public class GridColumn
	{
		internal string m_sID;
		internal string m_sDataField;
		internal string m_sHeader;
		internal Type m_tType = typeof(string);

		public GridColumn(string p_sDataField, string p_sHeader)
		{
			m_sID = p_sDataField;
			m_sDataField = p_sDataField;
			m_sHeader = p_sHeader;
		}
	}

	public class GridColumnCollection : List<GridColumn>
	{
	}

	/// <summary>
	/// A grid: its rows come from the CompList collection (or searched moniker) that DataSource
	/// names, or from the DataTable given to AddData.
	/// </summary>
	public class Grid : Control
	{
		private readonly GridColumnCollection m_colColumns = new GridColumnCollection();
		internal string m_sDataSource;
		internal string m_sKeyField;
		internal object m_objSource;
		internal DataTable m_dtData;
		internal GridState m_objState;

		public Grid()
		{
			m_objState = new GridState(this);
		}

		public GridColumnCollection Columns
		{
			get { return m_colColumns; }
		}

		public bool Enabled
		{
			get { return m_bEnabled; }
			set { m_bEnabled = value; }
		}

		public Result AddData(DataTable p_dtData)
		{
			if (m_colColumns.Count == 0)
			{
				foreach (DataColumn l_dcColumn in p_dtData.Columns)
				{
					m_colColumns.Add(new GridColumn(l_dcColumn.ColumnName, l_dcColumn.ColumnName));
				}
			}
			m_dtData = p_dtData;
			return m_objState.Refresh(true);
		}
	}

	/// <summary>
	/// A grid's state as the browser posts it: its rows, the selected, added and updated rows and
	/// the keys of the deleted rows. Cells are typed as the bound values.
	/// </summary>
	public class GridState
	{
		private readonly Grid m_objGrid;
		internal List<GridRow> m_lstRows = new List<GridRow>();

		internal GridState(Grid p_objGrid)
		{
			m_objGrid = p_objGrid;
			SelectedRows = new List<GridRow>();
			AcceptEdits();
		}

		public List<GridRow> SelectedRows { get; internal set; }

		public List<GridRow> AddedRows { get; private set; }

		public List<GridRow> UpdatedRows { get; private set; }

		public ArrayList DeletedKeys { get; private set; }

		public object SelectedKey
		{
			get { return SelectedRows.Count > 0 ? SelectedRows[0].m_oKey : null; }
		}

		public Result ClearSelections()
		{
			SelectedRows = new List<GridRow>();
			return Result.Success;
		}

		public void AcceptEdits()
		{
			AddedRows = new List<GridRow>();
			UpdatedRows = new List<GridRow>();
			DeletedKeys = new ArrayList();
		}

		/// <summary>
		/// Reloads the rows from the grid's source; true also drops the pending edits.
		/// </summary>
		public Result Refresh(bool p_bClearEdits)
		{
			List<GridRow> l_lstRows = new List<GridRow>();
			if (m_objGrid.m_dtData != null)
			{
				foreach (DataRow l_drRow in m_objGrid.m_dtData.Rows)
				{
					l_lstRows.Add(NewRow(m_objGrid.m_sKeyField == null ? null : l_drRow[m_objGrid.m_sKeyField], l_sDataField => l_drRow[l_sDataField]));
				}
			}
			else if (m_objGrid.m_objSource is IEnumerable)
			{
				foreach (object l_objItem in (IEnumerable)m_objGrid.m_objSource)
				{
					l_lstRows.Add(NewRow(Binder.GetPath(l_objItem, m_objGrid.m_sKeyField), l_sDataField => Binder.GetPath(l_objItem, l_sDataField)));
				}
			}
			m_lstRows = l_lstRows;
			SelectedRows = new List<GridRow>();
			if (p_bClearEdits)
			{
				AcceptEdits();
			}
			return Result.Success;
		}

		internal GridRow NewRow(object p_oKey, Func<string, object> p_fnValue)
		{
			GridRow l_objRow = new GridRow(p_oKey);
			foreach (GridColumn l_objColumn in m_objGrid.Columns)
			{
				l_objRow.Cells.Add(new GridCell(l_objColumn.m_sID, p_fnValue(l_objColumn.m_sDataField)));
			}
			return l_objRow;
		}

		public class GridRow
		{
			internal readonly object m_oKey;

			internal GridRow(object p_oKey)
			{
				m_oKey = p_oKey;
				Cells = new GridCellCollection();
			}

			public GridCellCollection Cells { get; private set; }
		}

		public class GridCell
		{
			internal readonly string m_sColumnID;

			internal GridCell(string p_sColumnID, object p_oValue)
			{
				m_sColumnID = p_sColumnID;
				Value = p_oValue;
			}

			public object Value { get; internal set; }
		}

		public class GridCellCollection : List<GridCell>
		{
			public GridCell this[string p_sColumnID]
			{
				get { return Find(l_objCell => l_objCell.m_sColumnID == p_sColumnID); }
			}
		}
	}

	/// <summary>
	/// A command for the browser.
	/// </summary>
	public abstract class Command
	{
		private readonly object[] m_aArgs;

		protected Command(params object[] p_aArgs)
		{
			m_aArgs = p_aArgs;
		}

		internal virtual void Apply(Window p_objWindow)
		{
		}

		public override string ToString()
		{
			List<string> l_lstArgs = new List<string>();
			foreach (object l_oArg in m_aArgs)
			{
				l_lstArgs.Add(l_oArg is string ? "\"" + Window.Plain((string)l_oArg) + "\"" : Convert.ToString(l_oArg));
			}
			return GetType().Name + "(" + string.Join(", ", l_lstArgs) + ")";
		}
	}

	public class CmdShowMessageBox
	{
		public enum MessageBoxType
		{
			OK,
			OKOnly = OK,
			YesNo,
			Error
		}

		public enum MessageBoxButton
		{
			OK,
			Yes,
			No
		}
	}

	public class CmdSetValidationMsg : Command
	{
		public CmdSetValidationMsg(string p_sControlID, string p_sMessage)
			: base(p_sControlID, p_sMessage)
		{
			m_sControlID = p_sControlID;
			m_sMessage = p_sMessage;
		}

		private readonly string m_sControlID;
		private readonly string m_sMessage;

		internal override void Apply(Window p_objWindow)
		{
			Control l_objControl = p_objWindow.Find(p_objWindow.PlainGrid(m_sControlID));
			if (l_objControl != null)
			{
				l_objControl.m_sMessage = m_sMessage;
			}
		}
	}

	public class CmdSetFocus : Command
	{
		public CmdSetFocus(string p_sControlID)
			: base(p_sControlID)
		{
		}
	}

	public class CmdSetInternalButtonDisabled : Command
	{
		private readonly string m_sButtonID;
		private readonly bool m_bDisabled;

		public CmdSetInternalButtonDisabled(string p_sButtonID, bool p_bDisabled)
			: base(p_sButtonID, p_bDisabled)
		{
			m_sButtonID = p_sButtonID;
			m_bDisabled = p_bDisabled;
		}

		internal override void Apply(Window p_objWindow)
		{
			Control l_objControl = p_objWindow.Find(m_sButtonID);
			if (l_objControl != null)
			{
				l_objControl.m_bEnabled = !m_bDisabled;
			}
		}
	}

	public class CmdSetControlAttribute : Command
	{
		private readonly string m_sControlID;
		private readonly string m_sAttribute;
		private readonly bool m_bValue;

		public CmdSetControlAttribute(string p_sControlID, string p_sAttribute, bool p_bValue)
			: base(p_sControlID, p_sAttribute, p_bValue)
		{
			m_sControlID = p_sControlID;
			m_sAttribute = p_sAttribute;
			m_bValue = p_bValue;
		}

		internal override void Apply(Window p_objWindow)
		{
			p_objWindow.SetAttribute(m_sControlID, m_sAttribute, m_bValue);
		}
	}

	/// <summary>
	/// The base of the tree commands: each acts on one node of one tree.
	/// </summary>
	public abstract class TreeCommand : Command
	{
		private readonly string m_sTreeID;
		private readonly string m_sNodeID;

		protected TreeCommand(string p_sTreeID, string p_sNodeID, params object[] p_aArgs)
			: base(Join(p_sTreeID, p_sNodeID, p_aArgs))
		{
			m_sTreeID = p_sTreeID;
			m_sNodeID = p_sNodeID;
		}

		internal override void Apply(Window p_objWindow)
		{
			Tree l_objTree = p_objWindow.Find(m_sTreeID) as Tree;
			if (l_objTree != null)
			{
				Apply(l_objTree, l_objTree.Find(m_sNodeID), m_sNodeID);
			}
		}

		internal abstract void Apply(Tree p_objTree, TreeNodeState p_objNode, string p_sNodeID);

		private static object[] Join(string p_sTreeID, string p_sNodeID, object[] p_aArgs)
		{
			List<object> l_lstArgs = new List<object> { p_sTreeID, p_sNodeID };
			l_lstArgs.AddRange(p_aArgs);
			return l_lstArgs.ToArray();
		}
	}

	public class CmdResetNode : TreeCommand
	{
		public CmdResetNode(string p_sTreeID, string p_sNodeID)
			: base(p_sTreeID, p_sNodeID)
		{
		}

		internal override void Apply(Tree p_objTree, TreeNodeState p_objNode, string p_sNodeID)
		{
			if (p_objNode != null)
			{
				p_objNode.m_lstChildren.Clear();
				p_objNode.m_bNoChildren = false;
			}
		}
	}

	public class CmdAddTreeNode : TreeCommand
	{
		private readonly TreeNodeWeb m_objNode;

		public CmdAddTreeNode(string p_sTreeID, string p_sParentNodeID, TreeNodeWeb p_objNode)
			: base(p_sTreeID, p_sParentNodeID, p_objNode.ID, p_objNode.Text)
		{
			m_objNode = p_objNode;
		}

		public CmdAddTreeNode(string p_sTreeID, string p_sParentNodeID, TreeNodeWeb p_objNode, bool p_bAppend)
			: this(p_sTreeID, p_sParentNodeID, p_objNode)
		{
		}

		internal override void Apply(Tree p_objTree, TreeNodeState p_objParent, string p_sNodeID)
		{
			TreeNodeState l_objNode = p_objTree.Find(m_objNode.ID);
			if (l_objNode == null && p_objParent != null)
			{
				l_objNode = new TreeNodeState { m_sID = m_objNode.ID };
				p_objParent.m_lstChildren.Add(l_objNode);
			}
			if (l_objNode != null)
			{
				l_objNode.m_sText = m_objNode.Text;
				l_objNode.m_sIcon = m_objNode.IconUrl;
			}
		}
	}

	public class CmdSetTreeNodeIcon : TreeCommand
	{
		private readonly string m_sIcon;

		public CmdSetTreeNodeIcon(string p_sTreeID, string p_sNodeID, string p_sIcon)
			: base(p_sTreeID, p_sNodeID, p_sIcon)
		{
			m_sIcon = p_sIcon;
		}

		internal override void Apply(Tree p_objTree, TreeNodeState p_objNode, string p_sNodeID)
		{
			if (p_objNode != null)
			{
				p_objNode.m_sIcon = m_sIcon;
			}
		}
	}

	public class CmdTreeDeleteNode : TreeCommand
	{
		public CmdTreeDeleteNode(string p_sTreeID, string p_sNodeID)
			: base(p_sTreeID, p_sNodeID)
		{
		}

		internal override void Apply(Tree p_objTree, TreeNodeState p_objNode, string p_sNodeID)
		{
			TreeNodeState.Remove(p_objTree.m_lstNodes, p_sNodeID);
		}
	}

	public class CmdNoMoreTreeNodes : TreeCommand
	{
		public CmdNoMoreTreeNodes(string p_sTreeID, string p_sNodeID)
			: base(p_sTreeID, p_sNodeID)
		{
		}

		internal override void Apply(Tree p_objTree, TreeNodeState p_objNode, string p_sNodeID)
		{
			if (p_objNode != null)
			{
				p_objNode.m_bNoChildren = true;
			}
		}
	}

	public class CmdAddTreeContextMenuCommands : TreeCommand
	{
		private readonly MenuCommandCollection m_colCommands;

		public CmdAddTreeContextMenuCommands(string p_sTreeID, string p_sNodeID, bool p_bReplace, MenuCommandCollection p_colCommands)
			: base(p_sTreeID, p_sNodeID, string.Join(", ", p_colCommands.ConvertAll(l_objCommand => l_objCommand.Text)))
		{
			m_colCommands = p_colCommands;
		}

		internal override void Apply(Tree p_objTree, TreeNodeState p_objNode, string p_sNodeID)
		{
			if (p_objNode != null)
			{
				p_objNode.m_lstMenu = new List<MenuCommand>(m_colCommands);
			}
		}
	}
}
