// Stand-in for the product's web framework: the shell that plays the browser (windows, views,
// control values, message boxes), the view loader and the binding of controls to components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.UI.Web.Adapter;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Adapter
{
	/// <summary>
	/// Reads a view file: its code-behind class and its wx: controls, in document order.
	/// </summary>
	internal static class ViewLoader
	{
		private static readonly Regex m_rxTag = new Regex(@"<(/?)wx:(\w+)([^>]*?)(/?)>|<%@\s*\w+[^>]*?Inherits=""([^""]+)""");
		private static readonly Regex m_rxAttribute = new Regex(@"(\w+)=""([^""]*)""");

		internal static List<Control> Load(string p_sFile, out string p_sInherits)
		{
			List<Control> l_lstControls = new List<Control>();
			Control l_objOpen = null;
			p_sInherits = null;
			foreach (Match l_mTag in m_rxTag.Matches(File.ReadAllText(p_sFile)))
			{
				if (l_mTag.Groups[5].Success)
				{
					p_sInherits = l_mTag.Groups[5].Value;
					continue;
				}
				if (l_mTag.Groups[1].Value == "/")
				{
					l_objOpen = null;
					continue;
				}
				Dictionary<string, string> l_dicAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (Match l_mAttribute in m_rxAttribute.Matches(l_mTag.Groups[3].Value))
				{
					l_dicAttributes[l_mAttribute.Groups[1].Value] = l_mAttribute.Groups[2].Value;
				}
				string l_sID = Attribute(l_dicAttributes, "id");
				string l_sType = l_mTag.Groups[2].Value;
				if (l_sType == "GridColumn")
				{
					GridColumn l_objColumn = new GridColumn(Attribute(l_dicAttributes, "DataField") ?? l_sID, Attribute(l_dicAttributes, "HeaderText") ?? l_sID);
					l_objColumn.m_sID = l_sID;
					((Grid)l_objOpen).Columns.Add(l_objColumn);
					continue;
				}
				if (l_sType == "TreeNode")
				{
					((Tree)l_objOpen).m_lstNodes.Add(new TreeNodeState { m_sID = l_sID, m_sText = Attribute(l_dicAttributes, "Text") });
					continue;
				}
				Control l_objControl = Create(l_sType, l_dicAttributes);
				l_objControl.m_sID = l_sID;
				l_objControl.m_sText = Attribute(l_dicAttributes, "Text") ?? "";
				l_objControl.m_sDataField = Attribute(l_dicAttributes, "DataField");
				l_lstControls.Add(l_objControl);
				l_objOpen = l_mTag.Groups[4].Value == "/" ? null : l_objControl;
			}
			return l_lstControls;
		}

		private static Control Create(string p_sType, Dictionary<string, string> p_dicAttributes)
		{
			switch (p_sType)
			{
				case "EditBox":
					return new EditBox();
				case "CheckBox":
					return new CheckBox { m_tValueType = typeof(bool) };
				case "Label":
					return new Label();
				case "NavigationBar":
					return new NavigationBar();
				case "GroupArea":
					return new GroupArea();
				case "RadioButtonArray":
					return new RadioButtonArray { m_sValues = Attribute(p_dicAttributes, "Values") };
				case "Button":
					return new Button { m_sRule = Attribute(p_dicAttributes, "Rule") };
				case "Container":
					return new Container();
				case "Tree":
					return new Tree();
				case "Grid":
					return new Grid { m_sDataSource = Attribute(p_dicAttributes, "DataSource"), m_sKeyField = Attribute(p_dicAttributes, "KeyField") };
				default:
					throw new InvalidDataException("Unknown control wx:" + p_sType + ".");
			}
		}

		private static string Attribute(Dictionary<string, string> p_dicAttributes, string p_sName)
		{
			string l_sValue;
			return p_dicAttributes.TryGetValue(p_sName, out l_sValue) ? l_sValue : null;
		}
	}
}

