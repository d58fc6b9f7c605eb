#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using uk.org.elrara.common;
using uk.org.elrara.common.gui;
using uk.org.elrara.todolist.engine;

#endregion

namespace uk.org.elrara.todolist
{
	public class MainForm : Form
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public const string NEW_LIST_NAME = "Untitled";
		public const string PREF_LAST_SAVED_DIRECTORY = "LastDirectory";
		public const string PREF_LOADED_FILE = "LoadedFile";
		
		/// <summary>
		/// Starting folder for the open dialog. The constructor replaces it with the application
		/// path, load replaces it with a non-empty LastDirectory preference, and each confirmed
		/// open replaces it again.
		/// </summary>
		private string LastUsedDirectory = ".";
		
		private PreferencesXml prefs;
		/// <summary>
		/// Autosave period in minutes. The default is 5 when the preference is empty.
		/// </summary>
		private int saveFileEvery = 5;
		
		private StatusBarPanel     statPlatform; 
		private StatusBarPanel     statLoadedListCount; 
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MenuItem mnuFileOpen;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuFileNew;
		private System.Windows.Forms.MenuItem mnuHelpAbout;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.MenuItem mnuEditCut;
		private System.Windows.Forms.MenuItem mnuFileExit;
		private System.Windows.Forms.MenuItem mnuFileSave;
		private System.Windows.Forms.MenuItem mnuFileSaveAs;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem mnuEditPaste;
		private System.Windows.Forms.MenuItem mnuFileClose;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuEditCopy;
		private System.Windows.Forms.MenuItem mnuEdit;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.Timer timerSaveFiles;

		/// <summary>
		/// One engine instance, handed to every list control this form creates.
		/// </summary>
		private TodolistEngine engine = new TodolistEngine();
		private int currentTabPageIndex = -1;
		
		public MainForm(PreferencesXml prefs)
		{
			log.Info("Constructing");
			
			this.prefs = prefs;
			
			InitializeComponent();
			
			// Must run after InitializeComponent, which creates the panel and gives it the "no
			// platform" placeholder.
			statPlatform.Text = SystemInfo.OsVersion;

			this.LastUsedDirectory = AppInfo.ApplicationPath;
		}
		
		/// <summary>
		/// The interval set here replaces the designer's 150000 ms. For example, a preference of
		/// "10" gives 10 * 1000 * 60 = 600000 ms. The value is written back, so the preferences
		/// always hold the period in use.
		/// </summary>
		private void SetupTimers()
		{
			string s = prefs.getPreference("saveFileEvery");
			if (s.Length > 0)
			{
				this.saveFileEvery = Convert.ToInt16(s);
			}
			prefs.setPreference("saveFileEvery",this.saveFileEvery.ToString());
			
			this.timerSaveFiles.Interval = this.saveFileEvery * 1000 * 60;
			this.timerSaveFiles.Enabled = true;
		}
		
