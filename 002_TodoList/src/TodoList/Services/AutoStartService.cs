/*
 * Turns start-at-login on or off by writing a quoted path to this assembly under the current
 * user's Run registry key, or by deleting it. It counts as enabled only when the stored path, with
 * its quotes trimmed, matches the assembly location ignoring case. Any registry error is treated
 * as disabled.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace TodoList.Services;

/// <summary>
/// 开机自启：当前用户 Run 注册表项中的程序路径
/// </summary>
public static class AutoStartService
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "TodoList";

    private static string ExePath => Assembly.GetExecutingAssembly().Location;

    public static bool IsAutoStartEnabled()
    {
        try
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
                return key?.GetValue(ValueName) is string path
                    && string.Equals(path.Trim('"'), ExePath, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Writes or removes the entry; returns the state actually in force afterwards.
    /// </summary>
    public static bool SetAutoStart(bool enable)
    {
        try
        {
            // CreateSubKey opens the Run key, or creates it if it is absent, so that writing does
            // not fail on a missing key.
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (enable)
                    key.SetValue(ValueName, "\"" + ExePath + "\"");
                else
                    key.DeleteValue(ValueName, false);
            }
        }
        catch (Exception)
        {
        }
        // Errors while writing are swallowed, so re-reading the key is how the caller learns
        // whether the change took effect.
        return IsAutoStartEnabled();
    }
}
