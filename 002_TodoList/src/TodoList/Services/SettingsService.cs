/*
 * Reads user preferences from a JSON file in the roaming app-data folder once at construction and
 * writes them back on request; callers change the single Settings instance, then call SaveSettings
 * to persist it.
 */
using System;
using System.IO;
using System.Text.Json;

namespace TodoList.Services;

/// <summary>
/// 设置服务：负责加载和保存用户首选项
/// </summary>
public class SettingsService
{
    private readonly string _filePath;

    /// <summary>
    /// 当前加载的设置实例
    /// </summary>
    public AppSettings Settings { get; private set; }

    public SettingsService()
    {
        var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var directory = Path.Combine(appDataPath, "TodoListApp");
        // CreateDirectory does nothing if the folder already exists, so the later write always has
        // a folder.
        Directory.CreateDirectory(directory);
        _filePath = Path.Combine(directory, "settings.json");

        Settings = LoadSettings();
    }

    private AppSettings LoadSettings()
    {
        // A missing file, a null result or any read or parse error all give the defaults,
        // Control,Alt plus A.
        if (!File.Exists(_filePath)) return new AppSettings();

        try
        {
            var json = File.ReadAllText(_filePath);
            return JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
        }
        catch
        {
            return new AppSettings();
        }
    }

    /// <summary>
    /// 将当前设置保存到 JSON 文件
    /// </summary>
    public void SaveSettings()
    {
        try
        {
            var options = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(Settings, options);
            // Any error here is swallowed, so a failed save keeps the old file and the caller is
            // never told.
            File.WriteAllText(_filePath, json);
        }
        catch
        {
            // Fail silently for settings
        }
    }
}
