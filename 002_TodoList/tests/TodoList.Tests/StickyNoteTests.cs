/*
 * Tests the sticky-note logic without WPF: DataService loading, saving, exporting, importing and
 * daily reset, and the TodayTodoViewModel and LongTermViewModel built on it. Persistence tests
 * make a DataService on a new folder and check what a second instance loads from it. The view
 * models always use the shared DataService.Instance, so SharedData first points that instance at a
 * new folder and empties it. This keeps one test's tasks and projects from leaking into the next.
 */
using System;
using System.IO;
using System.Linq;
using TodoList.Models;
using TodoList.Services;
using TodoList.ViewModels;
using Xunit;
using static TodoList.Tests.TestSupport;

namespace TodoList.Tests
{
    /// <summary>
    /// The sticky note's logic, which uses no WPF type: its data service and view models.
    /// </summary>
    public class StickyNoteTests
    {
        /// <summary>
        /// This is in the same form as Settings.LastResetDate, which a reset sets to today.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>The shared instance that the view models use, emptied and saving into a new folder.</summary>
        static DataService SharedData()
        {
            string folder = NewFolder();
            DataService data = DataService.Instance;
            // Setting DataPath makes the shared instance save into this test's own folder.
            data.Settings.DataPath = folder;
            data.TodayTasks.Clear();
            data.Projects.Clear();
            return data;
        }

        [Fact]
        public void TodaysListSurvivesASaveAndANewLoad()
        {
            string folder = NewFolder();
            // Constructing a DataService on a folder loads whatever is saved there.
            DataService first = new DataService(folder);
            first.TodayTasks.Add(new TodoItem { Title = "Buy milk", IsCompleted = true, DueDate = new DateTime(2026, 3, 5), Priority = Priority.High });
            first.TodayTasks.Add(new TodoItem { Title = "Call mum" });
            first.Settings.FontSize = 18;
            first.SaveAll();

            DataService second = new DataService(folder);

            Assert.Equal(new[] { "Buy milk", "Call mum" }, second.TodayTasks.Select(t => t.Title));
            Assert.True(second.TodayTasks[0].IsCompleted);
            // DueDateDisplay shows month and day: 5 March gives "03/05".
            Assert.Equal("03/05", second.TodayTasks[0].DueDateDisplay);
            Assert.Equal(Priority.High, second.TodayTasks[0].Priority);
            Assert.Equal(18, second.Settings.FontSize);
        }

        [Fact]
        public void TheNoteAddsAtTheTopIgnoresBlankTextAndRemoves()
        {
            DataService data = SharedData();
            TodayTodoViewModel vm = new TodayTodoViewModel();

            vm.NewTaskText = "  first ";
            // Text is trimmed, each new task goes to the top, and all-blank text adds nothing. So
            // the order ends as second, first.
            vm.AddTask();
            vm.NewTaskText = "second";
            vm.AddTask();
            vm.NewTaskText = "   ";
            vm.AddTask();

            Assert.Equal(new[] { "second", "first" }, vm.Tasks.Select(t => t.Title));
            vm.RemoveTask(vm.Tasks[0]);
            // RemoveTask saves at once, so a new instance loaded from the same folder already sees
            // only "first".
            Assert.Equal("first", Assert.Single(new DataService(data.DataFolder).TodayTasks).Title);

            TodoItem done = new TodoItem { IsCompleted = true };
            data.Settings.ShowCompletedTasks = false;
            // ShowTask hides a completed task only while ShowCompletedTasks is false; open tasks
            // always show.
            Assert.False(vm.ShowTask(done));
            Assert.True(vm.ShowTask(vm.Tasks[0]));
            data.Settings.ShowCompletedTasks = true;
            Assert.True(vm.ShowTask(done));
        }

