using System;

namespace uk.org.elrara.common
{
	/// <summary>
	/// What the program runs on.
	/// </summary>
	public class SystemInfo
	{
		public static string OsVersion
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static string OsHostname
		{
			get { return Environment.MachineName; }
		}
	}

	public class AppVersion
	{
		/// <summary>
		/// The version of the program's assembly, such as 1.0.0.0.
		/// </summary>
		public static string VersionString
		{
			get { return typeof(AppVersion).Assembly.GetName().Version.ToString(); }
		}
	}

	public class AppInfo
	{
		/// <summary>
		/// The folder that holds the program.
		/// </summary>
		public static string ApplicationPath
		{
			get { return System.IO.Path.GetDirectoryName(typeof(AppInfo).Assembly.Location); }
		}
	}

	public class CommonFunctions
	{
		/// <summary>
		/// An OLE automation date, days since 30 December 1899 with the time as the fraction, as a
		/// DateTime.
		/// </summary>
		public static DateTime OleDateToDateTime(double pdOleDate)
		{
			return DateTime.FromOADate(pdOleDate);
		}

		public static double DateTimeToOleDate(DateTime pdtDate)
		{
			return pdtDate.ToOADate();
		}
	}
}
