using System;
using System.Drawing;
using System.Windows.Forms;
using uk.org.elrara.todolist.engine;

namespace uk.org.elrara.todolist
{
	/// <summary>
	/// The panel beside the tree: shows the selected task and writes each edit back to it.
	/// </summary>
	public class TaskDetailsCtrl : UserControl
	{
		public event EventHandler TodolistDataChanged;

		private TodolistEngine engine;
		private CTask m_Task = null;
		// set while the controls are filled from a task, so that filling them is not an edit
		private bool m_bShowingTask = false;

		private TextBox txtComments;
		private NumericUpDown numPriority;
		private NumericUpDown numPercentDone;
		private ComboBox cboStatus;
		private ComboBox cboCategory;
		private ComboBox cboAllocatedTo;

		public TaskDetailsCtrl()
		{
			TableLayoutPanel tblFields = new TableLayoutPanel();
			tblFields.Dock = DockStyle.Top;
			tblFields.AutoSize = true;
			tblFields.ColumnCount = 2;
			this.numPriority = new NumericUpDown();
			// A task's Priority has to stay within 0 to 10, and PercentComplete within 0 to 100.
			// Otherwise assigning it to Value in ShowTask throws.
			this.numPriority.Maximum = 10;
			this.numPercentDone = new NumericUpDown();
			this.numPercentDone.Maximum = 100;
			this.cboStatus = new ComboBox();
			this.cboCategory = new ComboBox();
			this.cboAllocatedTo = new ComboBox();
			// The table has two columns, so each call fills one row with a label on the left and
			// its control on the right.
			AddField(tblFields, "Priority", this.numPriority);
			AddField(tblFields, "% Done", this.numPercentDone);
			AddField(tblFields, "Status", this.cboStatus);
			AddField(tblFields, "Category", this.cboCategory);
			AddField(tblFields, "Allocated To", this.cboAllocatedTo);

			this.txtComments = new TextBox();
			this.txtComments.Multiline = true;
			this.txtComments.ScrollBars = ScrollBars.Vertical;
			this.txtComments.Dock = DockStyle.Fill;

			// The Fill box is added first and the Top table second, so the table is docked at the
			// top and the comments box takes the space left below it.
			this.Controls.Add(this.txtComments);
			this.Controls.Add(tblFields);

			this.txtComments.TextChanged += new EventHandler(this.DetailChanged);
			this.numPriority.ValueChanged += new EventHandler(this.DetailChanged);
			this.numPercentDone.ValueChanged += new EventHandler(this.DetailChanged);
			this.cboStatus.TextChanged += new EventHandler(this.DetailChanged);
			this.cboCategory.TextChanged += new EventHandler(this.DetailChanged);
			this.cboAllocatedTo.TextChanged += new EventHandler(this.DetailChanged);
			// No task is set yet, so the panel starts empty and disabled.
			ShowTask();
		}

		private void AddField(TableLayoutPanel ptblFields, string psLabel, Control pControl)
		{
			Label lbl = new Label();
			lbl.Text = psLabel;
			lbl.AutoSize = true;
			lbl.Anchor = AnchorStyles.Left;
			pControl.Dock = DockStyle.Fill;
			ptblFields.Controls.Add(lbl);
			ptblFields.Controls.Add(pControl);
		}

		public TodolistEngine Engine
		{
			get { return this.engine; }
			set
			{
				this.engine = value;
				// Refilling a combo's items can change its text and raise TextChanged, so the flag
				// keeps that from counting as an edit.
				m_bShowingTask = true;
				FillList(this.cboStatus, value == null ? null : value.StatusList);
				FillList(this.cboCategory, value == null ? null : value.CategoryList);
				FillList(this.cboAllocatedTo, value == null ? null : value.UserNames);
				m_bShowingTask = false;
			}
		}

		private void FillList(ComboBox pCombo, System.Collections.IList pList)
		{
			pCombo.Items.Clear();
			if (pList != null)
				foreach (object item in pList)
					pCombo.Items.Add(item);
		}

		/// <summary>
		/// The task shown; null empties the panel. Setting it raises no TodolistDataChanged.
		/// </summary>
		public CTask Task
		{
			get { return m_Task; }
			set
			{
				m_Task = value;
				ShowTask();
			}
		}

		private void ShowTask()
		{
			m_bShowingTask = true;
			// With no task, the whole panel is disabled, and the fields below are set to blanks
			// and zeros.
			this.Enabled = (m_Task != null);
			this.txtComments.Text = m_Task == null ? "" : m_Task.CommentsStr;
			this.numPriority.Value = m_Task == null ? 0 : m_Task.Priority;
			this.numPercentDone.Value = m_Task == null ? 0 : m_Task.PercentComplete;
			this.cboStatus.Text = m_Task == null ? "" : m_Task.Status;
			this.cboCategory.Text = m_Task == null ? "" : m_Task.Category;
			this.cboAllocatedTo.Text = m_Task == null ? "" : m_Task.AllocatedTo;
			m_bShowingTask = false;
		}

		private void DetailChanged(object sender, EventArgs e)
		{
			// This skips the events raised while ShowTask or the Engine setter fills the controls,
			// and any change made while no task is shown.
			if (m_bShowingTask || m_Task == null)
				return;

			// Only the six handlers wired in the constructor reach here, so the final else can
			// only be cboAllocatedTo.
			if (sender == this.txtComments)
				m_Task.CommentsStr = this.txtComments.Text;
			else if (sender == this.numPriority)
				m_Task.Priority = (short)this.numPriority.Value;
			else if (sender == this.numPercentDone)
				m_Task.PercentComplete = (short)this.numPercentDone.Value;
			else if (sender == this.cboStatus)
				m_Task.Status = this.cboStatus.Text;
			else if (sender == this.cboCategory)
				m_Task.Category = this.cboCategory.Text;
			else
				m_Task.AllocatedTo = this.cboAllocatedTo.Text;

			// This is raised once per individual edit, never by setting Task or Engine.
			if (TodolistDataChanged != null)
				TodolistDataChanged(this, EventArgs.Empty);
		}
	}
}
