using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using TodoList.Helpers;
using TodoList.Models;
using TodoList.Services;
using AppSettings = TodoList.Models.AppSettings;
using TodoList.Views;

namespace TodoList
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Created in SetupTrayIcon, so it stays null if startup returns before that point; OnExit
        /// checks for this.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _trayIcon;
        /// <summary>
        /// ToggleFloatingWindow replaces it with a new window once the current one is no longer
        /// loaded.
        /// </summary>
        private FloatingWindow _floatingWindow;
        /// <summary>
        /// Held for the whole process lifetime so a second launch finds the name taken.
        /// </summary>
        private Mutex _singleInstanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 检查 .NET Framework 版本
            if (!CheckDotNetFramework())
            {
                var result = MessageBox.Show(
                    "检测到您的系统未安装 .NET Framework 4.5 或更高版本。\n\n" +
                    "Todo List 需要 .NET Framework 4.5+ 才能运行。\n\n" +
                    "点击「是」将打开微软官方下载页面，\n" +
                    "下载安装后重新启动本程序即可。",
                    "缺少运行环境",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    Process.Start("https://dotnet.microsoft.com/download/dotnet-framework/net48");
                }

                // Shutdown only queues the exit, so the return is what stops the mutex, tray icon
                // and window from being created.
                Shutdown();
                return;
            }

            // 单实例检查（支持 TODOLIST_MUTEX_NAME 环境变量用于测试隔离）
            bool createdNew;
            string mutexName = Environment.GetEnvironmentVariable("TODOLIST_MUTEX_NAME");
            // A blank or whitespace-only variable counts as unset, so the default name is used.
            if (string.IsNullOrWhiteSpace(mutexName))
            {
                mutexName = "TodoSticky_SingleInstance";
            }
            // Asks to own the mutex at once; createdNew is false when a mutex with this name
            // already exists, which means another instance is running.
            _singleInstanceMutex = new Mutex(true, mutexName, out createdNew);
            if (!createdNew)
            {
                MessageBox.Show("Todo List 已经在运行中。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }

            // 加载应用图标
            string icoPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "Resources",
                "app.ico"
            );
            // Creates the Resources folder beside the executable if needed, so SaveIco has a
            // directory to write into; an existing folder is left as is.
            Directory.CreateDirectory(Path.GetDirectoryName(icoPath));
            if (!File.Exists(icoPath))
            {
                // 保存图标文件
                IconHelper.SaveIco(icoPath);
            }

            // 创建系统托盘图标
            SetupTrayIcon(icoPath);

            // 显示悬浮窗
            _floatingWindow = new FloatingWindow();
            _floatingWindow.Show();

            // 应用设置
            AppSettings settings = DataService.Instance.Settings;
            // Only turns auto-start on; when the setting is false, no call is made here.
            if (settings.AutoStart)
            {
                AutoStartService.SetAutoStart(true);
            }
        }

        /// <summary>
        /// 设置系统托盘图标和菜单
        /// </summary>
        private void SetupTrayIcon(string icoPath)
        {
            // 尝试多种来源加载图标
            System.Drawing.Icon icon = null;
            // The empty catch swallows any load error, leaving icon null so the generated icon is
            // used instead.
            try
            {
                // 优先使用 .ico 文件
                if (File.Exists(icoPath))
                {
                    icon = new System.Drawing.Icon(icoPath, 16, 16);
                }
            }
            catch { }

            // 如果 .ico 文件加载失败，用代码生成图标
            if (icon == null)
            {
                icon = IconHelper.CreateStickyNoteIcon(16);
            }

            _trayIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = icon,
                Text = "Todo List · 待办事项便签",
                Visible = true
            };

            // 创建右键菜单（默认中文）
            var contextMenu = new System.Windows.Forms.ContextMenu();

            var toggleItem = new System.Windows.Forms.MenuItem("显示/隐藏悬浮窗");
            toggleItem.Click += (s, ev) => ToggleFloatingWindow();
            contextMenu.MenuItems.Add(toggleItem);

            // A "-" caption makes WinForms draw a separator line instead of a clickable item.
            contextMenu.MenuItems.Add("-");

            var settingsItem = new System.Windows.Forms.MenuItem("设置");
            settingsItem.Click += (s, ev) => ShowSettings();
            contextMenu.MenuItems.Add(settingsItem);

            contextMenu.MenuItems.Add("-");

            var exitItem = new System.Windows.Forms.MenuItem("退出");
            exitItem.Click += (s, ev) => ExitApp();
            contextMenu.MenuItems.Add(exitItem);

            _trayIcon.ContextMenu = contextMenu;

            // 双击托盘图标：显示/隐藏悬浮窗
            _trayIcon.DoubleClick += (s, ev) => ToggleFloatingWindow();
        }

        /// <summary>
        /// 切换悬浮窗显示/隐藏
        /// </summary>
        private void ToggleFloatingWindow()
        {
            // Invoke runs the body synchronously on the WPF dispatcher thread, so the windows are
            // only touched from the thread that owns them.
            Dispatcher.Invoke(() =>
            {
                // 悬浮窗已被关闭，重新创建
                if (_floatingWindow == null || !_floatingWindow.IsLoaded)
                {
                    _floatingWindow = new FloatingWindow();
                    _floatingWindow.Show();
                    return;
                }

                if (_floatingWindow.Visibility == Visibility.Visible)
                {
                    _floatingWindow.HideToTray();
                }
                else
                {
                    _floatingWindow.ShowFromTray();
                }
            });
        }

        /// <summary>
        /// 显示设置窗口
        /// </summary>
        private void ShowSettings()
        {
            Dispatcher.Invoke(() =>
            {
                SettingsWindow settingsWindow = new SettingsWindow();
                // ShowDialog blocks until the settings window closes, so the refresh below runs
                // only after it is dismissed.
                settingsWindow.ShowDialog();

                // 设置后刷新悬浮窗
                if (_floatingWindow != null && _floatingWindow.IsLoaded)
                {
                    _floatingWindow.RefreshSettings();
                }
            });
        }

        /// <summary>
        /// 退出应用
        /// </summary>
        private void ExitApp()
        {
            // Shutdown below raises OnExit, which also saves and disposes the tray icon.
            DataService.Instance.SaveAll();
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            System.Windows.Application.Current.Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            DataService.Instance.SaveAll();
            if (_trayIcon != null)
            {
                _trayIcon.Dispose();
            }
            if (_singleInstanceMutex != null)
            {
                // Releases this process's handle to the named mutex; setting the field to null
                // keeps a second pass from touching it.
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
            base.OnExit(e);
        }

        /// <summary>
        /// 检查系统是否安装了 .NET Framework 4.5 或更高版本
        /// Release key 对应版本:
        ///   .NET Framework 4.5:  378389
        ///   .NET Framework 4.5.1: 378675
        ///   .NET Framework 4.5.2: 379893
        ///   .NET Framework 4.6:   393295
        ///   .NET Framework 4.6.1: 394254
        ///   .NET Framework 4.6.2: 394802
        ///   .NET Framework 4.7:   460798
        ///   .NET Framework 4.8:   528040+
        /// </summary>
        private static bool CheckDotNetFramework()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    // OpenSubKey returns null when the v4 Full key is absent, and that is treated
                    // as no 4.5+ install.
                    if (key == null) return false;

                    var releaseValue = key.GetValue("Release");
                    if (releaseValue == null) return false;

                    // The unboxing cast expects a DWORD; any other stored type throws and goes to
                    // the catch below, as do registry access errors.
                    int release = (int)releaseValue;
                    // .NET 4.5 的 release 值为 378389 或更高
                    return release >= 378389;
                }
            }
            catch
            {
                // 注册表读取失败时，尝试检查 .NET 4.0 CLR 是否可用
                // 如果 WPF 程序能启动到这里，至少说明 .NET 4.0+ 已安装
                try
                {
                    // 检查 WPF 核心程序集是否可用
                    System.Reflection.Assembly.Load("PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    // The 4.0 PresentationFramework assembly loaded by its full name, so the check
                    // passes without a registry answer.
                    return true;
                }
                catch
                {
                    // Neither the registry nor the assembly probe worked, so OnStartup shows the
                    // missing-runtime prompt.
                    return false;
                }
            }
        }
    }
}
