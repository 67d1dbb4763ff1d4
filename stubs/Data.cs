// Stand-in for the product's web framework: the database, query operatives and the common work of
// business components (load by key, add, update, delete, load with operatives, find and remove).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;
using Welririx.Core.Business;
using Welririx.Core.Utility;

namespace Welririx.Core.Data
{
	public enum ComparisonOperator
	{
		Equal,
		EqualsTo = Equal,
		Like
	}

	public enum OrderByDirection
	{
		Ascending
	}

	/// <summary>
	/// One condition on a common ID "Table.Path.Column": the column is its last segment.
	/// </summary>
	public class IDOperativeByCommonID
	{
		private readonly string m_sColumn;
		private readonly ComparisonOperator m_eOperator;
		private readonly object m_oValue;

		public IDOperativeByCommonID(string p_sProductFamily, string p_sCommonID, ComparisonOperator p_eOperator, object p_oValue)
		{
			string[] l_aSegments = p_sCommonID.Split('.');
			m_sColumn = l_aSegments[0] + "." + l_aSegments[l_aSegments.Length - 1];
			m_eOperator = p_eOperator;
			m_oValue = p_oValue;
		}

		internal string ToSql(List<object> p_lstArgs)
		{
			p_lstArgs.Add(m_oValue);
			string l_sParameter = "@p" + (p_lstArgs.Count - 1);
			return m_eOperator == ComparisonOperator.Like
				? m_sColumn + " LIKE '%' || " + l_sParameter + " || '%'"
				: m_sColumn + " = " + l_sParameter;
		}
	}

	/// <summary>
	/// The conditions of a load, joined with AND.
	/// </summary>
	public class DBOperativeCollection
	{
		private readonly List<IDOperativeByCommonID> m_lstOperatives = new List<IDOperativeByCommonID>();

		public Result Add(IDOperativeByCommonID p_objOperative)
		{
			m_lstOperatives.Add(p_objOperative);
			return Result.Success;
		}

		internal string ToSql(List<object> p_lstArgs)
		{
			List<string> l_lstConditions = new List<string>();
			foreach (IDOperativeByCommonID l_objOperative in m_lstOperatives)
			{
				l_lstConditions.Add(l_objOperative.ToSql(p_lstArgs));
			}
			return l_lstConditions.Count == 0 ? "1 = 1" : string.Join(" AND ", l_lstConditions);
		}
	}

	/// <summary>
	/// The one SQLite database of every product family, opened from the ConnectionString setting.
	/// Values are passed as parameters @p0, @p1, ...
	/// </summary>
	public static class Database
	{
		public static DataTable Query(string p_sSql, params object[] p_aArgs)
		{
			using (SqliteConnection l_objConnection = Open())
			using (SqliteCommand l_objCommand = Command(l_objConnection, p_sSql, p_aArgs))
			using (IDataReader l_objReader = l_objCommand.ExecuteReader())
			{
				DataTable l_dtResult = new DataTable();
				for (int l_iColumn = 0; l_iColumn < l_objReader.FieldCount; l_iColumn++)
				{
					l_dtResult.Columns.Add(l_objReader.GetName(l_iColumn), typeof(object));
				}
				object[] l_aValues = new object[l_objReader.FieldCount];
				while (l_objReader.Read())
				{
					l_objReader.GetValues(l_aValues);
					l_dtResult.Rows.Add(l_aValues);
				}
				return l_dtResult;
			}
		}

		public static object Scalar(string p_sSql, params object[] p_aArgs)
		{
			using (SqliteConnection l_objConnection = Open())
			using (SqliteCommand l_objCommand = Command(l_objConnection, p_sSql, p_aArgs))
			{
				return l_objCommand.ExecuteScalar();
			}
		}

