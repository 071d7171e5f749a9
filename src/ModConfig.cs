/*
 * Binds every BepInEx setting the overlay reads and answers per-kind questions about those
 * settings. Init must run once before any entry is read, because every field stays null until
 * Config.Bind assigns it. The host then calls OwnEnabled, AllyEnabled and GroundEnabled to filter
 * scan results by how an object is held. It calls ParseColor each frame to turn the R,G,B,A color
 * strings into Unity colors. Parsed colors are kept in a small dictionary keyed by the raw string,
 * so frames with unchanged settings skip the split-and-parse work.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace RangeOverlay
{
    /// <summary>
    /// 配置项集中定义：每个玩家手里都有一份本地配置，互相独立，不会同步给房间里的其他人。
    /// 每个方向（自己手中/队友手中/地上）都有独立的布尔开关，分别控制是否显示该光源某一种持有方式的范围。
    /// </summary>
    internal static class ModConfig
    {
        /// <summary>
        /// Unbound by default (KeyCode.None); HandleToggleKey returns early while MainKey is None,
        /// so the overlay cannot be hidden until a key is set.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;
        /// <summary>
        /// BepInEx keeps this within 0–5 seconds; a value of 0 lets a newly held item's sphere
        /// appear on the same frame the switch is detected.
        /// </summary>
        internal static ConfigEntry<float> SwitchDelaySeconds;
        /// <summary>
        /// Passed to the sphere pool at the start of every frame rather than read once, so a
        /// changed value reaches the pool without reloading; the range is 1 to 3.
        /// </summary>
        internal static ConfigEntry<int> Resolution;

        /// <summary>
        /// Bell towers and campfires have no Own/Ally/Ground entries because they are not carried;
        /// only their Enable and Color entries exist.
        /// </summary>
        internal static ConfigEntry<bool> EnableBellTower;
        internal static ConfigEntry<bool> BellTowerUnlit;
        /// <summary>
        /// Every kind's color string uses the same R,G,B,A format in 0–255 handled by
        /// ParseColorUncached; the default alpha of 45 becomes about 0.18 after division by 255.
        /// </summary>
        internal static ConfigEntry<string> BellTowerColor;

        internal static ConfigEntry<bool> EnableCampfire;
        internal static ConfigEntry<string> CampfireColor;

        internal static ConfigEntry<bool> EnableCandle;
        internal static ConfigEntry<string> CandleColor;
        /// <summary>
        /// The Own/Ally/Ground triples are read only through OwnEnabled, AllyEnabled and
        /// GroundEnabled, so a new held kind needs a field here, a Bind call in Init, and a case in
        /// each of those three switches.
        /// </summary>
        internal static ConfigEntry<bool> OwnCandle;
        internal static ConfigEntry<bool> AllyCandle;
        internal static ConfigEntry<bool> GroundCandle;

        internal static ConfigEntry<bool> EnableLantern;
        internal static ConfigEntry<string> LanternColor;
        internal static ConfigEntry<bool> OwnLantern;
        internal static ConfigEntry<bool> AllyLantern;
        internal static ConfigEntry<bool> GroundLantern;

        internal static ConfigEntry<bool> EnableFaerieLantern;
        internal static ConfigEntry<string> FaerieLanternColor;
        internal static ConfigEntry<bool> OwnFaerieLantern;
        internal static ConfigEntry<bool> AllyFaerieLantern;
        internal static ConfigEntry<bool> GroundFaerieLantern;

        internal static ConfigEntry<bool> EnableBugle;
        internal static ConfigEntry<string> BugleColor;
        internal static ConfigEntry<bool> OwnBugle;
        internal static ConfigEntry<bool> AllyBugle;
        internal static ConfigEntry<bool> GroundBugle;

        internal static ConfigEntry<bool> EnableMassSuperJump;
        internal static ConfigEntry<string> MassSuperJumpColor;
        internal static ConfigEntry<bool> OwnMassSuperJump;
        internal static ConfigEntry<bool> AllyMassSuperJump;
        internal static ConfigEntry<bool> GroundMassSuperJump;

        internal static ConfigEntry<bool> EnableStamAmulet;
        internal static ConfigEntry<string> StamAmuletColor;
        internal static ConfigEntry<bool> OwnStamAmulet;
        internal static ConfigEntry<bool> AllyStamAmulet;
        internal static ConfigEntry<bool> GroundStamAmulet;

        /// <summary>
        /// Creates every entry on the given ConfigFile. BepInEx hands back the stored value when a
        /// section/key pair already exists, so the defaults here only seed a fresh file and user
        /// edits survive. The section and key strings are the identifiers in the file: renaming one
        /// creates a new entry and leaves the old value unused.
        /// </summary>
        internal static void Init(ConfigFile config)
        {
            // A KeyboardShortcut built from KeyCode.None with no modifiers is exactly the unbound
            // state that HandleToggleKey checks for.
            ToggleKey = config.Bind("通用", "切换显示快捷键 Toggle Key",
                new KeyboardShortcut(KeyCode.None),
                "按一下切换全部范围球的可视度，默认不绑定。 Toggle visibility of all spheres, unbound by default.");
            // With an AcceptableValueRange attached, BepInEx clamps an out-of-range value into the
            // range instead of rejecting it, so an entry of 9 is read as 5.
            SwitchDelaySeconds = config.Bind("通用", "道具切换延迟秒数 Item Switch Delay",
                1.0f,
                new ConfigDescription("切换手持道具后等待多少秒才显示新道具的范围球，避免快速切换时频繁闪烁。 Seconds to wait after switching held items before showing the new sphere.",
                    new AcceptableValueRange<float>(0f, 5f)));
            Resolution = config.Bind("通用", "球体精细度 Sphere Resolution",
                2,
                new ConfigDescription("球体网格精细度，1=低，2=中，3=高；越高越圆滑，性能开销略增。 Sphere mesh resolution, 1=Low, 2=Medium, 3=High.",
                    new AcceptableValueRange<int>(1, 3)));

            // Bell tower starts enabled; AllyEnabled and GroundEnabled name BellTower and Campfire
            // explicitly and return false for them, and OwnEnabled reaches false through its
            // default branch.
            EnableBellTower = config.Bind("钟塔（鬼火）", "显示 Enable", true,
                "显示雾沼地图钟塔（鬼火）的幽暗保护范围。 Show bell tower (GhostFire) range.");
            BellTowerUnlit = config.Bind("钟塔（鬼火）", "显示未开启的 Show Unlit", false,
                "开启后未点亮的钟塔也显示范围球，默认只显示已点亮、真正生效的。 Also show unlit bell towers.");
            BellTowerColor = config.Bind("钟塔（鬼火）", "颜色 Color", "115,217,255,45",
                "钟塔范围球的颜色，格式 R,G,B,A，取值 0-255（A 为透明度）。 Color, format R,G,B,A in 0-255.");

            // Campfire display starts off, unlike the bell tower, so a fresh config shows no
            // campfire spheres.
            EnableCampfire = config.Bind("营火", "显示 Enable", false,
                "显示营火的幽暗保护范围，默认关闭。 Show campfire range, off by default.");
            CampfireColor = config.Bind("营火", "颜色 Color", "255,140,60,45",
                "营火范围球的颜色，格式 R,G,B,A，取值 0-255（A 为透明度）。 Color, format R,G,B,A in 0-255.");

            // Candle starts with only the Own view on and the Ally and Ground views off; every
            // held kind below uses the same Own-true, Ally-false, Ground-false defaults.
            EnableCandle = config.Bind("蜡烛", "显示 Enable", true,
                "显示蜡烛点燃后形成的安全范围。 Show candle range.");
            CandleColor = config.Bind("蜡烛", "颜色 Color", "255,191,77,45",
                "蜡烛范围球的颜色，格式 R,G,B,A，取值 0-255（A 为透明度）。 Color, format R,G,B,A in 0-255.");
            OwnCandle = config.Bind("蜡烛", "自己手中的 Own", true,
                "显示自己手中（含口袋）的蜡烛范围。 Show candles you hold.");
            AllyCandle = config.Bind("蜡烛", "队友手中的 Ally", false,
                "显示队友手中（含口袋）的蜡烛范围。 Show candles held by teammates.");
            GroundCandle = config.Bind("蜡烛", "地上的 Ground", false,
                "显示掉在地上或场景中的蜡烛范围。 Show candles on the ground.");

            EnableLantern = config.Bind("提灯", "显示 Enable", false,
                "显示普通提灯的幽暗保护范围，默认关闭。 Show lantern range, off by default.");
            LanternColor = config.Bind("提灯", "颜色 Color", "255,220,150,45",
                "普通提灯范围球的颜色，格式 R,G,B,A，取值 0-255（A 为透明度）。 Color, format R,G,B,A in 0-255.");
            OwnLantern = config.Bind("提灯", "自己手中的 Own", true,
                "显示自己手中（含口袋）的提灯范围。 Show lanterns you hold.");
            AllyLantern = config.Bind("提灯", "队友手中的 Ally", false,
                "显示队友手中（含口袋）的提灯范围。 Show lanterns held by teammates.");
            GroundLantern = config.Bind("提灯", "地上的 Ground", false,
                "显示掉在地上或场景中的提灯范围。 Show lanterns on the ground.");

            EnableFaerieLantern = config.Bind("仙子提灯", "显示 Enable", false,
                "显示仙子提灯的幽暗保护范围，默认关闭。 Show faerie lantern range, off by default.");
            FaerieLanternColor = config.Bind("仙子提灯", "颜色 Color", "180,255,220,45",
                "仙子提灯范围球的颜色，格式 R,G,B,A，取值 0-255（A 为透明度）。 Color, format R,G,B,A in 0-255.");
            OwnFaerieLantern = config.Bind("仙子提灯", "自己手中的 Own", true,
                "显示自己手中（含口袋）的仙子提灯范围。 Show faerie lanterns you hold.");
            AllyFaerieLantern = config.Bind("仙子提灯", "队友手中的 Ally", false,
                "显示队友手中（含口袋）的仙子提灯范围。 Show faerie lanterns held by teammates.");
            GroundFaerieLantern = config.Bind("仙子提灯", "地上的 Ground", false,
                "显示掉在地上或场景中的仙子提灯范围。 Show faerie lanterns on the ground.");

            EnableBugle = config.Bind("友谊喇叭", "显示 Enable", true,
                "显示友谊喇叭吹响时的作用范围。 Show bugle range.");
            BugleColor = config.Bind("友谊喇叭", "颜色 Color", "140,255,140,45",
                "友谊喇叭范围球的颜色，格式 R,G,B,A，取值 0-255（A 为透明度）。 Color, format R,G,B,A in 0-255.");
            OwnBugle = config.Bind("友谊喇叭", "自己手中的 Own", true,
                "显示自己手中（含口袋）的友谊喇叭范围。 Show bugles you hold.");
            AllyBugle = config.Bind("友谊喇叭", "队友手中的 Ally", false,
                "显示队友手中（含口袋）的友谊喇叭范围。 Show bugles held by teammates.");
            GroundBugle = config.Bind("友谊喇叭", "地上的 Ground", false,
                "显示掉在地上或场景中的友谊喇叭范围。 Show bugles on the ground.");

            EnableMassSuperJump = config.Bind("超级跳护符", "显示 Enable", true,
                "显示超级跳护符（对附近队友施加低重力与超级跳）的影响范围。 Show super jump amulet range.");
            MassSuperJumpColor = config.Bind("超级跳护符", "颜色 Color", "217,153,255,45",
                "超级跳护符范围球的颜色，格式 R,G,B,A，取值 0-255（A 为透明度）。 Color, format R,G,B,A in 0-255.");
            OwnMassSuperJump = config.Bind("超级跳护符", "自己手中的 Own", true,
                "显示自己手中（含口袋）的超级跳护符范围。 Show super jump amulets you hold.");
            AllyMassSuperJump = config.Bind("超级跳护符", "队友手中的 Ally", false,
                "显示队友手中（含口袋）的超级跳护符范围。 Show super jump amulets held by teammates.");
            GroundMassSuperJump = config.Bind("超级跳护符", "地上的 Ground", false,
                "显示掉在地上或场景中的超级跳护符范围。 Show super jump amulets on the ground.");

            // All five stamina amulet keys must use this exact section string, parenthesised alias
            // included, to stay grouped together in the file.
            EnableStamAmulet = config.Bind("无限体力护符（童军的野心）", "显示 Enable", true,
                "显示无限体力护符（游戏内名「童军的野心」）辐射给附近队友的范围，仅手持时显示预览。 Show infinite stamina amulet (Scout's Ambition) range, preview while held.");
            StamAmuletColor = config.Bind("无限体力护符（童军的野心）", "颜色 Color", "255,242,115,45",
                "无限体力护符范围球的颜色，格式 R,G,B,A，取值 0-255（A 为透明度）。 Color, format R,G,B,A in 0-255.");
            OwnStamAmulet = config.Bind("无限体力护符（童军的野心）", "自己手中的 Own", true,
                "显示自己手持的无限体力护符范围。 Show infinite stamina amulets you hold.");
            AllyStamAmulet = config.Bind("无限体力护符（童军的野心）", "队友手中的 Ally", false,
                "显示队友手持的无限体力护符范围。 Show infinite stamina amulets held by teammates.");
            GroundStamAmulet = config.Bind("无限体力护符（童军的野心）", "地上的 Ground", false,
                "显示掉在地上或场景中的无限体力护符范围。 Show infinite stamina amulets on the ground.");
        }

        /// <summary>
        /// Reports whether spheres for objects held by the local player should be shown for a kind.
        /// BellTower, Campfire and any kind without its own case fall to the default branch and
        /// return false.
        /// </summary>
        internal static bool OwnEnabled(RangeKind kind)
        {
            switch (kind)
            {
                case RangeKind.Candle:
                    return OwnCandle.Value;
                case RangeKind.Lantern:
                    return OwnLantern.Value;
                case RangeKind.FaerieLantern:
                    return OwnFaerieLantern.Value;
                case RangeKind.Bugle:
                    return OwnBugle.Value;
                case RangeKind.MassSuperJump:
                    return OwnMassSuperJump.Value;
                case RangeKind.StamAmulet:
                    return OwnStamAmulet.Value;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same mapping for items held by other players. BellTower and Campfire are listed
        /// explicitly, but they return the same false as the default branch.
        /// </summary>
        internal static bool AllyEnabled(RangeKind kind)
        {
            switch (kind)
            {
                case RangeKind.BellTower:
                case RangeKind.Campfire:
                    return false;
                case RangeKind.Candle:
                    return AllyCandle.Value;
                case RangeKind.Lantern:
                    return AllyLantern.Value;
                case RangeKind.FaerieLantern:
                    return AllyFaerieLantern.Value;
                case RangeKind.Bugle:
                    return AllyBugle.Value;
                case RangeKind.MassSuperJump:
                    return AllyMassSuperJump.Value;
                case RangeKind.StamAmulet:
                    return AllyStamAmulet.Value;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same mapping for items lying in the world rather than held by anyone.
        /// </summary>
        internal static bool GroundEnabled(RangeKind kind)
        {
            switch (kind)
            {
                case RangeKind.BellTower:
                case RangeKind.Campfire:
                    return false;
                case RangeKind.Candle:
                    return GroundCandle.Value;
                case RangeKind.Lantern:
                    return GroundLantern.Value;
                case RangeKind.FaerieLantern:
                    return GroundFaerieLantern.Value;
                case RangeKind.Bugle:
                    return GroundBugle.Value;
                case RangeKind.MassSuperJump:
                    return GroundMassSuperJump.Value;
                case RangeKind.StamAmulet:
                    return GroundStamAmulet.Value;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Keyed by the exact config text, so "255,0,0,45" and "255, 0, 0, 45" are separate entries
        /// even though they parse to the same color.
        /// </summary>
        private static readonly Dictionary<string, Color> ColorCache = new Dictionary<string, Color>();

        /// <summary>
        /// Returns the cached color when this exact string has been parsed before; otherwise it
        /// parses the string and stores the result. A null string is never cached and is parsed to
        /// the fallback on every call.
        /// </summary>
        internal static Color ParseColor(string value)
        {
            if (value != null && ColorCache.TryGetValue(value, out var cached))
            {
                return cached;
            }

            var parsed = ParseColorUncached(value);
            if (value != null)
            {
                // Rough size bound: once 64 distinct strings are stored, the whole cache is
                // dropped instead of evicting a single entry. Reaching this takes many distinct
                // strings, such as repeated color edits during play.
                if (ColorCache.Count >= 64)
                {
                    ColorCache.Clear();
                }

                ColorCache[value] = parsed;
            }

            return parsed;
        }

        private static Color ParseColorUncached(string value)
        {
            // Semi-transparent white with alpha 0.18, returned for blank input, fewer than three
            // parts, or a non-numeric R, G or B.
            Color fallback = new Color(1f, 1f, 1f, 0.18f);
            if (string.IsNullOrWhiteSpace(value))
            {
                return fallback;
            }

            // Fewer than three comma-separated parts gives the fallback; any parts after the
            // fourth are ignored.
            string[] parts = value.Split(',');
            if (parts.Length < 3)
            {
                return fallback;
            }

            float r;
            float g;
            float b;
            // If any of R, G or B fails to parse, the whole fallback is returned. Values are not
            // clamped here, so 300 becomes a channel above 1.
            if (!float.TryParse(parts[0].Trim(), out r) ||
                !float.TryParse(parts[1].Trim(), out g) ||
                !float.TryParse(parts[2].Trim(), out b))
            {
                return fallback;
            }

            // Alpha defaults to 45 when only three parts are given. If a fourth part is present
            // but fails to parse, TryParse writes 0 into a, which gives alpha 0.
            float a = 45f;
            if (parts.Length >= 4)
            {
                float.TryParse(parts[3].Trim(), out a);
            }

            // Scales from 0–255 to Unity's 0–1 range: "255,191,77,45" becomes (1, 0.749, 0.302,
            // 0.176).
            return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        }
    }
}
