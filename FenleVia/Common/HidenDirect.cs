/*
 * Names three directions only, left, right and top, with no bottom.
 */
namespace FenleVia.Common
{
    /// <summary>
    /// 主窗口贴边隐藏的方向
    /// </summary>
    public enum HidenDirect
    {
        Left,
        Right,
        Top
    }
}