        [Fact]
        public void LongTermProjectsTakeTasksTicksAndPullsToToday()
        {
            DataService data = SharedData();
            LongTermViewModel vm = new LongTermViewModel();

            vm.NewProjectName = "  ";
            // A blank name adds no project.
            vm.AddProject();
            Assert.Empty(vm.Projects);
            vm.NewProjectName = "Garden";
            vm.AddProject();
            vm.NewProjectName = "House";
            vm.AddProject();
            // The project just added becomes the selected one.
            Assert.Equal("House", vm.SelectedProject!.Name);

            vm.NewTaskTitle = "Paint the door";
            vm.AddTask();
            vm.NewTaskTitle = "Fix the roof";
            vm.AddTask();
            vm.ToggleComplete(vm.CurrentTasks![0]);
            // After ticking one of House's two tasks, its progress text counts 1 of 2 done.
            Assert.Equal("House（进行中 1/2）", vm.SelectedProject.ProgressText);

            // Pulling a task copies it into today's list and leaves it in the project.
            vm.PullToToday(vm.CurrentTasks[1]);
            Assert.Equal("Fix the roof", Assert.Single(data.TodayTasks).Title);

            vm.RemoveProject(vm.SelectedProject);
            // Removing the selected project selects the one that remains.
            Assert.Equal("Garden", vm.SelectedProject!.Name);
            // Both the removal and the pulled task are already on disk, as a fresh load shows.
            DataService reloaded = new DataService(data.DataFolder);
            Assert.Equal("Garden", Assert.Single(reloaded.Projects).Name);
            Assert.Equal("Fix the roof", Assert.Single(reloaded.TodayTasks).Title);
        }

        [Fact]
        public void ExportThenImportBringsTheDataBackAndAFolderWithoutDataIsRefused()
        {
            DataService data = new DataService(NewFolder());
            data.TodayTasks.Add(new TodoItem { Title = "Exported" });
            data.Projects.Add(new Project { Name = "Kept project" });
            Assert.True(data.ExportData(NewFolder()));
            // The export goes into a directory under the given folder, recorded in
            // LastExportDirectory.
            string exported = data.LastExportDirectory!;

            data.TodayTasks.Clear();
            data.TodayTasks.Add(new TodoItem { Title = "Written later" });
            data.Projects.Clear();
            // Before import replaces the data, the current files are copied to
            // LastImportSafetyBackupDirectory, which is why "Written later" is found there.
            Assert.True(data.ImportData(exported));

            Assert.Equal("Exported", Assert.Single(data.TodayTasks).Title);
            Assert.Equal("Kept project", Assert.Single(data.Projects).Name);
            Assert.Contains("Written later", File.ReadAllText(Path.Combine(data.LastImportSafetyBackupDirectory!, DataService.TodayFile)));
            // The imported data is also saved to the data folder.
            Assert.Equal("Exported", Assert.Single(new DataService(data.DataFolder).TodayTasks).Title);

            string noData = NewFolder();
            File.WriteAllText(Path.Combine(noData, DataService.TodayFile), "not json");
            // A folder whose today file is not valid JSON is refused, and the loaded data stays as
            // it was.
            Assert.False(data.ImportData(noData));
            Assert.Equal("Exported", Assert.Single(data.TodayTasks).Title);
        }

        [Fact]
        public void TheDailyResetRemovesCompletedTasksOnceADay()
        {
            string folder = NewFolder();
            DataService yesterday = new DataService(folder);
            yesterday.TodayTasks.Add(new TodoItem { Title = "Done", IsCompleted = true });
            yesterday.TodayTasks.Add(new TodoItem { Title = "Open" });
            // A reset date in the past makes the next load remove completed tasks and set the date
            // to today.
            yesterday.Settings.LastResetDate = "2000-01-01";
            yesterday.SaveAll();

            DataService firstToday = new DataService(folder);
            Assert.Equal("Open", Assert.Single(firstToday.TodayTasks).Title);
            Assert.Equal(Today, firstToday.Settings.LastResetDate);

            firstToday.TodayTasks[0].IsCompleted = true;
            firstToday.SaveAll();
            // The date already reads today, so a second load the same day removes nothing.
            Assert.Single(new DataService(folder).TodayTasks);

            // With AutoResetDaily off, even a stale reset date removes nothing.
            firstToday.Settings.AutoResetDaily = false;
            firstToday.Settings.LastResetDate = "2000-01-01";
            firstToday.SaveAll();
            Assert.Single(new DataService(folder).TodayTasks);
        }
    }
}
