using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using uk.org.elrara.common;
using uk.org.elrara.todolist;
using uk.org.elrara.todolist.engine;
using Xunit;
using static TodoList.Tests.TestSupport;

namespace TodoList.Tests
{
    public class TodolistForLinuxTests
    {
        /// <summary>
        /// The sample has two top-level tasks; Parent has two children. The first child counts as
        /// done through PERCENTDONE 100. NEXTUNIQUEID 5 is where ids for new tasks start.
        /// </summary>
        const string Sample =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<TODOLIST FILEFORMAT=\"6\" PROJECTNAME=\"Sample\" NEXTUNIQUEID=\"5\" FILEVERSION=\"7\" LASTMODIFIED=\"2020-01-01\">\n" +
            "  <TASK ID=\"1\" TITLE=\"Parent\" PRIORITY=\"3\">\n" +
            "    <COMMENTS>Parent notes</COMMENTS>\n" +
            "    <TASK ID=\"2\" TITLE=\"Done child\" PERCENTDONE=\"100\" />\n" +
            "    <TASK ID=\"3\" TITLE=\"Open child\" />\n" +
            "  </TASK>\n" +
            "  <TASK ID=\"4\" TITLE=\"Second\" />\n" +
            "</TODOLIST>\n";

        static string WriteSample()
        {
            // Each call writes into a new folder, so two calls give two separate files.
            string file = Path.Combine(NewFolder(), "sample.tdl");
            File.WriteAllText(file, Sample);
            return file;
        }

        static TodolistCtrl Open(string file)
        {
            TodolistCtrl list = new TodolistCtrl();
            // Each opened list gets its own engine, set before the file is read.
            list.Engine = new TodolistEngine();
            list.ReadFromXml(file);
            return list;
        }

        static TreeView Tree(TodolistCtrl list)
        {
            // Returns the control's inner TreeView, held in its treeTasks field.
            return Get<TreeView>(list, "treeTasks");
        }

        static TodoListTreeNode Node(TodolistCtrl list, int index)
        {
            return (TodoListTreeNode)Tree(list).Nodes[index];
        }

        static XmlElement Saved(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement;
        }

        [Fact]
        public void OpenBuildsTheNestedTreeWithCommentsAndTicks()
        {
            TodolistCtrl list = Open(WriteSample());

            Assert.Equal("Sample", list.ListName);
            Assert.Equal(2, Tree(list).Nodes.Count);
            TodoListTreeNode parent = Node(list, 0);
            Assert.Equal("Parent", parent.Text);
            Assert.Equal("Parent notes", parent.Task.CommentsStr);
            Assert.Equal(3, parent.Task.Priority);
            Assert.Equal(2, parent.Nodes.Count);
            // PERCENTDONE 100 shows as a ticked box, and each child records its parent's id, here
            // 1.
            Assert.True(parent.Nodes[0].Checked);
            Assert.Equal(1, ((TodoListTreeNode)parent.Nodes[0]).ParentTaskId);
            Assert.False(parent.Nodes[1].Checked);
            // Loading a file does not count as a change.
            Assert.False(list.DataChanged);
        }

        [Fact]
        public void AnUnreadableFileShowsThePlaceholderNode()
        {
            string file = Path.Combine(NewFolder(), "bad.tdl");
            File.WriteAllText(file, "not a todo list");

            TodolistCtrl list = Open(file);

            Assert.Single(Tree(list).Nodes);
            Assert.Equal("Invalid Todo List File", Node(list, 0).Text);
            // The placeholder task's comments are filled in rather than left empty.
            Assert.False(string.IsNullOrEmpty(Node(list, 0).Task.CommentsStr));
            // Nothing was changed, so saving leaves the unreadable file's text as it was.
            list.WriteToXml();
            Assert.Equal("not a todo list", File.ReadAllText(file));

            // A list without its PROJECTNAME fails after the tree stopped painting: the placeholder
            // is still shown, and the engine opens the file without throwing.
            File.WriteAllText(file, Sample.Replace("PROJECTNAME=\"Sample\" ", ""));
            using (Form form = new Form())
            {
                // The list is opened, then put on a shown form, to check the placeholder is
                // painted.
                list = Open(file);
                form.Controls.Add(list);
                form.Show();
                Assert.True(Node(list, 0).IsVisible);
            }
            TodolistEngine engine = new TodolistEngine();
            // The engine alone opens this file without throwing, unlike the tree load.
            engine.OpenFile(file);
            Assert.NotNull(engine.CurrentList);
        }

