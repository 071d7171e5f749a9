using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stand-in engine keeps one scene and one clock for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RangeOverlay.Tests
{
    internal record struct Sphere(Vector3 Center, float Radius, Color Color);

    /// <summary>
    /// A fresh scene with a local and an ally character, and Plugin loaded by the Chainloader as
    /// PEAK.exe over the given cfg text.
    /// </summary>
    internal sealed class TestGame
    {
        internal readonly StringWriter Log = new StringWriter();
        internal readonly string CfgPath;
        internal readonly Plugin Plugin;
        internal readonly Character Local;
        internal readonly Character Ally;

        internal TestGame(string cfg = "")
        {
            StubEngine.Reset();
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            CfgPath = Path.Combine(Paths.ConfigPath, "peak.rangeoverlay.cfg");
            File.WriteAllText(CfgPath, cfg);
            Console.SetOut(Log);
            Plugin = (Plugin)Chainloader.LoadPlugins(typeof(Plugin).Assembly, "PEAK.exe").Single();
            Local = new GameObject("Local").AddComponent<Character>();
            Character.localCharacter = Local;
            Ally = new GameObject("Ally").AddComponent<Character>();
        }

        internal Item Item(string name, Character holder, float x)
        {
            var item = new GameObject(name).AddComponent<Item>();
            item.holderCharacter = holder;
            item.transform.position = new Vector3(x, 0f, 0f);
            return item;
        }

        /// <summary>A zone at x under parent; with no parent it stands alone, as a bell tower.</summary>
        internal GloomSafeZone Zone(Component parent, float x, float radius)
        {
            var zone = new GameObject("SafeZone").AddComponent<GloomSafeZone>();
            zone.transform.SetParent(parent?.transform, false);
            zone.transform.position = new Vector3(x, 0f, 0f);
            zone.radius = radius;
            return zone;
        }

        /// <summary>Runs one frame and gives the visible spheres in the order they were placed.</summary>
        internal Sphere[] Frame(float seconds = 0.1f)
        {
            StubEngine.RunFrame(seconds);
            return Object.FindObjectsOfType<MeshRenderer>(false)
                .Select(r => new Sphere(r.transform.position, r.transform.localScale.x, r.sharedMaterial.color)).ToArray();
        }

        internal static Sphere S(float x, float radius, ConfigEntry<string> color) =>
            new Sphere(new Vector3(x, 0f, 0f), radius, ModConfig.ParseColor(color.Value));
    }
}
