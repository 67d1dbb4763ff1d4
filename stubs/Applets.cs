// Stand-in for the product's web framework: the applet base classes, the component factory and the
// event delegate. An applet's windows, views and values are kept by the shell (UI.Web.Layout).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.Core.Utility;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Layout;

namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// A handler called back with values, e.g. when a child window closes or a box is answered.
	/// </summary>
	public delegate Result EventDelegate(params object[] p_aParameters);
}

namespace Welririx.Core.Process
{
	/// <summary>
	/// Creates the class of a full name from the loaded assemblies, first loading the assembly
	/// named by its namespace (Welririx.Billing for Welririx.Billing.PenaltyCode) when there is one.
	/// </summary>
	public static class ComponentFactory
	{
		public static object Create(string p_sFullName)
		{
			string l_sAssembly = p_sFullName.Substring(0, Math.Max(0, p_sFullName.LastIndexOf('.')));
			try
			{
				Assembly.Load(l_sAssembly);
			}
			catch (System.IO.IOException)
			{
			}
			foreach (Assembly l_objAssembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type l_tType = l_objAssembly.GetType(p_sFullName);
				if (l_tType != null)
				{
					return Activator.CreateInstance(l_tType);
				}
			}
			return null;
		}
	}
}

namespace Welririx.UI.Web
{
	/// <summary>
	/// The applet's components by ID.
	/// </summary>
	public class ComponentList
	{
		private readonly Dictionary<string, object> m_dicComponents = new Dictionary<string, object>();

		public Result Add(object p_objComponent, string p_sID)
		{
			m_dicComponents[p_sID] = p_objComponent;
			return Result.Success;
		}

		public object GetByID(string p_sID)
		{
			object l_objComponent;
			m_dicComponents.TryGetValue(p_sID, out l_objComponent);
			return l_objComponent;
		}
	}

	/// <summary>
	/// The context of the current request: this applet's instance ID, the session and the control
	/// that raised the event.
	/// </summary>
	public class ViewContext
	{
		private readonly VisualApplet m_objApplet;

		internal ViewContext(VisualApplet p_objApplet)
		{
			m_objApplet = p_objApplet;
		}

		public string InstanceId
		{
			get { return m_objApplet.m_sInstanceId; }
		}

		public Hashtable Session
		{
			get { return m_objApplet.m_objShell.m_htSession; }
		}

		public string SourceID
		{
			get { return m_objApplet.m_objShell.m_sSourceID; }
		}
	}

	/// <summary>
	/// An applet with a view: components, state values, windows, message boxes and control values.
	/// </summary>
	public class VisualApplet
	{
		internal Shell m_objShell;
		internal string m_sInstanceId;
		internal Window m_objWindow;
		internal EventDelegate m_dlgOnClose;
		private readonly Dictionary<string, object> m_dicState = new Dictionary<string, object>();
		private readonly ComponentList m_objCompList = new ComponentList();
		private readonly Page m_objNoPage = new Page();

		protected virtual string PageUrl
		{
			get { return PagePath; }
		}

		protected string PagePath
		{
			get { return Settings.ViewPath.TrimEnd('/'); }
		}

		protected Page Page
		{
			get { return m_objWindow != null ? m_objWindow.Page : m_objNoPage; }
		}

		protected User CurrentUser
		{
			get { return m_objShell.m_objUser; }
		}

		protected ComponentList CompList
		{
			get { return m_objCompList; }
		}

		protected object NewComponent(string p_sMoniker, User p_objUser)
		{
			return Core.Process.ComponentFactory.Create(p_sMoniker);
		}

		protected virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		protected virtual void CleanUpStateSettings()
		{
		}

		public virtual Result InitView()
		{
			return SetViewPage(PageUrl);
		}

		protected virtual Result InitialLoad()
		{
			return Result.Success;
		}

		protected void SaveStateValue(string p_sKey, object p_oValue)
		{
			m_dicState[p_sKey] = p_oValue;
		}

		protected object GetStateValue(string p_sKey)
		{
			object l_oValue;
			m_dicState.TryGetValue(p_sKey, out l_oValue);
			return l_oValue;
		}

		protected void ClearStateValue(string p_sKey)
		{
			m_dicState.Remove(p_sKey);
		}

		protected Result SetViewPage(string p_sUrl)
		{
			return m_objShell.OpenWindow(this, p_sUrl, null, false);
		}

		protected Result SetViewTabTitle(string p_sTitle)
		{
			m_objWindow.m_sTitle = p_sTitle;
			return Result.Success;
		}

		protected Result OpenModalWindow(string p_sUrl, int p_iWidth, int p_iHeight, string p_sTitle)
		{
			return m_objShell.OpenWindow(this, p_sUrl, p_sTitle, true);
		}

		protected Result CallChildApplet(string p_sAppletID, EventDelegate p_dlgOnClose, params object[] p_aArgs)
		{
			return m_objShell.StartApplet(p_sAppletID, p_dlgOnClose, p_aArgs);
		}

