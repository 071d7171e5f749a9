/*
 * Tells whose range a sphere shows, so each kind can be switched per holder.
 */
namespace RangeOverlay
{
    /// <summary>
    /// 范围来自哪里：场景本身（钟塔、营火），自己手中（含口袋），队友手中，或掉在地上。
    /// </summary>
    internal enum RangeSource
    {
        Environment,
        OwnHeld,
        AllyHeld,
        Ground
    }
}
