using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using TodoList.Models;

namespace TodoList.Services;

/// <summary>
/// 基于 SQLite 数据库的待办事项数据服务实现
/// </summary>
public class SqliteDataService : IDataService
{
    private readonly SQLiteAsyncConnection _database;

    public SqliteDataService()
    {
        var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // 建议根目录保持一致
        var directory = Path.Combine(appDataPath, "TodoListApp");
        Directory.CreateDirectory(directory);
        
        var dbPath = Path.Combine(directory, "TodoList.sqlite");
        _database = new SQLiteAsyncConnection(dbPath);
        // Blocks on the async call so the table exists before any other method runs; on a UI
        // thread this can stall construction. ImplicitPK makes the Id property the primary key.
        _ = _database.CreateTableAsync<TodoItem>(CreateFlags.ImplicitPK).Result;
    }

    /// <summary>
    /// 从数据库载入任务
    /// </summary>
    public async Task<List<TodoItem>> LoadTasksAsync()
    {
        return await _database.Table<TodoItem>().ToListAsync();
    }

    /// <summary>
    /// 保存单个任务
    /// </summary>
    public async Task SaveTaskAsync(TodoItem task)
    {
        await _database.InsertOrReplaceAsync(task);
    }

    /// <summary>
    /// 全量保存任务
    /// </summary>
    public async Task SaveAllAsync(List<TodoItem> tasks)
    {
        // All rows are written in one transaction: if any insert throws, none of this batch is
        // kept. An empty list commits nothing.
        await _database.RunInTransactionAsync(tran =>
        {
            foreach (var task in tasks)
            {
                // InsertOrReplace matches on the primary key, so an existing row is overwritten
                // and a new one added; rows absent from the list are not removed.
                tran.InsertOrReplace(task);
            }
        });
    }

    /// <summary>
    /// 删除任务
    /// </summary>
    public async Task DeleteTaskAsync(string id)
    {
        // Deletes by primary key; an id with no row deletes nothing and does not throw.
        await _database.DeleteAsync<TodoItem>(id);
    }
}
