/*
 * Lets the user browse long-term projects, add and delete projects and tasks, mark tasks done, and
 * copy a task to today's list. The view model owns the project collection and the current
 * selection. The window builds the visible task list itself and assigns it to
 * TaskListPanel.ItemsSource, so every handler that changes tasks or the selection must end by
 * calling RefreshTaskList. The header text is also set by hand from the selected project's
 * ProgressText.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TodoList.ViewModels;
using TodoList.Models;
using TodoList.Services;

namespace TodoList.Views
{
    public partial class LongTermWindow : Window
    {
        private LongTermViewModel _vm;
        /// <summary>
        /// Matches the checkbox's unchecked default, so completed tasks are hidden until it is
        /// ticked.
        /// </summary>
        private bool _showCompleted = false;

        public LongTermWindow()
        {
            InitializeComponent();
            // The view model is created here and used as the DataContext, so bindings and these
            // handlers share one instance.
            _vm = new LongTermViewModel();
            DataContext = _vm;

            // The first project is selected before the PropertyChanged handler is attached, so
            // this first refresh is done explicitly by SelectProject.
            if (_vm.Projects.Count > 0)
                SelectProject(_vm.Projects[0]);

            // Rebuilds the list whenever SelectedProject changes on the view model, including
            // changes made outside this window's own handlers.
            _vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(_vm.SelectedProject))
                    RefreshTaskList();
            };
        }

        /// <summary>
        /// Central way to change the selection from this window: it updates the view model,
        /// rebuilds the task list and sets the header, using a placeholder prompt when p is null.
        /// </summary>
        private void SelectProject(Project p)
        {
            _vm.SelectedProject = p;
            RefreshTaskList();
            ProjectHeader.Text = p != null ? p.ProgressText : "选择左侧项目查看任务";
        }

        /// <summary>
        /// Builds a new list on every call instead of binding to the project's task collection, so
        /// that completed tasks can be filtered out. For example, 5 tasks with 2 completed show 3
        /// rows unless the checkbox is ticked.
        /// </summary>
        private void RefreshTaskList()
        {
            // With no project selected the list is cleared and the empty-state text is shown.
            if (_vm.SelectedProject == null)
            {
                TaskListPanel.ItemsSource = null;
                EmptyText.Visibility = Visibility.Visible;
                return;
            }

            List<TodoItem> items;
            if (_showCompleted)
                items = new List<TodoItem>(_vm.SelectedProject.Tasks);
            else
            {
                items = new List<TodoItem>();
                foreach (var t in _vm.SelectedProject.Tasks)
                    if (!t.IsCompleted) items.Add(t);
            }

            TaskListPanel.ItemsSource = items;
            // The empty text also appears when every task is completed and completed tasks are
            // hidden.
            EmptyText.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            ProjectHeader.Text = _vm.SelectedProject.ProgressText;
        }

        private void ProjectItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button b && b.Tag is Project p)
                SelectProject(p);
        }

        private void BtnDeleteProject_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks from anything but a button whose Tag holds a Project.
            if (!(sender is Button b) || !(b.Tag is Project p)) return;
            if (MessageBox.Show($"确认删除项目「{p.Name}」及其所有任务？", "确认删除",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                _vm.RemoveProject(p);
                // After a deletion the first remaining project becomes selected. With none left
                // the selection is cleared and the list is emptied.
                if (_vm.Projects.Count > 0) SelectProject(_vm.Projects[0]);
                else { _vm.SelectedProject = null; RefreshTaskList(); }
            }
        }

        private void NewProjectBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The view model reads the name from NewProjectName, so it must be copied from the
                // box before AddProject runs.
                _vm.NewProjectName = NewProjectBox.Text;
                _vm.AddProject();
                NewProjectBox.Clear();
                // Re-selecting whatever the view model now holds refreshes the list and header for
                // it.
                if (_vm.SelectedProject != null)
                    SelectProject(_vm.SelectedProject);
            }
        }

        private void BtnAddProject_Click(object sender, RoutedEventArgs e)
        {
            _vm.NewProjectName = NewProjectBox.Text;
            _vm.AddProject();
            NewProjectBox.Clear();
            if (_vm.SelectedProject != null)
                SelectProject(_vm.SelectedProject);
        }

        private void NewTaskBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) AddTask();
        }

        private void BtnAddTask_Click(object sender, RoutedEventArgs e) => AddTask();

        /// <summary>
        /// Shared by the Enter key and the add button. It copies the form values into the view
        /// model, adds the task and resets the form.
        /// </summary>
        private void AddTask()
        {
            if (_vm.SelectedProject == null)
            {
                MessageBox.Show("请先选择或创建一个项目。", "提示");
                return;
            }
            _vm.NewTaskTitle = NewTaskBox.Text;
            _vm.NewTaskDueDate = DueDatePicker.SelectedDate;
            var pi = PriorityCombo.SelectedIndex;
            // Combo index 0 maps to High and 2 maps to Low. Any other index, including 1 or -1 for
            // no selection, maps to Medium.
            _vm.NewTaskPriority = pi == 0 ? Priority.High : pi == 2 ? Priority.Low : Priority.Medium;
            _vm.AddTask();
            NewTaskBox.Clear();
            DueDatePicker.SelectedDate = null;
            // Index 1 is the Medium entry, matching the default in the mapping above.
            PriorityCombo.SelectedIndex = 1;
            RefreshTaskList();
        }

        private void TaskComplete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb && cb.Tag is TodoItem item)
            {
                // A null (indeterminate) check state counts as not completed.
                item.IsCompleted = cb.IsChecked == true;
                if (_vm.SelectedProject != null)
                    _vm.SelectedProject.RefreshProgress();
                // The item is changed directly rather than through the view model, so progress is
                // recalculated and the projects are saved here.
                DataService.Instance.SaveProjects();
                // When completed tasks are hidden, a task that was just ticked disappears from the
                // list on this refresh.
                RefreshTaskList();
                if (_vm.SelectedProject != null)
                    ProjectHeader.Text = _vm.SelectedProject.ProgressText;
            }
        }

        private void BtnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button)?.Tag as TodoItem;
            _vm.RemoveTask(item);
            RefreshTaskList();
        }

        private void BtnPullToToday_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button b && b.Tag is TodoItem item)
            {
                // The task stays in the project. The message below only confirms that it was added
                // to today's list.
                _vm.PullToToday(item);
                MessageBox.Show($"已将「{item.Title}」添加到今日待办！", "成功",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void ShowCompleted_Changed(object sender, RoutedEventArgs e)
        {
            // A null check state counts as unticked.
            _showCompleted = ShowCompletedChk.IsChecked == true;
            RefreshTaskList();
        }

        private void DueDatePicker_Changed(object sender, SelectionChangedEventArgs e) { }
        private void PriorityCombo_Changed(object sender, SelectionChangedEventArgs e) { }
    }
}
