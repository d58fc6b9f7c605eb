using System.Collections.Generic;
using System.Threading.Tasks;
using TodoList.Models;

namespace TodoList.Services;

/// <summary>
/// Implemented here by SqliteDataService; callers depend only on this contract, so another storage
/// backend can replace it.
/// </summary>
public interface IDataService
{
    /// <summary>
    /// 从本地/或 云端 载入任务的主要方式
    /// </summary>
    Task<List<TodoItem>> LoadTasksAsync();

    /// <summary>
    /// 增量保存或更新单本
    /// </summary>
    Task SaveTaskAsync(TodoItem task);

    /// <summary>
    /// 全量边界保存
    /// </summary>
    Task SaveAllAsync(List<TodoItem> tasks);

    /// <summary>
    /// 删除特定任务
    /// </summary>
    Task DeleteTaskAsync(string id);
}
