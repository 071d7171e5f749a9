using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RangeOverlay
{
    /// <summary>
    /// 每帧在本机扫描场景：幽暗安全区（钟塔、营火、蜡烛、提灯、仙子提灯）和道具（友谊喇叭、超级跳护符、无限体力护符），
    /// 按各种类的显示开关筛选后给出范围列表。持有方式（自己/队友/地上）的开关由宿主判断。
    /// </summary>
    internal sealed class RangeScanner
    {
        private readonly RangeScanCache _cache = new RangeScanCache();
        /// <summary>
        /// Reused every call; the host copies it with AddRange before the next Scan.
        /// </summary>
        private readonly List<RangeEntry> _entries = new List<RangeEntry>();

        internal List<RangeEntry> Scan()
        {
            _entries.Clear();
            _cache.PruneIfNeeded();
            ScanZones();
            ScanItems();
            return _entries;
        }

        /// <summary>
        /// Rule: a zone under an Item is a Candle, Lantern or FaerieLantern by that item's name; a zone
        /// with no item above it is a Campfire when it belongs to a campfire, else a bell tower
        /// (GhostFire). An item of any other name fits no kind and gives null.
        /// </summary>
        internal static RangeKind? ClassifyZone(GloomSafeZone zone)
        {
            Item owner = zone.GetComponentInParent<Item>();
            if (owner == null)
            {
                return zone.GetComponentInParent<Campfire>() != null ? RangeKind.Campfire : RangeKind.BellTower;
            }

            // Faerie comes before Lantern, because a faerie lantern's name holds both words.
            string name = owner.name ?? "";
            if (name.IndexOf("Faerie", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return RangeKind.FaerieLantern;
            }
            if (name.IndexOf("Lantern", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return RangeKind.Lantern;
            }
            if (name.IndexOf("Candle", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return RangeKind.Candle;
            }
            return null;
        }

        private void ScanZones()
        {
            // Inactive zones are included, because an unlit bell tower may still be shown.
            GloomSafeZone[] zones = Object.FindObjectsOfType<GloomSafeZone>(true);
            for (int i = 0; i < zones.Length; i++)
            {
                GloomSafeZone zone = zones[i];
                ZoneInfo info = _cache.GetZoneInfo(zone);
                if (info.Kind == null || !KindEnabled(info.Kind.Value))
                {
                    continue;
                }

                // An unlit zone (component or object not active and enabled) shows only as a bell
                // tower with Show Unlit on.
                if (!zone.isActiveAndEnabled &&
                    !(info.Kind == RangeKind.BellTower && ModConfig.BellTowerUnlit.Value))
                {
                    continue;
                }

                Add(info.Kind.Value, info.Owner == null ? RangeSource.Environment : SourceOf(info.Owner),
                    zone.transform.position, zone.radius);
            }
        }

        private void ScanItems()
        {
            Item[] items = Object.FindObjectsOfType<Item>(false);
            for (int i = 0; i < items.Length; i++)
            {
                Item item = items[i];
                ItemRangeDefs defs = _cache.GetItemDefs(item);
                RangeSource source = SourceOf(item);
                Vector3 center = item.transform.position;
                if (defs.BugleRadius > 0f && ModConfig.EnableBugle.Value)
                {
                    Add(RangeKind.Bugle, source, center, defs.BugleRadius);
                }
                if (defs.MassSuperJumpRadius > 0f && ModConfig.EnableMassSuperJump.Value)
                {
                    Add(RangeKind.MassSuperJump, source, center, defs.MassSuperJumpRadius);
                }
                if (ModConfig.EnableStamAmulet.Value)
                {
                    float radius = _cache.GetRadiateRadius(item);
                    if (radius > 0f)
                    {
                        Add(RangeKind.StamAmulet, source, center, radius);
                    }
                }
            }
        }

        private void Add(RangeKind kind, RangeSource source, Vector3 center, float radius)
        {
            _entries.Add(new RangeEntry { Kind = kind, Source = source, Center = center, Radius = radius });
        }

        /// <summary>
        /// In hand or in a pocket, the item's holder decides: the local character, another one, or
        /// nobody.
        /// </summary>
        private static RangeSource SourceOf(Item item)
        {
            Character holder = item.holderCharacter;
            if (holder == null)
            {
                return RangeSource.Ground;
            }
            return holder == Character.localCharacter ? RangeSource.OwnHeld : RangeSource.AllyHeld;
        }

        private static bool KindEnabled(RangeKind kind)
        {
            switch (kind)
            {
                case RangeKind.BellTower:
                    return ModConfig.EnableBellTower.Value;
                case RangeKind.Campfire:
                    return ModConfig.EnableCampfire.Value;
                case RangeKind.Candle:
                    return ModConfig.EnableCandle.Value;
                case RangeKind.Lantern:
                    return ModConfig.EnableLantern.Value;
                case RangeKind.FaerieLantern:
                    return ModConfig.EnableFaerieLantern.Value;
                default:
                    return false;
            }
        }
    }
}
