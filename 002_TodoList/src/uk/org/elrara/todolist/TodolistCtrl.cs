using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using uk.org.elrara.todolist.engine;
using uk.org.elrara.common;
using uk.org.elrara.common.gui;


namespace uk.org.elrara.todolist
{
	/// <summary>
	/// Summary description for TodolistCtrl.
	/// </summary>
	public class TodolistCtrl : System.Windows.Forms.UserControl
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public event EventHandler TodolistDataChanged;

        const string M_NEW_TASK_NAME = "New Task";


		#region Member Variables & Properties
        private System.Windows.Forms.TextBox txtListName;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.TreeView treeTasks;
        private TaskDetailsCtrl taskDetailsCtrl1;
        private System.Windows.Forms.Panel pnlTaskDetails;
        private System.Windows.Forms.MenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.MenuItem copyToolStripMenuItem;
        private System.Windows.Forms.MenuItem cutToolStripMenuItem;
        private System.Windows.Forms.MenuItem toolStripMenuItem2;
        private System.Windows.Forms.MenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.MenuItem addToolStripMenuItem;
        private System.ComponentModel.IContainer components;

        private uk.org.elrara.todolist.engine.TodolistEngine engine;
        TodoListTreeNode	m_SelectedNode = null;
		/// <summary>
		/// The task last shown in the details panel after a user selection.
		/// </summary>
		CTask				m_selectedTask;
        private uk.org.elrara.todolist.engine.CTodolist todolist = null;

        /// <summary>
        /// Filter used by AppendTask. 0 shows every task, 1 shows open tasks and 2 shows completed
        /// ones. A task of the other kind is kept only when it has children that are shown.
        /// </summary>
        private int m_iLevel;
        /// <summary>
        /// Read from EARLIESTDUEDATE as an OLE date number and written back in the same form. It
        /// keeps its earlier value when the attribute is missing or unreadable.
        /// </summary>
        private System.DateTime m_dtEarliestDueDate;

        Font m_Font;
        

		//should always reflect current file open in todolistctrl
		string              m_strFile = "TodoList.tdl";
        //loading data member needed for cases where treeTasks events 
        //are fired which would otherwise cause the list to be dirtied
        bool m_bLoadingData = false;
		/// <summary>
		/// Set by each edit handler and cleared by WriteToXml and the Load handler. WriteToXml
		/// writes nothing while it is false.
		/// </summary>
		bool m_bDataChanged = false;
		bool m_bNodeDataChanged = false;

        //Member Variables that need to be persisted:
        string m_sFileFormat = "6";
        string m_sProjectName = null;
        /// <summary>
        /// Post-incremented to give each new task its id. With NEXTUNIQUEID 7, the next added task
        /// gets 7 and 8 is saved.
        /// </summary>
        short m_iNextUniqueID = -1;

        //Member Variables not required?:    
        string m_sFileVersion = "1";
        string m_sLastModified = null;//"1999-12-17"
        /// <summary>
        /// LASTSORTBY and LASTSORTDIR are read on load, but WriteToXml writes neither.
        /// </summary>
        string m_sLastSortBy = null; //"DueDate"

        //Member Variables unused?:
        string m_sLastSortDir = null; //"Asc"



        /// Fires the TodolistDataChanged event
        protected virtual void OnTodolistDataChanged ( EventArgs e )
        {
            // Raises the event only when a handler is attached, because invoking a null delegate
            // throws.
            if (TodolistDataChanged != null)
	            TodolistDataChanged(this, e);
        }


		public string FileName
		{
			get	{ return m_strFile; }
			set	{ m_strFile = value; }
		}

        /// <summary>
        /// The getter returns the stored name, not the box text, which after a save carries a
        /// version suffix.
        /// </summary>
        public string ListName
        {
            get { return m_sProjectName; }
            set
            {
                m_sProjectName = value;
                // Shown while LoadingData is true, so TxtListNameTextChanged takes it as no edit.
                LoadingData = true;
                this.txtListName.Text = value;
                LoadingData = false;
            }
        }

        public bool DataChanged
        {
            get { return m_bDataChanged; }
            set { m_bDataChanged = value; }
        }


        /// <summary>
        /// Setting it also hands the engine to the details panel, so both work from the same
        /// engine.
        /// </summary>
        public uk.org.elrara.todolist.engine.TodolistEngine Engine
        {
            get { return this.engine; }
            set 
            { 
                this.engine = value;
                this.taskDetailsCtrl1.Engine = this.engine;
            }
        }

