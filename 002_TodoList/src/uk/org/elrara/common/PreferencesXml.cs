using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;

namespace uk.org.elrara.common
{
	/// <summary>
	/// Name/value preferences of one program, kept in the XML file app.pref in a per-user folder
	/// named after the program's assembly. Every caller asking for the same assembly shares one
	/// instance.
	/// </summary>
	public class PreferencesXml
	{
		public const string PREF_FILE_NAME = "app.pref";

		private static Hashtable m_htInstances = new Hashtable();

		private string m_strFile;
		private Hashtable m_htPrefs = new Hashtable();

		private PreferencesXml(string psFile)
		{
			m_strFile = psFile;
		}

		public static PreferencesXml GetPreferences(Assembly pAssembly)
		{
			lock (m_htInstances)
			{
				string sName = pAssembly.GetName().Name;
				PreferencesXml prefs = m_htInstances[sName] as PreferencesXml;
				if (prefs == null)
				{
					string sFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), sName);
					prefs = new PreferencesXml(Path.Combine(sFolder, PREF_FILE_NAME));
					m_htInstances[sName] = prefs;
				}
				return prefs;
			}
		}

		/// <summary>
		/// Replaces the preferences held with those of the file; a missing file gives none.
		/// </summary>
		public void readFromFile()
		{
			m_htPrefs.Clear();
			if (!File.Exists(m_strFile))
			{
				return;
			}
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(m_strFile);
			foreach (XmlNode xndPref in xmlDoc.GetElementsByTagName("preference"))
			{
				m_htPrefs[xndPref.Attributes["name"].Value] = xndPref.Attributes["value"].Value;
			}
		}

		public void writeToFile()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(m_strFile));
			XmlTextWriter xmlWriter = new XmlTextWriter(m_strFile, System.Text.Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("preferences");
			ArrayList alNames = new ArrayList(m_htPrefs.Keys);
			alNames.Sort();
			foreach (string sName in alNames)
			{
				xmlWriter.WriteStartElement("preference");
				xmlWriter.WriteAttributeString("name", sName);
				xmlWriter.WriteAttributeString("value", (string)m_htPrefs[sName]);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
			xmlWriter.Close();
		}

		/// <summary>
		/// The value stored under the name, or "" when there is none.
		/// </summary>
		public string getPreference(string psName)
		{
			string sValue = m_htPrefs[psName] as string;
			return sValue == null ? "" : sValue;
		}

		public void setPreference(string psName, string psValue)
		{
			m_htPrefs[psName] = psValue;
		}

		public void DeletePreference(string psName)
		{
			m_htPrefs.Remove(psName);
		}
	}
}
