using System.Collections.ObjectModel;
using TodoList.Models;
using TodoList.Services;

namespace TodoList.ViewModels;

/// <summary>
/// 悬浮便签的今日待办；所有修改立即保存
/// </summary>
public class TodayTodoViewModel : BaseViewModel
{
    private readonly DataService _data = DataService.Instance;

    public ObservableCollection<TodoItem> Tasks => _data.TodayTasks;

    private bool _isEditMode;
    public bool IsEditMode
    {
        get => _isEditMode;
        set { _isEditMode = value; OnPropertyChanged(); }
    }

    private string? _newTaskText;
    public string? NewTaskText
    {
        get => _newTaskText;
        set { _newTaskText = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// The trimmed text becomes a new task at the top of the list; blank text adds nothing.
    /// </summary>
    public void AddTask()
    {
        if (string.IsNullOrWhiteSpace(NewTaskText)) return;
        Tasks.Insert(0, new TodoItem { Title = NewTaskText!.Trim() });
        NewTaskText = "";
        _data.SaveTodayTasks();
    }

    public void RemoveTask(TodoItem task)
    {
        Tasks.Remove(task);
        _data.SaveTodayTasks();
    }

    /// <summary>
    /// The filter of the note's list: completed tasks are hidden when ShowCompletedTasks is off.
    /// </summary>
    public bool ShowTask(object item) => _data.Settings.ShowCompletedTasks || !((TodoItem)item).IsCompleted;
}
