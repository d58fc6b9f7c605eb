/*
 * Shows today's tasks in a small floating note window bound to a TodayTodoViewModel, with two
 * modes. Read mode hides the title bar and add area and lets overlap polling decide visibility.
 * Edit mode is entered by a global double-click reported by WindowHelper; it shows the editing
 * controls and keeps pushing keyboard focus into the new-task box. The window can also shrink to a
 * fixed capsule whose bottom-right corner stays where the expanded window's corner was. The
 * expanded size and position live in fields and are mirrored into DataService settings, so the
 * capsule size is never stored as the window size. Four DispatcherTimers drive periodic saving,
 * overlap polling, delayed edge hiding and edit-focus retries, while window dragging and task
 * reordering are handled by hand through mouse capture and DragDrop.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TodoList.Helpers;
using TodoList.Models;
using TodoList.ViewModels;
using TodoList.Services;
using System.Linq;
using DragDrop = System.Windows.DragDrop;
using Mouse = System.Windows.Input.Mouse;
using FormsCursor = System.Windows.Forms.Cursor;

namespace TodoList.Views
{
    public partial class FloatingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Capsule size in device-independent units. The capsule is anchored to the expanded
        /// window's bottom-right corner, so its Left is the expanded Left plus the expanded width
        /// minus 156.
        /// </summary>
        private const double CompactWindowWidth = 156;
        private const double CompactWindowHeight = 38;
        /// <summary>
        /// Floor for the expanded size: saved sizes below it are raised, and SetCompactMode only
        /// records the live Width/Height as the expanded size when they reach it.
        /// </summary>
        private const double ExpandedMinimumWidth = 200;
        private const double ExpandedMinimumHeight = 150;

        /// <summary>
        /// The Tasks collection of this view model feeds both the list and the done/total counters.
        /// </summary>
        private TodayTodoViewModel _vm;
        private bool _isEditMode = false;
        /// <summary>
        /// Row picked up by a drag handle; cleared on button release, on a drop, and after
        /// DoDragDrop returns.
        /// </summary>
        private TodoItem _dragItem = null;
        /// <summary>
        /// Press position relative to the window, compared against the system minimum drag
        /// distances before a drag starts.
        /// </summary>
        private Point _dragStartPoint;
        private bool _isDraggingWindow = false;
        /// <summary>
        /// Cursor position in screen device pixels at the press; Left/Top below are in
        /// device-independent units, so moves convert the delta before adding it.
        /// </summary>
        private Point _windowDragStartScreen;
        private double _windowDragStartLeft;
        private double _windowDragStartTop;
        private DispatcherTimer _edgeTimer;
        private DispatcherTimer _saveTimer;
        private DispatcherTimer _overlapTimer;
        private DispatcherTimer _editFocusTimer;
        /// <summary>
        /// Last overlap result; the poll only reapplies opacity when this value flips.
        /// </summary>
        private bool _isOverlapped = false;
        /// <summary>
        /// Re-entrancy guard: hiding the edit box while finishing an edit can make it lose focus,
        /// and LostFocus would otherwise call FinishTaskEdit a second time.
        /// </summary>
        private bool _isFinishingTaskEdit = false;
        private bool _isCompact = false;
        /// <summary>
        /// Set while ResizeWindow changes the size, so FloatingWindow_SizeChanged skips changes
        /// raised during that time instead of treating them as a user resize.
        /// </summary>
        private bool _isApplyingCompactSize = false;
        /// <summary>
        /// Counts focus attempts since edit mode began; paired with the count of consecutive
        /// successful checks below to decide when to stop retrying.
        /// </summary>
        private int _editFocusAttempts = 0;
        private int _editFocusStableChecks = 0;
        /// <summary>
        /// Position before the window slid to a screen edge, restored on the next MouseEnter.
        /// </summary>
        private double _hiddenX, _hiddenY;
        /// <summary>
        /// Last known expanded geometry, used to restore the window from the capsule and to convert
        /// capsule positions back to expanded ones.
        /// </summary>
        private double _expandedWidth;
        private double _expandedHeight;
        private double _expandedLeft;
        private double _expandedTop;
        private bool _hasExpandedSnapshot = false;
        private bool _hasExpandedPositionSnapshot = false;

        /// <summary>
        /// Read live from settings on every access; UpdateDynamicColors and RefreshSettings raise
        /// the change notification so bindings read it again.
        /// </summary>
        public double AppFontSize => DataService.Instance.Settings.FontSize;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Setup order matters: position and size come from settings before the event handlers and
        /// timers attach, so the initial sizing is not saved as a user resize.
        /// </summary>
        public FloatingWindow()
        {
            InitializeComponent();
            _vm = new TodayTodoViewModel();
            DataContext = _vm;
            // The default view filters rows through the view model's ShowTask; CheckBox_Click and
            // RefreshSettings refresh this view so the filter runs again.
            System.Windows.Data.CollectionViewSource.GetDefaultView(_vm.Tasks).Filter = _vm.ShowTask;

            var s = DataService.Instance.Settings;
            Left = s.FloatingWindowLeft;
            Top = s.FloatingWindowTop;
            _expandedLeft = Left;
            _expandedTop = Top;
            _hasExpandedPositionSnapshot = true;
            // A positive saved expanded size wins, otherwise the plain floating size is used, then
            // both are clamped. For example, an expanded width of 0 and a floating width of 180
            // gives 180, which is raised to 200.
            _expandedWidth = s.ExpandedWindowWidth > 0 ? s.ExpandedWindowWidth : s.FloatingWindowWidth;
            _expandedHeight = s.ExpandedWindowHeight > 0 ? s.ExpandedWindowHeight : s.FloatingWindowHeight;
            _expandedWidth = Math.Max(ExpandedMinimumWidth, _expandedWidth);
            _expandedHeight = Math.Max(ExpandedMinimumHeight, _expandedHeight);
            // After the two clamps above this always evaluates to true.
            _hasExpandedSnapshot = _expandedWidth >= ExpandedMinimumWidth && _expandedHeight >= ExpandedMinimumHeight;

            // 重启永远展示大便签，避免上次胶囊尺寸残留
            _isCompact = false;
            // Writes the compact flag back to false so the stored setting matches the expanded
            // window actually shown at startup.
            if (s.CompactMode)
            {
                s.CompactMode = false;
                DataService.Instance.SaveSettings();
            }

            // _isCompact is false at this point, so the expanded minimums and sizes are the ones
            // applied.
            MinWidth = _isCompact ? CompactWindowWidth : ExpandedMinimumWidth;
            MinHeight = _isCompact ? CompactWindowHeight : ExpandedMinimumHeight;
            Width = _isCompact ? CompactWindowWidth : _expandedWidth;
            Height = _isCompact ? CompactWindowHeight : _expandedHeight;
            Opacity = s.Opacity;
            RefreshWindowDragVisuals();
            UpdateDynamicColors();

            Loaded += FloatingWindow_Loaded;
            Closed += FloatingWindow_Closed;
            Deactivated += FloatingWindow_Deactivated;
            SizeChanged += FloatingWindow_SizeChanged;
            WindowHelper.WindowDoubleClicked += OnGlobalDoubleClick;

            // Not started here; CheckEdgeHide starts it after a drag ends near a screen edge.
            _edgeTimer = new DispatcherTimer();
            _edgeTimer.Interval = TimeSpan.FromMilliseconds(300);
            _edgeTimer.Tick += EdgeTimer_Tick;

            _saveTimer = new DispatcherTimer();
            _saveTimer.Interval = TimeSpan.FromSeconds(5);
            // Saves everything every five seconds, whether or not anything changed.
            _saveTimer.Tick += (sender, e) => DataService.Instance.SaveAll();
            _saveTimer.Start();

            _overlapTimer = new DispatcherTimer();
            _overlapTimer.Interval = TimeSpan.FromMilliseconds(500);
            _overlapTimer.Tick += OverlapTimer_Tick;
            _overlapTimer.Start();

            // Started only when edit mode is entered, and stopped once focus settles or the
            // attempts run out.
            _editFocusTimer = new DispatcherTimer();
            _editFocusTimer.Interval = TimeSpan.FromMilliseconds(120);
            _editFocusTimer.Tick += EditFocusTimer_Tick;

            UpdateTaskCount();
            // On every add, remove or move, the counters are updated and the list is scrolled to
            // the top once layout has run, which is why it is queued at Loaded priority rather
            // than called directly.
            _vm.Tasks.CollectionChanged += (sender, e) =>
            {
                UpdateTaskCount();
                Dispatcher.BeginInvoke(new Action(() => TaskScrollViewer.ScrollToTop()),
                    DispatcherPriority.Loaded);
            };
            RefreshCompactVisuals();
        }

        /// <summary>
        /// Parses the configured text colors into new brushes and stores them under fixed keys in
        /// the window's resources, adding each key the first time and replacing it after that. It
        /// then notifies AppFontSize so font bindings update in the same pass.
        /// </summary>
        public void UpdateDynamicColors()
        {
            var s = DataService.Instance.Settings;
            
            var mainColor = (Color)ColorConverter.ConvertFromString(s.GetTextColor());
            var mainBrush = new SolidColorBrush(mainColor);
            
            var compColor = (Color)ColorConverter.ConvertFromString(s.GetCompletedTextColor());
            var compBrush = new SolidColorBrush(compColor);

            if (!this.Resources.Contains("TextMainBrush"))
                this.Resources.Add("TextMainBrush", mainBrush);
            else 
                this.Resources["TextMainBrush"] = mainBrush;

            if (!this.Resources.Contains("TextCompletedBrush"))
                this.Resources.Add("TextCompletedBrush", compBrush);
            else
                this.Resources["TextCompletedBrush"] = compBrush;

            OnPropertyChanged(nameof(AppFontSize));
        }

        /// <summary>
        /// EnsureHandle creates the native window handle before the WindowHelper calls that take
        /// this window. The method then starts in read mode, keeps the window on screen, installs
        /// the mouse hook that reports double-clicks, and applies the current overlap state.
        /// </summary>
        private void FloatingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
            SetPenetrateMode(true);
            WindowHelper.ClampToScreen(this);
            WindowHelper.InstallMouseHook(this);
            RefreshCompactVisuals();
            UpdateForegroundAvoidance();
        }

        /// <summary>
        /// The static WindowDoubleClicked event would keep this closed window reachable, so its
        /// handler is removed together with the mouse hook. The timers are then stopped and a final
        /// save is made.
        /// </summary>
        private void FloatingWindow_Closed(object sender, EventArgs e)
        {
            WindowHelper.WindowDoubleClicked -= OnGlobalDoubleClick;
            WindowHelper.UninstallMouseHook();
            _saveTimer.Stop();
            _overlapTimer.Stop();
            _editFocusTimer.Stop();
            DataService.Instance.SaveAll();
        }

        /// <summary>
        /// Double-clicks do nothing in the capsule. In edit mode a double-click always leaves it.
        /// In read mode it only enters edit mode when no other window overlaps this one.
        /// </summary>
        private void OnGlobalDoubleClick(object sender, EventArgs e)
        {
            if (_isCompact)
                return;
            if (_isEditMode) { ExitEditMode(); return; }
            if (WindowHelper.IsOverlappedByOtherWindow(this)) return;
            ToggleEditMode();
        }

        /// <summary>
        /// Counts over the full Tasks collection, not the filtered view. With 2 of 5 tasks done,
        /// the main text reads "2/5 已完成" and the capsule shows "3项", the remaining count.
        /// </summary>
        private void UpdateTaskCount()
        {
            int total = _vm.Tasks.Count;
            int done = 0;
            foreach (var t in _vm.Tasks) if (t.IsCompleted) done++;
            TaskCountText.Text = $"{done}/{total} 已完成";
            if (CompactCountText != null)
                CompactCountText.Text = $"{total - done}项";
        }

        /// <summary>
        /// Polling pauses in edit mode so an overlapping window cannot hide the note while it is
        /// being edited.
        /// </summary>
        private void OverlapTimer_Tick(object sender, EventArgs e)
        {
            if (_isEditMode) return;
            bool overlapped = WindowHelper.IsOverlappedByAnyApplication(this);
            if (overlapped == _isOverlapped) return;
            _isOverlapped = overlapped;
            ApplyOverlapOpacity();
        }

        /// <summary>
        /// An overlapped note becomes click-through, non-topmost, fully transparent and is sent to
        /// the bottom; otherwise it is made clickable again, topmost, and given the configured
        /// opacity.
        /// </summary>
        private void ApplyOverlapOpacity()
        {
            if (_isEditMode)
                return;

            var s = DataService.Instance.Settings;
            if (_isOverlapped)
            {
                WindowHelper.SetClickThrough(this, true);
                Topmost = false;
                Opacity = 0.0;
                WindowHelper.SendToBottom(this);
            }
            else
            {
                WindowHelper.SetClickThrough(this, false);
                Topmost = true;
                Opacity = s.Opacity;
            }
        }

        /// <summary>
        /// Unlike the timer tick, this re-reads the overlap state and applies it even when the
        /// value has not changed.
        /// </summary>
        private void UpdateForegroundAvoidance()
        {
            if (_isEditMode)
                return;
            _isOverlapped = WindowHelper.IsOverlappedByAnyApplication(this);
            ApplyOverlapOpacity();
        }

        /// <summary>
        /// Leaves edit mode first, so a hidden window is never left with edit chrome or a running
        /// focus timer.
        /// </summary>
        public void HideToTray()
        {
            ExitEditMode();
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only takes activation when nothing overlaps it; an overlapped note stays transparent at
        /// the bottom.
        /// </summary>
        public void ShowFromTray()
        {
            ExitEditMode();
            Visibility = Visibility.Visible;
            UpdateForegroundAvoidance();
            if (!_isOverlapped) Activate();
        }

        private void BtnCornerToggle_Click(object sender, RoutedEventArgs e)
        {
            // Activating after an expand lets keyboard input reach the restored note right away.
            bool nextCompact = !_isCompact;
            SetCompactMode(nextCompact);
            if (!nextCompact)
                Activate();
        }

        /// <summary>
        /// Switches between capsule and expanded size, keeping the bottom-right corner fixed.
        /// Asking for the current mode only refreshes the visuals and saves nothing. The save
        /// argument decides whether the settings are written to disk at the end.
        /// </summary>
        private void SetCompactMode(bool compact, bool save = true)
        {
            if (compact == _isCompact)
            {
                RefreshCompactVisuals();
                return;
            }

            if (compact)
            {
                // Leaves edit mode first, so the edit controls and focus timer do not survive into
                // the capsule.
                ExitEditMode();
                // Only sizes that meet the expanded minimum are remembered; anything smaller keeps
                // the previous snapshot.
                if (Width >= ExpandedMinimumWidth)
                    _expandedWidth = Width;
                if (Height >= ExpandedMinimumHeight)
                    _expandedHeight = Height;
                // _isCompact is still false on this path, so the current position is always taken
                // as the expanded position.
                if (!_hasExpandedPositionSnapshot || !_isCompact)
                {
                    _expandedLeft = Left;
                    _expandedTop = Top;
                    _hasExpandedPositionSnapshot = true;
                }
                // Without a snapshot, each dimension falls back to the saved expanded value when
                // it meets the minimum, and to the plain floating value otherwise.
                if (!_hasExpandedSnapshot)
                {
                    var savedSettings = DataService.Instance.Settings;
                    if (_expandedWidth < ExpandedMinimumWidth)
                        _expandedWidth = savedSettings.ExpandedWindowWidth >= ExpandedMinimumWidth
                            ? savedSettings.ExpandedWindowWidth
                            : savedSettings.FloatingWindowWidth;
                    if (_expandedHeight < ExpandedMinimumHeight)
                        _expandedHeight = savedSettings.ExpandedWindowHeight >= ExpandedMinimumHeight
                            ? savedSettings.ExpandedWindowHeight
                            : savedSettings.FloatingWindowHeight;
                }
                _expandedWidth = Math.Max(ExpandedMinimumWidth, _expandedWidth);
                _expandedHeight = Math.Max(ExpandedMinimumHeight, _expandedHeight);
                _hasExpandedSnapshot = true;
                DataService.Instance.Settings.ExpandedWindowWidth = _expandedWidth;
                DataService.Instance.Settings.ExpandedWindowHeight = _expandedHeight;
                _isCompact = true;
                MinWidth = CompactWindowWidth;
                MinHeight = CompactWindowHeight;
                // Anchors the capsule's bottom-right corner. For an expanded window at (100, 100)
                // sized 300 by 400, the capsule goes to Left 244 and Top 462.
                Left = _expandedLeft + _expandedWidth - CompactWindowWidth;
                Top = _expandedTop + _expandedHeight - CompactWindowHeight;
                ResizeWindow(CompactWindowWidth, CompactWindowHeight);
            }
            else
            {
                // Restores the snapshot size when it meets the minimum, otherwise the saved
                // expanded size, otherwise the floating size, each clamped to the minimum.
                var s = DataService.Instance.Settings;
                double targetWidth = _expandedWidth >= ExpandedMinimumWidth
                    ? _expandedWidth
                    : (s.ExpandedWindowWidth >= ExpandedMinimumWidth ? s.ExpandedWindowWidth : s.FloatingWindowWidth);
                double targetHeight = _expandedHeight >= ExpandedMinimumHeight
                    ? _expandedHeight
                    : (s.ExpandedWindowHeight >= ExpandedMinimumHeight ? s.ExpandedWindowHeight : s.FloatingWindowHeight);
                targetWidth = Math.Max(ExpandedMinimumWidth, targetWidth);
                targetHeight = Math.Max(ExpandedMinimumHeight, targetHeight);

                _isCompact = false;
                MinWidth = ExpandedMinimumWidth;
                MinHeight = ExpandedMinimumHeight;
                // The size is applied before moving back to the remembered top-left corner.
                ResizeWindow(targetWidth, targetHeight);
                Left = _hasExpandedPositionSnapshot ? _expandedLeft : Left;
                Top = _hasExpandedPositionSnapshot ? _expandedTop : Top;
                _expandedWidth = targetWidth;
                _expandedHeight = targetHeight;
                _hasExpandedSnapshot = true;
            }
            RefreshCompactVisuals();
            UpdateForegroundAvoidance();

            // CompactMode is always recorded, but the floating size only in expanded mode, so the
            // capsule size is never persisted as the window size.
            var settings = DataService.Instance.Settings;
            settings.CompactMode = _isCompact;
            if (!_isCompact)
            {
                settings.FloatingWindowWidth = Width;
                settings.FloatingWindowHeight = Height;
            }
            if (save)
                DataService.Instance.SaveSettings();
        }

        /// <summary>
        /// Wraps the size change in the _isApplyingCompactSize flag; the finally block clears the
        /// flag even if applying the size throws.
        /// </summary>
        private void ResizeWindow(double width, double height)
        {
            _isApplyingCompactSize = true;
            try
            {
                Width = width;
                Height = height;
            }
            finally
            {
                _isApplyingCompactSize = false;
            }
        }

        /// <summary>
        /// Returns early when the named grids are not available. Otherwise it shows exactly one of
        /// the two layouts and sets the toggle's tooltip for the action a click would take.
        /// </summary>
        private void RefreshCompactVisuals()
        {
            if (MainGrid == null || CompactGrid == null)
                return;

            MainGrid.Visibility = _isCompact ? Visibility.Collapsed : Visibility.Visible;
            CompactGrid.Visibility = _isCompact ? Visibility.Visible : Visibility.Collapsed;
            if (BtnCornerToggle != null)
            {
                BtnCornerToggle.ToolTip = _isCompact ? "待办清单：恢复原始尺寸" : "待办清单：缩小为胶囊";
                BtnCornerToggle.Content = "待办清单";
            }

        }

        // ===== 编辑/阅读模式 =====
        private void ToggleEditMode()
        {
            _isEditMode = !_isEditMode;
            _vm.IsEditMode = _isEditMode;
            SetPenetrateMode(!_isEditMode);
        }

        /// <summary>
        /// Does nothing outside edit mode, which makes it safe to call on every path that leaves
        /// the note.
        /// </summary>
        private void ExitEditMode()
        {
            if (!_isEditMode) return;
            _isEditMode = false;
            _vm.IsEditMode = false;
            _editFocusTimer.Stop();
            SetPenetrateMode(true);
        }

        /// <summary>
        /// Both branches turn click-through off first. Read mode then hands opacity, topmost and
        /// click-through to the overlap logic. Callers must update _isEditMode before calling, or
        /// UpdateForegroundAvoidance would return early.
        /// </summary>
        private void SetPenetrateMode(bool penetrate)
        {
            if (penetrate)
            {
                WindowHelper.SetClickThrough(this, false);
                UpdateForegroundAvoidance();
                ModeIndicator.Fill = new SolidColorBrush(Color.FromRgb(0x44, 0x88, 0xFF));
                ModeIndicator.ToolTip = "阅读模式（双击切换为编辑模式）";

                TitleBar.Visibility = Visibility.Collapsed;
                AddTaskArea.Visibility = Visibility.Collapsed;

                MainBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0xE8, 0xE2, 0xD4));
                MainBorder.BorderThickness = new Thickness(1);
            }
            else
            {
                WindowHelper.SetClickThrough(this, false);
                Topmost = true;
                var s = DataService.Instance.Settings;
                // Edit mode keeps the note nearly opaque: a configured 0.6 becomes 0.95, while 1.0
                // stays 1.0.
                Opacity = s.Opacity < 0.95 ? 0.95 : s.Opacity;
                ModeIndicator.Fill = new SolidColorBrush(Color.FromRgb(0x44, 0xCC, 0x44));
                ModeIndicator.ToolTip = "编辑模式（点击窗口外退出 / 按 Esc）";

                TitleBar.Visibility = Visibility.Visible;
                AddTaskArea.Visibility = Visibility.Visible;

                MainBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x5B, 0xB8, 0xFF));
                MainBorder.BorderThickness = new Thickness(2);
                Dispatcher.BeginInvoke(new Action(() => TaskScrollViewer.ScrollToTop()),
                    DispatcherPriority.Loaded);
                // Counters are reset and the timer restarted, so each entry into edit mode gets a
                // fresh set of focus attempts.
                _editFocusAttempts = 0;
                _editFocusStableChecks = 0;
                _editFocusTimer.Stop();
                _editFocusTimer.Start();
            }
        }

        /// <summary>
        /// Every 120 ms it activates the window, focuses the new-task box and puts the caret at the
        /// end of its text. Two consecutive successful checks stop the timer. If five or more
        /// attempts have been made and the current tick failed, it gives up and leaves edit mode.
        /// For example, failures on ticks 1 to 4 followed by successes on 5 and 6 stop at tick 6,
        /// but a success on 4 followed by a failure on 5 exits edit mode.
        /// </summary>
        private void EditFocusTimer_Tick(object sender, EventArgs e)
        {
            if (!_isEditMode || !IsVisible)
            {
                _editFocusTimer.Stop();
                return;
            }

            _editFocusAttempts++;
            bool activated = WindowHelper.ActivateForKeyboardInput(this);
            bool requestedFocus = NewTaskBox.Focus();
            Keyboard.Focus(NewTaskBox);
            NewTaskBox.CaretIndex = NewTaskBox.Text?.Length ?? 0;
            NewTaskBox.SelectionLength = 0;

            if (activated && requestedFocus && NewTaskBox.IsKeyboardFocusWithin)
                _editFocusStableChecks++;
            else
                _editFocusStableChecks = 0;

            if (_editFocusStableChecks >= 2)
            {
                _editFocusTimer.Stop();
                return;
            }

            if (_editFocusAttempts >= 5 && _editFocusStableChecks == 0)
            {
                _editFocusTimer.Stop();
                ExitEditMode();
            }
        }

        // ===== 失焦退出 =====
        private void FloatingWindow_Deactivated(object sender, EventArgs e)
        {
            if (!_isEditMode) return;
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (!_isEditMode || IsActive) return;
                if (_editFocusTimer.IsEnabled) return;
                if (WindowHelper.IsInputMethodWindowForeground()) return;
                ExitEditMode();
            }));
        }

        /// <summary>
        /// Escape leaves edit mode and is marked handled; the base handler still runs afterwards.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && _isEditMode)
            {
                ExitEditMode();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        // ===== 拖动窗口 =====
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => BeginWindowDrag(e);

        /// <summary>
        /// Handling the preview event at window level lets presses on child elements inside either
        /// drag area start a window drag.
        /// </summary>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is DependencyObject source))
                return;

            bool isExpandedDrag = IsWithinDragArea(source, WindowDragArea);
            bool isCompactDrag = IsWithinDragArea(source, CompactDragArea);

            if (isExpandedDrag || isCompactDrag)
                BeginWindowDrag(e);
        }

        /// <summary>
        /// Walks up from the clicked element until it reaches the area or runs out of parents. It
        /// uses the visual parent for visuals and the logical parent for content elements such as
        /// text runs, which have no visual parent.
        /// </summary>
        private static bool IsWithinDragArea(DependencyObject source, DependencyObject area)
        {
            if (source == null || area == null)
                return false;

            DependencyObject current = source;
            while (current != null)
            {
                if (ReferenceEquals(current, area))
                    return true;

                current = current is Visual
                    ? VisualTreeHelper.GetParent(current)
                    : (current as FrameworkContentElement)?.Parent;
            }

            return false;
        }

        /// <summary>
        /// Only a fresh left press starts a drag. The window is made clickable and active, the
        /// start points are recorded, and the mouse is captured for the whole subtree so moves keep
        /// arriving even when the cursor leaves the window. The event is only handled when capture
        /// succeeded.
        /// </summary>
        private void BeginWindowDrag(MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left || e.ButtonState != MouseButtonState.Pressed)
                return;

            WindowHelper.SetClickThrough(this, false);
            if (!IsActive)
                Activate();

            _windowDragStartScreen = new Point(FormsCursor.Position.X, FormsCursor.Position.Y);
            _windowDragStartLeft = Left;
            _windowDragStartTop = Top;
            _isDraggingWindow = Mouse.Capture(this, CaptureMode.SubTree);
            if (_isDraggingWindow)
                e.Handled = true;
        }

        private void Window_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_isDraggingWindow)
                return;

            // A release that was never reported as a button-up still ends the drag here.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndWindowDrag();
                return;
            }

            var screenPoint = new Point(FormsCursor.Position.X, FormsCursor.Position.Y);
            var delta = screenPoint - _windowDragStartScreen;
            var source = PresentationSource.FromVisual(this);
            // The cursor delta is in device pixels and is converted to device-independent units;
            // at 150% scaling, a 30-pixel move becomes 20 units.
            if (source?.CompositionTarget != null)
                delta = source.CompositionTarget.TransformFromDevice.Transform(delta);
            Left = _windowDragStartLeft + delta.X;
            Top = _windowDragStartTop + delta.Y;
            e.Handled = true;
        }

        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDraggingWindow || e.ChangedButton != MouseButton.Left)
                return;

            EndWindowDrag();
            e.Handled = true;
        }

        /// <summary>
        /// Releases capture only if this window still holds it, then saves the new position.
        /// </summary>
        private void EndWindowDrag()
        {
            if (!_isDraggingWindow)
                return;

            _isDraggingWindow = false;
            if (Mouse.Captured == this)
                Mouse.Capture(null);
            SaveWindowPosition();
        }

        /// <summary>
        /// Stored positions are always expanded top-left corners. A capsule position is converted
        /// back by undoing the corner anchor: a capsule at (244, 462) with an expanded size of 300
        /// by 400 gives (100, 100). This is also what the next launch reads.
        /// </summary>
        private void SaveWindowPosition()
        {
            var s = DataService.Instance.Settings;
            if (_isCompact)
            {
                _expandedLeft = Left - _expandedWidth + CompactWindowWidth;
                _expandedTop = Top - _expandedHeight + CompactWindowHeight;
            }
            else
            {
                _expandedLeft = Left;
                _expandedTop = Top;
            }
            _hasExpandedPositionSnapshot = true;
            s.FloatingWindowLeft = _expandedLeft;
            s.FloatingWindowTop = _expandedTop;
            DataService.Instance.SaveSettings();
            CheckEdgeHide();
        }

        /// <summary>
        /// Gives both drag areas a move cursor and tooltip and shows the grip glyphs at full
        /// opacity; elements that are not available are skipped.
        /// </summary>
        private void RefreshWindowDragVisuals()
        {
            if (WindowDragArea != null)
            {
                WindowDragArea.Cursor = System.Windows.Input.Cursors.SizeAll;
                WindowDragArea.ToolTip = "按住拖动便签";
            }

            if (CompactDragArea != null)
            {
                CompactDragArea.Cursor = System.Windows.Input.Cursors.SizeAll;
                CompactDragArea.ToolTip = "按住拖动便签";
            }

            if (ExpandedDragGrip != null)
            {
                ExpandedDragGrip.Text = "⋮⋮  拖动";
                ExpandedDragGrip.Opacity = 1.0;
            }

            if (CompactDragGrip != null)
            {
                CompactDragGrip.Text = "⋮⋮";
                CompactDragGrip.Opacity = 1.0;
            }
        }

        // ===== 边缘隐藏 =====
        private void CheckEdgeHide()
        {
            // Only arms the 300 ms timer when the window lies within 15 units of an edge; the tick
            // checks again, so the window only hides if it is still at the edge.
            if (!DataService.Instance.Settings.EdgeHideEnabled) return;
            var edge = WindowHelper.GetEdgePosition(this, 15);
            if (edge != EdgePosition.None) _edgeTimer.Start();
        }

        private void EdgeTimer_Tick(object sender, EventArgs e)
        {
            // Stops first, so the check runs once per arming.
            _edgeTimer.Stop();
            if (!DataService.Instance.Settings.EdgeHideEnabled) return;
            var edge = WindowHelper.GetEdgePosition(this, 15);
            if (edge != EdgePosition.None) HideToEdge(edge);
        }

        /// <summary>
        /// Remembers the current position, then slides the window off the work area leaving an
        /// 8-unit strip visible; with a work area whose right edge is 1920, a right-edge hide sets
        /// Left to 1912. A MouseEnter handler is attached to bring it back.
        /// </summary>
        private void HideToEdge(EdgePosition edge)
        {
            _hiddenX = Left;
            _hiddenY = Top;
            var wa = SystemParameters.WorkArea;
            switch (edge)
            {
                case EdgePosition.Left:
                    Left = wa.Left - Width + 8;
                    break;
                case EdgePosition.Right:
                    Left = wa.Right - 8;
                    break;
                case EdgePosition.Top:
                    Top = wa.Top - Height + 8;
                    break;
                case EdgePosition.Bottom:
                    Top = wa.Bottom - 8;
                    break;
            }
            MouseEnter += ShowFromEdge;
        }

        private void ShowFromEdge(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Unsubscribes before restoring, so each hide is undone by exactly one mouse entry.
            MouseEnter -= ShowFromEdge;
            Left = _hiddenX;
            Top = _hiddenY;
        }

        /// <summary>
        /// Records a user resize of the expanded window as both the floating and the expanded size
        /// and saves it; changes during ResizeWindow or in capsule mode are ignored.
        /// </summary>
        private void FloatingWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_isApplyingCompactSize || _isCompact) return;
            var s = DataService.Instance.Settings;
            s.FloatingWindowWidth = Width;
            s.FloatingWindowHeight = Height;
            s.ExpandedWindowWidth = Width;
            s.ExpandedWindowHeight = Height;
            _expandedWidth = Width;
            _expandedHeight = Height;
            DataService.Instance.SaveSettings();
        }

        // ===== 拖拽列表项 =====
        private void TaskList_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Starts a Move drag once the pointer passes the system drag threshold. DoDragDrop
            // returns only when the drop finishes, after which the picked item is cleared.
            if (e.LeftButton != MouseButtonState.Pressed || _dragItem == null) return;
            var point = e.GetPosition(null);
            var diff = point - _dragStartPoint;
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                DragDrop.DoDragDrop(TaskList, _dragItem, DragDropEffects.Move);
                _dragItem = null;
            }
        }

        private void DragHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only single left clicks in edit mode arm a drag; marking the event handled stops the
            // same press from being used for anything else.
            if (!_isEditMode || e.ClickCount != 1 || e.LeftButton != MouseButtonState.Pressed) return;
            var fe = sender as FrameworkElement;
            if (fe != null)
            {
                _dragItem = fe.DataContext as TodoItem;
                _dragStartPoint = e.GetPosition(null);
                e.Handled = true;
            }
        }
        private void DragHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { _dragItem = null; }
        /// <summary>
        /// A drop on the list outside any row just disarms the drag.
        /// </summary>
        private void TaskList_Drop(object sender, DragEventArgs e) { _dragItem = null; }

        /// <summary>
        /// Moves the dragged task to the index of the row it was dropped on, so dropping index 4
        /// onto index 1 puts it at 1 and shifts rows 1 to 3 down. Drops on the item itself, or on
        /// rows not in the collection, are ignored. The move raises CollectionChanged, which
        /// updates the counters, and the task list is then saved.
        /// </summary>
        private void TaskRow_Drop(object sender, DragEventArgs e)
        {
            if (_dragItem == null) return;
            var fe = sender as FrameworkElement;
            var target = fe?.DataContext as TodoItem;
            if (target == null || target == _dragItem) return;
            int oldIndex = _vm.Tasks.IndexOf(_dragItem);
            int newIndex = _vm.Tasks.IndexOf(target);
            if (oldIndex < 0 || newIndex < 0) return;
            _vm.Tasks.Move(oldIndex, newIndex);
            DataService.Instance.SaveTodayTasks();
            _dragItem = null;
        }

        private void DeleteTask_Click(object sender, RoutedEventArgs e)
        {
            // The delete button carries its task in Tag, not DataContext.
            if (sender is Button btn)
            {
                var task = btn.Tag as TodoItem;
                if (task != null)
                {
                    _vm.RemoveTask(task);
                    UpdateTaskCount();
                }
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Saves, recounts and refreshes the view so that ShowTask is evaluated again for the
            // changed item.
            if (sender is CheckBox cb)
            {
                var task = cb.DataContext as TodoItem;
                if (task != null)
                {
                    DataService.Instance.SaveTodayTasks();
                    UpdateTaskCount();
                    System.Windows.Data.CollectionViewSource.GetDefaultView(_vm.Tasks).Refresh();
                }
            }
        }

        // ===== 文本内联编辑 =====
        private void TaskText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Works only in edit mode and needs an EditBox in the same Grid as the text.
            if (!_isEditMode) return;
            var textBlock = sender as TextBlock;
            if (textBlock == null) return;
            var grid = textBlock.Parent as Grid;
            if (grid == null) return;
            var editBox = grid.FindName("EditBox") as TextBox;
            if (editBox == null) return;

            // The screen point is captured before the text block is collapsed, while its layout is
            // still valid.
            var screenPoint = textBlock.PointToScreen(e.GetPosition(textBlock));
            textBlock.Visibility = Visibility.Collapsed;
            editBox.Visibility = Visibility.Visible;
            e.Handled = true;

            // Deferred to Input priority so the edit box is visible and laid out. The click point
            // is then mapped to a character index, and the caret goes to the end when no index is
            // found.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                editBox.Focus();
                editBox.UpdateLayout();
                var localPoint = editBox.PointFromScreen(screenPoint);
                int index = editBox.GetCharacterIndexFromPoint(localPoint, true);
                if (index < 0)
                    index = editBox.Text?.Length ?? 0;
                editBox.CaretIndex = index;
                editBox.SelectionLength = 0;
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Enter commits the edit and Escape discards it; both are marked handled.
        /// </summary>
        private void EditBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FinishTaskEdit(sender as TextBox, commit: true);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                FinishTaskEdit(sender as TextBox, commit: false);
                e.Handled = true;
            }
        }
        private void EditBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus commits, unless a finish is already in progress and caused this focus
            // loss.
            if (!_isFinishingTaskEdit) FinishTaskEdit(sender as TextBox, commit: true);
        }

        /// <summary>
        /// Trims the text and commits only a non-empty result: "  buy milk " is saved as "buy
        /// milk", while all-space input or a cancel reloads the item's current value through the
        /// binding. Either way it swaps back to the text block, and the finally block always clears
        /// the guard.
        /// </summary>
        private void FinishTaskEdit(TextBox editBox, bool commit)
        {
            if (editBox == null || _isFinishingTaskEdit) return;
            _isFinishingTaskEdit = true;
            try
            {
                var binding = editBox.GetBindingExpression(TextBox.TextProperty);
                var item = editBox.DataContext as TodoItem;
                string text = (editBox.Text ?? string.Empty).Trim();

                if (commit && item != null && text.Length > 0)
                {
                    editBox.Text = text;
                    binding?.UpdateSource();
                    DataService.Instance.SaveTodayTasks();
                }
                else
                {
                    binding?.UpdateTarget();
                }

                editBox.Visibility = Visibility.Collapsed;
                var grid = editBox.Parent as Grid;
                if (grid != null)
                {
                    var textBlock = grid.FindName("TaskText") as TextBlock;
                    if (textBlock != null) textBlock.Visibility = Visibility.Visible;
                }
            }
            finally
            {
                _isFinishingTaskEdit = false;
            }
        }

        // ===== 窗口增删整理（编辑模式内始终可用）=====
        private void NewTaskBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter hands the new task to the view model and recounts; Escape only clears the
            // typed text.
            if (e.Key == Key.Return)
            {
                _vm.AddTask();
                UpdateTaskCount();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                NewTaskBox.Text = "";
                e.Handled = true;
            }
        }
        private void NewTaskBox_GotFocus(object sender, RoutedEventArgs e) { }

        private void NewTaskBox_LostFocus(object sender, RoutedEventArgs e) { }
        /// <summary>
        /// Refocuses the entry box after adding, so the next task can be typed right away.
        /// </summary>
        private void BtnAddTask_Click(object sender, RoutedEventArgs e)
        {
            _vm.AddTask();
            UpdateTaskCount();
            NewTaskBox.Focus();
        }

        /// <summary>
        /// Reapplies everything that depends on settings: opacity (through the overlap logic in
        /// read mode, the 0.95 floor in edit mode), text colors, font size, the filter, and the
        /// list layout.
        /// </summary>
        public void RefreshSettings()
        {
            var s = DataService.Instance.Settings;
            if (!_isEditMode)
            {
                ApplyOverlapOpacity();
            }
            else
            {
                Opacity = s.Opacity < 0.95 ? 0.95 : s.Opacity;
            }
            UpdateDynamicColors();
            OnPropertyChanged(nameof(AppFontSize));
            System.Windows.Data.CollectionViewSource.GetDefaultView(_vm.Tasks).Refresh();
            TaskList.InvalidateMeasure();
            TaskList.UpdateLayout();
        }

        /// <summary>
        /// Stops the periodic save and saves once more; base.OnClosed then raises Closed, which
        /// runs FloatingWindow_Closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _saveTimer.Stop();
            DataService.Instance.SaveAll();
            base.OnClosed(e);
        }
    }
}
