/*
 * Holds the plugin's identity constants and the shared BepInEx log source, which stays null until
 * Plugin.Awake calls Init.
 */
using BepInEx.Logging;

namespace RangeOverlay
{
    internal static class PluginInfo
    {
        public const string GUID = "peak.rangeoverlay";
        public const string Name = "范围透视圈";
        public const string Version = "0.4.1";

        internal static ManualLogSource Log { get; private set; }

        internal static void Init(ManualLogSource log) => Log = log;
    }
}
