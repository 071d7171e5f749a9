/*
 * Holds one scanned range as a kind, a source, a world-space centre and a radius.
 */
using UnityEngine;

namespace RangeOverlay
{
    /// <summary>
    /// 扫描得到的一个范围：种类、来源、球心和半径（米）。
    /// </summary>
    internal struct RangeEntry
    {
        public RangeKind Kind;
        public RangeSource Source;
        public Vector3 Center;
        public float Radius;
    }
}
