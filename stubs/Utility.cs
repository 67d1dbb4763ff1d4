// Stand-in for the product's web framework: the settings and the message-strings reader.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Welririx.Core.Business;

namespace Welririx.Core.Utility
{
	/// <summary>
	/// The settings of the host (App.config appSettings); files default to the program's folder.
	/// Tests may set them before the first use.
	/// </summary>
	public static class Settings
	{
		public static string ConnectionString = Get("ConnectionString", "Data Source=penalty.db");
		public static string ViewPath = Get("ViewPath", BaseDirectory);
		public static string StringsFile = Get("StringsFile", Path.Combine(BaseDirectory, "Billing.strings"));
		public static string ConfigFile = Get("ConfigFile", Path.Combine(BaseDirectory, "Billing.config"));

		public static string BaseDirectory
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		private static string Get(string p_sKey, string p_sDefault)
		{
			string l_sValue = ConfigurationManager.AppSettings[p_sKey];
			return string.IsNullOrEmpty(l_sValue) ? p_sDefault : l_sValue;
		}
	}

	/// <summary>
	/// Reads the message strings, one "ID = text" a line, from the strings file.
	/// </summary>
	public class LocalStrings
	{
		private Dictionary<string, string> m_dicStrings;
		private string m_sLoadedFile;

		/// <summary>
		/// Gives the text of p_sID in p_sText; an unknown ID fails and leaves p_sText as it is.
		/// </summary>
		public Result LoadLocalString(ref string p_sText, object p_oApplet, string p_sID)
		{
			string l_sText;
			if (!Strings().TryGetValue(p_sID, out l_sText))
			{
				return new Result(p_oApplet, 1, ResultSeverity.Error, "No message string " + p_sID + " in " + Settings.StringsFile + ".");
			}
			p_sText = l_sText;
			return Result.Success;
		}

		/// <summary>
		/// Gives the text of p_sID with the arguments formatted in; an unknown ID gives the ID.
		/// </summary>
		public string LoadLocalString(string p_sID, object p_oApplet, params object[] p_aArgs)
		{
			string l_sText;
			if (!Strings().TryGetValue(p_sID, out l_sText))
			{
				return p_sID;
			}
			return p_aArgs.Length == 0 ? l_sText : string.Format(l_sText, p_aArgs);
		}

		private Dictionary<string, string> Strings()
		{
			if (m_dicStrings == null || m_sLoadedFile != Settings.StringsFile)
			{
				Dictionary<string, string> l_dicStrings = new Dictionary<string, string>();
				foreach (string l_sLine in File.ReadAllLines(Settings.StringsFile))
				{
					int l_iEquals = l_sLine.IndexOf('=');
					if (l_iEquals > 0 && !l_sLine.StartsWith("#"))
					{
						l_dicStrings[l_sLine.Substring(0, l_iEquals).Trim()] = l_sLine.Substring(l_iEquals + 1).Trim();
					}
				}
				m_dicStrings = l_dicStrings;
				m_sLoadedFile = Settings.StringsFile;
			}
			return m_dicStrings;
		}
	}
}

namespace Welririx.Core.Security
{
	/// <summary>
	/// The signed-in user that applets pass to the components they create.
	/// </summary>
	public class User
	{
		public User(string p_sName)
		{
			Name = p_sName;
		}

		public string Name { get; private set; }
	}
}
