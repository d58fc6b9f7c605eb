/*
 * Logs startup, loads the preferences belonging to the executing assembly, and logs the OS, host
 * and version. It then runs the Windows Forms message loop on a MainForm given those preferences
 * until the form closes.
 */
using log4net;
using System;
using System.Reflection;
using System.Windows.Forms;
using uk.org.elrara.common;

namespace uk.org.elrara.todolist
{
	public class Program
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
	
		/// <summary>
		/// Windows Forms needs a single-threaded apartment for its common dialogs, such as the open
		/// and save dialogs.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{	
			System.Console.WriteLine("\nTodolist Starting\n");
			if (log.IsInfoEnabled) {log.Info("Application [Todolist] Start");}
			
			PreferencesXml prefs = PreferencesXml.GetPreferences(Assembly.GetExecutingAssembly());
			prefs.readFromFile();
			
			log.Info("Environment Os [" + SystemInfo.OsVersion + "]");
			log.Info("Environment Host [" + SystemInfo.OsHostname + "]");
			log.Info("Application Version Number [" + AppVersion.VersionString + "]");
		  	
			Application.Run(new MainForm(prefs));
		}
		
	}
}
