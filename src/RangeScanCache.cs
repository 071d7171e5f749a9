/*
 * Memoises per-object lookups for the scanner: an item's bugle and mass super jump radii, an
 * item's stamina-radiate radius, and the owner and kind of each GloomSafeZone. Each table is keyed
 * by Unity instance ID and also stores the object itself. A hit is reused only when the stored
 * object equals the one requested; otherwise the entry is rebuilt. Radii are read by reflection
 * over an item's ItemActionBase components, with FieldInfo lookups cached per type in static
 * dictionaries. Callers are expected to call PruneIfNeeded regularly so that entries for destroyed
 * objects are dropped.
 */
using System.Collections.Generic;
using System.Reflection;
using Peak;
using UnityEngine;

namespace RangeOverlay
{
    /// <summary>
    /// 按 InstanceID 缓存道具的范围定义、无限体力护符的辐射半径以及幽暗安全区的分类信息，
    /// 避免每帧重复做组件查找和反射。
    /// 有效半径大于 0.01 米的才记下来，否则记为 0，不会产生预览范围球。
    /// 每 600 次调用清理一次已被销毁对象的条目，保持缓存大小有界。
    /// </summary>
    internal sealed class RangeScanCache
    {
        /// <summary>
        /// Number of PruneIfNeeded calls between sweeps; at one call per frame, a sweep happens
        /// every 600 frames.
        /// </summary>
        private const int PruneInterval = 600;
        /// <summary>
        /// Compared with the simple runtime type name of an action's affliction value, so any type
        /// with this name matches, whatever its namespace.
        /// </summary>
        private const string MassSuperJumpAffliction = "Affliction_MassSuperJump";
        private const string RadiateInfiniteStamAffliction = "Affliction_RadiateInfiniteStam";

        /// <summary>
        /// Static, so reflection results are shared by every RangeScanCache. Null FieldInfo results
        /// are cached too, so a type without the field is not searched again.
        /// </summary>
        private static readonly Dictionary<System.Type, FieldInfo> AfflictionFieldCache = new Dictionary<System.Type, FieldInfo>();
        private static readonly Dictionary<System.Type, FieldInfo> RadiusFieldCache = new Dictionary<System.Type, FieldInfo>();

        private readonly Dictionary<int, ItemRangeDefs> _itemDefs = new Dictionary<int, ItemRangeDefs>();
        /// <summary>
        /// Runs alongside _itemDefs and stores the Item each ID was built from; it is used both to
        /// check hits and to find destroyed owners during pruning.
        /// </summary>
        private readonly Dictionary<int, Item> _itemOwners = new Dictionary<int, Item>();
        private readonly Dictionary<int, float> _radiateRadii = new Dictionary<int, float>();
        private readonly Dictionary<int, Item> _radiateOwners = new Dictionary<int, Item>();
        private readonly Dictionary<int, ZoneInfo> _zones = new Dictionary<int, ZoneInfo>();
        private readonly List<int> _pruneBuffer = new List<int>();
        private int _pruneCountdown = PruneInterval;

        /// <summary>
        /// Requires a non-null item. Returns the cached defs only when the stored owner is this
        /// same live object. A destroyed owner does not compare equal under Unity's equality, so a
        /// mismatch rebuilds the defs and overwrites both maps.
        /// </summary>
        internal ItemRangeDefs GetItemDefs(Item item)
        {
            int id = item.GetInstanceID();
            if (_itemDefs.TryGetValue(id, out ItemRangeDefs defs) &&
                _itemOwners.TryGetValue(id, out Item owner) && owner == item)
            {
                return defs;
            }

            defs = BuildItemDefs(item.transform);
            _itemDefs[id] = defs;
            _itemOwners[id] = item;
            return defs;
        }

        /// <summary>
        /// Follows the same pattern as GetItemDefs, for the stamina-radiate radius. A result of 0
        /// means no matching action had a radius above 0.01, and that 0 is cached like any other
        /// value.
        /// </summary>
        internal float GetRadiateRadius(Item item)
        {
            int id = item.GetInstanceID();
            if (_radiateRadii.TryGetValue(id, out float radius) &&
                _radiateOwners.TryGetValue(id, out Item owner) && owner == item)
            {
                return radius;
            }

            radius = ReadAfflictionRadius(item.transform, RadiateInfiniteStamAffliction);
            _radiateRadii[id] = radius;
            _radiateOwners[id] = item;
            return radius;
        }

        /// <summary>
        /// ZoneInfo keeps the zone itself, so comparing against it checks the hit. Owner is the
        /// nearest Item on the zone or its parents, and can be null for a zone that is not under an
        /// item.
        /// </summary>
        internal ZoneInfo GetZoneInfo(GloomSafeZone zone)
        {
            int id = zone.GetInstanceID();
            if (_zones.TryGetValue(id, out ZoneInfo info) && info.Zone == zone)
            {
                return info;
            }

            info = new ZoneInfo
            {
                Zone = zone,
                Owner = zone.GetComponentInParent<Item>(),
                Kind = RangeScanner.ClassifyZone(zone)
            };

            _zones[id] = info;
            return info;
        }

