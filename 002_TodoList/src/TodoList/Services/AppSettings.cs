using CommunityToolkit.Mvvm.ComponentModel;

namespace TodoList.Services;

/// <summary>
/// 应用程序设置模型
/// </summary>
public partial class AppSettings : ObservableObject
{
    /// <summary>
    /// 全局快捷键修饰键 (Control, Alt, Shift, Windows)
    /// </summary>
    [ObservableProperty]
    private string shortcutModifiers = "Control,Alt";

    /// <summary>
    /// 全局快捷键主键
    /// </summary>
    [ObservableProperty]
    private string shortcutKey = "A";
}
