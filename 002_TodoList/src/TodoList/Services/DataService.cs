using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using TodoList.Models;

namespace TodoList.Services;

/// <summary>
/// 数据服务：设置、今日待办与长期项目的加载和保存。
/// settings.json lies in the user's application data folder (TodoListApp); today.json and
/// longterm.json in Settings.DataPath when it is set, else beside the settings. Every file holds
/// the models' data contracts as JSON.
/// </summary>
public class DataService
{
    public const string SettingsFile = "settings.json";
    public const string TodayFile = "today.json";
    public const string LongTermFile = "longterm.json";

    private static DataService? _instance;
    public static DataService Instance => _instance ??= new DataService(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TodoListApp"));

    private readonly string _settingsFolder;

    public Models.AppSettings Settings { get; }
    public ObservableCollection<TodoItem> TodayTasks { get; } = new ObservableCollection<TodoItem>();
    public ObservableCollection<Project> Projects { get; } = new ObservableCollection<Project>();

    /// <summary>导出成功时新建的备份目录</summary>
    public string? LastExportDirectory { get; private set; }

    /// <summary>导入成功时，导入前数据的安全备份目录</summary>
    public string? LastImportSafetyBackupDirectory { get; private set; }

    public DataService(string settingsFolder)
    {
        _settingsFolder = settingsFolder;
        Settings = ReadJson<Models.AppSettings>(Path.Combine(settingsFolder, SettingsFile)) ?? new Models.AppSettings();
        Replace(TodayTasks, ReadJson<List<TodoItem>>(Path.Combine(DataFolder, TodayFile)));
        Replace(Projects, ReadJson<List<Project>>(Path.Combine(DataFolder, LongTermFile)));

        // 每日重置：新一天首次加载时移除已完成的今日任务
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        if (Settings.AutoResetDaily && Settings.LastResetDate != today)
        {
            foreach (var done in TodayTasks.Where(t => t.IsCompleted).ToList())
                TodayTasks.Remove(done);
            Settings.LastResetDate = today;
            SaveSettings();
            SaveTodayTasks();
        }
    }

    public string DataFolder => string.IsNullOrWhiteSpace(Settings.DataPath) ? _settingsFolder : Settings.DataPath;

    public void SaveAll()
    {
        SaveSettings();
        SaveTodayTasks();
        SaveProjects();
    }

    public void SaveSettings() => WriteJson(Path.Combine(_settingsFolder, SettingsFile), Settings);

    /// <summary>False when the file could not be written.</summary>
    public bool SaveTodayTasks() => WriteJson(Path.Combine(DataFolder, TodayFile), TodayTasks.ToList());

    public bool SaveProjects() => WriteJson(Path.Combine(DataFolder, LongTermFile), Projects.ToList());

    public void AddProject(Project project)
    {
        Projects.Add(project);
        SaveProjects();
    }

    public void RemoveProject(Project project)
    {
        Projects.Remove(project);
        SaveProjects();
    }

    /// <summary>长期任务的副本加入今日待办的顶部</summary>
    public void PullToToday(TodoItem task)
    {
        TodayTasks.Insert(0, task.Clone());
        SaveTodayTasks();
    }

    /// <summary>
    /// Writes the data into a new backup folder inside the chosen one.
    /// </summary>
    public bool ExportData(string folder)
    {
        string directory = Path.Combine(folder, "TodoList-backup-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
        if (!WriteBackup(directory)) return false;
        LastExportDirectory = directory;
        return true;
    }

    /// <summary>
    /// Loads today.json and/or longterm.json of the folder into the running lists. At least one
    /// must be valid; the current data is first saved to a safety backup beside it, and on any
    /// failure the lists keep or get back what they held.
    /// </summary>
    public bool ImportData(string folder)
    {
        var today = ReadJson<List<TodoItem>>(Path.Combine(folder, TodayFile));
        var projects = ReadJson<List<Project>>(Path.Combine(folder, LongTermFile));
        if (today == null && projects == null) return false;

        string backup = Path.Combine(DataFolder, "backup", "before-import-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
        if (!WriteBackup(backup)) return false;

        var oldToday = TodayTasks.ToList();
        var oldProjects = Projects.ToList();
        Replace(TodayTasks, today);
        Replace(Projects, projects);
        if (!SaveTodayTasks() || !SaveProjects())
        {
            Replace(TodayTasks, oldToday);
            Replace(Projects, oldProjects);
            SaveAll();
            return false;
        }
        LastImportSafetyBackupDirectory = backup;
        return true;
    }

    private bool WriteBackup(string directory) =>
        WriteJson(Path.Combine(directory, TodayFile), TodayTasks.ToList())
        && WriteJson(Path.Combine(directory, LongTermFile), Projects.ToList())
        && WriteJson(Path.Combine(directory, SettingsFile), Settings);

    /// <summary>A null list leaves the collection as it is.</summary>
    private static void Replace<T>(ObservableCollection<T> collection, List<T>? items)
    {
        if (items == null) return;
        collection.Clear();
        foreach (var item in items) collection.Add(item);
    }

    /// <summary>The file's object, or null when it is missing or not valid.</summary>
    private static T? ReadJson<T>(string path) where T : class
    {
        try
        {
            using (var stream = File.OpenRead(path))
                return new DataContractJsonSerializer(typeof(T)).ReadObject(stream) as T;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Serialises first, so a failure leaves the old file whole; false when nothing was written.</summary>
    private static bool WriteJson<T>(string path, T value)
    {
        try
        {
            var buffer = new MemoryStream();
            new DataContractJsonSerializer(typeof(T)).WriteObject(buffer, value);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, buffer.ToArray());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