namespace Welririx.UI.Web.Layout
{
	/// <summary>
	/// Reads and writes component properties by path ("PenaltyTable.PenaltyCode.Code") and
	/// converts control text to and from the bound property's type.
	/// </summary>
	internal static class Binder
	{
		internal static object GetPath(object p_objItem, string p_sPath)
		{
			if (p_sPath == null)
			{
				return null;
			}
			foreach (string l_sName in p_sPath.Split('.'))
			{
				PropertyInfo l_piProperty = p_objItem == null ? null : p_objItem.GetType().GetProperty(l_sName);
				p_objItem = l_piProperty == null ? null : l_piProperty.GetValue(p_objItem, null);
			}
			return p_objItem;
		}

		internal static Type PathType(Type p_tType, string p_sPath)
		{
			foreach (string l_sName in p_sPath.Split('.'))
			{
				PropertyInfo l_piProperty = p_tType == null ? null : p_tType.GetProperty(l_sName);
				p_tType = l_piProperty == null ? null : l_piProperty.PropertyType;
			}
			return p_tType ?? typeof(string);
		}

		internal static void SetPath(object p_objItem, string p_sPath, object p_oValue)
		{
			int l_iLast = p_sPath.LastIndexOf('.');
			object l_objOwner = l_iLast < 0 ? p_objItem : GetPath(p_objItem, p_sPath.Substring(0, l_iLast));
			PropertyInfo l_piProperty = l_objOwner == null ? null : l_objOwner.GetType().GetProperty(p_sPath.Substring(l_iLast + 1));
			if (l_piProperty != null && l_piProperty.CanWrite)
			{
				l_piProperty.SetValue(l_objOwner, p_oValue, null);
			}
		}

