/*
 * Gives view models INotifyPropertyChanged. A property setter calls OnPropertyChanged() with no
 * argument, and CallerMemberName fills in the setter's property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TodoList.ViewModels;

/// <summary>
/// 视图模型基类：属性变更通知
/// </summary>
public abstract class BaseViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