		/// <summary>
		/// Builds the menus, status panels, tab control and timer, and wires their handlers. The
		/// timer is left disabled, so no autosave happens until SetupTimers runs at the end of
		/// load.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statLoadedListCount = new System.Windows.Forms.StatusBarPanel();
			this.statPlatform = new System.Windows.Forms.StatusBarPanel();
			this.mnuEdit = new System.Windows.Forms.MenuItem();
			this.mnuEditCut = new System.Windows.Forms.MenuItem();
			this.mnuEditCopy = new System.Windows.Forms.MenuItem();
			this.mnuEditPaste = new System.Windows.Forms.MenuItem();
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuFileNew = new System.Windows.Forms.MenuItem();
			this.mnuFileOpen = new System.Windows.Forms.MenuItem();
			this.mnuFileClose = new System.Windows.Forms.MenuItem();
			this.mnuFileSave = new System.Windows.Forms.MenuItem();
			this.mnuFileSaveAs = new System.Windows.Forms.MenuItem();
			this.mnuFileExit = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuHelpAbout = new System.Windows.Forms.MenuItem();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.timerSaveFiles = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.statLoadedListCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statPlatform)).BeginInit();
			this.SuspendLayout();
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 300);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
						this.statLoadedListCount,
						this.statPlatform});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(520, 22);
			this.statusBar1.TabIndex = 0;
			// 
			// statLoadedListCount
			// 
			this.statLoadedListCount.MinWidth = 100;
			this.statLoadedListCount.Name = "statLoadedListCount";
			this.statLoadedListCount.Text = "0 lists loaded";
			// 
			// statPlatform
			// 
			this.statPlatform.MinWidth = 100;
			this.statPlatform.Name = "statPlatform";
			this.statPlatform.Text = "no platform";
			// 
			// mnuEdit
			// 
			this.mnuEdit.Index = 1;
			this.mnuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						this.mnuEditCut,
						this.mnuEditCopy,
						this.mnuEditPaste});
			this.mnuEdit.Text = "&Edit";
			// 
			// mnuEditCut
			// 
			this.mnuEditCut.Index = 0;
			this.mnuEditCut.Text = "Cut";
			this.mnuEditCut.Click += new System.EventHandler(this.MnuEditClick);
			// 
			// mnuEditCopy
			// 
			this.mnuEditCopy.Index = 1;
			this.mnuEditCopy.Text = "&Copy";
			this.mnuEditCopy.Click += new System.EventHandler(this.MnuEditClick);
			// 
			// mnuEditPaste
			// 
			this.mnuEditPaste.Index = 2;
			this.mnuEditPaste.Text = "&Paste";
			this.mnuEditPaste.Click += new System.EventHandler(this.MnuEditClick);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						this.mnuFile,
						this.mnuEdit,
						this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						this.mnuFileNew,
						this.mnuFileOpen,
						this.mnuFileClose,
						this.mnuFileSave,
						this.mnuFileSaveAs,
						this.mnuFileExit});
			this.mnuFile.Text = "&File";
			// 
			// mnuFileNew
			// 
			this.mnuFileNew.Index = 0;
			this.mnuFileNew.Text = "&New";
			this.mnuFileNew.Click += new System.EventHandler(this.MnuFileNewClick);
			// 
			// mnuFileOpen
			// 
			this.mnuFileOpen.Index = 1;
			this.mnuFileOpen.Text = "&Open";
			this.mnuFileOpen.Click += new System.EventHandler(this.MnuFileOpenClick);
			// 
			// mnuFileClose
			// 
			this.mnuFileClose.Index = 2;
			this.mnuFileClose.Text = "Close";
			this.mnuFileClose.Click += new System.EventHandler(this.MnuFileCloseClick);
			// 
			// mnuFileSave
			// 
			this.mnuFileSave.Index = 3;
			this.mnuFileSave.Text = "&Save";
			this.mnuFileSave.Click += new System.EventHandler(this.MnuFileSaveClick);
			// 
			// mnuFileSaveAs
			// 
			this.mnuFileSaveAs.Index = 4;
			this.mnuFileSaveAs.Text = "S&ave As";
			this.mnuFileSaveAs.Click += new System.EventHandler(this.MnuFileSaveAsClick);
			// 
			// mnuFileExit
			// 
			this.mnuFileExit.Index = 5;
			this.mnuFileExit.Text = "E&xit";
			this.mnuFileExit.Click += new System.EventHandler(this.MnuFileExitClick);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 2;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						this.mnuHelpAbout});
			this.mnuHelp.Text = "&Help";
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Index = 0;
			this.mnuHelpAbout.Text = "&About";
			this.mnuHelpAbout.Click += new System.EventHandler(this.MnuHelpAboutClick);
			// 
			// tabControl1
			// 
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(520, 300);
			this.tabControl1.TabIndex = 1;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl1SelectedIndexChanged);
			// 
			// timerSaveFiles
			// 
			this.timerSaveFiles.Interval = 150000;
			this.timerSaveFiles.Tick += new System.EventHandler(this.TimerSaveFilesTick);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(520, 322);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.statusBar1);
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(507, 298);
			this.Name = "MainForm";
			this.Text = "TodoList";
			this.Load += new System.EventHandler(this.MainFormLoad);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainFormKeyDown);
			((System.ComponentModel.ISupportInitialize)(this.statLoadedListCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statPlatform)).EndInit();
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// A new list keeps the default file name TodoList.tdl until Save As, and its tab shows the
		/// placeholder name.
		/// </summary>
		private void MnuFileNewClick(object sender, EventArgs e)
		{
			log.Info("Creating new todolist");
				
			TodolistCtrl todolist = new TodolistCtrl();
			todolist.Engine = this.engine;
			todolist.ListName = MainForm.NEW_LIST_NAME;
			todolist.Dock = DockStyle.Fill;
										
			TabPage newTabPage = new TabPage();
			newTabPage.Controls.Add(todolist);
			tabControl1.TabPages.Add(newTabPage);
			newTabPage.Text = todolist.ListName;
			newTabPage.Dock = DockStyle.Fill;
			
			// The count is recomputed from the tabs each time rather than tracked separately.
			statLoadedListCount.Text = tabControl1.TabPages.Count + " lists loaded";
		}
		
		/// <summary>
		/// Open a new Todolist file, read from xml
		/// </summary>
		private void MnuFileOpenClick(object sender, EventArgs e)
		{
			log.Info("Opening new todolist");
				
			OpenFileDialog openFileDialog1 = new OpenFileDialog();

			openFileDialog1.Multiselect = false;
			openFileDialog1.InitialDirectory = this.LastUsedDirectory;
		    openFileDialog1.Filter = "Todoist (*.tdl)|*.tdl";
		    openFileDialog1.FilterIndex = 2 ;

			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// Remembering the folder makes the next open dialog, and the next session through
				// the preference, start where this file was found.
				this.LastUsedDirectory = Path.GetDirectoryName(openFileDialog1.FileName);
				this.prefs.setPreference(PREF_LAST_SAVED_DIRECTORY,this.LastUsedDirectory);
				this.OpenTodolistFile(openFileDialog1.FileName);
			}
			log.Info("finished opening new todolist");
		}
		
		/// <summary>
		/// Save the TodolistCtrl of the selected tabPage instance to it's underlying xml file
		/// </summary>
		private void MnuFileSaveClick(object sender, EventArgs e)
		{
			log.Info("Saving current todolist");
			
			TabPage currentTabPage = tabControl1.SelectedTab;
			
			if (currentTabPage != null)
			{
				// Each tab is expected to hold its list control as its first child.
				TodolistCtrl todolist = currentTabPage.Controls[0] as TodolistCtrl;
				if (todolist != null)
				{
					todolist.WriteToXml();
				}
			}
		}
		
	
		/// <summary>
		/// update the filename of the TodolistCtrl instance and save the underlyin XML file
		/// </summary>
		private void MnuFileSaveAsClick(object sender, EventArgs e)
		{
			log.Info("Saving current todolist as ...");
			
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();

			TabPage currentTabPage = tabControl1.SelectedTab;
			if (currentTabPage == null)
			{
				return;
			}
			TodolistCtrl todolist = currentTabPage.Controls[0] as TodolistCtrl;
			
			// The dialog starts with the list's current file name filled in.
			saveFileDialog1.FileName = todolist.FileName;

			saveFileDialog1.InitialDirectory = @"" + Path.DirectorySeparatorChar;
		    saveFileDialog1.Filter = "Todolist files (*.tdl,*.xml)|*.tdl;*.xml|All files (*.*)|*.*";
		    saveFileDialog1.FilterIndex = 1 ;

			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// The new path is set before writing, so WriteToXml targets it. The tab text is
				// left unchanged.
				todolist.FileName = saveFileDialog1.FileName;
				todolist.DataChanged = true; // force a save
				todolist.WriteToXml();
			}
		}

		/// <summary>
		/// close the todolist, and any of it's child todos
		/// </summary>
		private void MnuFileCloseClick(object sender, EventArgs e)
		{
			log.Info("Closing current todolist");
				
			TabPage currentTabPage = tabControl1.SelectedTab;
			if (currentTabPage == null)
			{
				return;
			}
			TodolistCtrl todolist = currentTabPage.Controls[0] as TodolistCtrl;
			// The list is written before its tab is removed, so edits are not dropped on close.
			todolist.WriteToXml();
			// Under Mono, removing the last tab while the focus is inside it throws, so the focus
			// moves to the tab control first. With a task's rename box open, the first move only
			// ends the rename and the focus goes back to the tree, so it is moved a second time.
			tabControl1.Focus();
			tabControl1.Focus();
			tabControl1.TabPages.Remove(currentTabPage);
			// Under Mono, removing the selected tab leaves the next one selected without showing
			// its page, and selecting it again changes nothing, so its page is shown here.
			if (tabControl1.SelectedTab != null)
			{
				tabControl1.SelectedTab.Show();
			}
			statLoadedListCount.Text = tabControl1.TabPages.Count + " lists loaded";
		}

		/// <summary>
		/// close the Todolist application, by iterating through all the TabPages
		/// </summary>
		private void MnuFileExitClick(object sender, EventArgs e)
		{
			log.Info("Shutting Down");
			// Records the open files while the tabs still exist, before Close tears the form down.
			this.SetupLoadedFilePrefs();
			this.Close();
		}

		/// <summary>
		/// Edit menu Cut, Copy and Paste act on the list of the selected tab as its context menu does
		/// </summary>
		private void MnuEditClick(object sender, EventArgs e)
		{
			TabPage currentTabPage = tabControl1.SelectedTab;
			if (currentTabPage == null)
			{
				return;
			}
			TodolistCtrl todolist = currentTabPage.Controls[0] as TodolistCtrl;
			// The sender's identity picks the action. Any sender other than Cut or Copy goes to
			// Paste.
			if (sender == mnuEditCut)
				todolist.CutToolStripMenuItemClick(sender, e);
			else if (sender == mnuEditCopy)
				todolist.CopyToolStripMenuItemClick(sender, e);
			else
				todolist.PasteToolStripMenuItemClick(sender, e);
		}

		/// <summary>
		/// open the about box
		/// </summary>
		private void MnuHelpAboutClick(object sender, EventArgs e)
		{
			log.Info("Showing about box");

			AboutBox aboutBox = new AboutBox();
			aboutBox.ApplicationName = "Todolist for Linux";
			aboutBox.ApplicationVersion = AppVersion.VersionString;
			aboutBox.ShowDialog();
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			aboutBox.Dispose();
		}

		/// <summary>
		/// save selected tabInstance
		/// </summary>
		private void TabControl1SelectedIndexChanged(object sender, EventArgs e)
		{
			currentTabPageIndex = tabControl1.SelectedIndex;
		}
		
		private void TimerSaveFilesTick(object sender, EventArgs e)
		{
			// Each tick saves every list and the preferences file, not only the file list.
			SetupLoadedFilePrefs();
		}
		
		/// <summary>
		/// retrieve all the loaded todolist filenames from the app.pref file & open them
		/// </summary>
		private void MainFormLoad(object sender, EventArgs e)
		{
			int index;
			string fileName;

			this.prefs.readFromFile();

			string s = prefs.getPreference(PREF_LAST_SAVED_DIRECTORY);
			if (s != null && s.Length > 0)
			{
				this.LastUsedDirectory = s;
			}
			
			// Entries are read in index order until the first null or empty one. A file that no
			// longer exists is skipped without ending the loop. With LoadedFile0 and LoadedFile2
			// present, LoadedFile1 naming a deleted file and LoadedFile3 empty, files 0 and 2
			// open.
			for (index = 0;
				(fileName = this.prefs.getPreference(PREF_LOADED_FILE + index)) != null && fileName.Length > 0;
				index++)
			{
				if(File.Exists(fileName))
				{
					log.Info("reloading file [" + fileName + "]");
					OpenTodolistFile(fileName);
				}
			}
			// The timer starts only after the saved lists are reopened.
			this.SetupTimers();		
		}

		/// <summary>
		/// save all the filenames of the currently loaded todolist instances
		/// </summary>
		private void SetupLoadedFilePrefs()
		{
			// clear any old file list we had saved previously	
			int count = 0;
			string oldDatafile;
			// Clears the consecutive entries from index 0 up to the first gap. If three were
			// stored and only two tabs remain, a stale LoadedFile2 would otherwise reopen a closed
			// list on the next load.
			for(oldDatafile = this.prefs.getPreference(PREF_LOADED_FILE + count);
				oldDatafile != null && oldDatafile.Length > 0;
				oldDatafile = prefs.getPreference(PREF_LOADED_FILE + count))
			{
				this.prefs.DeletePreference(PREF_LOADED_FILE + count);
				count++;
			}
			
			// write any new files we have loaded
			count = 0;
			// Each list is written and its file name stored at its tab's position, so reloading
			// restores the tab order.
			foreach (TabPage tabPage in this.tabControl1.TabPages)
			{
				TodolistCtrl todolist = tabPage.Controls[0] as TodolistCtrl;
				todolist.WriteToXml();
				this.prefs.setPreference(PREF_LOADED_FILE + count, todolist.FileName);
				count++;
			}
			// The preferences file is written once, after all entries are set.
			this.prefs.writeToFile();			
		}

		/// <summary>
		/// open & read the todolist from the specified file
		/// </summary>
		/// <param name="filename">the XML file to open</param>
		private void OpenTodolistFile(string filename)
		{
			log.Info("loading file [" + filename + "]");
			
			TodolistCtrl todolist = new TodolistCtrl();
			todolist.Engine = this.engine;
			// Opened lists share the form's single context menu.
			todolist.ContextMenu = this.contextMenu1;
			// The read happens before the try block. Only the tab setup below has its exceptions
			// caught and logged; an exception from ReadFromXml reaches the caller.
			todolist.ReadFromXml(filename);
									
			try
			{
				// create a new tabpage for the todolist
				TabPage tabPage = new TabPage();
				tabPage.Controls.Add(todolist);
				todolist.Dock = DockStyle.Fill;
				tabControl1.TabPages.Add(tabPage);
				// The tab shows the list name read from the file.
				tabPage.Text = todolist.ListName;
				tabPage.Dock = DockStyle.Fill;
				statLoadedListCount.Text = tabControl1.TabPages.Count + " lists loaded";
			}
			catch (Exception exception)
			{
				log.Error("exception [" + exception.Message + "] caught opening new file");
			}
							
		}

		/// <summary>
		/// capture delete & insert keystrokes
		/// </summary>
		private void MainFormKeyDown(object sender, KeyEventArgs e)
		{
			Keys key = e.KeyCode;
			if (key == Keys.Delete)
			{
				return;
			}

			if (key == Keys.Insert)
			{
			}

		}
	}
}
