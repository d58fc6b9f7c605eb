/*
 * Holds one to-do task's fields, fills them from a TASK XML element together with its nested TASK
 * children, and writes them back as attributes through an XmlTextWriter. Reading assigns through
 * the public property setters, so their range checks and the link between Complete and
 * PercentComplete apply to loaded data as well. Each date setter stores a DateTime and also a
 * formatted string copy, and writeToXml emits a date only when that string copy is non-null.
 * writeToXml opens a TASK element and leaves it open, so each call must be matched by
 * endWriteToXml; anything written between the two calls, such as subtasks, nests inside the
 * element.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using System.Xml;

using log4net;
using uk.org.elrara.common;	

/// <summary>
/// Represents a task. 
/// </summary>
namespace uk.org.elrara.todolist.engine
{
	/// <summary>
	/// Mutable task model. Range-checked setters silently ignore out-of-range values instead of
	/// throwing, so a rejected value leaves the previous one in place.
	/// </summary>
	public class CTask
	{
		/// <summary>
		/// Starts at 5. The Priority setter accepts only 0 to 10.
		/// </summary>
		private Int16 m_iPriority = 5; // 0-10
		private long  m_iPriorityColour = 5;
		/// <summary>
		/// Starts at 5. The Risk setter stores any Int16 value as given, and writeToXml emits RISK
		/// only when the value is above 0.
		/// </summary>
		private Int16 m_iRisk = 5; // 0-5
		private Int16 m_iTimeEstimate = 5; // number
		private decimal  m_dTimeSpent = 0; // number
		private bool m_bComplete =false;
		private string m_strAllocatedBy=null;
		private string m_strAllocatedTo=null;
		private string m_strAllocatedTo1=null;
		private string m_strCategory=null;
		private string m_strCompletedDate=null;
		/// <summary>
		/// These string date copies stay null until the matching DateTime setter runs. writeToXml
		/// tests them for null to decide whether to write the date attributes.
		/// </summary>
		private string m_strCreationDate=null;
		private string m_strStartDate=null;
		private string m_strDueDate=null;
		private string m_strDoneDate=null;
		private string m_strCommentsType=null;
		private string m_strCost=null;
		private string m_strCreatedBy=null;
		private string m_strDependancy=null;
		private string m_strExternalId=null;
		private string m_strFileLink=null;
		private string m_strFlag=null;
		private string m_strFileRefPath=null;
		private string m_strNotes=null;
		private string m_strPriorityWebColour=null;
		private string m_strRTFComments=null;
		private string m_strStatus=null;
		private string m_strTextColour=null;
		private string m_strTextWebColour=null;
		private string m_sTimeSpentUnits="H";
		private string m_sTimeEstUnits="H";
		private string m_strTimeEstUnits=null;
		private string m_strTimeESpentUnits=null;
		private string m_strTitle=null;
		private string m_strVersion=null;
		private string m_strWebColour=null;

		/// <summary>
		/// Until a setter assigns them, these hold DateTime.MinValue, and the *DateStr properties
		/// format that value.
		/// </summary>
		private DateTime m_dtCompletedDate;
		private DateTime m_dtCreationDate;
		private DateTime m_dtStartDate;
		private DateTime m_dtDueDate;
		private DateTime m_dtDoneDate;

		private long 	m_iColour=0;
		private Int16		m_iParentTaskId;
		private Int16		m_iPercentComplete=0;
		private Int16		m_iPosition=0;
		private Int16		m_iTaskId;
		private float		m_sngHoursEst;
		/// <summary>
		/// ReadFromXml fills this with one CTask per TASK child element, in document order.
		/// </summary>
		System.Collections.ArrayList childTasks = new System.Collections.ArrayList();
		
		/// <summary>
		/// One logger shared by all instances, named after this class.
		/// </summary>
		static readonly ILog log = LogManager.GetLogger
			                (MethodBase.GetCurrentMethod().DeclaringType);
		public string AllocatedBy { get {return  m_strAllocatedBy;} set { m_strAllocatedBy=value;}}
		public string AllocatedTo { get { return m_strAllocatedTo;} set {m_strAllocatedTo=value;} }
		public string AllocatedTo1 { get { return m_strAllocatedTo1;} set {m_strAllocatedTo1=value;} }
		public string Category { get { return m_strCategory;} set { m_strCategory=value;} }
		public long Colour { get { return m_iColour;} set { m_iColour=value;} }
		public string CommentsType { get { return m_strCommentsType;} set { m_strCommentsType=value;} }
		/// <summary>
		/// Setting Complete overwrites the percentage: true forces 100 and false forces 0. Clearing
		/// Complete on a task at 60 percent therefore leaves it at 0, not 60.
		/// </summary>
		public bool Complete { get { return m_bComplete;} 
			set
			{
				m_bComplete = value;
				if (true==value)
				{
					m_iPercentComplete=100;
				}
				else
				{
					m_iPercentComplete=0;
				}
			}
		}
		public string CreatedBy { get { return m_strCreatedBy;} set { m_strCreatedBy=value;}}
		/// <summary>
		/// The DateTime is stored first, then it is rendered as yyyy-MM-dd and passed to
		/// FormatDateString to produce the string copy. That string copy being non-null is what
		/// makes writeToXml emit the date.
		/// </summary>
		public DateTime CreationDate { get { return m_dtCreationDate;} 
			set 
			{
				m_dtCreationDate = value;
				m_strCreationDate=FormatDateString (value.ToString("yyyy-MM-dd"));
			}
		}
		public DateTime DoneDate { get { return m_dtDoneDate;} 
			set 
			{
				m_dtDoneDate = value;
				m_strDoneDate=FormatDateString (value.ToString("yyyy-MM-dd"));
			}
		}
		/// <summary>
		/// Formats the stored DateTime directly, not the string copy, so an unset date yields the
		/// DateTime.MinValue text.
		/// </summary>
		public string DoneDateStr { get { return m_dtDoneDate.ToString("yyyy-MM-dd");}}
		public DateTime DueDate { get { return m_dtDueDate;} 
			set 
			{
				m_dtDueDate=value;
				m_strDueDate=FormatDateString (value.ToString("yyyy-MM-dd"));
			}
		}
		public string DueDateStr { get { return m_dtDueDate.ToString("yyyy-MM-dd");}}
		public string FileLink { get { return m_strFileLink;} set { m_strFileLink=value;} }
		public string FileRefPath { get { return m_strFileRefPath;} set { m_strFileRefPath=value;} }
		public float HoursEst { get { return m_sngHoursEst;} set { m_sngHoursEst=value;} }
		public string CommentsStr { get { return m_strNotes;} set { m_strNotes=value;} }
		/// <summary>
		/// Accepts 0 through 0x4000 (16384). Negative or larger values are dropped, and the old id
		/// is kept.
		/// </summary>
		public Int16 ParentTaskId { get { return m_iParentTaskId;} 
			set 
			{
				if (value >= 0 && value <= 0x4000)
				{
					m_iParentTaskId=value;
				}
			}
		}
		/// <summary>
		/// An in-range value also sets Complete: exactly 100 makes it true, and any other value
		/// makes it false. An out-of-range value, such as 101 or -1, changes neither field.
		/// </summary>
		public Int16 PercentComplete { get { return m_iPercentComplete;} 
			set 
			{
				if (value >= 0 && value <= 100)
				{
					m_iPercentComplete=value;
					if (value == 100)
					{
						m_bComplete=true;
					}
					else
					{
						m_bComplete=false;
					}
				}
			}
		}
		/// <summary>
		/// Accepts 0 to 100. writeToXml omits POS when the value is 0.
		/// </summary>
		public Int16 Position { get { return m_iPosition;} 
			set 
			{
				if (value >= 0 && value <= 100)
				{
					m_iPosition=value;
				}
			}
		}
		public Int16 Priority { get { return m_iPriority;} 
			set
			{
				if (value >= 0 && value <= 10)
				{
					m_iPriority=value;
				}
			}
		}
		public long PriorityColour { get { return m_iPriorityColour; } set { m_iPriorityColour=value;}}
		public string PriorityWebColour { get { return m_strPriorityWebColour;} set { m_strPriorityWebColour=value;} }
		public Int16 Risk { get { return m_iRisk;} set { m_iRisk=value;   } }
		public string RtfComments { get { return m_strRTFComments;} set { m_strRTFComments=value;} }
		public DateTime StartDate { get { return m_dtStartDate;} 
			set 
			{
				m_dtStartDate=value;
				m_strStartDate=FormatDateString (value.ToString("yyyy-MM-dd"));
			}
		}
		public string StartDateStr { get { return m_dtStartDate.ToString("yyyy-MM-dd");}}
		public string Status { get { return m_strStatus;} set { m_strStatus=value;} }
		/// <summary>
		/// Uses the same 0 to 0x4000 window as ParentTaskId. ReadFromXml relies on it, so an
		/// out-of-range ID attribute leaves TaskId at its default of 0.
		/// </summary>
		public Int16 TaskId { get { return m_iTaskId;} 
			set 
			{
				if ( value >= 0 && value <= 0x4000)
				{
					m_iTaskId=value;
				}
			}
		}
		public string TextColour { get { return m_strTextColour;} set { m_strTextColour=value;} }
		public string TextWebColour { get { return m_strTextWebColour;} set { m_strTextWebColour=value;} }
		public string TimeEstUnits { get { return m_strTimeEstUnits;} set { m_strTimeEstUnits=value;} }
		public string TimeESpentUnits { get { return m_strTimeESpentUnits;} set { m_strTimeESpentUnits=value;} }
		public decimal TimeSpent { get { return m_dTimeSpent;} set { m_dTimeSpent = value; } }
		public string Title { get { return m_strTitle;} set { m_strTitle=value;} }
		public string VersionStr { get { return m_strVersion;} set { m_strVersion=value;} }
		public string WebColour { get { return m_strWebColour;} set { m_strWebColour=value;} }
		
		/// <summary>
		/// we need to format the date for ToDoList.
		/// this function is used by all the date setters.
		/// reduces repition
		/// </summary>
		/// <param name="strDate">the pre-existing formatted date.</param>
		/// <returns>the formatted date.</returns>
		private string FormatDateString (string strDate)
		{
			string strDateStr;
			try
			{
				strDateStr = System.Convert.ToDateTime (strDate).ToString ("MM/dd/yyyy");
			}
			catch (Exception)
			{
				strDateStr = strDate;
			}
			return strDateStr;
		}
		//methods
		/// <summary>
		/// output all task variables to log.
		/// </summary>
		public void DumpTaskDetails()
		{
			log.Info("AllocatedTo       : " + AllocatedTo);
			log.Info("AllocatedTo1      : " + AllocatedTo1);
			log.Info("AllocatedBy       : " + AllocatedBy);
			log.Info("Category          : " + Category);
			log.Info("Colour            : " + Colour);
			log.Info("CommentsStr       : " + CommentsStr);		
			log.Info("CommentsType      : " + CommentsType);		
			log.Info("Complete          : " + Complete);		
			log.Info("CreatedBy         : " + CreatedBy);
			log.Info("CreationDate      : " + CreationDate);
			log.Info("DoneDate          : " + DoneDate);
			log.Info("DueDate           : " + DueDate);
			log.Info("FileRefPath       : " + FileRefPath);
			log.Info("HoursEst          : " + HoursEst);
			log.Info("ParentTaskId      : " + ParentTaskId);
			log.Info("PercentComplete   : " + PercentComplete);
			log.Info("Position          : " + Position);
			log.Info("Priority          : " + Priority);
			log.Info("PriorityColour    : " + PriorityColour);
			log.Info("PriorityWebColour : " + PriorityWebColour);
			log.Info("Risk              : " + Risk);
			log.Info("RtfComments       : " + RtfComments);
			log.Info("StartDate         : " + StartDate);
			log.Info("Status            : " + Status);
			log.Info("TaskId            : " + TaskId);
			log.Info("TextColour        : " + TextColour);
			log.Info("TextWebColour     : " + TextWebColour);
			log.Info("TimeSpent         : " + TimeSpent);
			log.Info("Title             : " + Title);
		}

		/// <summary>
		/// read this task from an XML stream, including nested subtasks.
		/// </summary>
		/// <param name="xmlNode">the xml node representing this task.</param>
		public void ReadFromXml(XmlNode xmlNode)
		{
			// One try block covers every attribute read. The first conversion that throws, such as
			// a non-numeric PRIORITY or an ID beyond Int16 range, ends reading there. Later
			// attributes and child tasks are then skipped, and the task keeps whatever had been
			// assigned before the failure.
			try
			{
				// Element names are compared case-insensitively. Any other node is ignored and the
				// task keeps its defaults.
				if ( xmlNode.Name.ToUpper() == "TASK" )
				{
					// Each attribute is applied only when it is present and non-empty. Missing or
					// blank attributes leave the current value or field default untouched.
					if ( xmlNode.Attributes.GetNamedItem("ALLOCATEDBY") != null
						&& xmlNode.Attributes.GetNamedItem("ALLOCATEDBY").InnerText.Length>0)
					{
						AllocatedBy = xmlNode.Attributes.GetNamedItem("ALLOCATEDBY").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("CATEGORY") != null
						&& xmlNode.Attributes.GetNamedItem("CATEGORY").InnerText.Length>0)
					{
						Category = xmlNode.Attributes.GetNamedItem("CATEGORY").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("COLOR") != null
						&& xmlNode.Attributes.GetNamedItem("COLOR").InnerText.Length>0)
					{
						Colour = Convert.ToInt64(xmlNode.Attributes.GetNamedItem("COLOR").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("COMMENTS") != null
						&& xmlNode.Attributes.GetNamedItem("COMMENTS").InnerText.Length>0)
					{
						CommentsStr = xmlNode.Attributes.GetNamedItem("COMMENTS").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("COMMENTSTYPE") != null
						&& xmlNode.Attributes.GetNamedItem("COMMENTSTYPE").InnerText.Length>0)
					{
						CommentsType = xmlNode.Attributes.GetNamedItem("COMMENTSTYPE").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("CREATIONDATE") != null
						&& xmlNode.Attributes.GetNamedItem("CREATIONDATE").InnerText.Length>0)
					{
						CreationDate = uk.org.elrara.common.CommonFunctions.OleDateToDateTime(Convert.ToDouble(xmlNode.Attributes.GetNamedItem("CREATIONDATE").InnerText));
					}
					if ( xmlNode.Attributes.GetNamedItem("CUSTOMCOMMENTS") != null
						&& xmlNode.Attributes.GetNamedItem("CUSTOMCOMMENTS").InnerText.Length>0)
					{
						RtfComments = xmlNode.Attributes.GetNamedItem("CUSTOMCOMMENTS").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("DUEDATE") != null
						&& xmlNode.Attributes.GetNamedItem("DUEDATE").InnerText.Length>0)
					{
						DueDate = uk.org.elrara.common.CommonFunctions.OleDateToDateTime(Convert.ToDouble(xmlNode.Attributes.GetNamedItem("DUEDATE").InnerText));
					}
					if ( xmlNode.Attributes.GetNamedItem("DONEDATE") != null
						&& xmlNode.Attributes.GetNamedItem("DONEDATE").InnerText.Length>0)
					{
						DoneDate = uk.org.elrara.common.CommonFunctions.OleDateToDateTime(Convert.ToDouble(xmlNode.Attributes.GetNamedItem("DONEDATE").InnerText));
					}
					if ( xmlNode.Attributes.GetNamedItem("FILEREFPATH") != null
						&& xmlNode.Attributes.GetNamedItem("FILEREFPATH").InnerText.Length>0)
					{
						FileRefPath = xmlNode.Attributes.GetNamedItem("FILEREFPATH").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("ID") != null
						&& xmlNode.Attributes.GetNamedItem("ID").InnerText.Length>0)
					{
						// Convert.ToInt16 throws on text outside the Int16 range, which lands in
						// the catch. A value that parses but exceeds 0x4000 is silently dropped by
						// the setter.
						TaskId = Convert.ToInt16(xmlNode.Attributes.GetNamedItem("ID").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("LASTMOD") != null
						&& xmlNode.Attributes.GetNamedItem("LASTMOD").InnerText.Length>0)
						{
					}
					// TITLE is read without a presence check. If the element has no TITLE,
					// GetNamedItem returns null, and the dereference throws into the catch before
					// any later attribute is read.
					Title = xmlNode.Attributes.GetNamedItem("TITLE").InnerText;
					if ( xmlNode.Attributes.GetNamedItem("PERCENTDONE") != null
						&& xmlNode.Attributes.GetNamedItem("PERCENTDONE").InnerText.Length>0)
					{
						// Goes through the PercentComplete setter, so a value of 100 also sets
						// Complete, and anything else in range clears it.
						PercentComplete = Convert.ToInt16(xmlNode.Attributes.GetNamedItem("PERCENTDONE").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("PERSON") != null
						&& xmlNode.Attributes.GetNamedItem("PERSON").InnerText.Length>0)
					{
						// The PERSON attribute maps to AllocatedTo. PERSON1 is written by
						// writeToXml but not read here.
						AllocatedTo=xmlNode.Attributes.GetNamedItem("PERSON").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("POS") != null
						&& xmlNode.Attributes.GetNamedItem("POS").InnerText.Length>0)
					{
						Position = Convert.ToInt16(xmlNode.Attributes.GetNamedItem("POS").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("PRIORITY") != null
						&& xmlNode.Attributes.GetNamedItem("PRIORITY").InnerText.Length>0)
					{
						// A value outside 0 to 10 parses successfully but is rejected by the
						// setter, so PRIORITY "12" leaves the default of 5.
						Priority = Convert.ToInt16(xmlNode.Attributes.GetNamedItem("PRIORITY").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("PRIORITYCOLOR") != null
						&& xmlNode.Attributes.GetNamedItem("PRIORITYCOLOR").InnerText.Length>0)
					{
						PriorityColour=Convert.ToInt64(xmlNode.Attributes.GetNamedItem("PRIORITYCOLOR").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("PRIORITYWEBCOLOR") != null
						&& xmlNode.Attributes.GetNamedItem("PRIORITYWEBCOLOR").InnerText.Length>0)
					{
						PriorityWebColour = xmlNode.Attributes.GetNamedItem("PRIORITYWEBCOLOR").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("RISK") != null
						&& xmlNode.Attributes.GetNamedItem("RISK").InnerText.Length>0)
					{
						Risk = Convert.ToInt16(xmlNode.Attributes.GetNamedItem("RISK").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("STARTDATE") != null
						&& xmlNode.Attributes.GetNamedItem("STARTDATE").InnerText.Length>0)
					{
						StartDate=uk.org.elrara.common.CommonFunctions.OleDateToDateTime((Convert.ToDouble(xmlNode.Attributes.GetNamedItem("STARTDATE").InnerText)));
					}
					if ( xmlNode.Attributes.GetNamedItem("STATUS") != null
						&& xmlNode.Attributes.GetNamedItem("STATUS").InnerText.Length>0)
					{
						Status=xmlNode.Attributes.GetNamedItem("STATUS").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("TEXTCOLOR") != null
						&& xmlNode.Attributes.GetNamedItem("TEXTCOLOR").InnerText.Length>0)
					{
						TextColour=xmlNode.Attributes.GetNamedItem("TEXTCOLOR").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("TEXTWEBCOLOR") != null
						&& xmlNode.Attributes.GetNamedItem("TEXTWEBCOLOR").InnerText.Length>0)
					{
						TextWebColour=xmlNode.Attributes.GetNamedItem("TEXTWEBCOLOR").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("TIMEESTIMATE") != null
						&& xmlNode.Attributes.GetNamedItem("TIMEESTIMATE").InnerText.Length>0)
					{
						// TIMEESTIMATE is stored in HoursEst as a float. The TIMEESTUNITS
						// attribute is not read.
						HoursEst=Convert.ToSingle(xmlNode.Attributes.GetNamedItem("TIMEESTIMATE").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("TIMESPENT") != null
						&& xmlNode.Attributes.GetNamedItem("TIMESPENT").InnerText.Length>0)
					{
						TimeSpent=Convert.ToDecimal(xmlNode.Attributes.GetNamedItem("TIMESPENT").InnerText);
					}
					if ( xmlNode.Attributes.GetNamedItem("VERSION") != null
						&& xmlNode.Attributes.GetNamedItem("VERSION").InnerText.Length>0)
					{
						VersionStr = xmlNode.Attributes.GetNamedItem("VERSION").InnerText;
					}
					if ( xmlNode.Attributes.GetNamedItem("WEBCOLOR") != null
						&& xmlNode.Attributes.GetNamedItem("WEBCOLOR").InnerText.Length>0)
					{
						WebColour=xmlNode.Attributes.GetNamedItem("WEBCOLOR").InnerText;
					}
					
					// read child tasks recursively here.
					if (xmlNode.HasChildNodes)
					{
						// Only TASK children are added as subtasks; comments, whitespace and
						// other elements are skipped.
						for (int count = 0; count < xmlNode.ChildNodes.Count; count++)
						{
							// A fresh CTask is parsed for every child node, including text and
							// comment nodes. For those, the TASK name test fails, so the object
							// stays blank and is not kept.
							CTask childTask = new CTask();
							// The child catches and logs its own exceptions, so a malformed
							// subtask does not stop this loop. The partly filled child is still
							// added when its node is a TASK.
							childTask.ReadFromXml(xmlNode.ChildNodes[count]);
							if (xmlNode.ChildNodes[count].Name.ToUpper() == "TASK")
								childTasks.Add(childTask);
						}
					}
				}
			}
			catch (Exception excEx)
			{
				// Title may still be null here if the failure came before or at the TITLE read.
				log.Error ("CTask:exception  ["+excEx.Message+"] caught reading xml task ["+Title+"]");
			}
			// This runs even when the try block stopped early, as long as PercentComplete had
			// already reached 100.
			if ( PercentComplete == 100 )
			{
				Complete = true;
			}
		} // End ReadFromXml

		/// <summary>
		/// Writes "this" instance of CTask to XML format using 
		/// the passed-in XmlTextWriter.
		/// </summary>
		/// <param name="xmlWriter">Instance of XmlTextWriter.</param>
		public void writeToXml(System.Xml.XmlTextWriter xmlWriter)
		{
			// Write the Task element
			xmlWriter.WriteStartElement("TASK");
			xmlWriter.WriteAttributeString("","ID", "", TaskId.ToString());
			// LASTMOD and LASTMODSTRING take the moment of writing, not any value read in. Both
			// come from this single timestamp, so they agree.
			DateTime time = DateTime.Now;
			xmlWriter.WriteAttributeString("","LASTMODSTRING", "", time.ToString("yyyy-MM-dd"));
			xmlWriter.WriteAttributeString("", "LASTMOD", "", CommonFunctions.DateTimeToOleDate(time).ToString());
			// ALLOCATEDBY, PERSON and PERSON1 are skipped when null or empty.
			if (null!=AllocatedBy && ""!=AllocatedBy)
				xmlWriter.WriteAttributeString("","ALLOCATEDBY", "",AllocatedBy);
			if (null!=AllocatedTo && ""!=AllocatedTo && AllocatedTo.Length>0)
				xmlWriter.WriteAttributeString("","PERSON", "", AllocatedTo);
			if (null!=AllocatedTo1 && ""!=AllocatedTo1 && AllocatedTo1.Length>0)
				xmlWriter.WriteAttributeString("","PERSON1", "", AllocatedTo1);
			if (null!=Category)
				xmlWriter.WriteAttributeString("","CATEGORY", "",Category);
			// COLOR, PRIORITY and PRIORITYCOLOR are always written, using the field defaults when
			// nothing was set.
			xmlWriter.WriteAttributeString("","COLOR", "", Colour.ToString());
			if ( null!=CommentsStr )
				xmlWriter.WriteAttributeString("","COMMENTS", "",CommentsStr);
			if ( null!=CommentsType )
				xmlWriter.WriteAttributeString("","COMMENTSTYPE", "",CommentsType);
			if ( null!=CreatedBy )
				xmlWriter.WriteAttributeString("","CREATEDBY", "",CreatedBy);
			// Each date is written in two forms: a yyyy-MM-dd string attribute and a numeric
			// attribute from CommonFunctions.DateTimeToOleDate.
			if ( null!=m_strCreationDate )
			{
				xmlWriter.WriteAttributeString("","CREATIONDATESTRING", "", CreationDate.ToString("yyyy-MM-dd"));
				xmlWriter.WriteAttributeString("","CREATIONDATE", "", CommonFunctions.DateTimeToOleDate(CreationDate).ToString());
			}
			if ( null!=m_strDueDate )
			{
				xmlWriter.WriteAttributeString("","DUEDATESTRING", "", DueDate.ToString("yyyy-MM-dd"));
				xmlWriter.WriteAttributeString("","DUEDATE", "", CommonFunctions.DateTimeToOleDate(DueDate).ToString());
			}
			if ( null!=m_strDoneDate )
			{
				xmlWriter.WriteAttributeString("","DONEDATESTRING", "", DoneDate.ToString("yyyy-MM-dd"));
				xmlWriter.WriteAttributeString("","DONEDATE", "", CommonFunctions.DateTimeToOleDate(DoneDate).ToString());
			}
			// The PercentComplete setter keeps the value between 0 and 100, so PERCENTDONE is
			// emitted for every task.
			if ( PercentComplete > -1 )
			{
				xmlWriter.WriteAttributeString("","PERCENTDONE", "", PercentComplete.ToString());
			}
			// POS is omitted when it is 0.
			if ( Position > 0 )
			{
				xmlWriter.WriteAttributeString("","POS", "", Position.ToString());
			}
			xmlWriter.WriteAttributeString("","PRIORITY", "", Priority.ToString());
			xmlWriter.WriteAttributeString("","PRIORITYCOLOR", "", PriorityColour.ToString());
			if ( null!=PriorityWebColour)
				xmlWriter.WriteAttributeString("","PRIORITYWEBCOLOR", "", PriorityWebColour);
			if ( Risk > 0 )
			{
				xmlWriter.WriteAttributeString("","RISK", "", Risk.ToString());
			}
			if ( null!=m_strStartDate )
			{
				xmlWriter.WriteAttributeString("","STARTDATESTRING", "", StartDate.ToString("yyyy-MM-dd"));
				xmlWriter.WriteAttributeString("","STARTDATE", "", CommonFunctions.DateTimeToOleDate(StartDate).ToString());
			}
			if ( null!=Status )
			{
				xmlWriter.WriteAttributeString("","STATUS", "", Status);
			}
			else
			{
				xmlWriter.WriteAttributeString("","STATUS", "", "todo");
			}
			// These tests exclude only the empty string. Unlike the null checks above, they let a
			// null value through to WriteAttributeString.
			if ( ""!=TextColour )
				xmlWriter.WriteAttributeString("","TEXTCOLOR", "", TextColour);
			if ( ""!=TextWebColour )
				xmlWriter.WriteAttributeString("","TEXTWEBCOLOR", "", TextWebColour);
			// HoursEst defaults to 0, so TIMEESTIMATE is written unless a negative estimate was
			// assigned.
			if ( HoursEst > -1 )
			{
				xmlWriter.WriteAttributeString("","TIMEESTIMATE", "", HoursEst.ToString());
			}
			if ( null!=TimeESpentUnits )
				xmlWriter.WriteAttributeString("","TIMEESPENTUNITS", "", TimeESpentUnits);
			if ( ""!=TimeEstUnits )
				xmlWriter.WriteAttributeString("","TIMEESTUNITS", "", TimeEstUnits);
			// TimeSpent is always written. A task never given a value writes the field default of
			// 0.
			xmlWriter.WriteAttributeString("","TIMESPENT", "", TimeSpent.ToString());
			// TITLE is written unconditionally, matching ReadFromXml, which expects it on every
			// task.
			xmlWriter.WriteAttributeString("","TITLE", "", Title);
			if ( ""!=VersionStr)
				xmlWriter.WriteAttributeString("","VERSION", "", VersionStr);
			if ( ""!=WebColour)
				xmlWriter.WriteAttributeString("","WEBCOLOR", "", WebColour); 
		} // End WriteToXML()
		/// <summary>
		/// Writes an end element to the xmlWriter object.
		/// </summary>
		/// <param name="xmlWriter">Instance of XmlTextWriter.</param>
		public void endWriteToXml(System.Xml.XmlTextWriter xmlWriter)
		{
			// Closes the most recently opened element. A matching call is needed after each
			// writeToXml, and after writing any nested subtasks, to keep the XML well formed.
			xmlWriter.WriteEndElement();
		} // End endWriteToXML()
	} // End Class
} // End Namespace
