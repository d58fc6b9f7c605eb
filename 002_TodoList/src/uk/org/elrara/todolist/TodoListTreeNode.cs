using System.Windows.Forms;
using uk.org.elrara.todolist.engine;

namespace uk.org.elrara.todolist
{
	/// <summary>
	/// Summary description for TodoListTreeNode.
	/// </summary>
    public class TodoListTreeNode : TreeNode
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

 		int			 m_iTaskId = -1;
		int			 m_iParentTaskId = -1;
		CTask        m_Task = null;
		
		public TodoListTreeNode(string psString) : base(psString)
		{
		}

        public CTask Task
		{
			get	{ return m_Task; }
			set	{ m_Task = value; }
		}

        public int TaskId
		{
			get	{ return m_iTaskId; }
			set	{ m_iTaskId = value; }
		}

        public int ParentTaskId
		{
			get	{ return m_iParentTaskId; }
			set	{ m_iParentTaskId = value; }
		}

        /// <summary>
        /// Task must be set first. A tick gives 100 percent. An untick gives 0, so a task at 40
        /// percent that is ticked and then unticked ends at 0.
        /// </summary>
        public void Clicked( bool pbChecked )
		{
            Task.Complete = pbChecked;

			if ( Task.Complete )
				Task.PercentComplete = 100;
			else
				Task.PercentComplete = 0;
			
		}
	}
}