		protected Result LoadLocalString(ref string p_sText, string p_sID)
		{
			return ServerApplication.Strings.LoadLocalString(ref p_sText, this, p_sID);
		}

		protected Result OpenMessageBox(string p_sText, CmdShowMessageBox.MessageBoxType p_eType)
		{
			return OpenMessageBox(p_sText, p_eType, null, CmdShowMessageBox.MessageBoxButton.OK);
		}

		protected Result OpenMessageBox(string p_sText, CmdShowMessageBox.MessageBoxType p_eType, EventDelegate p_dlgOnAnswer, CmdShowMessageBox.MessageBoxButton p_eDefault)
		{
			m_objShell.m_lstBoxes.Add(new MessageBox(p_sText, p_eType, p_dlgOnAnswer, p_eDefault));
			return Result.Success;
		}

		protected Result SetControlValue(string p_sControlID, string p_sValue)
		{
			return m_objWindow.SetValue(p_sControlID, p_sValue);
		}

		protected Result SetControlAttribute(string p_sControlID, string p_sAttribute, bool p_bValue)
		{
			return m_objWindow.SetAttribute(p_sControlID, p_sAttribute, p_bValue);
		}

		protected string GetDecoratedName(string p_sControlID)
		{
			return m_sInstanceId + "$" + p_sControlID;
		}

		protected object FindControl(string p_sControlID)
		{
			return m_objWindow == null ? null : m_objWindow.Find(p_sControlID);
		}

		protected object GetControlValue(string p_sControlID)
		{
			return m_objWindow == null ? null : m_objWindow.GetValue(p_sControlID);
		}

		protected Result SwapView(string p_sContainerID, string p_sUrl)
		{
			return m_objWindow.Swap(p_sContainerID, p_sUrl);
		}

		internal object Component(string p_sID)
		{
			return m_objCompList.GetByID(p_sID);
		}

		internal Result Run(string p_sStep)
		{
			switch (p_sStep)
			{
				case "SetDefaultValues":
					return SetDefaultValues();
				case "InitialLoad":
					return InitialLoad();
				default:
					CleanUpStateSettings();
					return Result.Success;
			}
		}
	}

	/// <summary>
	/// An applet opened by another applet in a window that closes back to it.
	/// </summary>
	public class ChildVisualApplet : VisualApplet
	{
		protected ViewContext VContext
		{
			get { return new ViewContext(this); }
		}

		protected Result CloseModalView(bool p_bRefresh, params object[] p_aValues)
		{
			return m_objShell.CloseWindow(this, p_aValues);
		}

		protected Result CloseView(bool p_bRefresh, params object[] p_aValues)
		{
			return m_objShell.CloseWindow(this, p_aValues);
		}

		/// <summary>
		/// Puts a validation message on each bound control whose value does not convert to its
		/// property's type, and then returns false.
		/// </summary>
		protected bool ValidatePageControls()
		{
			return m_objWindow.Validate();
		}

		protected object GetControlValueContaining(string p_sControlID)
		{
			return GetControlValue(p_sControlID);
		}

		public virtual Result DefaultSaveRule()
		{
			return Result.Success;
		}

		public virtual Result DefaultCloseRule()
		{
			return CloseModalView(true);
		}

		public virtual Result DefaultSelectRule()
		{
			return Result.Success;
		}
	}
}

namespace Welririx.Search
{
	using Welririx.UI.Web;

	/// <summary>
	/// A search page: its search rule loads the collection that its result grid names with the
	/// search's operatives; selecting closes with the grid's state.
	/// </summary>
	public class SearchApplet : ChildVisualApplet
	{
		protected Result InitView(bool p_bModal, bool p_bClearCriteria, string p_sUrl)
		{
			return p_bModal ? OpenModalWindow(p_sUrl, 600, 400, "Search") : SetViewPage(p_sUrl);
		}

		protected virtual Result PerformSearch(DBOperativeCollection p_colOperatives, bool p_bSubstitute)
		{
			Grid l_objGrid = m_objWindow.ResultGrid();
			IOperativeLoad l_objCollection = NewComponent(l_objGrid.m_sDataSource, CurrentUser) as IOperativeLoad;
			if (l_objCollection == null)
			{
				return new Result(this, 1, ResultSeverity.Error, "Unable to create " + l_objGrid.m_sDataSource + ".");
			}
			Result l_rResult = l_objCollection.Load(p_colOperatives);
			l_objGrid.m_objSource = l_objCollection;
			return l_rResult;
		}

		public Result DefaultSearchRule()
		{
			return PerformSearch(new DBOperativeCollection(), true);
		}

		public override Result DefaultSelectRule()
		{
			return CloseModalView(true, m_objWindow.ResultGrid().m_objState);
		}
	}
}

namespace Welririx.UI.Adapter
{
	internal static class AdapterNamespace
	{
	}
}

namespace Welririx.UI.Web.Controls.XWidgets
{
	internal static class XWidgetsNamespace
	{
	}
}
