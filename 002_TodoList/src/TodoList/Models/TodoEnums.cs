using System.ComponentModel;
using SQLite;

namespace TodoList.Models;

/// <summary>
/// 同步状态：用于区分本地是修改，还是完全切断不再同步
/// </summary>
public enum SyncStatus
{
    /// <summary>
    /// Stored as its integer value, so renumbering members changes the meaning of saved rows.
    /// </summary>
    Synced = 0,   // 已同步
    Pending = 1,  // 等待同步（包括新建或更新）
    Failed = 2    // 同步失败（可以作为重试标志）
}

/// <summary>
/// 优先级级别
/// </summary>
public enum TodoPriority
{
    /// <summary>
    /// Description holds the display label; the numeric value orders priority, Low lowest.
    /// </summary>
    [Description("低")]
    Low = 0,
    [Description("中")]
    Medium = 1,
    [Description("高")]
    High = 2
}
