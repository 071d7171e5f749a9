/*
 * Names the eight things whose ranges can be drawn, from bell towers and campfires to amulets.
 */
namespace RangeOverlay
{
    /// <summary>
    /// 范围球的种类，每一种都有自己的显示开关和颜色。
    /// </summary>
    internal enum RangeKind
    {
        BellTower,
        Campfire,
        Candle,
        Lantern,
        FaerieLantern,
        Bugle,
        MassSuperJump,
        StamAmulet
    }
}
