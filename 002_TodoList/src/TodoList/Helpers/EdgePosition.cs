/*
 * Lists the screen edges a window can be docked against, with None for no edge.
 */
namespace TodoList.Helpers
{
    /// <summary>
    /// 窗口贴靠的屏幕边缘（WindowHelper.GetEdgePosition 的结果）
    /// </summary>
    public enum EdgePosition
    {
        None,
        Left,
        Top,
        Right,
        Bottom
    }
}