        /// <summary>
        /// Decrements the counter once per call; when it reaches zero, all three tables are swept
        /// and the counter restarts at 600.
        /// </summary>
        internal void PruneIfNeeded()
        {
            if (--_pruneCountdown > 0)
            {
                return;
            }

            _pruneCountdown = PruneInterval;
            PruneItems();
            PruneRadiate();
            PruneZones();
        }

        /// <summary>
        /// Collects the IDs first and removes them afterwards, because a Dictionary cannot be
        /// changed while it is being enumerated. The shared _pruneBuffer is cleared before each
        /// pass.
        /// </summary>
        private void PruneItems()
        {
            if (_itemDefs.Count == 0)
            {
                return;
            }

            _pruneBuffer.Clear();
            foreach (var pair in _itemOwners)
            {
                // Unity's null check is true for destroyed objects, so this finds owners that no
                // longer exist.
                if (pair.Value == null)
                {
                    _pruneBuffer.Add(pair.Key);
                }
            }

            for (int i = 0; i < _pruneBuffer.Count; i++)
            {
                _itemDefs.Remove(_pruneBuffer[i]);
                _itemOwners.Remove(_pruneBuffer[i]);
            }
        }

        private void PruneRadiate()
        {
            if (_radiateRadii.Count == 0)
            {
                return;
            }

            _pruneBuffer.Clear();
            foreach (var pair in _radiateOwners)
            {
                if (pair.Value == null)
                {
                    _pruneBuffer.Add(pair.Key);
                }
            }

            for (int i = 0; i < _pruneBuffer.Count; i++)
            {
                _radiateRadii.Remove(_pruneBuffer[i]);
                _radiateOwners.Remove(_pruneBuffer[i]);
            }
        }

        private void PruneZones()
        {
            if (_zones.Count == 0)
            {
                return;
            }

            _pruneBuffer.Clear();
            foreach (var pair in _zones)
            {
                // Zones are checked through the stored reference, which Unity reports as null once
                // the zone is destroyed.
                if (pair.Value.Zone == null)
                {
                    _pruneBuffer.Add(pair.Key);
                }
            }

            for (int i = 0; i < _pruneBuffer.Count; i++)
            {
                _zones.Remove(_pruneBuffer[i]);
            }
        }

        /// <summary>
        /// The bugle radius comes only from a MagicBugle component on the root, and stays at the
        /// ItemRangeDefs default when that component is missing or its radius is not above 0.01.
        /// The mass super jump radius is searched across the whole hierarchy.
        /// </summary>
        private static ItemRangeDefs BuildItemDefs(Transform root)
        {
            var defs = new ItemRangeDefs();

            var bugle = root.GetComponent<MagicBugle>();
            if (bugle != null && bugle.massAffliction != null && bugle.massAffliction.radius > 0.01f)
            {
                defs.BugleRadius = bugle.massAffliction.radius;
            }

            defs.MassSuperJumpRadius = ReadAfflictionRadius(root, MassSuperJumpAffliction);
            return defs;
        }

        private static float ReadAfflictionRadius(Transform root, string afflictionTypeName)
        {
            // Passing true includes inactive children, so actions on disabled child objects are
            // still inspected.
            MonoBehaviour[] behaviours = root.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = 0; i < behaviours.Length; i++)
            {
                MonoBehaviour mb = behaviours[i];
                // Only ItemActionBase components are checked for the affliction; all other
                // behaviours are skipped.
                if (mb == null || !(mb is ItemActionBase))
                {
                    continue;
                }

                // Type.GetField(name) finds only public fields, so a non-public affliction field
                // reads as missing and the component is skipped.
                FieldInfo affliction = GetField(AfflictionFieldCache, mb.GetType(), "affliction");
                object affValue = affliction != null ? affliction.GetValue(mb) : null;
                if (affValue == null || affValue.GetType().Name != afflictionTypeName)
                {
                    continue;
                }

                FieldInfo radius = GetField(RadiusFieldCache, affValue.GetType(), "radius");
                if (radius == null)
                {
                    continue;
                }

                // A radius field of another type, such as int or double, is boxed as that type and
                // fails the float check, so the component is skipped.
                object radiusValue = radius.GetValue(affValue);
                if (!(radiusValue is float))
                {
                    continue;
                }

                float value = (float)radiusValue;
                // The first match above 0.01 wins. For example, two actions with radii 0 and 8
                // return 8, while radii 8 and 12 return whichever comes first in
                // GetComponentsInChildren order.
                if (value > 0.01f)
                {
                    return value;
                }
            }

            return 0f;
        }

        /// <summary>
        /// Stores the lookup per type even when it fails, so later calls for that type return null
        /// without reflecting again.
        /// </summary>
        private static FieldInfo GetField(Dictionary<System.Type, FieldInfo> cache, System.Type type, string name)
        {
            if (cache.TryGetValue(type, out FieldInfo field))
            {
                return field;
            }

            field = type.GetField(name);
            cache[type] = field;
            return field;
        }
    }
}
