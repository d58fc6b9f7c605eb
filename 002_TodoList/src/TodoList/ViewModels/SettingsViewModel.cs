/*
 * Binds the settings page to the shared DataService settings and to AutoStartService. It also runs
 * data export and import through a folder picker. Changes are written with SaveSettings. Export
 * and import report their result in a message box that names the directory DataService recorded.
 */
using System.Windows;
using System.Windows.Input;
using TodoList.Models;
using TodoList.Services;
using AppSettings = TodoList.Models.AppSettings;

namespace TodoList.ViewModels;

public class SettingsViewModel : BaseViewModel
{
    private readonly DataService _data = DataService.Instance;

    public AppSettings Settings => _data.Settings;

    public bool AutoStart
    {
        // Read live from AutoStartService rather than from Settings, so the value reflects the
        // system's current state.
        get => AutoStartService.IsAutoStartEnabled();
        set
        {
            // Settings stores what SetAutoStart returns, not the requested value, and that result
            // is what gets saved.
            var enabled = AutoStartService.SetAutoStart(value);
            Settings.AutoStart = enabled;
            OnPropertyChanged();
            _data.SaveSettings();
        }
    }

    public ICommand SaveCommand => new RelayCommand(_ => Save());
    public ICommand ExportCommand => new RelayCommand(_ => Export());
    public ICommand ImportCommand => new RelayCommand(_ => Import());

    public void Save()
    {
        _data.SaveSettings();
    }

    public void Export()
    {
        var dlg = new System.Windows.Forms.FolderBrowserDialog();
        dlg.Description = "选择导出目录";
        // Nothing runs unless a folder is confirmed; on success the message includes
        // LastExportDirectory.
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            var ok = _data.ExportData(dlg.SelectedPath);
            MessageBox.Show(ok
                    ? $"数据导出成功！\n\n备份目录：\n{_data.LastExportDirectory}"
                    : "导出失败，请重试。原数据未被删除。");
        }
    }

    public void Import()
    {
        var dlg = new System.Windows.Forms.FolderBrowserDialog();
        dlg.Description = "选择包含备份数据的目录";
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // On success the message includes LastImportSafetyBackupDirectory, where the data from
            // before the import was saved.
            var ok = _data.ImportData(dlg.SelectedPath);
            MessageBox.Show(ok
                    ? $"数据导入成功！\n\n导入前的数据已保存在：\n{_data.LastImportSafetyBackupDirectory}"
                    : "导入失败。请选择包含有效 today.json 或 longterm.json 的备份目录；现有数据会尽量保持或恢复。无需重启应用。");
        }
    }
}