        /// <summary>
        /// Raised around changes that code makes to the tree and the list name box, so their change
        /// events are not taken as edits.
        /// </summary>
        private bool LoadingData
        {
            get { return m_bLoadingData; }
            set { m_bLoadingData = value; }
        }
		#endregion



		#region Constructor & Destructor
		public TodolistCtrl()
		{
            InitializeComponent();
		}

        /// <summary>
        /// Sets the engine field directly. Unlike the Engine setter, it does not pass the engine to
        /// the details panel.
        /// </summary>
        public TodolistCtrl(uk.org.elrara.todolist.engine.TodolistEngine engine, uk.org.elrara.todolist.engine.CTodolist tdl) {
            InitializeComponent();
            this.engine = engine;
            this.todolist = tdl;
        }

		#endregion

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlTaskDetails = new System.Windows.Forms.Panel();
            this.taskDetailsCtrl1 = new uk.org.elrara.todolist.TaskDetailsCtrl();
            this.treeTasks = new System.Windows.Forms.TreeView();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.addToolStripMenuItem = new System.Windows.Forms.MenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.MenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.MenuItem();
            this.cutToolStripMenuItem = new System.Windows.Forms.MenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.MenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.MenuItem();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtListName = new System.Windows.Forms.TextBox();
            this.pnlTaskDetails.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTaskDetails
            // 
            this.pnlTaskDetails.Controls.Add(this.taskDetailsCtrl1);
            this.pnlTaskDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTaskDetails.Location = new System.Drawing.Point(150, 0);
            this.pnlTaskDetails.Name = "pnlTaskDetails";
            this.pnlTaskDetails.Size = new System.Drawing.Size(250, 248);
            this.pnlTaskDetails.TabIndex = 3;
            // 
            // taskDetailsCtrl1
            // 
            this.taskDetailsCtrl1.AutoSize = true;
            this.taskDetailsCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskDetailsCtrl1.Location = new System.Drawing.Point(0, 0);
            this.taskDetailsCtrl1.MinimumSize = new System.Drawing.Size(224, 218);
            this.taskDetailsCtrl1.Name = "taskDetailsCtrl1";
            this.taskDetailsCtrl1.Size = new System.Drawing.Size(250, 248);
            this.taskDetailsCtrl1.TabIndex = 0;
            this.taskDetailsCtrl1.Task = null;
            this.taskDetailsCtrl1.TodolistDataChanged += new System.EventHandler(this.TaskDetailsCtrl1TodolistDataChanged);
            // 
            // treeTasks
            // 
            this.treeTasks.CheckBoxes = true;
            this.treeTasks.ContextMenu = this.contextMenu;
            this.treeTasks.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeTasks.FullRowSelect = true;
            this.treeTasks.LabelEdit = true;
            this.treeTasks.Location = new System.Drawing.Point(0, 0);
            this.treeTasks.Name = "treeTasks";
            this.treeTasks.Size = new System.Drawing.Size(150, 248);
            this.treeTasks.TabIndex = 1;
            this.treeTasks.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.TreeTasksAfterLabelEdit);
            this.treeTasks.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeTasksAfterSelect);
            this.treeTasks.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.TreeTasksAfterCheck);
            this.treeTasks.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TreeTasksMouseDown);
            this.treeTasks.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TreeTasksKeyDown);
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.addToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripMenuItem2,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem});
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Text = "Add";            
            this.addToolStripMenuItem.Click += new System.EventHandler(this.AddToolStripMenuItemClick);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Text = "Delete";            
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.DeleteToolStripMenuItemClick);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Text = "-";
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Text = "Cut";            
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.CutToolStripMenuItemClick);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Text = "Copy";            
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.CopyToolStripMenuItemClick);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Text = "Paste";            
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.PasteToolStripMenuItemClick);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(150, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 248);
            this.splitter1.TabIndex = 4;
            this.splitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.pnlTaskDetails);
            this.panel1.Controls.Add(this.treeTasks);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(400, 248);
            this.panel1.TabIndex = 4;
            // 
            // txtListName
            // 
            this.txtListName.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtListName.Location = new System.Drawing.Point(0, 0);
            this.txtListName.Name = "txtListName";
            this.txtListName.Size = new System.Drawing.Size(400, 20);
            this.txtListName.TabIndex = 3;
            this.txtListName.Text = "";
            this.txtListName.TextChanged += new System.EventHandler(this.TxtListNameTextChanged);
            // 
            // TodolistCtrl
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.txtListName);
            this.MinimumSize = new System.Drawing.Size(400, 268);
            this.Name = "TodolistCtrl";
            this.Size = new System.Drawing.Size(400, 268);
            this.Load += new System.EventHandler(this.TodolistCtrlLoad);
            this.pnlTaskDetails.ResumeLayout(false);
            this.pnlTaskDetails.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		#region TreeView Event Handlers
        /// <summary>
        /// Shows the selected node's task in the details panel. Selections made while loading are
        /// ignored, so clearing and rebuilding the tree does not swap the panel.
        /// </summary>
        private void TreeTasksAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if(!LoadingData)
            {
                log.Info("TodolistCtrl::selecting task");
                TodoListTreeNode pNode = e.Node as TodoListTreeNode;
                    
                // A node without a task leaves the panel showing the previous one.
                if (pNode.Task != null)
                {
                    m_selectedTask = pNode.Task;
                    this.taskDetailsCtrl1.Task = m_selectedTask;
                }
            }
        }
		

        /// <summary>
        /// A tick or untick by the user completes the task or reopens it. ReadFromXml ticks the
        /// boxes itself while LoadingData is true, and that is no change.
        /// </summary>
        private void TreeTasksAfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (!LoadingData)
            {
                ((TodoListTreeNode)e.Node).Clicked(e.Node.Checked);
                m_bDataChanged = true;
                // The panel shows the task as it now is.
                this.taskDetailsCtrl1.Task = this.taskDetailsCtrl1.Task;
            }
        }
		#endregion

        #region File Management
		/// <summary>
		/// Opens a todolist xml file and reads it into the treeview
		/// </summary>
		/// <param name="filename">The name of the file to be opened.</param>
		public void ReadFromXml( string filename )
		{
            log.Info("TodolistCtrl::opening file [" + filename + "]");
			LoadingData = true;
			// FileName is set before parsing, so it names the new file even when loading fails.
			this.FileName = filename;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				XmlDocument	xmlDoc = new XmlDocument();
                // With no resolver, external resources such as a DTD named in the file are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load( filename );
				// BeginUpdate must be balanced by EndUpdate. If Load throws, the tree has not yet
				// been put into update mode. If a later step throws, the catch below ends it.
				treeTasks.BeginUpdate();
				treeTasks.Nodes.Clear();
                if (xmlDoc.GetElementsByTagName("TODOLIST").Count > 0)
                {
                    XmlNode		xndRoot = xmlDoc.GetElementsByTagName("TODOLIST").Item(0);
                    // PROJECTNAME, FILEFORMAT and NEXTUNIQUEID are required. If one is missing,
                    // GetNamedItem returns null and the resulting exception lands in the catch
                    // below, which shows an error node instead of the list. A NEXTUNIQUEID outside
                    // the short range fails the same way.
                    m_sProjectName = xndRoot.Attributes.GetNamedItem("PROJECTNAME").InnerText;
                    // The box is filled while LoadingData is true, so this is not an edit.
                    this.txtListName.Text = m_sProjectName;
                    m_sFileFormat = xndRoot.Attributes.GetNamedItem("FILEFORMAT").InnerText;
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
                        m_sFileVersion = xndRoot.Attributes.GetNamedItem("FILEVERSION").InnerText;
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

                    // Each child of the root goes through AppendTask with no parent, so TASK
                    // children become top-level nodes.
                    if (xndRoot.HasChildNodes)
                        for (int i = 0; i < xndRoot.ChildNodes.Count; i++)
                            this.AppendTask(null, xndRoot.ChildNodes.Item(i));
                }
				treeTasks.Font = m_Font;
				treeTasks.EndUpdate();
			}
			catch( Exception exc )
			{
                log.Info("TodolistCtrl::exception caught [" + exc.Message + "]");
                TodoListTreeNode tn = new TodoListTreeNode("Invalid Todo List File");
				tn.Task = new CTask();
				tn.Task.CommentsStr = exc.Message;
                tn.ImageIndex = 4;
                tn.SelectedImageIndex = 4;
				treeTasks.Nodes.Add( tn );
				tn.Expand();
				treeTasks.EndUpdate();
			}

            // Ticks are set again once every node is in the tree. This runs while LoadingData is
            // still true, so TreeTasksAfterCheck neither marks the list changed nor changes
            // percentages.
            log.Info( "TodolistCtrl::setting checked for each task" );
            IEnumerator myEnumerator = treeTasks.Nodes.GetEnumerator(); 
            while ( myEnumerator.MoveNext() != false ) 
            {
                TodoListTreeNode treeNode = (TodoListTreeNode)myEnumerator.Current;
                SetChecked( treeNode );
            }

            // LoadingData is lowered last. Lowering it before the tick pass would let every tick
            // count as an edit.
            LoadingData = false;
            Cursor.Current = Cursors.Default;
            log.Info("TodolistCtrl::file loaded :)");
        }


        /// <summary>
        /// Builds the node for one XML element and, recursively, its subtree. TASK elements become
        /// nodes under tnParent or at the top level, a COMMENTS element sets its parent task's
        /// comments, and any other element is skipped.
        /// </summary>
        void AppendTask( TodoListTreeNode tnParent, XmlNode xndTask )
        {

            if ( xndTask.Name.ToUpper() == "TASK" ) 
            {
                CTask task = new CTask();
                try {
                    task.ReadFromXml(xndTask);
                } catch (Exception exc) {
                    // A TASK that CTask cannot read is logged and dropped along with everything
                    // inside it, while its siblings still load.
                    log.Error("TodolistCtrl:AppendTask:exception caught reading an xml task [" + exc.Message + "]");
                    return;
                }
                
                TodoListTreeNode tn = new TodoListTreeNode(task.Title);
                tn.TaskId = task.TaskId;
                tn.Task = task;
                    
                // Top-level nodes keep ParentTaskId -1.
                if ( tnParent != null ) 
                    tn.ParentTaskId = tnParent.TaskId;
                    
                // Children are appended before the filter below, so the child count it uses
                // includes only children that were themselves shown.
                if (xndTask.HasChildNodes)
                    for (int i = 0; i < xndTask.ChildNodes.Count; i++)
                        this.AppendTask(tn, xndTask.ChildNodes.Item(i));

                tn.Checked = task.Complete;

                // Example at level 1: any open task shows, a completed task with one shown subtask
                // stays, and a completed task with none is hidden. Level 2 is the mirror image. A
                // hidden node is never attached, so its subtree is dropped with it.
                bool display_task = 
                        (m_iLevel == 0)
                    ||  (m_iLevel == 1 && !task.Complete)
                    ||  (m_iLevel == 1 && task.Complete && tn.GetNodeCount(false) > 0)
                    ||  (m_iLevel == 2 && task.Complete)
                    ||  (m_iLevel == 2 && !task.Complete && tn.GetNodeCount(false) > 0);

                if ( display_task ) {
                    
                    if (tnParent == null) 
                        treeTasks.Nodes.Add( tn );
                    else
                        tnParent.Nodes.Add( tn );
                }
            }
            else if ( xndTask.Name.ToUpper() == "COMMENTS" ) 
            {
                // A COMMENTS element with no parent task, such as one directly under the root, is
                // ignored.
                if ( tnParent != null ) 
                {
                    CTask task = tnParent.Task;
                    task.CommentsStr = xndTask.InnerText;
                    tnParent.Task = task;
                }
            }
        }


		/// <summary>
		/// Sets each node's tick from its task's Complete flag, children first, down the whole
		/// subtree.
		/// </summary>
		void SetChecked( TodoListTreeNode pNode )
		{
			if ( pNode.Nodes.Count > 0 )
				foreach ( TodoListTreeNode subNode in pNode.Nodes )
					SetChecked( subNode );

			CTask task = pNode.Task;
            pNode.Checked = task.Complete;
		}

		#endregion

        /// <summary>
        /// Writes the entire todolist to the xml file specified by m_strFile 
        /// if m_bDataChanged had been set.  It knows however, that the 
        /// treeview checkbox event will also set m_bDataChanged - and so it 
        /// also sets the block on the event.
        /// </summary>
        public void WriteToXml()
        {
            // Nothing is written unless an edit has flagged the list.
            if ( DataChanged )
            {
                bool bBackedUp = false;
                // Only one backup is kept. Any existing .bak is deleted and the current file is
                // renamed in its place before the new file is created.
                if (System.IO.File.Exists(m_strFile))
                {
                    //if a .bak file already exists delete it..
                    if ( System.IO.File.Exists( m_strFile + ".bak" ) )
                    {
                        System.IO.File.Delete(m_strFile + ".bak");
                    }
                    //rename the old xml file to back it up.
                    System.IO.File.Move(m_strFile, m_strFile + ".bak");
                    bBackedUp = true;
                }

                //create new xml file   

                XmlTextWriter xmlWriter = new XmlTextWriter(m_strFile, System.Text.Encoding.UTF8);
                try
                {
                xmlWriter.Formatting=Formatting.Indented;
                xmlWriter.Indentation=4;
                xmlWriter.IndentChar=' ';

                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("TODOLIST");
                
                // PROJECTNAME, FILEFORMAT and NEXTUNIQUEID are the attributes that ReadFromXml
                // requires when reading the file back.
                xmlWriter.WriteAttributeString("", "FILEFORMAT", "", m_sFileFormat );
                xmlWriter.WriteAttributeString("", "PROJECTNAME", "", m_sProjectName );
                xmlWriter.WriteAttributeString("", "NEXTUNIQUEID", "", m_iNextUniqueID.ToString() );
                xmlWriter.WriteAttributeString("", "EARLIESTDUEDATE", "", CommonFunctions.DateTimeToOleDate(m_dtEarliestDueDate).ToString() );

                // Each save raises the version, so a file loaded with FILEVERSION 5 is saved as 6.
                // A non-numeric value throws here, inside the try, and the backup is restored.
                int ver = Convert.ToInt32( m_sFileVersion );
                ver++;
                m_sFileVersion = ver.ToString();
                xmlWriter.WriteAttributeString("", "FILEVERSION", "", m_sFileVersion );

                m_sLastModified = DateTime.Now.ToString("yyyy-MM-dd");
                xmlWriter.WriteAttributeString("", "LASTMODIFIED", "", m_sLastModified );

                // Main loop
                foreach ( TodoListTreeNode pNode in treeTasks.Nodes )
                    OutputNodes( xmlWriter, pNode );

                //close off the root element
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                xmlWriter.Close();
                }
                catch
                {
                    // A failed write closes the file and puts the old one back from its backup.
                    xmlWriter.Close();
                    // Without a backup there is no earlier file to put back.
                    if ( bBackedUp )
                    {
                        System.IO.File.Delete(m_strFile);
                        System.IO.File.Move(m_strFile + ".bak", m_strFile);
                    }
                    // Rethrown so the caller sees the failure. DataChanged stays set, so a later
                    // call tries again.
                    throw;
                }
                DataChanged = false;
                // The text box is set while LoadingData is true, so TxtListNameTextChanged does not
                // copy this decorated text into m_sProjectName.
                LoadingData = true;
                // Example: a list named Home saved as version 2 shows as Home [v2 - yyyy-MM-dd],
                // with that day's date in place of the pattern.
                txtListName.Text = m_sProjectName + " [v" + m_sFileVersion + " - " + m_sLastModified + "]";
                LoadingData = false;
            }
            DataChanged = false;
        }

        /// <summary>
        /// Writes the node's task to an open xmltextwriter, then its child 
        /// nodes, then closes the task element.  Recursive method.
        /// </summary>
        /// <param name="pXmlWriter">The open xml text writer to write to</param>
        /// <param name="pNode">a treeview node</param>
        private void OutputNodes(XmlTextWriter pXmlWriter, TodoListTreeNode pNode)
        {
            
            CTask task = pNode.Task;

            task.writeToXml( pXmlWriter );
            if ( pNode.Nodes.Count > 0 )
                foreach ( TodoListTreeNode subNode in pNode.Nodes )
                    OutputNodes( pXmlWriter, subNode );
            task.endWriteToXml(pXmlWriter);
            
        }

        #region Events Handlers
        /// <summary>
        /// Takes the edited list name as the project name, unless the
        /// change happened while the list was loading.
        /// </summary>
        private void TxtListNameTextChanged(object sender, System.EventArgs e)
        {
            if ( !LoadingData )
            {
                m_sProjectName = this.txtListName.Text;
                m_bDataChanged = true;
            }
        }


        private void TaskDetailsCtrl1TodolistDataChanged(object sender, System.EventArgs e)
        {
            this.DataChanged = true;
            // The selected node's box follows the task; set while loading, so it is no second tick.
            TodoListTreeNode pNode = this.treeTasks.SelectedNode as TodoListTreeNode;
            if (pNode != null && pNode.Task == this.taskDetailsCtrl1.Task)
            {
                LoadingData = true;
                pNode.Checked = pNode.Task.Complete;
                LoadingData = false;
            }
        }

		#endregion


        /// <summary>
        /// Clears the flag when the control first loads, so changes made while setting it up are
        /// not taken as edits.
        /// </summary>
        private void TodolistCtrlLoad(object sender, System.EventArgs e)
        {
            this.DataChanged = false;
        }

        /// <summary>
        /// A right click selects the node under the pointer before the context menu opens, so
        /// Delete, Cut, Copy and Paste act on it. Clicking empty space keeps the current selection.
        /// </summary>
        private void TreeTasksMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //Select the clicked node
            if (e.Button == MouseButtons.Right)
            {
                // Select the node at the mouse position.
                TodoListTreeNode pNode = (TodoListTreeNode)treeTasks.GetNodeAt(e.X, e.Y);
                if (pNode == null)
                {
                    return;
                }
                treeTasks.SelectedNode = pNode;
            }
        }


        /// <summary>
        /// Right Click context menu for actions (create task, delete task etc.)
        /// </summary>
        ContextMenu contextMenu;

        
        //contextMenu handlers
        private void AddToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Adds a top-level task, whatever is selected.
            CTask task = new CTask();
            task.TaskId = this.m_iNextUniqueID++;
            task.Title = M_NEW_TASK_NAME;
            TodoListTreeNode treeNode = new TodoListTreeNode(M_NEW_TASK_NAME);
            treeNode.Task = task;
            treeNode.TaskId = task.TaskId;
            this.DataChanged = true;
            treeTasks.Nodes.Add(treeNode);
        }

        /// <summary>
        /// The tasks kept by Cut or Copy, as the TASK elements that WriteToXml would write; every
        /// list pastes from the same copy.
        /// </summary>
        static string m_sCopiedTasks = null;

        private void DeleteToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Removing the node removes its subtree too. The panel is cleared first so it no
            // longer shows the removed task.
            TodoListTreeNode pNode = treeTasks.SelectedNode as TodoListTreeNode;
            if (pNode == null)
                return;
            this.taskDetailsCtrl1.Task = null;
            pNode.Remove();
            this.DataChanged = true;
        }

        public void CutToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Copy runs before Delete, so the subtree is serialized while the node is still
            // selected and in the tree.
            if (treeTasks.SelectedNode == null)
                return;
            CopyToolStripMenuItemClick(sender, e);
            DeleteToolStripMenuItemClick(sender, e);
        }

        public void CopyToolStripMenuItemClick(object sender, EventArgs e)
        {
            TodoListTreeNode pNode = treeTasks.SelectedNode as TodoListTreeNode;
            if (pNode == null)
                return;
            // The writer starts no document, so the string holds just the task element and its
            // subtasks. It loads back with LoadXml as a single root.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            OutputNodes(xmlWriter, pNode);
            xmlWriter.Close();
            m_sCopiedTasks = stringWriter.ToString();
        }

        public void PasteToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (m_sCopiedTasks == null)
                return;
            XmlDocument xmlDoc = new XmlDocument();
            // AppendTask adds the parsed copy under the selected node, or at the top level when
            // nothing is selected, using the same level filter as loading.
            xmlDoc.LoadXml(m_sCopiedTasks);
            TodoListTreeNode tnParent = treeTasks.SelectedNode as TodoListTreeNode;
            this.AppendTask(tnParent, xmlDoc.DocumentElement);
            // The parent is expanded so the pasted task can be seen.
            if (tnParent != null)
                tnParent.Expand();
            this.DataChanged = true;
        }
        
        //treeTasks key handler
        private void TreeTasksKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            switch ( key )
            {
                case Keys.Alt:
                    break;
                case Keys.Control:
                    break;
                case Keys.F1:
                    break;
                case Keys.Delete:
                    break;
                case Keys.Insert:
                    // Insert adds a top-level task exactly as the Add menu item does. The other
                    // listed keys do nothing.
                    CTask task = new CTask();
                    task.TaskId = this.m_iNextUniqueID++;
                    task.Title = M_NEW_TASK_NAME;
                    TodoListTreeNode treeNode = new TodoListTreeNode( M_NEW_TASK_NAME );
                    treeNode.Task = task;
                    treeNode.TaskId = task.TaskId;
                    this.DataChanged = true;
                    treeTasks.Nodes.Add( treeNode );
                    break;
                default:
                break;
            }
        }

        private void TreeTasksAfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            // e.Label is null when the user cancels the edit without changing the text.
            if(!LoadingData && e.Label != null)
            {
                TodoListTreeNode pNode = e.Node as TodoListTreeNode;
                // The TreeView sets the node text itself after this handler, so only the task
                // title needs updating here.
                pNode.Task.Title = e.Label;
                m_bDataChanged = true;
            }
        }



	}
}
