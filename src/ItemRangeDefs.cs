/*
 * Holds the cached radii that ScanItems draws when above zero and enabled.
 */
namespace RangeOverlay
{
    /// <summary>
    /// 一个道具自带的范围半径（米），0 表示没有这种范围。
    /// </summary>
    internal sealed class ItemRangeDefs
    {
        public float BugleRadius;
        public float MassSuperJumpRadius;
    }
}