        [Fact]
        public void AFailedSaveLeavesTheFileAsItWas()
        {
            string file = Path.Combine(NewFolder(), "sample.tdl");
            // A FILEVERSION that is not a number cannot be raised on save.
            string text = Sample.Replace("FILEVERSION=\"7\"", "FILEVERSION=\"seven\"");
            File.WriteAllText(file, text);
            TodolistCtrl list = Open(file);

            list.DataChanged = true;

            // The save throws FormatException, and the test then checks that the file's text is
            // untouched.
            Assert.Throws<FormatException>(() => list.WriteToXml());
            Assert.Equal(text, File.ReadAllText(file));
        }

        [Fact]
        public void SaveWritesTheTasksKeepsABackupAndRaisesTheVersion()
        {
            string file = WriteSample();
            TodolistCtrl list = Open(file);

            list.DataChanged = true;
            list.WriteToXml();

            // The backup holds the file exactly as it was before the save.
            Assert.Equal(Sample, File.ReadAllText(file + ".bak"));
            XmlElement root = Saved(file);
            // Saving raises FILEVERSION by one, 7 to 8, and sets LASTMODIFIED to today's date in
            // yyyy-MM-dd form.
            Assert.Equal("8", root.GetAttribute("FILEVERSION"));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), root.GetAttribute("LASTMODIFIED"));
            XmlElement parent = (XmlElement)root.SelectSingleNode("TASK[@TITLE='Parent']");
            // Comments read from a COMMENTS element are written back as an attribute.
            Assert.Equal("Parent notes", parent.GetAttribute("COMMENTS"));
            Assert.Equal("100", ((XmlElement)parent.SelectSingleNode("TASK[@TITLE='Done child']")).GetAttribute("PERCENTDONE"));
            Assert.NotNull(parent.SelectSingleNode("TASK[@TITLE='Open child']"));
            // A task saved without time spent gets TIMESPENT "0".
            Assert.Equal("0", ((XmlElement)root.SelectSingleNode("TASK[@TITLE='Second']")).GetAttribute("TIMESPENT"));
            // A successful save clears DataChanged.
            Assert.False(list.DataChanged);

