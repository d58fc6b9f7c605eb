/*
 * Drives the long-term projects view. It exposes the project list held by the shared DataService
 * and tracks the selected project and task, along with input fields for new items. Each edit is
 * wrapped in a command. Task edits change the selected project's task list, then call
 * RefreshProgress, then SaveProjects, so the shown progress and stored data follow each change.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TodoList.Models;
using TodoList.Services;

namespace TodoList.ViewModels;

public class LongTermViewModel : BaseViewModel
{
    /// <summary>
    /// Same singleton the settings view model uses, so Projects here is the very collection
    /// DataService adds to, removes from and saves.
    /// </summary>
    private readonly DataService _data = DataService.Instance;

    public ObservableCollection<Project> Projects => _data.Projects;

    private Project? _selectedProject;
    public Project? SelectedProject
    {
        get => _selectedProject;
        // CurrentTasks is derived from the selection, so its change notice is raised here too;
        // otherwise the task list would keep showing the previous project's tasks.
        set { _selectedProject = value; OnPropertyChanged(); OnPropertyChanged(nameof(CurrentTasks)); }
    }

    private TodoItem? _selectedTask;
    public TodoItem? SelectedTask
    {
        get => _selectedTask;
        set { _selectedTask = value; OnPropertyChanged(); }
    }

    private string? _newProjectName;
    public string? NewProjectName
    {
        get => _newProjectName;
        set { _newProjectName = value; OnPropertyChanged(); }
    }

    private string? _newTaskTitle;
    public string? NewTaskTitle
    {
        get => _newTaskTitle;
        set { _newTaskTitle = value; OnPropertyChanged(); }
    }

    private DateTime? _newTaskDueDate;
    public DateTime? NewTaskDueDate
    {
        get => _newTaskDueDate;
        set { _newTaskDueDate = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Defaults to Medium and is not reset by AddTask, so consecutive tasks keep the last chosen
    /// priority.
    /// </summary>
    private Priority _newTaskPriority = Priority.Medium;
    public Priority NewTaskPriority
    {
        get => _newTaskPriority;
        set { _newTaskPriority = value; OnPropertyChanged(); }
    }

    public ObservableCollection<TodoItem>? CurrentTasks => SelectedProject?.Tasks;

    /// <summary>
    /// Each getter builds a new RelayCommand. The CanExecute lambdas read the input fields, so
    /// adding stays disabled until a non-blank name or title is entered, and for tasks until a
    /// project is selected.
    /// </summary>
    public ICommand AddProjectCommand => new RelayCommand(_ => AddProject(), _ => !string.IsNullOrWhiteSpace(NewProjectName));
    public ICommand RemoveProjectCommand => new RelayCommand(param => RemoveProject(param as Project));
    public ICommand AddTaskCommand => new RelayCommand(_ => AddTask(), _ => SelectedProject != null && !string.IsNullOrWhiteSpace(NewTaskTitle));
    public ICommand RemoveTaskCommand => new RelayCommand(param => RemoveTask(param as TodoItem));
    public ICommand ToggleCompleteCommand => new RelayCommand(param => ToggleComplete(param as TodoItem));
    public ICommand PullToTodayCommand => new RelayCommand(param => PullToToday(param as TodoItem), param => param != null);

    public void AddProject()
    {
        if (string.IsNullOrWhiteSpace(NewProjectName)) return;
        // SortOrder appends at the end: with two existing projects the new one gets 2.
        var project = new Project { Name = NewProjectName.Trim(), SortOrder = Projects.Count };
        _data.AddProject(project);
        // Selecting the new project switches CurrentTasks to its empty task list.
        SelectedProject = project;
        NewProjectName = "";
    }

    public void RemoveProject(Project? project)
    {
        if (project == null) return;
        _data.RemoveProject(project);
        // If the removed project was selected, selection falls back to the first remaining
        // project, or null when none remain.
        if (SelectedProject == project)
            SelectedProject = Projects.Count > 0 ? Projects[0] : null;
    }

    public void AddTask()
    {
        if (SelectedProject == null || string.IsNullOrWhiteSpace(NewTaskTitle)) return;
        var task = new TodoItem
        {
            Title = NewTaskTitle.Trim(),
            DueDate = NewTaskDueDate,
            Priority = NewTaskPriority,
            SortOrder = SelectedProject.Tasks.Count
        };
        SelectedProject.Tasks.Add(task);
        // Progress is recomputed from the changed list before saving. Title and due date are then
        // cleared, but priority is kept.
        SelectedProject.RefreshProgress();
        _data.SaveProjects();
        NewTaskTitle = "";
        NewTaskDueDate = null;
    }

    public void RemoveTask(TodoItem? task)
    {
        if (task == null || SelectedProject == null) return;
        SelectedProject.Tasks.Remove(task);
        SelectedProject.RefreshProgress();
        _data.SaveProjects();
    }

    public void ToggleComplete(TodoItem? task)
    {
        if (task == null) return;
        task.IsCompleted = !task.IsCompleted;
        // Recomputes the selected project's progress, whichever project the toggled task belongs
        // to.
        SelectedProject?.RefreshProgress();
        _data.SaveProjects();
    }

    public void PullToToday(TodoItem? task)
    {
        if (task == null) return;
        // Only hands the task to DataService; nothing here removes it from the project, refreshes
        // progress or saves.
        _data.PullToToday(task);
    }

    /// <summary>
    /// For tasks already edited in place: it takes their values as they are and only recomputes
    /// progress and saves.
    /// </summary>
    public void UpdateTask(TodoItem? task)
    {
        if (task == null) return;
        SelectedProject?.RefreshProgress();
        _data.SaveProjects();
    }
}
