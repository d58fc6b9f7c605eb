/*
 * Holds the user's saved preferences as a data contract: window geometry, opacity, theme, font,
 * text shade, behavior switches, hotkey strings, the last reset date and the data path. The
 * constructor sets every default, and two helper methods turn TextColorIntensity into hex gray
 * color strings, one for normal task text and one for completed task text. The properties are
 * plain auto-properties, so changing one raises no PropertyChanged event.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace TodoList.Models
{
    /// <summary>
    /// 应用设置模型
    /// </summary>
    [DataContract]
    public class AppSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// 悬浮窗位置（左）
        /// </summary>
        [DataMember]
        public double FloatingWindowLeft { get; set; }

        /// <summary>
        /// 悬浮窗位置（上）
        /// </summary>
        [DataMember]
        public double FloatingWindowTop { get; set; }

        /// <summary>
        /// 悬浮窗宽度
        /// </summary>
        [DataMember]
        public double FloatingWindowWidth { get; set; }

        /// <summary>
        /// 悬浮窗高度
        /// </summary>
        [DataMember]
        public double FloatingWindowHeight { get; set; }

        /// <summary>
        /// 展开窗口宽度（用于最大化恢复）
        /// </summary>
        [DataMember]
        public double ExpandedWindowWidth { get; set; }

        /// <summary>
        /// 展开窗口高度（用于最大化恢复）
        /// </summary>
        [DataMember]
        public double ExpandedWindowHeight { get; set; }

        /// <summary>
        /// 是否处于紧凑模式
        /// </summary>
        [DataMember]
        public bool CompactMode { get; set; }

        /// <summary>
        /// 窗口透明度 (0.1 - 1.0)
        /// </summary>
        [DataMember]
        public double Opacity { get; set; }

        /// <summary>
        /// 重叠穿透的透明度 (0 - 0.9)
        /// 当悬浮窗与其他窗口重叠时，降低透明度方便查看底层窗口
        /// </summary>
        [DataMember]
        public double OverlapOpacity { get; set; }

        /// <summary>
        /// 是否黑色主题
        /// </summary>
        [DataMember]
        public bool IsDarkTheme { get; set; }

        /// <summary>
        /// 字体大小 (12 - 24)
        /// </summary>
        [DataMember]
        public double FontSize { get; set; }

        /// <summary>
        /// 字体族
        /// </summary>
        [DataMember]
        public string FontFamily { get; set; }

        /// <summary>
        /// 文字颜色深浅 (0.0 - 1.0)，0 最浅，1 最深
        /// </summary>
        [DataMember]
        public double TextColorIntensity { get; set; }

        /// <summary>
        /// 开机自启
        /// </summary>
        [DataMember]
        public bool AutoStart { get; set; }

        /// <summary>
        /// 是否显示已完成的任务
        /// </summary>
        [DataMember]
        public bool ShowCompletedTasks { get; set; }

        /// <summary>
        /// 每天首次打开日程待办自动重置
        /// </summary>
        [DataMember]
        public bool AutoResetDaily { get; set; }

        /// <summary>
        /// 窗口是否锁定
        /// </summary>
        [DataMember]
        public bool WindowLocked { get; set; }

        /// <summary>
        /// 边缘贴附自动隐藏
        /// </summary>
        [DataMember]
        public bool EdgeHideEnabled { get; set; }

        /// <summary>
        /// 快捷键 - 切换模式
        /// </summary>
        [DataMember]
        public string HotkeyToggleMode { get; set; }

        /// <summary>
        /// 快捷键 - 显示/隐藏窗口
        /// </summary>
        [DataMember]
        public string HotkeyToggleWindow { get; set; }

        /// <summary>
        /// 上次重置日期
        /// </summary>
        [DataMember]
        public string LastResetDate { get; set; }

        /// <summary>
        /// 数据文件路径
        /// </summary>
        [DataMember]
        public string DataPath { get; set; }

        /// <summary>
        /// Data-contract serializers create instances without running constructors, so these
        /// defaults apply to objects built with new; a deserialized object holds the stored member
        /// values and CLR defaults (zero, false, null) for any that are absent.
        /// </summary>
        public AppSettings()
        {
            FloatingWindowLeft = 100;
            FloatingWindowTop = 100;
            FloatingWindowWidth = 260;
            FloatingWindowHeight = 300;
            ExpandedWindowWidth = 0;
            ExpandedWindowHeight = 0;
            CompactMode = false;
            Opacity = 0.85;
            OverlapOpacity = 0;
            IsDarkTheme = false;
            FontSize = 14;
            FontFamily = "Microsoft YaHei";
            TextColorIntensity = 0.8;
            AutoStart = false;
            ShowCompletedTasks = true;
            AutoResetDaily = true;
            WindowLocked = false;
            EdgeHideEnabled = true;
            // Hotkeys are kept as text in a modifier+key form; nothing in this class parses them.
            HotkeyToggleMode = "Ctrl+Alt+T";
            HotkeyToggleWindow = "Ctrl+Alt+W";
            LastResetDate = "";
            DataPath = "";
        }

        /// <summary>
        /// 获取计算后的灰色文字颜色
        /// 范围：#909090(最浅/强度0) ~ #000000(最深/强度1)
        /// </summary>
        public string GetTextColor()
        {
            // 最浅灰: 144,144,144 (#909090)
            // 最深: 0,0,0 (#000000)
            // 强度从 0 到 1 时从最浅过渡到最深
            int gray = (int)(144 - (TextColorIntensity * 144));
            // The cast truncates toward zero: intensity 0.8 gives 144 - 115.2 = 28.8, truncated to
            // 28 = 0x1C, which gives #1C1C1C. The repeated {0:X2} placeholder puts the same value
            // in all three channels. Nothing clamps the intensity, so the 0–1 range is a
            // precondition for a six-digit color.
            return string.Format("#{0:X2}{0:X2}{0:X2}", gray);
        }

        /// <summary>
        /// 获取已完成任务的文字颜色（比普通文字稍浅）
        /// 范围：#B0B0B0(强度0) ~ #505050(强度1)
        /// </summary>
        public string GetCompletedTextColor()
        {
            // 最浅灰: 176,176,176 (#B0B0B0)
            // 最深灰: 80,80,80 (#505050)
            int gray = (int)(176 - (TextColorIntensity * 96));
            // Uses a narrower 96-step span that starts at 176: intensity 0.8 gives 176 - 76.8 =
            // 99.2, truncated to 99 = 0x63, which gives #636363. At intensity 1 it stops at 80
            // (#505050) rather than black, so completed text stays lighter than normal text.
            return string.Format("#{0:X2}{0:X2}{0:X2}", gray);
        }

        /// <summary>
        /// Part of INotifyPropertyChanged; OnPropertyChanged is the only code that raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
