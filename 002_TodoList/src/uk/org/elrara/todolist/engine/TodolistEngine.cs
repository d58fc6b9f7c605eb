using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

namespace uk.org.elrara.todolist.engine
{
	/// <summary>
	/// Summary description for TodolistEngine.
	/// </summary>
	public class TodolistEngine
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private uk.org.elrara.common.PreferencesXml m_preferences = null;

        /// <summary>
        /// Keys are the ints assigned by OpenFile, starting at 1.
        /// </summary>
        private Hashtable todolists = new Hashtable();
        private int currentListId = -1;

        private ArrayList statuses = new ArrayList();
        private ArrayList categories = new ArrayList();
        private ArrayList usernames = new ArrayList();


		public TodolistEngine()
		{
            // Preferences are read from file during construction, so they are available before any
            // list opens.
            this.m_preferences = uk.org.elrara.common.PreferencesXml.GetPreferences(System.Reflection.Assembly.GetExecutingAssembly());
            this.m_preferences.readFromFile();
		}

        /// <summary>
        /// Returns the live list, so changes made by callers show up in the engine.
        /// </summary>
        public System.Collections.IList StatusList
        {
            get { return this.statuses; }
        }

        public System.Collections.IList CategoryList
        {
            get { return this.categories; }
        }

        public System.Collections.IList UserNames
        {
            get { return this.usernames; }
        }

        #region Preferences Management

        /// <summary>
        /// Every call writes the whole preferences file at once.
        /// </summary>
        private void SetPref(String psName, String psValue)
        {
            log.Info("LinList::SetPref() setting [" + psName + "] to [" + psValue + "]");

            //set the value of the hashtable element			
            m_preferences.setPreference(psName, psValue);
            
            log.Info("LinList::SetPref() saving preferences");
            
            //save the hashtable to the file
            SavePreferences();
        }

        private String GetPref(String psName)
        {
            //retrieve the value from the hashtable
            return m_preferences.getPreference(psName);
        }

        private void SavePreferences()
        {
            m_preferences.writeToFile();
        }

        private void LoadPreferences()
        {
            m_preferences.readFromFile();
        }

        #endregion

        public string CurrentFilename
        {
            get
            {
                return "";
            }
        }

        public CTodolist CurrentList
        {
            // Before any OpenFile the id is -1, which is not a key, so Hashtable returns null and
            // so does this property.
            get { return todolists[this.currentListId] as CTodolist; }
        }
        #region File Management
        /// <summary>
		/// Opens a todolist xml file and makes it the current list
		/// </summary>
		/// <param name="filename">The name of the file to be opened.</param>
        public void OpenFile(string filename)
		{
            log.Info("TodolistEngine::opening file [" + filename + "]");
            
            CTodolist tdl = new CTodolist();
            tdl.Filename = filename;
            tdl.LoadFromXmlFile();

            // Ids follow the count: the first list opened gets 1 and the second gets 2. The new
            // list becomes current even if its load failed, because LoadFromXmlFile logs errors
            // without throwing.
            int todoListId = this.todolists.Count + 1;
            this.todolists.Add(todoListId, tdl);
            this.currentListId = todoListId;
		}

        #endregion

        public void NewTask()
        {
            log.Info("TodolistEngine::adding new task to current list");

        }

       


        public void SaveCurrentTodoList(string fileName)
        {
            log.Info("TodolistEngine::Saving current list");
        }


	}
}
