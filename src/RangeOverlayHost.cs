/*
 * Runs the overlay every frame. It handles the toggle shortcut, takes the scanner's current list
 * of ranges, filters each entry by the holder settings and the held-item delay, and places colored
 * spheres through a pool. BeginFrame and EndFrame wrap every Update, including frames where the
 * overlay is hidden or no local character exists, and nothing is placed on those frames. The delay
 * state follows the local character's current item and holds back only that player's own held
 * sphere.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace RangeOverlay
{
    /// <summary>
    /// 常驻在场上的本地逻辑主体。每一帧读取快捷键与当前手持道具，
    /// 枚举所有扫描到的范围（钟塔、营火、蜡烛、提灯、仙子提灯、友谊喇叭、超级跳护符、无限体力护符），
    /// 按配置筛选后把范围球放到对象池里。所有计算都在本机完成。
    /// </summary>
    internal sealed class RangeOverlayHost : MonoBehaviour
    {
        /// <summary>
        /// Built in Awake around a hidden child root of the host and released in OnDestroy.
        /// </summary>
        private RangeSpherePool _pool;
        private readonly RangeScanner _scanner = new RangeScanner();
        /// <summary>
        /// Reused buffer for the scan result, cleared each frame instead of allocating a new list.
        /// </summary>
        private readonly List<RangeEntry> _frame = new List<RangeEntry>();

        /// <summary>
        /// Changed only by the toggle key; starts visible.
        /// </summary>
        private bool _globalVisible = true;

        // 当前手持道具变化时，新道具的范围球要等配置的秒数之后才出现。
        private Item _lastLocalItem;
        private float _itemShownAt;

        private void Awake()
        {
            var root = new GameObject("RangeOverlay_Root");
            root.hideFlags = HideFlags.HideAndDontSave;
            root.transform.SetParent(transform, false);
            _pool = new RangeSpherePool(root.transform);
        }

        private void Update()
        {
            HandleToggleKey();

            // The held-item timer advances only while the overlay is enabled, because &&
            // short-circuits. An item switch made while the overlay is hidden is therefore
            // detected and timed on the first enabled frame.
            bool enabled = _globalVisible && Character.localCharacter != null;
            bool showHeld = enabled && UpdateHeldItemDelay();

            // Resolution is passed on every frame, so a changed setting reaches the pool without a
            // reload.
            _pool.BeginFrame(ModConfig.Resolution.Value);
            if (enabled)
            {
                _frame.Clear();
                _frame.AddRange(_scanner.Scan());
                for (int i = 0; i < _frame.Count; i++)
                {
                    RangeEntry entry = _frame[i];
                    // Environment sources always pass this filter; held and ground sources must
                    // pass the matching per-kind switch in ModConfig.
                    if (!IsSourceEnabled(entry.Kind, entry.Source))
                    {
                        continue;
                    }

                    // 延迟还没到：正在手持的那一个先暂不显示，
                    // 其他方向（地上、队友）照常显示，不受延迟影响。
                    if (entry.Source == RangeSource.OwnHeld && !showHeld)
                    {
                        continue;
                    }

                    // ColorFor runs once per entry, but after a color string has been seen,
                    // ParseColor's cache reduces this to a dictionary lookup.
                    _pool.Place(entry.Center, entry.Radius, ColorFor(entry.Kind));
                }
            }
            _pool.EndFrame();
        }

        /// <summary>
        /// 记录当前手持的道具，道具变化时重新计时；返回当前道具的范围球是否已经可以显示。
        /// </summary>
        private bool UpdateHeldItemDelay()
        {
            Item current = null;
            Character localCharacter = Character.localCharacter;
            if (localCharacter != null && localCharacter.data != null)
            {
                current = localCharacter.data.currentItem;
            }

            // Example: with a 1 s delay, a switch at unscaled time 10 sets the show time to 11, so
            // this returns false until time 11. A delay of 0 returns true on the switching frame.
            // Going to an empty hand also counts as a change, because current becomes null.
            if (current != _lastLocalItem)
            {
                _lastLocalItem = current;
                float delay = ModConfig.SwitchDelaySeconds.Value;
                // Unscaled time keeps the delay in real seconds even when Time.timeScale is
                // changed or set to zero.
                _itemShownAt = Time.unscaledTime + delay;
                return delay <= 0f;
            }

            return Time.unscaledTime >= _itemShownAt;
        }

        /// <summary>
        /// Maps a holder category to its per-kind switch; any source not listed here is hidden.
        /// </summary>
        private static bool IsSourceEnabled(RangeKind kind, RangeSource source)
        {
            switch (source)
            {
                case RangeSource.Environment:
                    return true;
                case RangeSource.OwnHeld:
                    return ModConfig.OwnEnabled(kind);
                case RangeSource.AllyHeld:
                    return ModConfig.AllyEnabled(kind);
                case RangeSource.Ground:
                    return ModConfig.GroundEnabled(kind);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A kind with no case is drawn in opaque white instead of a configured color.
        /// </summary>
        private static Color ColorFor(RangeKind kind)
        {
            switch (kind)
            {
                case RangeKind.BellTower:
                    return ModConfig.ParseColor(ModConfig.BellTowerColor.Value);
                case RangeKind.Campfire:
                    return ModConfig.ParseColor(ModConfig.CampfireColor.Value);
                case RangeKind.Candle:
                    return ModConfig.ParseColor(ModConfig.CandleColor.Value);
                case RangeKind.Lantern:
                    return ModConfig.ParseColor(ModConfig.LanternColor.Value);
                case RangeKind.FaerieLantern:
                    return ModConfig.ParseColor(ModConfig.FaerieLanternColor.Value);
                case RangeKind.Bugle:
                    return ModConfig.ParseColor(ModConfig.BugleColor.Value);
                case RangeKind.MassSuperJump:
                    return ModConfig.ParseColor(ModConfig.MassSuperJumpColor.Value);
                case RangeKind.StamAmulet:
                    return ModConfig.ParseColor(ModConfig.StamAmuletColor.Value);
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Does nothing while no main key is bound; otherwise IsDown flips visibility once, on the
        /// frame the combination is pressed.
        /// </summary>
        private void HandleToggleKey()
        {
            KeyboardShortcut shortcut = ModConfig.ToggleKey.Value;
            if (shortcut.MainKey == KeyCode.None)
            {
                return;
            }

            if (shortcut.IsDown())
            {
                _globalVisible = !_globalVisible;
                PluginInfo.Log.LogInfo(_globalVisible ? "范围显示：开" : "范围显示：关");
            }
        }

        /// <summary>
        /// Disposes the pool when the host object is destroyed, for example by Plugin.OnDestroy.
        /// </summary>
        private void OnDestroy()
        {
            if (_pool != null)
            {
                _pool.Dispose();
                _pool = null;
            }
        }
    }
}
