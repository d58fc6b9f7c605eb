using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;
using uk.org.elrara.common;


namespace uk.org.elrara.todolist.engine
{
	/// <summary>
	/// Summary description for CTodolist.
	/// </summary>
	public class CTodolist
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        int todolistId = -1;
		string   m_strFile = "TodoList.xml";
        /// <summary>
        /// One CTask per child of the root, added in file order. The list is not cleared before a
        /// load.
        /// </summary>
        ArrayList tasks = new ArrayList();

        //Member Variables that need to be persisted:
        string m_sFileFormat = "6";
        string m_sProjectName = null;
        short m_iNextUniqueID = -1;

        //Member Variables not required?:    
        private string m_sFileVersion = "1";
        private string m_sLastModified = null;
        private string m_sLastSortBy = null;

        //Member Variables unused?:
        private CTask m_selectedTask;
        private string m_sLastSortDir = null;


        private DateTime m_dtEarliestDueDate;

		public CTodolist()
		{
            
		}


		public string Filename
		{
			get	{ return m_strFile; }
			set	{ m_strFile = value; }
		}

		/// <summary>
		/// Opens the todolist xml file named by Filename and reads its tasks
		/// </summary>
		public void LoadFromXmlFile()
		{
            log.Info("CTodolist::opening file [" + m_strFile + "]");

			// Any failure, such as a missing file, malformed XML or a missing required attribute,
			// is logged rather than thrown. Fields and tasks read before the failure keep their
			// new values.
			try
			{
				XmlDocument	xmlDoc = new XmlDocument();
                // With no resolver, external resources such as a DTD named in the file are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load( m_strFile );
                if (xmlDoc.GetElementsByTagName("TODOLIST").Count > 0)
                {
                    XmlNode xndRoot = xmlDoc.GetElementsByTagName("TODOLIST").Item(0);
                    
                    //The attributes are read as their inner text rather than
                    //being converted into typed values.

                    m_sProjectName = xndRoot.Attributes.GetNamedItem("PROJECTNAME").InnerText;
                    m_sFileFormat = xndRoot.Attributes.GetNamedItem("FILEFORMAT").InnerText;
                    // NEXTUNIQUEID must fit in a short, or Convert.ToInt16 throws
                    // OverflowException, which the handler below logs like any other failure.
                    m_iNextUniqueID = Convert.ToInt16(xndRoot.Attributes.GetNamedItem("NEXTUNIQUEID").InnerText);

                    //from TDL.cpp:VC++.net defines:
                    //"Earliest Due Dates","EARLIESTDUEDATE","String",""
                    //"Last Sorted By","LASTSORTBY","String",""
                    //"Last Sort Direction","LASTSORTDIR","String",""
                    //"File Version","FILEVERSION","String",""
                    //"Last Modified","LASTMODIFIED","String",""
                    
                    try
                    {
                        m_dtEarliestDueDate = CommonFunctions.OleDateToDateTime(Convert.ToDouble(xndRoot.Attributes.GetNamedItem("EARLIESTDUEDATE").InnerText));
                    }
                    catch
                    {
                    }
                    try
                    {
                        m_sLastSortBy = xndRoot.Attributes.GetNamedItem("LASTSORTBY").InnerText;
                    }
                    catch
                    {
                    }
                    try
                    {
                        m_sLastSortDir = xndRoot.Attributes.GetNamedItem("LASTSORTDIR").InnerText;
                    }
                    catch
                    {
                    }
                    try
                    {
                        m_sLastModified = xndRoot.Attributes.GetNamedItem("LASTMODIFIED").InnerText;
                    }
                    catch
                    {
                    }
                    try
                    {
                        m_sFileVersion = xndRoot.Attributes.GetNamedItem("FILEVERSION").InnerText;
                    }
                    catch
                    {
                    }


                    if (xndRoot.HasChildNodes)
                        for (int i = 0; i < xndRoot.ChildNodes.Count; i++)
                        {
                            CTask task = new CTask();
                            task.ReadFromXml(xndRoot.ChildNodes.Item(i)); 
                            this.tasks.Add( task );
                        }
                }
            }
			catch( Exception exc )
			{
                log.Error("CTodolist:exception caught reading an xml task [" + exc.Message + "]");
            }

            // Runs after a failure too, logging whatever was read.
            this.DumpTodolistDetails();
        }

        /// <summary>
        /// Logs every header field at Info level, one per line.
        /// </summary>
        public void DumpTodolistDetails()
        {
            log.Info("CTodolist::dumping todolist [" + m_sProjectName + "]");
            log.Info("                   FileName [" + this.m_strFile + "]");
            log.Info("                 FileFormat [" + this.m_sFileFormat + "]");
            log.Info("               NextUniqueID [" + this.m_iNextUniqueID + "]");
            log.Info("            EarliestDueDate [" + this.m_dtEarliestDueDate + "]");
            log.Info("                 LastSortBy [" + this.m_sLastSortBy + "]");
            log.Info("                LastSortDir [" + this.m_sLastSortDir + "]");
            log.Info("                FileVersion [" + this.m_sFileVersion + "]");
            log.Info("               LastModified [" + this.m_sLastModified + "]");
        }

     }
}
