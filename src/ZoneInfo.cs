namespace RangeOverlay
{
    /// <summary>
    /// 一个幽暗安全区的分类结果：挂在哪个道具下（没有则为 null），以及它属于哪一种范围。
    /// </summary>
    internal sealed class ZoneInfo
    {
        public GloomSafeZone Zone;
        public Item Owner;
        /// <summary>
        /// Null when the zone fits no kind, so it is not shown.
        /// </summary>
        public RangeKind? Kind;
    }
}