		public static int Execute(string p_sSql, params object[] p_aArgs)
		{
			using (SqliteConnection l_objConnection = Open())
			using (SqliteCommand l_objCommand = Command(l_objConnection, p_sSql, p_aArgs))
			{
				return l_objCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Sets p_bExists when the count query p_sSql counts any row; a failure becomes an error
		/// result of p_oSource.
		/// </summary>
		public static Result Exists(object p_oSource, ref bool p_bExists, string p_sSql, params object[] p_aArgs)
		{
			Result l_rResult = Result.Success;
			try
			{
				p_bExists = Convert.ToInt32(Scalar(p_sSql, p_aArgs)) > 0;
			}
			catch (Exception l_objException)
			{
				l_rResult += new Result(p_oSource, 2, ResultSeverity.Error, l_objException.Message);
			}
			return l_rResult;
		}

		/// <summary>
		/// Converts a stored value to p_tType; null gives the type's default ("" for text).
		/// </summary>
		internal static object FromDb(object p_oValue, Type p_tType)
		{
			if (p_oValue == null || p_oValue is DBNull)
			{
				return p_tType == typeof(string) ? NullDefault.StringDefault : (p_tType.IsValueType ? Activator.CreateInstance(p_tType) : null);
			}
			if (p_tType.IsEnum)
			{
				return Enum.Parse(p_tType, Convert.ToString(p_oValue, CultureInfo.InvariantCulture));
			}
			if (p_tType == typeof(DateTime) && p_oValue is string)
			{
				return DateTime.Parse((string)p_oValue, CultureInfo.InvariantCulture);
			}
			return Convert.ChangeType(p_oValue, p_tType, CultureInfo.InvariantCulture);
		}

		private static object ToDb(object p_oValue)
		{
			if (p_oValue is DateTime)
			{
				return ((DateTime)p_oValue).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			}
			if (p_oValue is Enum)
			{
				return p_oValue.ToString();
			}
			if (p_oValue is bool)
			{
				return (bool)p_oValue ? 1 : 0;
			}
			if (p_oValue is decimal)
			{
				return Convert.ToDouble(p_oValue);
			}
			return p_oValue ?? DBNull.Value;
		}

		private static SqliteConnection Open()
		{
			SqliteConnection l_objConnection = new SqliteConnection(Settings.ConnectionString);
			l_objConnection.Open();
			return l_objConnection;
		}

		private static SqliteCommand Command(SqliteConnection p_objConnection, string p_sSql, object[] p_aArgs)
		{
			SqliteCommand l_objCommand = p_objConnection.CreateCommand();
			l_objCommand.CommandText = p_sSql;
			for (int l_iArg = 0; l_iArg < p_aArgs.Length; l_iArg++)
			{
				l_objCommand.Parameters.Add(new SqliteParameter("@p" + l_iArg, ToDb(p_aArgs[l_iArg])));
			}
			return l_objCommand;
		}
	}

	/// <summary>
	/// Loads a collection with operatives; the search page uses it on the collection it names.
	/// </summary>
	internal interface IOperativeLoad
	{
		Result Load(DBOperativeCollection p_colOperatives);
	}

	/// <summary>
	/// A record of one table: its key column and its other columns with their types. A component
	/// marked IsReference loads its record as soon as its key is set.
	/// </summary>
	public abstract class BusinessComponent : Component
	{
		private readonly string m_sTable;
		private readonly string m_sKeyColumn;
		private readonly List<string> m_lstColumns = new List<string>();
		private readonly Dictionary<string, Type> m_dicTypes = new Dictionary<string, Type>();
		private readonly Dictionary<string, object> m_dicValues = new Dictionary<string, object>();
		private Dictionary<string, object> m_dicLoaded = new Dictionary<string, object>();

		/// <summary>
		/// p_aColumns holds each column's name followed by its type.
		/// </summary>
		protected BusinessComponent(string p_sTable, string p_sKeyColumn, params object[] p_aColumns)
		{
			m_sTable = p_sTable;
			m_sKeyColumn = p_sKeyColumn;
			m_dicTypes[p_sKeyColumn] = typeof(int);
			for (int l_iColumn = 0; l_iColumn < p_aColumns.Length; l_iColumn += 2)
			{
				m_lstColumns.Add((string)p_aColumns[l_iColumn]);
				m_dicTypes[(string)p_aColumns[l_iColumn]] = (Type)p_aColumns[l_iColumn + 1];
			}
			ClearValues();
		}

		public bool IsReference { get; set; }

		internal string Table
		{
			get { return m_sTable; }
		}

		/// <summary>
		/// The record's key; setting it on a reference loads the record.
		/// </summary>
		protected int Key
		{
			get { return (int)m_dicValues[m_sKeyColumn]; }
			set
			{
				m_dicValues[m_sKeyColumn] = value;
				if (IsReference)
				{
					LoadByKey();
				}
			}
		}

		internal int ComponentKey
		{
			get { return Key; }
		}

		protected T GetValue<T>(string p_sColumn)
		{
			return (T)m_dicValues[p_sColumn];
		}

		protected void SetValue(string p_sColumn, object p_oValue)
		{
			m_dicValues[p_sColumn] = Database.FromDb(p_oValue, m_dicTypes[p_sColumn]);
		}

		public virtual Result LoadByKey()
		{
			Result l_rResult = Result.Success;
			try
			{
				DataTable l_dtRows = Database.Query("SELECT * FROM " + m_sTable + " WHERE " + m_sKeyColumn + " = @p0", Key);
				if (l_dtRows.Rows.Count == 0)
				{
					int l_iKey = Key;
					ClearValues();
					m_dicValues[m_sKeyColumn] = l_iKey;
					m_dicLoaded = new Dictionary<string, object>(m_dicValues);
					l_rResult += Result.NoDataFound;
					l_rResult += OnLoaded();
				}
				else
				{
					l_rResult += Fill(l_dtRows.Rows[0]);
				}
			}
			catch (Exception l_objException)
			{
				l_rResult += new Result(this, 2, ResultSeverity.Error, l_objException.Message);
			}
			return l_rResult;
		}

		public virtual Result Add()
		{
			Result l_rResult = Result.Success;
			try
			{
				List<string> l_lstParameters = new List<string>();
				List<object> l_lstArgs = SaveArgs("@p{1}", l_lstParameters);
				Database.Execute("INSERT INTO " + m_sTable + " (" + string.Join(", ", m_lstColumns) + ") VALUES (" + string.Join(", ", l_lstParameters) + ")", l_lstArgs.ToArray());
				m_dicValues[m_sKeyColumn] = Convert.ToInt32(Database.Scalar("SELECT MAX(" + m_sKeyColumn + ") FROM " + m_sTable));
				m_dicLoaded = new Dictionary<string, object>(m_dicValues);
			}
			catch (Exception l_objException)
			{
				l_rResult += new Result(this, 3, ResultSeverity.Error, l_objException.Message);
			}
			return l_rResult;
		}

		public virtual Result Update()
		{
			Result l_rResult = Result.Success;
			try
			{
				List<string> l_lstAssignments = new List<string>();
				List<object> l_lstArgs = SaveArgs("{0} = @p{1}", l_lstAssignments);
				l_lstArgs.Add(Key);
				Database.Execute("UPDATE " + m_sTable + " SET " + string.Join(", ", l_lstAssignments) + " WHERE " + m_sKeyColumn + " = @p" + (l_lstArgs.Count - 1), l_lstArgs.ToArray());
				m_dicLoaded = new Dictionary<string, object>(m_dicValues);
			}
			catch (Exception l_objException)
			{
				l_rResult += new Result(this, 3, ResultSeverity.Error, l_objException.Message);
			}
			return l_rResult;
		}

		public Result Delete()
		{
			Result l_rResult = Result.Success;
			try
			{
				Database.Execute("DELETE FROM " + m_sTable + " WHERE " + m_sKeyColumn + " = @p0", Key);
			}
			catch (Exception l_objException)
			{
				l_rResult += new Result(this, 3, ResultSeverity.Error, l_objException.Message);
			}
			return l_rResult;
		}

		public virtual Result Clear()
		{
			ClearValues();
			return Result.Success;
		}

		/// <summary>
		/// True when a value changed since the record was loaded or saved.
		/// </summary>
		public bool IsDirty()
		{
			foreach (KeyValuePair<string, object> l_kvValue in m_dicValues)
			{
				object l_oLoaded;
				if (!m_dicLoaded.TryGetValue(l_kvValue.Key, out l_oLoaded) || !Equals(l_oLoaded, l_kvValue.Value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copies every value, key included, from a component of the same table.
		/// </summary>
		protected Result CopyValues(BusinessComponent p_objSource)
		{
			foreach (KeyValuePair<string, object> l_kvValue in p_objSource.m_dicValues)
			{
				m_dicValues[l_kvValue.Key] = l_kvValue.Value;
			}
			m_dicLoaded = new Dictionary<string, object>(p_objSource.m_dicLoaded);
			return OnLoaded();
		}

		/// <summary>
		/// Runs after the values were read, or after a load by key found no record; a component
		/// fills its references here.
		/// </summary>
		protected virtual Result OnLoaded()
		{
			return Result.Success;
		}

		/// <summary>
		/// Runs before the values are written; a component takes its references' keys here.
		/// </summary>
		protected virtual void OnSaving()
		{
		}

		/// <summary>
		/// The values to write, after OnSaving; p_lstParts gets each column formatted with its name
		/// ({0}) and its parameter's number ({1}).
		/// </summary>
		private List<object> SaveArgs(string p_sFormat, List<string> p_lstParts)
		{
			OnSaving();
			List<object> l_lstArgs = new List<object>();
			foreach (string l_sColumn in m_lstColumns)
			{
				l_lstArgs.Add(m_dicValues[l_sColumn]);
				p_lstParts.Add(string.Format(p_sFormat, l_sColumn, l_lstArgs.Count - 1));
			}
			return l_lstArgs;
		}

		internal Result Fill(DataRow p_drRow)
		{
			m_dicValues[m_sKeyColumn] = Database.FromDb(p_drRow[m_sKeyColumn], typeof(int));
			foreach (string l_sColumn in m_lstColumns)
			{
				m_dicValues[l_sColumn] = Database.FromDb(p_drRow[l_sColumn], m_dicTypes[l_sColumn]);
			}
			m_dicLoaded = new Dictionary<string, object>(m_dicValues);
			return OnLoaded();
		}

		private void ClearValues()
		{
			foreach (KeyValuePair<string, Type> l_kvType in m_dicTypes)
			{
				m_dicValues[l_kvType.Key] = Database.FromDb(null, l_kvType.Value);
			}
			m_dicLoaded = new Dictionary<string, object>(m_dicValues);
		}
	}

	/// <summary>
	/// A list of components of one table, loaded with operatives or with a collection's own query.
	/// </summary>
	public abstract class BusinessCollection<T> : Component, IReadOnlyCollection<T>, IOperativeLoad where T : BusinessComponent, new()
	{
		private readonly List<T> m_lstItems = new List<T>();
		private string m_sOrderBy;

		public int Count
		{
			get { return m_lstItems.Count; }
		}

		public Result SetOrderBy(string p_sColumn, OrderByDirection p_eDirection)
		{
			m_sOrderBy = p_sColumn;
			return Result.Success;
		}

		public Result Load(DBOperativeCollection p_colOperatives)
		{
			List<object> l_lstArgs = new List<object>();
			string l_sWhere = p_colOperatives.ToSql(l_lstArgs);
			return LoadWhere(l_sWhere, l_lstArgs.ToArray());
		}

		/// <summary>
		/// Replaces the items with the rows of the table that meet p_sWhere, in the order set last.
		/// </summary>
		protected Result LoadWhere(string p_sWhere, params object[] p_aArgs)
		{
			Result l_rResult = Result.Success;
			m_lstItems.Clear();
			try
			{
				string l_sSql = "SELECT * FROM " + new T().Table + " WHERE " + p_sWhere;
				if (m_sOrderBy != null)
				{
					l_sSql += " ORDER BY " + m_sOrderBy;
					m_sOrderBy = null;
				}
				foreach (DataRow l_drRow in Database.Query(l_sSql, p_aArgs).Rows)
				{
					T l_objItem = new T();
					l_rResult += l_objItem.Fill(l_drRow);
					m_lstItems.Add(l_objItem);
				}
			}
			catch (Exception l_objException)
			{
				l_rResult += new Result(this, 2, ResultSeverity.Error, l_objException.Message);
			}
			return l_rResult;
		}

		protected Result AddItem(T p_objItem)
		{
			m_lstItems.Add(p_objItem);
			return Result.Success;
		}

		/// <summary>
		/// Gives the collection's own item with that key; success with no data when there is none.
		/// </summary>
		public Result FindByKey(int p_iKey, out IComponent p_objFound)
		{
			p_objFound = m_lstItems.Find(l_objItem => l_objItem.ComponentKey == p_iKey);
			return p_objFound == null ? Result.NoDataFound : Result.Success;
		}

		public Result RemoveByKey(int p_iKey)
		{
			return m_lstItems.RemoveAll(l_objItem => l_objItem.ComponentKey == p_iKey) > 0
				? Result.Success
				: new Result(this, 4, ResultSeverity.Error, "No item with key " + p_iKey + ".");
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_lstItems.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
