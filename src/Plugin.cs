/*
 * Entry point loaded by BepInEx. It sets up logging and configuration, then creates one
 * persistent, hidden host object that carries the overlay behaviour, and removes that object when
 * the plugin is destroyed.
 */
using BepInEx;
using UnityEngine;

namespace RangeOverlay
{
    /// <summary>
    /// 范围透视模组入口。所有计算都在本机完成：
    /// 创建常驻的宿主对象，由它在本机扫描钟塔、营火、蜡烛、提灯、仙子提灯、友谊喇叭和护符，
    /// 并只在本机显示半透明的范围球。
    /// </summary>
    [BepInPlugin(PluginInfo.GUID, PluginInfo.Name, PluginInfo.Version)]
    [BepInProcess("PEAK.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private GameObject _host;

        private void Awake()
        {
            // Logging is set up first so that the setup steps after it can write through
            // PluginInfo.Log.
            PluginInfo.Init(Logger);
            ModConfig.Init(Config);

            _host = new GameObject("RangeOverlay_Host");
            // HideAndDontSave keeps the host out of the hierarchy view and out of saved scenes;
            // DontDestroyOnLoad keeps it alive across scene loads.
            _host.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(_host);
            _host.AddComponent<RangeOverlayHost>();
            PluginInfo.Log.LogInfo($"{PluginInfo.Name} v{PluginInfo.Version} 已加载（切换快捷键：{(ModConfig.ToggleKey.Value.MainKey == KeyCode.None ? "未绑定" : ModConfig.ToggleKey.Value.MainKey.ToString())}）");
        }

        private void OnDestroy()
        {
            if (_host != null)
            {
                Object.Destroy(_host);
                _host = null;
            }
        }
    }
}
