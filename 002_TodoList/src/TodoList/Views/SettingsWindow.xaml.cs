/*
 * Shows the stored settings in the controls, previews the text colour, and writes the control
 * values back only when Save is clicked. Moving a slider updates only its label and preview;
 * nothing is applied until BtnSave_Click copies every control into DataService.Instance.Settings,
 * saves them and tells the first open FloatingWindow to reload them. Auto-start is kept apart: its
 * checkbox shows the actual system state, and what gets stored is the result of applying it, not
 * the request. Export and import are passed on to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TodoList.ViewModels;
using TodoList.Models;
using TodoList.Services;

namespace TodoList.Views
{
    public partial class SettingsWindow : Window
    {
        private SettingsViewModel _vm;

        public SettingsWindow()
        {
            InitializeComponent();
            _vm = new SettingsViewModel();
            DataContext = _vm;

            var s = DataService.Instance.Settings;
            OpacitySlider.Value = s.Opacity;
            // Opacity is stored as a fraction, and the cast truncates, so 0.856 shows as 85%.
            OpacityValueText.Text = ((int)(s.Opacity * 100)) + "%";
            // The checkbox reads the live auto-start state from AutoStartService rather than the
            // saved AutoStart flag.
            AutoStartChk.IsChecked = AutoStartService.IsAutoStartEnabled();
            ShowCompletedChk.IsChecked = s.ShowCompletedTasks;
            AutoResetChk.IsChecked = s.AutoResetDaily;
            EdgeHideChk.IsChecked = s.EdgeHideEnabled;
            DataPathBox.Text = s.DataPath;
            var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            VersionText.Text = $"v{v.Major}.{v.Minor}.{v.Build} | 完全本地运行 · 隐私优先";

            SetFontSizeCombo(s.FontSize);
            ColorIntensitySlider.Value = s.TextColorIntensity;
            UpdateColorPreview();
        }

        /// <summary>
        /// Matches by string, comparing each item's Tag with fontSize.ToString(). For example, 14
        /// matches a Tag of "14". When nothing matches, the item at index 4 is selected.
        /// </summary>
        private void SetFontSizeCombo(double fontSize)
        {
            foreach (ComboBoxItem item in FontSizeCombo.Items)
            {
                if (item.Tag != null && item.Tag.ToString() == fontSize.ToString())
                {
                    FontSizeCombo.SelectedItem = item;
                    return;
                }
            }
            FontSizeCombo.SelectedIndex = 4;
        }

        private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The null check covers ValueChanged firing during InitializeComponent, before the
            // text element has been created.
            if (OpacityValueText != null)
                OpacityValueText.Text = ((int)(e.NewValue * 100)) + "%";
        }

        private void ColorIntensitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ColorIntensityValueText != null)
                ColorIntensityValueText.Text = ((int)(e.NewValue * 100)) + "%";
            UpdateColorPreview();
        }

        /// <summary>
        /// Maps intensity to a grey level: 0 gives 144 (#909090), 0.5 gives 72 (#484848) and 1
        /// gives 0 (#000000). If the built string cannot be converted, the catch leaves the
        /// previous foreground in place.
        /// </summary>
        private void UpdateColorPreview()
        {
            var intensity = ColorIntensitySlider.Value;
            var r = (int)(144 - intensity * 144);
            string hex = $"#{r:X2}{r:X2}{r:X2}";
            try
            {
                ColorPreviewText.Foreground = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
            }
            catch { }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var s = DataService.Instance.Settings;
            s.Opacity = OpacitySlider.Value;
            // OverlapOpacity is set to 0 on every save, whatever its previous value.
            s.OverlapOpacity = 0;
            s.ShowCompletedTasks = ShowCompletedChk.IsChecked == true;
            s.AutoResetDaily = AutoResetChk.IsChecked == true;
            s.EdgeHideEnabled = EdgeHideChk.IsChecked == true;
            s.DataPath = DataPathBox.Text;
            s.TextColorIntensity = ColorIntensitySlider.Value;

            // The font size changes only when the selected item's Tag parses as a number, so an
            // unparsable Tag keeps the previous size.
            if (FontSizeCombo.SelectedItem != null)
            {
                if (FontSizeCombo.SelectedItem is ComboBoxItem selectedItem
                    && selectedItem.Tag != null
                    && double.TryParse(selectedItem.Tag.ToString(), out double size))
                    s.FontSize = size;
            }

            bool autoStartRequested = AutoStartChk.IsChecked == true;
            // SetAutoStart reports whether the change took effect, and that result, not the
            // checkbox, is what gets stored.
            bool autoStartApplied = AutoStartService.SetAutoStart(autoStartRequested);
            s.AutoStart = autoStartApplied;
            DataService.Instance.SaveSettings();

            // Only the first FloatingWindow found is refreshed, after the settings have been
            // saved.
            foreach (Window w in System.Windows.Application.Current.Windows)
            {
                if (w is FloatingWindow fw)
                {
                    fw.RefreshSettings();
                    break;
                }
            }

            // A failed auto-start request gets a warning while the other settings still count as
            // saved.
            if (autoStartRequested && !autoStartApplied)
            {
                MessageBox.Show("其他设置已保存，但开机启动项写入失败。请确认当前程序位于可访问的本地目录后重试。",
                    "开机启动未生效", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show("设置已保存！", "成功", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        private void BtnBrowseDataPath_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms folder dialog. Disposing it is handled by the using
            // declaration.
            using var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "选择数据存储目录";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                DataPathBox.Text = dialog.SelectedPath;
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e) => _vm.Export();
        private void BtnImport_Click(object sender, RoutedEventArgs e) => _vm.Import();
    }
}
