// Does the game's and the loader's part on a machine without them: builds a small scene from the
// game stand-in, loads the plugin's assembly through the Chainloader stand-in as PEAK.exe, runs
// frames past the item switch delay and prints each visible sphere.
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Peak;
using UnityEngine;
using Object = UnityEngine.Object;

Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "config");

new GameObject("BellTower").AddComponent<GloomSafeZone>().radius = 25f;

Character local = MakeCharacter("Local", new Vector3(100f, 0f, 0f));
Character.localCharacter = local;
Item candle = MakeItem("Candle", local, CandleZone());
local.data.currentItem = candle;
MakeItem("Bugle", local).gameObject.AddComponent<MagicBugle>().massAffliction = new MassAffliction { radius = 40f };
MakeItem("SuperJumpAmulet", local).gameObject.AddComponent<Action_ApplyAffliction>().affliction = new Affliction_MassSuperJump { radius = 12f };
MakeItem("StaminaAmulet", local).gameObject.AddComponent<Action_ApplyAffliction>().affliction = new Affliction_RadiateInfiniteStam { radius = 8f };

Character teammate = MakeCharacter("Teammate", new Vector3(-50f, 0f, 0f));
MakeItem("Candle", teammate, CandleZone());
Item ground = MakeItem("Bugle", null);
ground.transform.position = new Vector3(0f, 0f, 60f);
ground.gameObject.AddComponent<MagicBugle>().massAffliction = new MassAffliction { radius = 40f };

Chainloader.LoadPlugins(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "RangeOverlay.dll")), "PEAK.exe");
for (int i = 0; i < 15; i++)
{
    StubEngine.RunFrame(0.1f);
}

Console.WriteLine($"t = {Time.unscaledTime:0.0} s; visible spheres:");
foreach (MeshRenderer sphere in Object.FindObjectsOfType<MeshRenderer>(false))
{
    Console.WriteLine($"  centre {sphere.transform.position}, radius {sphere.transform.localScale.x}, colour {sphere.sharedMaterial.color}");
}

static Character MakeCharacter(string name, Vector3 position)
{
    var character = new GameObject(name).AddComponent<Character>();
    character.transform.position = position;
    return character;
}

// Carried items sit in the holder's hand or pocket, one metre above it.
static Item MakeItem(string name, Character holder, GloomSafeZone zone = null)
{
    var item = new GameObject(name).AddComponent<Item>();
    item.holderCharacter = holder;
    if (holder != null)
    {
        item.transform.SetParent(holder.transform, false);
        item.transform.position = holder.transform.position + new Vector3(0f, 1f, 0f);
    }
    zone?.transform.SetParent(item.transform, false);
    return item;
}

static GloomSafeZone CandleZone()
{
    var zone = new GameObject("SafeZone").AddComponent<GloomSafeZone>();
    zone.radius = 6f;
    return zone;
}
