// Stand-in for the product's web framework: results, defaults, conversions and the server
// application services that the applets call.
using System;
using System.Globalization;
using Welririx.Core.Utility;

namespace Welririx.Core
{
	/// <summary>
	/// Marks the namespace; the applets import it for types the product keeps here.
	/// </summary>
	internal static class CoreNamespace
	{
	}
}

namespace Welririx.Core.Business
{
	/// <summary>
	/// Severity of a result.
	/// </summary>
	public enum ResultSeverity
	{
		Error
	}

	/// <summary>
	/// Outcome of an operation. Adding results keeps the first error; a success may report that
	/// it found no data.
	/// </summary>
	public class Result
	{
		private readonly bool m_bIsSuccess;
		private readonly bool m_bIsNoDataFound;
		private readonly long m_lCode;
		private readonly string m_sMessage;

		private Result(bool p_bIsSuccess, bool p_bIsNoDataFound, long p_lCode, string p_sMessage)
		{
			m_bIsSuccess = p_bIsSuccess;
			m_bIsNoDataFound = p_bIsNoDataFound;
			m_lCode = p_lCode;
			m_sMessage = p_sMessage;
		}

		/// <summary>
		/// An error raised by p_oSource.
		/// </summary>
		public Result(object p_oSource, long p_lCode, ResultSeverity p_eSeverity, string p_sMessage)
			: this(false, false, p_lCode, p_sMessage)
		{
		}

		public static Result Success
		{
			get { return new Result(true, false, 0, null); }
		}

		/// <summary>
		/// A success that found nothing.
		/// </summary>
		public static Result NoDataFound
		{
			get { return new Result(true, true, 0, null); }
		}

		public bool IsSuccess
		{
			get { return m_bIsSuccess; }
		}

		public bool IsNoDataFound
		{
			get { return m_bIsNoDataFound; }
		}

		public long Code
		{
			get { return m_lCode; }
		}

		internal string Message
		{
			get { return m_sMessage; }
		}

		public static Result operator +(Result p_rFirst, Result p_rSecond)
		{
			if (p_rFirst == null)
			{
				return p_rSecond ?? Success;
			}
			if (p_rSecond == null || !p_rFirst.IsSuccess)
			{
				return p_rFirst;
			}
			if (!p_rSecond.IsSuccess)
			{
				return p_rSecond;
			}
			return new Result(true, p_rFirst.IsNoDataFound || p_rSecond.IsNoDataFound, 0, null);
		}

		public override string ToString()
		{
			return m_bIsSuccess ? (m_bIsNoDataFound ? "no data found" : "success") : "error " + m_lCode + ": " + m_sMessage;
		}
	}

	/// <summary>
	/// The values that stand for "not set".
	/// </summary>
	public static class NullDefault
	{
		public const string StringDefault = "";
		public const int IntDefault = 0;
		public const decimal DecimalDefault = 0m;
		public static readonly DateTime DateTimeDefault = DateTime.MinValue;
	}

	/// <summary>
	/// Lenient conversions: null and unconvertible values give "" and 0.
	/// </summary>
	public static class Converter
	{
		public static string CastToString(object p_oValue)
		{
			if (p_oValue == null || p_oValue is DBNull)
			{
				return NullDefault.StringDefault;
			}
			return Convert.ToString(p_oValue, CultureInfo.InvariantCulture);
		}

		public static int CastToInt(object p_oValue)
		{
			int l_iValue = NullDefault.IntDefault;
			if (p_oValue is string)
			{
				int.TryParse((string)p_oValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out l_iValue);
			}
			else if (p_oValue != null && !(p_oValue is DBNull))
			{
				l_iValue = Convert.ToInt32(p_oValue, CultureInfo.InvariantCulture);
			}
			return l_iValue;
		}
	}

	/// <summary>
	/// Services of the server application: message strings, today's date and the log.
	/// </summary>
	public static class ServerApplication
	{
		private static readonly LocalStrings m_objStrings = new LocalStrings();

		public static LocalStrings Strings
		{
			get { return m_objStrings; }
		}

		public static DateTime GetDateToday()
		{
			return DateTime.Today;
		}

		public static void LogEntry(string p_sSource, Result p_rResult)
		{
			Console.Error.WriteLine(p_sSource + ": " + p_rResult);
		}
	}
}