            // A second save keeps the project name as it was, with only the version raised again.
            list.DataChanged = true;
            list.WriteToXml();
            Assert.Equal("Sample", Saved(file).GetAttribute("PROJECTNAME"));
            Assert.Equal("9", Saved(file).GetAttribute("FILEVERSION"));
        }

        [Fact]
        public void ATasksColoursSurviveASaveAndReopen()
        {
            string file = WriteSample();
            TodolistCtrl list = Open(file);
            CTask second = Node(list, 1).Task;
            // Colour is a number; the three other colour values are strings, and all four come
            // back unchanged after a reopen.
            second.Colour = 255;
            second.TextColour = "65280";
            second.TextWebColour = "#00FF00";
            second.WebColour = "#FF0000";

            list.DataChanged = true;
            list.WriteToXml();
            CTask reopened = Node(Open(file), 1).Task;

            Assert.Equal(255, reopened.Colour);
            Assert.Equal("65280", reopened.TextColour);
            Assert.Equal("#00FF00", reopened.TextWebColour);
            Assert.Equal("#FF0000", reopened.WebColour);
        }

        [Fact]
        public void AddFromTheContextMenuAndTheInsertKeyAddsNewTasks()
        {
            TodolistCtrl list = Open(WriteSample());

            // The context menu's Add item and the Insert key each append a top-level "New Task".
            // Their ids come from NEXTUNIQUEID, 5 then 6.
            Get<MenuItem>(list, "addToolStripMenuItem").PerformClick();
            Call(list, "TreeTasksKeyDown", Tree(list), new KeyEventArgs(Keys.Insert));

            Assert.Equal(4, Tree(list).Nodes.Count);
            Assert.Equal("New Task", Node(list, 2).Text);
            Assert.Equal(5, Node(list, 2).Task.TaskId);
            Assert.Equal(6, Node(list, 3).Task.TaskId);
            Assert.True(list.DataChanged);
        }

        [Fact]
        public void TickingATaskCompletesItInTheSavedFileAndUntickingReopensIt()
        {
            string file = WriteSample();
            TodolistCtrl list = Open(file);
            TodoListTreeNode second = Node(list, 1);

            // A tick sets PERCENTDONE to 100 in the saved file and an untick sets it to 0. Each
            // marks the list changed.
            second.Checked = true;
            Assert.True(list.DataChanged);
            list.WriteToXml();
            Assert.Equal("100", ((XmlElement)Saved(file).SelectSingleNode("TASK[@TITLE='Second']")).GetAttribute("PERCENTDONE"));

            second.Checked = false;
            Assert.True(list.DataChanged);
            list.WriteToXml();
            Assert.Equal("0", ((XmlElement)Saved(file).SelectSingleNode("TASK[@TITLE='Second']")).GetAttribute("PERCENTDONE"));
        }

        [Fact]
        public void CopyCutPasteAndDeleteActOnWholeSubtrees()
        {
            TodolistCtrl list = Open(WriteSample());
            TreeView tree = Tree(list);

            tree.SelectedNode = Node(list, 0);
            // Copying Parent and pasting onto Second adds a deep copy as Second's child: a new
            // CTask, the same comments, both children, and the ticked state kept.
            Get<MenuItem>(list, "copyToolStripMenuItem").PerformClick();
            tree.SelectedNode = Node(list, 1);
            Get<MenuItem>(list, "pasteToolStripMenuItem").PerformClick();
            TodoListTreeNode copy = (TodoListTreeNode)Node(list, 1).Nodes[0];
            Assert.Equal("Parent", copy.Text);
            Assert.Equal("Parent notes", copy.Task.CommentsStr);
            Assert.NotSame(Node(list, 0).Task, copy.Task);
            Assert.Equal(new[] { "Done child", "Open child" }, copy.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.True(copy.Nodes[0].Checked);
            Assert.True(list.DataChanged);

            tree.SelectedNode = Node(list, 1);
            // Cutting Second also takes the pasted copy beneath it.
            Get<MenuItem>(list, "cutToolStripMenuItem").PerformClick();
            Assert.Equal("Parent", Assert.Single(tree.Nodes.Cast<TreeNode>()).Text);
            tree.SelectedNode = null;
            // Pasting with nothing selected appends at the top level, subtree included. Second's
            // child, the copied Parent, still has its 2 children.
            Get<MenuItem>(list, "pasteToolStripMenuItem").PerformClick();
            Assert.Equal("Second", Node(list, 1).Text);
            Assert.Equal(2, Node(list, 1).Nodes[0].Nodes.Count);

            tree.SelectedNode = Node(list, 0);
            // Deleting Parent removes it with its children.
            Get<MenuItem>(list, "deleteToolStripMenuItem").PerformClick();
            Assert.Equal("Second", Assert.Single(tree.Nodes.Cast<TreeNode>()).Text);
        }

        [Fact]
        public void TheEditMenuActsOnTheSelectedListAndTheStatusBarCountsTheLists()
        {
            using (MainForm form = new MainForm(PreferencesXml.GetPreferences(typeof(MainForm).Assembly)))
            {
                Call(form, "OpenTodolistFile", WriteSample());
                Call(form, "OpenTodolistFile", WriteSample());
                StatusBar bar = Get<StatusBar>(form, "statusBar1");
                // The status bar counts the open lists.
                Assert.Equal("2 lists loaded", bar.Panels[0].Text);
                TabControl tabs = Get<TabControl>(form, "tabControl1");
                TodolistCtrl first = (TodolistCtrl)tabs.TabPages[0].Controls[0];
                TodolistCtrl second = (TodolistCtrl)tabs.TabPages[1].Controls[0];

                tabs.SelectedIndex = 0;
                // The cut acts on the first tab's selection while that tab is selected. The paste
                // goes to the second tab once it is selected and lands as its third top-level
                // node.
                Tree(first).SelectedNode = Node(first, 1);
                Get<MenuItem>(form, "mnuEditCut").PerformClick();
                tabs.SelectedIndex = 1;
                Get<MenuItem>(form, "mnuEditPaste").PerformClick();

                Assert.Single(Tree(first).Nodes);
                Assert.Equal("Second", Node(second, 2).Text);
                // Close closes the selected tab, and the count drops to 1.
                Call(form, "MnuFileCloseClick", form, EventArgs.Empty);
                Assert.Equal("1 lists loaded", bar.Panels[0].Text);
            }
        }

        [Fact]
        public void CloseAndSaveAsWithNoListOpenDoNothing()
        {
            using (MainForm form = new MainForm(PreferencesXml.GetPreferences(typeof(MainForm).Assembly)))
            {
                Call(form, "OpenTodolistFile", WriteSample());
                Call(form, "MnuFileCloseClick", form, EventArgs.Empty);

                // With no list open, both Close and Save As return without touching any tab.
                Call(form, "MnuFileCloseClick", form, EventArgs.Empty);
                Call(form, "MnuFileSaveAsClick", form, EventArgs.Empty);
                Assert.Empty(Get<TabControl>(form, "tabControl1").TabPages);
            }
        }

        [Fact]
        public void CloseWithATasksRenameBoxOpenClosesTheList()
        {
            using (MainForm form = new MainForm(PreferencesXml.GetPreferences(typeof(MainForm).Assembly)))
            {
                form.Show();
                TabControl tabs = Get<TabControl>(form, "tabControl1");
                // Showing the form reopens the lists that an earlier test left in the preferences.
                tabs.TabPages.Clear();
                Call(form, "OpenTodolistFile", WriteSample());
                TodolistCtrl list = (TodolistCtrl)tabs.TabPages[0].Controls[0];
                Tree(list).Focus();
                Tree(list).SelectedNode = Node(list, 1);
                // DoEvents lets the rename box actually open before Close is tried.
                Node(list, 1).BeginEdit();
                Application.DoEvents();

                Call(form, "MnuFileCloseClick", form, EventArgs.Empty);
                Assert.Empty(tabs.TabPages);
            }
        }

        [Fact]
        public void ClosingTheFirstOfTwoListsShowsTheOtherListsPage()
        {
            using (MainForm form = new MainForm(PreferencesXml.GetPreferences(typeof(MainForm).Assembly)))
            {
                form.Show();
                TabControl tabs = Get<TabControl>(form, "tabControl1");
                tabs.TabPages.Clear();
                Call(form, "OpenTodolistFile", WriteSample());
                Call(form, "OpenTodolistFile", WriteSample());
                tabs.SelectedIndex = 0;
                Application.DoEvents();

                Call(form, "MnuFileCloseClick", form, EventArgs.Empty);
                // DoEvents lets the tab control lay out the remaining page before its visibility
                // is checked.
                Application.DoEvents();
                Assert.True(Assert.Single(tabs.TabPages.Cast<TabPage>()).Visible);
            }
        }

        [Fact]
        public void RenamingATaskKeepsTheTitleUnlessTheEditIsCancelled()
        {
            TodolistCtrl list = Open(WriteSample());
            TodoListTreeNode second = Node(list, 1);

            // A null label is a cancelled edit: the title stays and the list is not marked
            // changed.
            Call(list, "TreeTasksAfterLabelEdit", Tree(list), new NodeLabelEditEventArgs(second, null));
            Assert.Equal("Second", second.Task.Title);
            Assert.False(list.DataChanged);

            // An accepted label becomes the task's title and marks the list changed.
            Call(list, "TreeTasksAfterLabelEdit", Tree(list), new NodeLabelEditEventArgs(second, "Renamed"));
            Assert.Equal("Renamed", second.Task.Title);
            Assert.True(list.DataChanged);
        }

        [Fact]
        public void SelectingATaskShowsItAndAnEditThereMarksTheListChanged()
        {
            TodolistCtrl list = Open(WriteSample());
            TaskDetailsCtrl details = Get<TaskDetailsCtrl>(list, "taskDetailsCtrl1");
            TodoListTreeNode parent = Node(list, 0);

            // Selecting a node shows its task in the details panel without marking any change.
            Call(list, "TreeTasksAfterSelect", Tree(list), new TreeViewEventArgs(parent));
            Assert.Same(parent.Task, details.Task);
            TextBox comments = Get<TextBox>(details, "txtComments");
            Assert.Equal("Parent notes", comments.Text);
            Assert.False(list.DataChanged);

            comments.Text = "New notes";
            // Each field edit is written straight into the task and marks the list changed.
            // Percent 100 makes the task complete while Status stays null.
            Get<NumericUpDown>(details, "numPercentDone").Value = 100;

            Assert.Equal("New notes", parent.Task.CommentsStr);
            Assert.True(parent.Task.Complete);
            Assert.Null(parent.Task.Status);
            Assert.True(list.DataChanged);
        }

        [Fact]
        public void ATickShowsInTheDetailsPanelAndAPercentDoneOf100TicksTheBox()
        {
            TodolistCtrl list = Open(WriteSample());
            NumericUpDown percent = Get<NumericUpDown>(Get<TaskDetailsCtrl>(list, "taskDetailsCtrl1"), "numPercentDone");
            TodoListTreeNode second = Node(list, 1);
            Tree(list).SelectedNode = second;
            Call(list, "TreeTasksAfterSelect", Tree(list), new TreeViewEventArgs(second));

            // Ticking the selected node sets the panel's percent to 100. Setting the percent back
            // to 50 unticks the node, and 100 ticks it again.
            second.Checked = true;
            Assert.Equal(100, percent.Value);

            percent.Value = 50;
            Assert.False(second.Checked);
            Assert.Equal(50, second.Task.PercentComplete);
            percent.Value = 100;
            Assert.True(second.Checked);
        }

        [Fact]
        public void ExitSavesAndRecordsTheOpenListsAndTheNextStartReopensThem()
        {
            string file = WriteSample();
            PreferencesXml prefs = PreferencesXml.GetPreferences(typeof(MainForm).Assembly);
            // This loads what earlier runs saved into the preferences file.
            prefs.readFromFile();
            using (MainForm form = new MainForm(prefs))
            {
                Call(form, "MainFormLoad", form, EventArgs.Empty);
                Call(form, "OpenTodolistFile", file);
                // A new list has no file and shows as "Untitled" on its tab and in its name box.
                Call(form, "MnuFileNewClick", form, EventArgs.Empty);
                TabControl tabs = Get<TabControl>(form, "tabControl1");
                Assert.Equal(new[] { "Sample", "Untitled" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text });
                Assert.Equal("Untitled", Get<TextBox>(tabs.TabPages[1].Controls[0], "txtListName").Text);
                ((TodolistCtrl)tabs.TabPages[0].Controls[0]).DataChanged = true;

                // Exit saves changed lists, which creates the .bak, and records each open list's
                // file in the preferences under PREF_LOADED_FILE plus an index. The unsaved
                // Untitled list records none.
                Call(form, "MnuFileExitClick", form, EventArgs.Empty);
            }

            Assert.True(File.Exists(file + ".bak"));
            // The value is overwritten in memory, so reading the file back shows what Exit
            // actually wrote.
            prefs.setPreference(MainForm.PREF_LOADED_FILE + "0", "");
            prefs.readFromFile();
            Assert.Equal(file, prefs.getPreference("LoadedFile0"));
            // Exit also wrote the saveFileEvery preference, with the value "5".
            Assert.Equal("5", prefs.getPreference("saveFileEvery"));

            using (MainForm form = new MainForm(prefs))
            {
                // On load, the form reopens the one file recorded by the previous exit.
                Call(form, "MainFormLoad", form, EventArgs.Empty);
                TabControl tabs = Get<TabControl>(form, "tabControl1");
                Assert.Equal("Sample", Assert.Single(tabs.TabPages.Cast<TabPage>()).Text);
                Assert.Equal(2, Tree((TodolistCtrl)tabs.TabPages[0].Controls[0]).Nodes.Count);
            }
        }

        [Fact]
        public void PreferencesReadMissingKeysAsEmptyAndSurviveAWrite()
        {
            PreferencesXml prefs = PreferencesXml.GetPreferences(typeof(MainForm).Assembly);
            prefs.readFromFile();
            // A key that was never set reads as an empty string.
            Assert.Equal("", prefs.getPreference("NoSuchKey"));

            // Values with XML special characters survive a write and read. A deleted key is not
            // written, and reading the file back discards the unsaved in-memory "changed".
            prefs.setPreference("Kept", "a & <b>");
            prefs.setPreference("Dropped", "x");
            prefs.DeletePreference("Dropped");
            prefs.writeToFile();
            prefs.setPreference("Kept", "changed");
            prefs.readFromFile();

            Assert.Equal("a & <b>", prefs.getPreference("Kept"));
            Assert.Equal("", prefs.getPreference("Dropped"));
        }

        [Fact]
        public void OleDatesConvertBothWays()
        {
            // OLE date 0 is 30 December 1899. 36526.5 is 36526 days later, 1 January 2000, plus
            // half a day, noon.
            Assert.Equal(new DateTime(1899, 12, 30), CommonFunctions.OleDateToDateTime(0));
            Assert.Equal(new DateTime(2000, 1, 1, 12, 0, 0), CommonFunctions.OleDateToDateTime(36526.5));
            Assert.Equal(36526.5, CommonFunctions.DateTimeToOleDate(new DateTime(2000, 1, 1, 12, 0, 0)));
            // DateTime.MinValue converts to 0.
            Assert.Equal(0, CommonFunctions.DateTimeToOleDate(DateTime.MinValue));
        }
    }
}