		/// <summary>
		/// Converts text to p_tType; empty text gives null. False when it does not convert.
		/// </summary>
		internal static bool TryConvert(string p_sText, Type p_tType, out object p_oValue)
		{
			p_oValue = null;
			if (string.IsNullOrEmpty(p_sText))
			{
				return true;
			}
			try
			{
				if (p_tType.IsEnum)
				{
					p_oValue = Enum.Parse(p_tType, p_sText, true);
				}
				else if (p_tType == typeof(bool))
				{
					p_oValue = p_sText == "1" || p_sText.Equals("yes", StringComparison.OrdinalIgnoreCase) || (p_sText != "0" && !p_sText.Equals("no", StringComparison.OrdinalIgnoreCase) && bool.Parse(p_sText));
				}
				else
				{
					p_oValue = Convert.ChangeType(p_sText, p_tType, CultureInfo.InvariantCulture);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		internal static object DefaultOf(Type p_tType)
		{
			return p_tType == typeof(string) ? NullDefault.StringDefault : (p_tType.IsValueType ? Activator.CreateInstance(p_tType) : null);
		}

		internal static string Format(object p_oValue)
		{
			if (p_oValue is DateTime)
			{
				return (DateTime)p_oValue == NullDefault.DateTimeDefault ? "" : ((DateTime)p_oValue).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			}
			return Convert.ToString(p_oValue, CultureInfo.InvariantCulture) ?? "";
		}

		/// <summary>
		/// The element type of a collection: T of its IEnumerable&lt;T&gt;.
		/// </summary>
		internal static Type ElementType(Type p_tCollection)
		{
			foreach (Type l_tInterface in p_tCollection.GetInterfaces())
			{
				if (l_tInterface.IsGenericType && l_tInterface.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					return l_tInterface.GetGenericArguments()[0];
				}
			}
			return typeof(object);
		}
	}

	/// <summary>
	/// A message box; answering it calls its delegate with the button's name.
	/// </summary>
	internal class MessageBox
	{
		internal readonly string m_sText;
		internal readonly CmdShowMessageBox.MessageBoxType m_eType;
		internal readonly EventDelegate m_dlgOnAnswer;
		internal readonly CmdShowMessageBox.MessageBoxButton m_eDefault;

		internal MessageBox(string p_sText, CmdShowMessageBox.MessageBoxType p_eType, EventDelegate p_dlgOnAnswer, CmdShowMessageBox.MessageBoxButton p_eDefault)
		{
			m_sText = p_sText;
			m_eType = p_eType;
			m_dlgOnAnswer = p_dlgOnAnswer;
			m_eDefault = p_eDefault;
		}
	}

	/// <summary>
	/// A window (a tab or a modal) of one applet on one view: its page and its controls.
	/// </summary>
	internal class Window
	{
		internal readonly VisualApplet m_objApplet;
		internal readonly string m_sUrl;
		internal string m_sTitle;
		internal bool m_bLoaded;
		internal Page Page;
		internal List<Control> m_lstControls;
		internal readonly Shell m_objShell;

		internal Window(Shell p_objShell, VisualApplet p_objApplet, string p_sUrl, string p_sTitle)
		{
			m_objShell = p_objShell;
			m_objApplet = p_objApplet;
			m_sUrl = p_sUrl;
			m_sTitle = p_sTitle;
			string l_sInherits;
			m_lstControls = ViewLoader.Load(p_sUrl, out l_sInherits);
			Page = (l_sInherits == null ? new Page() : (Page)Core.Process.ComponentFactory.Create(l_sInherits));
			Page.m_objWindow = this;
			foreach (FieldInfo l_fiField in Page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				object l_objControl = (object)Find(l_fiField.Name) ?? FindColumn(l_fiField.Name);
				if (l_objControl != null && l_fiField.FieldType.IsInstanceOfType(l_objControl))
				{
					l_fiField.SetValue(Page, l_objControl);
				}
			}
			Page.Start();
		}

		/// <summary>
		/// A control ID without the decoration GetDecoratedName adds.
		/// </summary>
		internal static string Plain(string p_sControlID)
		{
			return p_sControlID.Substring(p_sControlID.IndexOf('$') + 1);
		}

		internal string PlainGrid(string p_sControlID)
		{
			string l_sPlain = Plain(p_sControlID);
			return l_sPlain.Split('!')[0];
		}

		internal IEnumerable<Control> All(List<Control> p_lstControls)
		{
			foreach (Control l_objControl in p_lstControls)
			{
				yield return l_objControl;
				if (l_objControl is Container)
				{
					foreach (Control l_objChild in All(((Container)l_objControl).m_lstChildren))
					{
						yield return l_objChild;
					}
				}
			}
		}

		internal Control Find(string p_sControlID)
		{
			string l_sPlain = Plain(p_sControlID);
			foreach (Control l_objControl in All(m_lstControls))
			{
				if (l_objControl.m_sID == l_sPlain)
				{
					return l_objControl;
				}
			}
			return null;
		}

		private GridColumn FindColumn(string p_sColumnID)
		{
			foreach (Control l_objControl in All(m_lstControls))
			{
				GridColumn l_objColumn = l_objControl is Grid ? ((Grid)l_objControl).Columns.Find(l_objCol => l_objCol.m_sID == p_sColumnID) : null;
				if (l_objColumn != null)
				{
					return l_objColumn;
				}
			}
			return null;
		}

		internal Grid ResultGrid()
		{
			foreach (Control l_objControl in All(m_lstControls))
			{
				if (l_objControl is Grid && ((Grid)l_objControl).m_sDataSource != null)
				{
					return (Grid)l_objControl;
				}
			}
			return null;
		}

		internal void Receive(Command p_objCommand)
		{
			m_objShell.m_sbLog.AppendLine("  command: " + p_objCommand);
			p_objCommand.Apply(this);
		}

		internal Result Swap(string p_sContainerID, string p_sUrl)
		{
			Container l_objContainer = Find(p_sContainerID) as Container;
			if (l_objContainer == null)
			{
				return new Result(m_objApplet, 1, ResultSeverity.Error, "No container " + p_sContainerID + ".");
			}
			string l_sInherits;
			l_objContainer.m_lstChildren = ViewLoader.Load(p_sUrl, out l_sInherits);
			l_objContainer.m_sView = Path.GetFileName(p_sUrl);
			Refresh();
			return Result.Success;
		}

		/// <summary>
		/// The control's value typed as its bound property: a grid gives its GridState, a tree its
		/// TreeSelectionState; an empty control gives null.
		/// </summary>
		internal object GetValue(string p_sControlID)
		{
			Control l_objControl = Find(p_sControlID);
			if (l_objControl is Grid)
			{
				return ((Grid)l_objControl).m_objState;
			}
			if (l_objControl is Tree)
			{
				return ((Tree)l_objControl).m_objSelection;
			}
			object l_oValue = null;
			if (l_objControl != null && !Binder.TryConvert(l_objControl.m_sText, l_objControl.m_tValueType, out l_oValue))
			{
				l_oValue = l_objControl.m_sText;
			}
			return l_oValue;
		}

		/// <summary>
		/// Sets a control's text; "grid!column" sets that cell of the grid's row in edit (a new
		/// added row when none is).
		/// </summary>
		internal Result SetValue(string p_sControlID, string p_sValue)
		{
			string[] l_aParts = Plain(p_sControlID).Split('!');
			Control l_objControl = Find(l_aParts[0]);
			if (l_objControl == null)
			{
				return new Result(m_objApplet, 1, ResultSeverity.Error, "No control " + p_sControlID + ".");
			}
			if (l_aParts.Length > 1 && l_objControl is Grid)
			{
				GridState l_objState = ((Grid)l_objControl).m_objState;
				List<GridState.GridRow> l_lstEdits = l_objState.AddedRows.Count > 0 ? l_objState.AddedRows : l_objState.UpdatedRows;
				if (l_lstEdits.Count == 0)
				{
					m_objShell.EditRow((Grid)l_objControl, 0, new string[0]);
				}
				GridState.GridRow l_objRow = l_lstEdits.Count > 0 ? l_lstEdits[l_lstEdits.Count - 1] : l_objState.AddedRows[0];
				l_objRow.Cells[l_aParts[1]].Value = m_objShell.CellValue((Grid)l_objControl, l_aParts[1], p_sValue);
				return Result.Success;
			}
			l_objControl.m_sText = p_sValue;
			return Result.Success;
		}

		internal Result SetAttribute(string p_sControlID, string p_sAttribute, bool p_bValue)
		{
			Control l_objControl = Find(p_sControlID);
			if (l_objControl == null)
			{
				return new Result(m_objApplet, 1, ResultSeverity.Error, "No control " + p_sControlID + ".");
			}
			if (p_sAttribute.Equals("Visible", StringComparison.OrdinalIgnoreCase))
			{
				l_objControl.m_bVisible = p_bValue;
			}
			else
			{
				l_objControl.m_bEnabled = p_bValue;
			}
			return Result.Success;
		}

		/// <summary>
		/// Binds the values the user typed into the components.
		/// </summary>
		internal void Post()
		{
			foreach (Control l_objControl in All(m_lstControls))
			{
				object l_oValue;
				if (l_objControl.m_bPosted && l_objControl.m_sDataField != null && Binder.TryConvert(l_objControl.m_sText, l_objControl.m_tValueType, out l_oValue))
				{
					string[] l_aPath = l_objControl.m_sDataField.Split(new[] { '.' }, 2);
					Binder.SetPath(m_objApplet.Component(l_aPath[0]), l_aPath[1], l_oValue ?? Binder.DefaultOf(l_objControl.m_tValueType));
					l_objControl.m_bPosted = false;
				}
			}
		}

		internal bool Validate()
		{
			bool l_bValid = true;
			foreach (Control l_objControl in All(m_lstControls))
			{
				object l_oValue;
				if (l_objControl.m_sDataField != null && !Binder.TryConvert(l_objControl.m_sText, l_objControl.m_tValueType, out l_oValue))
				{
					Page.AddCommand(new CmdSetValidationMsg(l_objControl.m_sID, "Invalid value."));
					l_bValid = false;
				}
			}
			return l_bValid;
		}

		/// <summary>
		/// Refreshes bound controls from the components and grids from their sources.
		/// </summary>
		internal void Refresh()
		{
			foreach (Control l_objControl in All(m_lstControls))
			{
				Grid l_objGrid = l_objControl as Grid;
				if (l_objGrid != null)
				{
					if (l_objGrid.m_sDataSource != null && !l_objGrid.m_sDataSource.Contains("."))
					{
						l_objGrid.m_objSource = m_objApplet.Component(l_objGrid.m_sDataSource);
					}
					if (l_objGrid.m_objSource != null)
					{
						Type l_tElement = Binder.ElementType(l_objGrid.m_objSource.GetType());
						l_objGrid.Columns.ForEach(l_objColumn => l_objColumn.m_tType = Binder.PathType(l_tElement, l_objColumn.m_sDataField));
					}
					else if (l_objGrid.m_dtData != null)
					{
						l_objGrid.Columns.ForEach(l_objColumn => l_objColumn.m_tType = l_objGrid.m_dtData.Columns[l_objColumn.m_sDataField].DataType);
					}
					l_objGrid.m_objState.Refresh(false);
				}
				else if (l_objControl.m_sDataField != null && !l_objControl.m_bPosted)
				{
					string[] l_aPath = l_objControl.m_sDataField.Split(new[] { '.' }, 2);
					object l_objComponent = m_objApplet.Component(l_aPath[0]);
					if (l_objComponent != null)
					{
						l_objControl.m_tValueType = Binder.PathType(l_objComponent.GetType(), l_aPath[1]);
						l_objControl.m_sText = Binder.Format(Binder.GetPath(l_objComponent, l_aPath[1]));
					}
				}
			}
		}

		internal void Render(StringBuilder p_sbOut)
		{
			p_sbOut.AppendLine("window: " + m_sTitle + " [" + Path.GetFileName(m_sUrl) + "]");
			Render(p_sbOut, m_lstControls, "  ");
		}

		private void Render(StringBuilder p_sbOut, List<Control> p_lstControls, string p_sIndent)
		{
			foreach (Control l_objControl in p_lstControls)
			{
				string l_sFlags = (l_objControl.m_bVisible ? "" : " (hidden)") + (l_objControl.m_bEnabled ? "" : " (disabled)");
				if (l_objControl is Container)
				{
					p_sbOut.AppendLine(p_sIndent + l_objControl.m_sID + ": [" + ((Container)l_objControl).m_sView + "]");
					Render(p_sbOut, ((Container)l_objControl).m_lstChildren, p_sIndent + "  ");
				}
				else if (l_objControl is Tree)
				{
					p_sbOut.AppendLine(p_sIndent + l_objControl.m_sID + ":");
					RenderNodes(p_sbOut, ((Tree)l_objControl).m_lstNodes, p_sIndent + "  ");
				}
				else if (l_objControl is Grid)
				{
					RenderGrid(p_sbOut, (Grid)l_objControl, p_sIndent, l_sFlags);
				}
				else if (l_objControl is Button)
				{
					p_sbOut.AppendLine(p_sIndent + l_objControl.m_sID + ": button " + ((Button)l_objControl).m_sRule + l_sFlags);
				}
				else if (l_objControl is EditBox || l_objControl is CheckBox || l_objControl is RadioButtonArray)
				{
					string l_sValues = l_objControl is RadioButtonArray ? " (" + ((RadioButtonArray)l_objControl).m_sValues + ")" : "";
					p_sbOut.AppendLine(p_sIndent + l_objControl.m_sID + " = " + l_objControl.m_sText + l_sValues + l_sFlags);
				}
				if (l_objControl.m_sMessage != null)
				{
					p_sbOut.AppendLine(p_sIndent + "  ! " + l_objControl.m_sMessage);
				}
			}
		}

		private static void RenderNodes(StringBuilder p_sbOut, List<TreeNodeState> p_lstNodes, string p_sIndent)
		{
			foreach (TreeNodeState l_objNode in p_lstNodes)
			{
				List<string> l_lstMenu = l_objNode.m_lstMenu.ConvertAll(l_objCommand => l_objCommand.Text);
				p_sbOut.AppendLine(p_sIndent + (l_objNode.m_bNoChildren ? "- " : "+ ") + l_objNode.m_sText + " [" + l_objNode.m_sID + "] {" + string.Join(", ", l_lstMenu) + "}");
				RenderNodes(p_sbOut, l_objNode.m_lstChildren, p_sIndent + "  ");
			}
		}

		private static void RenderGrid(StringBuilder p_sbOut, Grid p_objGrid, string p_sIndent, string p_sFlags)
		{
			GridState l_objState = p_objGrid.m_objState;
			p_sbOut.AppendLine(p_sIndent + p_objGrid.m_sID + ": " + string.Join(" | ", p_objGrid.Columns.ConvertAll(l_objColumn => l_objColumn.m_sID)) + p_sFlags);
			for (int l_iRow = 0; l_iRow < l_objState.m_lstRows.Count; l_iRow++)
			{
				string l_sMark = l_objState.SelectedRows.Contains(l_objState.m_lstRows[l_iRow]) ? " *" : "";
				p_sbOut.AppendLine(p_sIndent + "  " + (l_iRow + 1) + ". " + Cells(l_objState.m_lstRows[l_iRow]) + l_sMark);
			}
			l_objState.AddedRows.ForEach(l_objRow => p_sbOut.AppendLine(p_sIndent + "  added: " + Cells(l_objRow)));
			l_objState.UpdatedRows.ForEach(l_objRow => p_sbOut.AppendLine(p_sIndent + "  edited: " + Cells(l_objRow)));
			foreach (object l_oKey in l_objState.DeletedKeys)
			{
				p_sbOut.AppendLine(p_sIndent + "  deleted: key " + l_oKey);
			}
		}

		private static string Cells(GridState.GridRow p_objRow)
		{
			return string.Join(" | ", p_objRow.Cells.ConvertAll(l_objCell => Binder.Format(l_objCell.Value)));
		}
	}

	/// <summary>
	/// Plays the browser and the shell: opens applets, posts control values, raises rules and
	/// answers message boxes, and tells after each action what the browser shows.
	/// </summary>
	public class Shell
	{
		internal readonly User m_objUser = new User("user");
		internal readonly Hashtable m_htSession = new Hashtable();
		internal readonly List<MessageBox> m_lstBoxes = new List<MessageBox>();
		internal readonly StringBuilder m_sbLog = new StringBuilder();
		internal string m_sSourceID;
		private readonly List<Window> m_lstWindows = new List<Window>();
		private int m_iInstances;

		/// <summary>
		/// Carries out one typed command and gives what the browser shows after it.
		/// </summary>
		public string Execute(string p_sLine)
		{
			string[] l_aWords = p_sLine.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			m_sbLog.Clear();
			try
			{
				if (Act(l_aWords))
				{
					Finish();
				}
			}
			catch (Exception l_objException)
			{
				Exception l_objInner = l_objException is TargetInvocationException ? l_objException.InnerException : l_objException;
				m_sbLog.AppendLine("  exception: " + l_objInner.GetType().Name + ": " + l_objInner.Message);
			}
			return Render();
		}

		/// <summary>
		/// Carries out the action; true when it raised an event on the server.
		/// </summary>
		private bool Act(string[] p_aWords)
		{
			string l_sRest = string.Join(" ", p_aWords, Math.Min(2, p_aWords.Length), Math.Max(0, p_aWords.Length - 2));
			Window l_objTop = m_lstWindows.Count > 0 ? m_lstWindows[m_lstWindows.Count - 1] : null;
			if (l_objTop != null)
			{
				foreach (Control l_objControl in l_objTop.All(l_objTop.m_lstControls))
				{
					l_objControl.m_sMessage = null;
				}
			}
			switch (p_aWords.Length == 0 ? "" : p_aWords[0])
			{
				case "open":
					object[] l_aArgs = new object[p_aWords.Length - 2];
					for (int l_iArg = 0; l_iArg < l_aArgs.Length; l_iArg++)
					{
						int l_iValue;
						l_aArgs[l_iArg] = int.TryParse(p_aWords[l_iArg + 2], out l_iValue) ? (object)l_iValue : p_aWords[l_iArg + 2];
					}
					Log(StartApplet(p_aWords[1], null, l_aArgs));
					return true;
				case "set":
					Control l_objControl = Find(l_objTop, p_aWords[1]);
					l_objControl.m_sText = l_sRest;
					l_objControl.m_bPosted = true;
					break;
				case "tree":
					((Tree)Find(l_objTop, p_aWords[1])).m_objSelection.ActionNodeId = p_aWords[2];
					break;
				case "select":
					GridState l_objState = Grid(l_objTop, p_aWords[1]).m_objState;
					l_objState.SelectedRows = new List<GridState.GridRow>();
					for (int l_iWord = 2; l_iWord < p_aWords.Length; l_iWord++)
					{
						l_objState.SelectedRows.Add(l_objState.m_lstRows[int.Parse(p_aWords[l_iWord]) - 1]);
					}
					break;
				case "add":
					EditRow(Grid(l_objTop, p_aWords[1]), 0, Tail(p_aWords, 2));
					break;
				case "edit":
					EditRow(Grid(l_objTop, p_aWords[1]), int.Parse(p_aWords[2]), Tail(p_aWords, 3));
					break;
				case "delete":
					GridState l_objDelete = Grid(l_objTop, p_aWords[1]).m_objState;
					l_objDelete.DeletedKeys.Add(l_objDelete.m_lstRows[int.Parse(p_aWords[2]) - 1].m_oKey);
					break;
				case "source":
					m_sSourceID = p_aWords[1];
					break;
				case "do":
					Top(l_objTop).Post();
					MethodInfo l_miRule = l_objTop.m_objApplet.GetType().GetMethod(p_aWords[1], Type.EmptyTypes);
					if (l_miRule == null)
					{
						throw new MissingMethodException("No rule " + p_aWords[1] + " on " + l_objTop.m_objApplet.GetType().Name + ".");
					}
					Log((Result)l_miRule.Invoke(l_objTop.m_objApplet, null));
					m_sSourceID = null;
					return true;
				case "answer":
					MessageBox l_objBox = m_lstBoxes[0];
					m_lstBoxes.RemoveAt(0);
					if (l_objBox.m_dlgOnAnswer != null)
					{
						Log(l_objBox.m_dlgOnAnswer(p_aWords[1]));
					}
					return true;
				default:
					throw new ArgumentException("Commands: open, set, tree, select, add, edit, delete, source, do, answer.");
			}
			return false;
		}

		private static Window Top(Window p_objTop)
		{
			if (p_objTop == null)
			{
				throw new InvalidOperationException("No window is open.");
			}
			return p_objTop;
		}

		private static Control Find(Window p_objTop, string p_sControlID)
		{
			Control l_objControl = Top(p_objTop).Find(p_sControlID);
			if (l_objControl == null)
			{
				throw new InvalidOperationException("No control " + p_sControlID + " in the top window.");
			}
			return l_objControl;
		}

		private static Grid Grid(Window p_objTop, string p_sGridID)
		{
			return (Grid)Find(p_objTop, p_sGridID);
		}

		private static string[] Tail(string[] p_aWords, int p_iFrom)
		{
			string[] l_aTail = new string[Math.Max(0, p_aWords.Length - p_iFrom)];
			Array.Copy(p_aWords, p_iFrom, l_aTail, 0, l_aTail.Length);
			return l_aTail;
		}

		/// <summary>
		/// Adds a row (p_iRow 0) or edits row p_iRow with "column=text" values, typed as the
		/// columns; a value type left empty gives its default.
		/// </summary>
		internal void EditRow(Grid p_objGrid, int p_iRow, string[] p_aAssignments)
		{
			GridState l_objState = p_objGrid.m_objState;
			GridState.GridRow l_objOld = p_iRow > 0 ? l_objState.m_lstRows[p_iRow - 1] : null;
			GridState.GridRow l_objRow = l_objState.NewRow(l_objOld == null ? null : l_objOld.m_oKey, l_sDataField => null);
			for (int l_iCell = 0; l_iCell < l_objRow.Cells.Count; l_iCell++)
			{
				GridColumn l_objColumn = p_objGrid.Columns[l_iCell];
				l_objRow.Cells[l_iCell].Value = l_objOld != null ? l_objOld.Cells[l_iCell].Value : Binder.DefaultOf(l_objColumn.m_tType);
			}
			foreach (string l_sAssignment in p_aAssignments)
			{
				string[] l_aParts = l_sAssignment.Split(new[] { '=' }, 2);
				l_objRow.Cells[l_aParts[0]].Value = CellValue(p_objGrid, l_aParts[0], l_aParts[1].Replace('_', ' '));
			}
			if (l_objOld != null)
			{
				l_objState.m_lstRows[p_iRow - 1] = l_objRow;
				l_objState.UpdatedRows.Add(l_objRow);
			}
			else
			{
				l_objState.AddedRows.Add(l_objRow);
			}
		}

		internal object CellValue(Grid p_objGrid, string p_sColumnID, string p_sText)
		{
			Type l_tType = p_objGrid.Columns.Find(l_objColumn => l_objColumn.m_sID == p_sColumnID).m_tType;
			object l_oValue;
			if (!Binder.TryConvert(p_sText, l_tType, out l_oValue))
			{
				return p_sText;
			}
			return l_oValue ?? Binder.DefaultOf(l_tType);
		}

		/// <summary>
		/// Creates the applet of that class, runs SetDefaultValues, then its InitView overload
		/// whose parameters fit the arguments (else its params object[] one).
		/// </summary>
		internal Result StartApplet(string p_sClass, EventDelegate p_dlgOnClose, object[] p_aArgs)
		{
			VisualApplet l_objApplet = Core.Process.ComponentFactory.Create(p_sClass) as VisualApplet;
			if (l_objApplet == null)
			{
				return new Result(this, 1, ResultSeverity.Error, "No applet " + p_sClass + ".");
			}
			l_objApplet.m_objShell = this;
			l_objApplet.m_sInstanceId = "A" + (++m_iInstances);
			l_objApplet.m_dlgOnClose = p_dlgOnClose;
			Result l_rResult = l_objApplet.Run("SetDefaultValues");
			MethodInfo l_miParams = null;
			foreach (MethodInfo l_miInitView in l_objApplet.GetType().GetMethods())
			{
				ParameterInfo[] l_aParameters = l_miInitView.GetParameters();
				if (l_miInitView.Name != "InitView")
				{
					continue;
				}
				if (l_aParameters.Length == 1 && l_aParameters[0].IsDefined(typeof(ParamArrayAttribute), false))
				{
					l_miParams = l_miInitView;
				}
				else if (l_aParameters.Length == p_aArgs.Length && Array.TrueForAll(l_aParameters, l_piParameter => l_piParameter.ParameterType.IsInstanceOfType(p_aArgs[l_piParameter.Position])))
				{
					return l_rResult + (Result)l_miInitView.Invoke(l_objApplet, p_aArgs);
				}
			}
			if (l_miParams == null)
			{
				return l_rResult + new Result(this, 1, ResultSeverity.Error, "No InitView of " + p_sClass + " takes these arguments.");
			}
			return l_rResult + (Result)l_miParams.Invoke(l_objApplet, new object[] { p_aArgs });
		}

		internal Result OpenWindow(VisualApplet p_objApplet, string p_sUrl, string p_sTitle, bool p_bModal)
		{
			Window l_objWindow = new Window(this, p_objApplet, p_sUrl, p_sTitle);
			p_objApplet.m_objWindow = l_objWindow;
			m_lstWindows.Add(l_objWindow);
			m_sbLog.AppendLine("  opened " + (p_bModal ? "modal" : "tab") + ": " + p_sTitle + " [" + Path.GetFileName(p_sUrl) + "]");
			return Result.Success;
		}

		/// <summary>
		/// Closes the applet's window, runs its CleanUpStateSettings and calls its caller back.
		/// </summary>
		internal Result CloseWindow(VisualApplet p_objApplet, object[] p_aValues)
		{
			m_lstWindows.Remove(p_objApplet.m_objWindow);
			m_sbLog.AppendLine("  closed: " + p_objApplet.m_objWindow.m_sTitle);
			Result l_rResult = p_objApplet.Run("CleanUpStateSettings");
			if (p_objApplet.m_dlgOnClose != null)
			{
				l_rResult += p_objApplet.m_dlgOnClose(p_aValues);
			}
			return l_rResult;
		}

		/// <summary>
		/// Runs InitialLoad once for each window that opened, then refreshes every window.
		/// </summary>
		private void Finish()
		{
			Window l_objNew;
			while ((l_objNew = m_lstWindows.Find(l_objWindow => !l_objWindow.m_bLoaded)) != null)
			{
				l_objNew.m_bLoaded = true;
				l_objNew.Refresh();
				Log(l_objNew.m_objApplet.Run("InitialLoad"));
			}
			m_lstWindows.ForEach(l_objWindow => l_objWindow.Refresh());
		}

		private void Log(Result p_rResult)
		{
			if (!p_rResult.IsSuccess)
			{
				m_sbLog.AppendLine("  error: " + p_rResult.Message);
			}
		}

		private string Render()
		{
			StringBuilder l_sbOut = new StringBuilder(m_sbLog.ToString());
			foreach (MessageBox l_objBox in m_lstBoxes)
			{
				l_sbOut.AppendLine("message box (" + l_objBox.m_eType + ", default " + l_objBox.m_eDefault + "): " + l_objBox.m_sText);
			}
			if (m_lstWindows.Count > 0)
			{
				m_lstWindows[m_lstWindows.Count - 1].Render(l_sbOut);
			}
			return l_sbOut.ToString();
		}
	}
}
