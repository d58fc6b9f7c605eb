/*
 * Wraps Win32 and DWM calls for a WPF window that sits on the desktop. A global low-level mouse
 * hook, added by InstallMouseHook and removed by UninstallMouseHook, watches left-button presses
 * anywhere on screen and keeps the last press in static fields. When two presses land inside the
 * window close together in time and space, it raises WindowDoubleClicked on the window's
 * dispatcher. Several predicates judge whether other top-level windows cover this one: by cursor,
 * by Z-order siblings, by the foreground window, or by sampling a grid of points. All of them skip
 * shell window classes, and the public ones return false on any exception. Other helpers change Z
 * order, activation, the click-through style and position within the work area; all state is
 * static, so the hook tracks one window at a time.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace TodoList.Helpers
{
    public static class WindowHelper
    {
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        // 鼠标底层钩子
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int DOUBLE_CLICK_TIME_MS = 600;  // 双击最大时间间隔（毫秒）
        private const int DOUBLE_CLICK_DISTANCE = 15;  // 双击最大距离（像素）
        /// <summary>
        /// Holds the hook delegate for as long as the hook may call it; it is created once and
        /// reused if the hook is installed again.
        /// </summary>
        private static LowLevelMouseProc? _hookProc;
        /// <summary>
        /// Handle returned by SetWindowsHookEx; IntPtr.Zero means no hook is installed, which both
        /// InstallMouseHook and UninstallMouseHook test.
        /// </summary>
        private static IntPtr _hookId = IntPtr.Zero;
        /// <summary>
        /// Window whose dispatcher raises WindowDoubleClicked; null after UninstallMouseHook, in
        /// which case a detected pair is passed on like any other press.
        /// </summary>
        private static Window? _ourWindow;
        /// <summary>
        /// Handle cached at install time so the hook callback can hit-test without touching the WPF
        /// object.
        /// </summary>
        private static IntPtr _ourHwnd = IntPtr.Zero;
        /// <summary>
        /// Time of the first press of a possible pair; DateTime.MinValue means none is pending, so
        /// the next press inside the window can only start a pair.
        /// </summary>
        private static DateTime _lastClick = DateTime.MinValue;
        /// <summary>
        /// Screen position of that first press, compared with the second press on each axis
        /// separately.
        /// </summary>
        private static POINT _lastPos;

        // 用于 WindowFromPoint 判断当前是不是“本窗口”
        private const uint GA_ROOT = 2;

        // 窗口定位
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_FRAMECHANGED = 0x0020;
        private const uint GW_HWNDNEXT = 2;
        private const uint GW_HWNDPREV = 3;
        private const uint GW_OWNER = 4;

        // DWM
        private const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;
        private const int DWMWA_CLOAKED = 14;

        /// <summary>
        /// Passed as the insert-after handle to SetWindowPos in SendToBottom to place a window at
        /// the bottom of the Z order.
        /// </summary>
        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);

        /// <summary>
        /// Screen coordinates in pixels, laid out as the Win32 POINT expected by GetCursorPos and
        /// WindowFromPoint.
        /// </summary>
        private struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Screen edges in pixels as the Win32 RECT; width is Right minus Left and height is Bottom
        /// minus Top.
        /// </summary>
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #region DllImports

        private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx")]
        private static extern IntPtr SetWindowsHookEx(int id, LowLevelMouseProc fn,
            IntPtr hMod, uint tid);

        [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int n,
            IntPtr w, IntPtr l);

        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT p);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr h, out RECT r);
        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
        private static extern IntPtr WindowFromPoint(POINT p);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SetActiveWindow")]
        private static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SetFocus")]
        private static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "BringWindowToTop")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        /// <summary>
        /// Same entry point as the declaration above, declared again so the owning process id comes
        /// back through an out parameter.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint GetWindowThreadProcessIdWithProcess(IntPtr hWnd, out uint processId);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll", EntryPoint = "AttachThreadInput")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AttachThreadInput(uint sourceThreadId, uint targetThreadId, bool attach);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
            int x, int y, int width, int height, uint flags);

        [DllImport("user32.dll", EntryPoint = "GetAncestor")]
        private static extern IntPtr GetAncestor(IntPtr h, uint flags);

        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr h, StringBuilder s, int n);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr h, int idx);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr h, int idx, int v);

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto)]
        private static extern IntPtr GetModuleHandle(string s);

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr h);

        [DllImport("user32.dll", EntryPoint = "IntersectRect")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IntersectRect(out RECT lprcDst, ref RECT lprcSrc1, ref RECT lprcSrc2);

        /// <summary>
        /// Two signatures for one DWM function, one for int attributes such as cloaking and one for
        /// rect attributes; a return of 0 means success and is checked by every caller.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmGetWindowAttribute")]
        private static extern int DwmGetWindowAttributeInt(IntPtr h, int attr, out int val, int sz);

        [DllImport("dwmapi.dll", EntryPoint = "DwmGetWindowAttribute")]
        private static extern int DwmGetWindowAttributeRect(IntPtr h, int attr, out RECT val, int sz);

        [DllImport("user32.dll", EntryPoint = "GetWindow")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", EntryPoint = "GetShellWindow")]
        private static extern IntPtr GetShellWindow();

        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        private static extern IntPtr GetDesktopWindow();

        #endregion

        /// <summary>
        /// 当检测到本进程窗口被双击（整个桌面范围内捕获）时触发
        /// 注意：handler 在 WPF Dispatcher 线程上执行，无需额外 Invoke
        /// </summary>
        public static event EventHandler? WindowDoubleClicked;

        /// <summary>
        /// 安装全局鼠标钩子（WH_MOUSE_LL）
        /// 可以捕获整个桌面的鼠标事件，包括点击屏幕上其他程序的窗口
        /// </summary>
        public static void InstallMouseHook(Window window)
        {
            // Stored even when a hook already exists, so a later call retargets double-click
            // detection to another window without reinstalling.
            _ourWindow = window;
            // EnsureHandle creates the native window if it does not exist yet, so the hook has a
            // handle to hit-test from the first click.
            _ourHwnd = new WindowInteropHelper(window).EnsureHandle();

            // 必须用字段保持对委托的引用，防止 GC 收集
            _hookProc ??= HookCallback;

            // The guard keeps repeated calls from stacking hooks; thread id 0 with the process
            // module handle asks for a desktop-wide low-level hook.
            if (_hookId == IntPtr.Zero)
            {
                _hookId = SetWindowsHookEx(WH_MOUSE_LL, _hookProc,
                    GetModuleHandle(null), 0);
            }
        }

        /// <summary>
        /// 判断鼠标所在位置是否被其他窗口（桌面与任务栏除外）覆盖。
        /// </summary>
        public static bool IsOverlappedByOtherWindow(Window window)
        {
            try
            {
                // Only the single point under the cursor is tested, not the window's whole area.
                if (!GetCursorPos(out POINT cursorPoint))
                {
                    return false;
                }

                IntPtr pointHwnd = WindowFromPoint(cursorPoint);
                if (pointHwnd == IntPtr.Zero)
                {
                    return false;
                }

                // Child controls are mapped to their top-level window, so a control inside this
                // window counts as this window; if GetAncestor fails, the hit window itself is
                // used.
                IntPtr pointRoot = GetAncestor(pointHwnd, GA_ROOT);
                if (pointRoot == IntPtr.Zero)
                {
                    pointRoot = pointHwnd;
                }

                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                if (pointRoot == hwnd)
                {
                    return false;
                }

                var classNameBuilder = new StringBuilder(256);
                GetClassName(pointRoot, classNameBuilder, classNameBuilder.Capacity);
                string pointClassName = classNameBuilder.ToString();
                // These names are matched exactly and case-sensitively, unlike
                // IsShellOrTransientClass; an empty name, as when GetClassName fails, also counts
                // as not covering.
                if (pointClassName == "Progman" || pointClassName == "WorkerW" || pointClassName == "Shell_TrayWnd" || pointClassName == "")
                {
                    return false;
                }

                // The cursor is not checked against this window's rectangle, so the result
                // concerns whatever top-level window lies under the cursor.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true on the first window above this one in the Z order that is visible, not
        /// cloaked, not of a listed shell class and shares a nonempty area with this window's
        /// rectangle; otherwise false.
        /// </summary>
        public static bool IsWindowAreaOverlapped(Window window)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero)
                {
                    return false;
                }

                if (!GetWindowRect(hwnd, out RECT targetRect))
                {
                    return false;
                }

                // GW_HWNDPREV walks up the Z order, to windows above this one. Each sibling
                // found here lies on top, and visible overlap with it is counted.
                IntPtr sibling = GetWindow(hwnd, GW_HWNDPREV);
                while (sibling != IntPtr.Zero)
                {
                    if (IsWindowVisible(sibling))
                    {
                        // A failed DWM query (hr not 0) counts as not cloaked, so that sibling is
                        // still considered.
                        int hr = DwmGetWindowAttributeInt(sibling, DWMWA_CLOAKED, out int cloaked, Marshal.SizeOf(typeof(int)));
                        bool isCloaked = hr == 0 && cloaked != 0;
                        if (!isCloaked)
                        {
                            var sb = new StringBuilder(256);
                            GetClassName(sibling, sb, sb.Capacity);
                            string className = sb.ToString();
                            // The width and height tests require at least one shared pixel; for
                            // example rects spanning 0..100 and 100..200 only touch, give Right
                            // equal to Left, and are not counted.
                            if (className != "Progman" && className != "WorkerW" && className != "Shell_TrayWnd" && className != ""
                                && GetWindowRect(sibling, out RECT siblingRect)
                                && IntersectRect(out RECT intersection, ref targetRect, ref siblingRect)
                                && intersection.Right > intersection.Left
                                && intersection.Bottom > intersection.Top)
                            {
                                return true;
                            }
                        }
                    }

                    sibling = GetWindow(sibling, GW_HWNDPREV);
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only when the foreground window belongs to another top-level window that is
        /// visible, not minimized, not cloaked, not a listed shell class and overlapping this
        /// window's rectangle by a positive area; any failed lookup yields false.
        /// </summary>
        public static bool ShouldYieldToForegroundWindow(Window window)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                IntPtr foregroundWindow = GetForegroundWindow();
                if (hwnd == IntPtr.Zero || foregroundWindow == IntPtr.Zero || foregroundWindow == hwnd)
                {
                    return false;
                }

                // Compared by root so that focus on a child inside this window does not count as
                // another window.
                IntPtr foregroundRoot = GetAncestor(foregroundWindow, GA_ROOT);
                if (foregroundRoot == IntPtr.Zero || foregroundRoot == hwnd || !IsWindowVisible(foregroundRoot) || IsIconic(foregroundRoot))
                {
                    return false;
                }

                var classNameBuilder = new StringBuilder(256);
                GetClassName(foregroundRoot, classNameBuilder, classNameBuilder.Capacity);
                string foregroundClassName = classNameBuilder.ToString();
                if (foregroundClassName == "Progman" || foregroundClassName == "WorkerW" || foregroundClassName == "Shell_TrayWnd" || foregroundClassName == "")
                {
                    return false;
                }

                int cloakResult = DwmGetWindowAttributeInt(foregroundRoot, DWMWA_CLOAKED, out int cloakedValue, Marshal.SizeOf(typeof(int)));
                if (cloakResult == 0 && cloakedValue != 0)
                {
                    return false;
                }

                if (!GetWindowRect(hwnd, out RECT targetRect) || !GetWindowRect(foregroundRoot, out RECT foregroundRect))
                {
                    return false;
                }

                return IntersectRect(out RECT intersection, ref targetRect, ref foregroundRect)
                    && intersection.Right > intersection.Left
                    && intersection.Bottom > intersection.Top;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pure decision over facts gathered by the caller, with no Win32 calls. It rejects hidden,
        /// minimized, cloaked, same-process and shell-handle windows, shell or transient class
        /// names, windows under 2 pixels in either dimension, and overlaps under 2 by 2 pixels.
        /// Example: a 300 by 1 window fails the size test, while a 400 by 300 window sharing a 2 by
        /// 2 region passes.
        /// </summary>
        internal static bool ShouldTreatAsOccludingCandidate(bool isVisible, bool isMinimized, bool isCloaked, bool isSameProcess,
            string className, bool isShellHandle, bool isToolWindow, bool isClickThroughWindow, bool hasOwner,
            int windowWidth, int windowHeight, int intersectionWidth, int intersectionHeight)
        {
            if (!isVisible || isMinimized || isCloaked || isSameProcess || isShellHandle)
            {
                return false;
            }

            if (IsShellOrTransientClass(className))
            {
                return false;
            }

            if (windowWidth < 2 || windowHeight < 2)
            {
                return false;
            }

            return intersectionWidth >= 2 && intersectionHeight >= 2;
        }

        private static bool IsShellOrTransientClass(string className)
        {
            // Null, empty or whitespace names count as shell or transient, so a window whose class
            // could not be read never counts as covering.
            if (string.IsNullOrWhiteSpace(className))
            {
                return true;
            }

            // Exact names compare ignoring case; the later checks are substring matches, also
            // ignoring case, so any class name containing one of those fragments matches.
            return className.Equals("Progman", StringComparison.OrdinalIgnoreCase)
                || className.Equals("WorkerW", StringComparison.OrdinalIgnoreCase)
                || className.Equals("Shell_TrayWnd", StringComparison.OrdinalIgnoreCase)
                || className.Equals("Shell_SecondaryTrayWnd", StringComparison.OrdinalIgnoreCase)
                || className.Equals("TFollowDesktopClass", StringComparison.OrdinalIgnoreCase)
                || className.Equals("tooltips_class32", StringComparison.OrdinalIgnoreCase)
                || className.Equals("SysShadow", StringComparison.OrdinalIgnoreCase)
                || className.Equals("#32768", StringComparison.OrdinalIgnoreCase)
                || className.IndexOf("IME", StringComparison.OrdinalIgnoreCase) >= 0
                || className.IndexOf("InputMethod", StringComparison.OrdinalIgnoreCase) >= 0
                || className.IndexOf("InputIndicator", StringComparison.OrdinalIgnoreCase) >= 0
                || className.IndexOf("Input Indicator", StringComparison.OrdinalIgnoreCase) >= 0
                || className.IndexOf("Cicero", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Prefers the DWM extended frame bounds and falls back to GetWindowRect when the DWM call
        /// fails or gives an empty rect; returns false only if neither yields a positive width and
        /// height.
        /// </summary>
        private static bool TryGetVisibleWindowRect(IntPtr hwnd, out RECT rect)
        {
            rect = default;
            int result = DwmGetWindowAttributeRect(hwnd, DWMWA_EXTENDED_FRAME_BOUNDS, out RECT visibleRect, Marshal.SizeOf(typeof(RECT)));
            if (result == 0 && visibleRect.Right > visibleRect.Left && visibleRect.Bottom > visibleRect.Top)
            {
                rect = visibleRect;
                return true;
            }

            return GetWindowRect(hwnd, out rect)
                && rect.Right > rect.Left
                && rect.Bottom > rect.Top;
        }

        /// <summary>
        /// 采样检测任意应用窗口是否遮挡当前窗口。
        /// </summary>
        public static bool IsOverlappedByAnyApplication(Window window)
        {
            // Declared outside try so that finally can restore exactly the style this call
            // changed.
            IntPtr hwnd = IntPtr.Zero;
            int originalExStyle = 0;
            bool changedExStyle = false;

            try
            {
                hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero)
                {
                    return false;
                }

                if (!TryGetVisibleWindowRect(hwnd, out RECT rect))
                {
                    return false;
                }

                // If this lookup fails the id stays 0, which IsOccludingApplicationAtPoint reads
                // as a signal to skip its same-process filter.
                GetWindowThreadProcessIdWithProcess(hwnd, out uint ourProcessId);

                // The click-through bit is set only when absent, and changedExStyle records that
                // this call set it. Because of that, finally restores the original value and
                // leaves a window that was already click-through untouched. SetWindowPos with
                // FRAMECHANGED and no move, size or activation applies the style change.
                originalExStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                if ((originalExStyle & WS_EX_TRANSPARENT) == 0)
                {
                    SetWindowLong(hwnd, GWL_EXSTYLE, originalExStyle | WS_EX_TRANSPARENT);
                    SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_FRAMECHANGED);
                    changedExStyle = true;
                }

                // Math.Max keeps each length at least 1 before sampling.
                int width = Math.Max(1, rect.Right - rect.Left);
                int height = Math.Max(1, rect.Bottom - rect.Top);
                // Five coordinates per axis give a 5 by 5 grid of 25 screen points, tested row by
                // row; the first point over a foreign application ends the search with true.
                int[] xs = BuildSampleCoordinates(rect.Left, width);
                int[] ys = BuildSampleCoordinates(rect.Top, height);

                for (int yIndex = 0; yIndex < ys.Length; yIndex++)
                {
                    for (int xIndex = 0; xIndex < xs.Length; xIndex++)
                    {
                        if (IsOccludingApplicationAtPoint(xs[xIndex], ys[yIndex], hwnd, ourProcessId))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every exit, including the early return from inside the loops and
                // exceptions.
                if (changedExStyle && hwnd != IntPtr.Zero)
                {
                    SetWindowLong(hwnd, GWL_EXSTYLE, originalExStyle);
                    SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_FRAMECHANGED);
                }
            }
        }

        /// <summary>
        /// Picks five points along one axis: one pixel inside each edge plus the quarter, half and
        /// three-quarter marks. Example: start 100 and length 200 give end 299 and return 101, 150,
        /// 200, 250, 298.
        /// </summary>
        private static int[] BuildSampleCoordinates(int start, int length)
        {
            int end = start + length - 1;
            int quarter = start + (length / 4);
            int middle = start + (length / 2);
            int threeQuarter = start + ((length * 3) / 4);
            int first = start + 1;
            // Math.Max keeps last from falling before first when the span is very short.
            int last = Math.Max(first, end - 1);

            return new[] { first, quarter, middle, threeQuarter, last };
        }

        /// <summary>
        /// Hit-tests one screen point and reports true when the top-level window there is visible,
        /// not minimized, not this window, from another process, not cloaked and not of a shell or
        /// transient class.
        /// </summary>
        private static bool IsOccludingApplicationAtPoint(int x, int y, IntPtr ourHwnd, uint ourProcessId)
        {
            var point = new POINT { X = x, Y = y };
            IntPtr pointHwnd = WindowFromPoint(point);
            if (pointHwnd == IntPtr.Zero)
            {
                return false;
            }

            IntPtr pointRoot = GetAncestor(pointHwnd, GA_ROOT);
            if (pointRoot == IntPtr.Zero)
            {
                pointRoot = pointHwnd;
            }

            if (pointRoot == ourHwnd || !IsWindowVisible(pointRoot) || IsIconic(pointRoot))
            {
                return false;
            }

            GetWindowThreadProcessIdWithProcess(pointRoot, out uint pointProcessId);
            // A 0 for our id means the earlier lookup failed, so the filter is skipped rather than
            // letting two failed lookups match as the same process.
            if (ourProcessId != 0 && pointProcessId == ourProcessId)
            {
                return false;
            }

            int cloakResult = DwmGetWindowAttributeInt(pointRoot, DWMWA_CLOAKED, out int cloakedValue, Marshal.SizeOf(typeof(int)));
            if (cloakResult == 0 && cloakedValue != 0)
            {
                return false;
            }

            var classNameBuilder = new StringBuilder(256);
            GetClassName(pointRoot, classNameBuilder, classNameBuilder.Capacity);
            string pointClassName = classNameBuilder.ToString();

            return !IsShellOrTransientClass(pointClassName);
        }

        /// <summary>
        /// Lower-cases the foreground window's class name and looks for input-method fragments as
        /// substrings; it examines the foreground handle itself, not its root window.
        /// </summary>
        public static bool IsInputMethodWindowForeground()
        {
            try
            {
                IntPtr foregroundWindow = GetForegroundWindow();
                if (foregroundWindow == IntPtr.Zero)
                {
                    return false;
                }

                var classNameBuilder = new StringBuilder(256);
                GetClassName(foregroundWindow, classNameBuilder, classNameBuilder.Capacity);
                string className = classNameBuilder.ToString().ToLowerInvariant();

                return className.Contains("ime")
                    || className.Contains("candidate")
                    || className.Contains("cicero")
                    || className.Contains("inputmethod");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 将窗口放到 Z 顺序最底层，避免把其他软件压到它下面。
        /// </summary>
        public static void SendToBottom(Window window)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero)
                {
                    return;
                }

                // NOMOVE, NOSIZE and NOACTIVATE keep position, size and activation, so only the Z
                // order changes; any exception is swallowed.
                SetWindowPos(hwnd, HWND_BOTTOM, 0, 0, 0, 0,
                    SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
            }
            catch { }
        }

        /// <summary>
        /// Tries to make this window the foreground window so it receives keystrokes, and reports
        /// whether the foreground root window is this window afterwards.
        /// </summary>
        public static bool ActivateForKeyboardInput(Window window)
        {
            uint currentThreadId = 0;
            uint foregroundThreadId = 0;
            bool attachedThreads = false;

            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();
                IntPtr foregroundWindow = GetForegroundWindow();

                currentThreadId = GetCurrentThreadId();
                if (foregroundWindow != IntPtr.Zero)
                {
                    foregroundThreadId = GetWindowThreadProcessId(foregroundWindow, IntPtr.Zero);
                }

                // Attaching shares input state between this thread and the foreground window's
                // thread while the activation calls run; it is skipped when there is no foreground
                // window or it belongs to this thread.
                if (foregroundThreadId != 0 && foregroundThreadId != currentThreadId)
                {
                    attachedThreads = AttachThreadInput(currentThreadId, foregroundThreadId, true);
                }

                // The WPF call comes first, then the raw Win32 calls; their individual results are
                // ignored, and only the final foreground check decides the return value.
                window.Activate();
                BringWindowToTop(hwnd);
                SetForegroundWindow(hwnd);
                SetActiveWindow(hwnd);
                SetFocus(hwnd);

                IntPtr activatedWindow = GetForegroundWindow();
                if (activatedWindow == IntPtr.Zero)
                {
                    return false;
                }

                IntPtr activatedRoot = GetAncestor(activatedWindow, GA_ROOT);
                if (activatedRoot == IntPtr.Zero)
                {
                    activatedRoot = activatedWindow;
                }

                return activatedRoot == hwnd;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Detaches only if the attach succeeded, on every exit path.
                if (attachedThreads)
                {
                    AttachThreadInput(currentThreadId, foregroundThreadId, false);
                }
            }
        }

        /// <summary>
        /// Removes the hook if present and clears the tracked window and any pending press;
        /// _hookProc is kept, so a later InstallMouseHook reuses the same delegate.
        /// </summary>
        public static void UninstallMouseHook()
        {
            if (_hookId != IntPtr.Zero)
            {
                UnhookWindowsHookEx(_hookId);
                _hookId = IntPtr.Zero;
            }

            _ourWindow = null;
            _ourHwnd = IntPtr.Zero;
            _lastClick = DateTime.MinValue;
        }

        /// <summary>
        /// 全局鼠标钩子回调 - 检测整个桌面范围内的双击
        /// </summary>
        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                // Only left-button presses with nCode of zero or more are examined; every other
                // message goes straight to CallNextHookEx.
                if (nCode >= 0 && wParam.ToInt32() == WM_LBUTTONDOWN)
                {
                    // The position is read with GetCursorPos rather than from lParam.
                    GetCursorPos(out POINT pt);

                    // 只有点击落在本窗口范围内时才检测
                    if (!IsPointInWindow(pt))
                    {
                        // A press outside the window cancels any pending first press, so a click
                        // elsewhere in between breaks a pair.
                        _lastClick = DateTime.MinValue;
                        return CallNextHookEx(_hookId, nCode, wParam, lParam);
                    }

                    DateTime now = DateTime.Now;
                    bool isDoubleClick = false;

                    if (_lastClick != DateTime.MinValue)
                    {
                        double timeMs = (now - _lastClick).TotalMilliseconds;
                        double distX = Math.Abs(pt.X - _lastPos.X);
                        double distY = Math.Abs(pt.Y - _lastPos.Y);
                        // Time and both axis distances must be within their limits, inclusive.
                        // Example: a first press at (100,100) and a second 400 ms later at
                        // (110,105) give 400 <= 600, 10 <= 15 and 5 <= 15, so this is a double
                        // click; a second press at (120,100) fails on distX 20.
                        isDoubleClick = timeMs <= DOUBLE_CLICK_TIME_MS
                            && distX <= DOUBLE_CLICK_DISTANCE && distY <= DOUBLE_CLICK_DISTANCE;
                    }

                    // After a double click the pending state is cleared, so a third quick press
                    // starts a new pair rather than pairing with the second.
                    _lastClick = isDoubleClick ? DateTime.MinValue : now;
                    _lastPos = pt;

                    if (isDoubleClick)
                    {
                        Window? window = _ourWindow;
                        if (window != null)
                        {
                            Action raise = () => WindowDoubleClicked?.Invoke(null, EventArgs.Empty);
                            // The event runs synchronously on the window's dispatcher thread;
                            // CheckAccess avoids a self-Invoke when the hook already runs there.
                            if (window.Dispatcher.CheckAccess())
                            {
                                raise();
                            }
                            else
                            {
                                window.Dispatcher.Invoke(raise);
                            }

                            // Returning a nonzero value without calling CallNextHookEx keeps the
                            // second press from reaching later hooks and the window under it.
                            return new IntPtr(1);
                        }
                    }
                }
            }
            catch { }

            // Reached for messages that are not examined, for presses that are not double clicks,
            // and after any exception swallowed above.
            return CallNextHookEx(_hookId, nCode, wParam, lParam);
        }

        /// <summary>
        /// 判断屏幕坐标是否在本窗口的实际屏幕范围内
        /// </summary>
        private static bool IsPointInWindow(POINT p)
        {
            // Uses the handle cached by InstallMouseHook; after uninstall it is zero, so no point
            // counts as inside.
            if (_ourHwnd == IntPtr.Zero)
            {
                return false;
            }

            if (!GetWindowRect(_ourHwnd, out RECT r))
            {
                return false;
            }

            // Both edges are inclusive, so a point exactly on Right or Bottom counts as inside.
            return p.X >= r.Left && p.X <= r.Right
                && p.Y >= r.Top && p.Y <= r.Bottom;
        }

        /// <summary>
        /// 设置点穿模式（鼠标事件穿过窗口，如同它的再上层没有任何窗口）
        /// 注意：点穿模式下无法检测双击触发，只会通过钩子全局检测
        /// </summary>
        public static void SetClickThrough(Window window, bool enabled)
        {
            // If the handle does not exist yet, EnsureHandle creates it, so the style can be set
            // before the window is shown.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd == IntPtr.Zero)
            {
                hwnd = new WindowInteropHelper(window).EnsureHandle();
            }

            // Only the transparent bit changes; every other extended style bit is read and written
            // back unchanged.
            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            if (enabled)
            {
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT);
            }
            else
            {
                SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle & ~WS_EX_TRANSPARENT);
            }
        }

        public static void HideFromTaskbar(Window window)
        {
        }

        /// <summary>
        /// Returns the work area of the primary display in WPF device-independent units.
        /// </summary>
        public static Rect GetWorkArea()
        {
            return SystemParameters.WorkArea;
        }

        /// <summary>
        /// Adjusts left and top first, then right and bottom, so for a window larger than the work
        /// area the right and bottom rules win. Example: with a work area 0 to 1000 wide and a
        /// window 1200 wide at Left -50, Left becomes 0, then 0 + 1200 exceeds 1000, so Left
        /// becomes -200.
        /// </summary>
        public static void ClampToScreen(Window window)
        {
            var workArea = GetWorkArea();

            if (window.Left < workArea.Left)
            {
                window.Left = workArea.Left;
            }

            if (window.Top < workArea.Top)
            {
                window.Top = workArea.Top;
            }

            if (window.Left + window.Width > workArea.Right)
            {
                window.Left = workArea.Right - window.Width;
            }

            if (window.Top + window.Height > workArea.Bottom)
            {
                window.Top = workArea.Bottom - window.Height;
            }
        }

        /// <summary>
        /// 判断窗口是否接近屏幕边缘，返回贴附的边缘（无则 None）
        /// </summary>
        /// <param name="window">目标窗口</param>
        /// <param name="threshold">判定阈值（像素），默认 10 像素</param>
        public static EdgePosition GetEdgePosition(Window window, double threshold = 10)
        {
            // Edges are tested in the order left, top, right, bottom, and the first match wins.
            // Example with threshold 10 and a work area starting at 0: Left 5 and Top 8 return
            // Left, even though the top edge is also within range.
            var workArea = SystemParameters.WorkArea;
            if (window.Left <= workArea.Left + threshold)
            {
                return EdgePosition.Left;
            }

            if (window.Top <= workArea.Top + threshold)
            {
                return EdgePosition.Top;
            }

            if (window.Left + window.Width >= workArea.Right - threshold)
            {
                return EdgePosition.Right;
            }

            if (window.Top + window.Height >= workArea.Bottom - threshold)
            {
                return EdgePosition.Bottom;
            }

            return EdgePosition.None;
        }
    }
}
