using System;
using Welririx.UI.Web.Layout;

namespace PenaltySetup
{
	/// <summary>
	/// The start: reads typed commands from standard input, one a line, plays the browser and the
	/// shell through the framework's shell, and prints what the browser shows after each.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			Shell l_objShell = new Shell();
			string l_sLine;
			while ((l_sLine = Console.ReadLine()) != null)
			{
				if (l_sLine.Trim().Length == 0 || l_sLine.TrimStart().StartsWith("#"))
				{
					continue;
				}
				Console.WriteLine("> " + l_sLine);
				Console.Write(l_objShell.Execute(l_sLine));
			}
		}
	}
}
