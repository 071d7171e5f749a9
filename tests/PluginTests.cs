/*
 * Exercise the plugin end to end through TestGame: loading from cfg text, the toggle key, the
 * delay before a newly held own item shows, colour parsing and the reuse of sphere objects. Each
 * test builds a fresh TestGame, sometimes several, and passes cfg text that overrides defaults. It
 * then checks the spheres each Frame call returns, plus the log and cfg file that loading leaves
 * behind.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static RangeOverlay.Tests.TestGame;
using Object = UnityEngine.Object;

namespace RangeOverlay.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadReadsAndWritesTheCfgAndUnloadDestroysTheHost()
        {
            var game = new TestGame();
            Assert.Single(Object.FindObjectsOfType<RangeOverlayHost>(true));
            Assert.Contains("范围透视圈 v0.4.1 已加载（切换快捷键：未绑定）", game.Log.ToString());
            string[] settings = File.ReadAllLines(game.CfgPath).Where(l => l.Contains(" = ")).ToArray();
            // All 38 bound settings, counted by their " = " lines, are written even when no cfg
            // existed before.
            Assert.Equal(38, settings.Length);
            Assert.Contains("道具切换延迟秒数 Item Switch Delay = 1", settings);

            // The value 9 lies outside the resolution range, so the clamping in the Value setter
            // leaves it at the expected 3.
            game = new TestGame("[通用]\n切换显示快捷键 Toggle Key = F8\n球体精细度 Sphere Resolution = 9");
            Assert.Contains("已加载（切换快捷键：F8）", game.Log.ToString());
            Assert.Equal(3, ModConfig.Resolution.Value);
            // Destroying the plugin component must leave no RangeOverlayHost behind.
            Object.Destroy(game.Plugin);
            Assert.Empty(Object.FindObjectsOfType<RangeOverlayHost>(true));
        }

        [Fact]
        public void ToggleKeyHidesAndShowsEverySphereOnlyWhenBound()
        {
            var game = new TestGame();
            game.Zone(null, 1f, 20f);
            // The default cfg binds no key, so pressing F8 leaves the one sphere shown.
            StubEngine.PressKey(KeyCode.F8);
            Assert.Single(game.Frame());

            game = new TestGame("[通用]\n切换显示快捷键 Toggle Key = F8");
            game.Zone(null, 1f, 20f);
            Assert.Single(game.Frame());
            StubEngine.PressKey(KeyCode.F8);
            Assert.Empty(game.Frame());
            // A second frame without a press checks that the toggle stays off rather than flipping
            // back.
            Assert.Empty(game.Frame());
            Assert.EndsWith("范围显示：关", game.Log.ToString().Trim());
            StubEngine.PressKey(KeyCode.F8);
            Assert.Single(game.Frame());
            Assert.EndsWith("范围显示：开", game.Log.ToString().Trim());
        }

        [Fact]
        public void NewlyHeldOwnItemWaitsForTheSwitchDelayAndNothingElseDoes()
        {
            var game = new TestGame("[蜡烛]\n队友手中的 Ally = true\n地上的 Ground = true");
            game.Zone(null, 1f, 20f);
            game.Zone(game.Item("Candle", game.Ally, 2f), 2f, 6f);
            game.Zone(game.Item("Candle", null, 4f), 4f, 6f);
            Item own = game.Item("Candle", game.Local, 3f);
            game.Zone(own, 3f, 6f);
            game.Local.data.currentItem = own;
            // The first frame holds back only the own candle at x = 3; the bell tower zone and the
            // ally and ground candles show at once.
            Assert.Equal(new[] { 1f, 2f, 4f }, game.Frame().Select(s => s.Center.x));
            // Another 0.8 s is not enough for the own candle. It appears only in the frame that
            // adds 0.2 s more, in line with the 1 s default delay.
            Assert.Equal(3, game.Frame(0.8f).Length);
            Assert.Equal(4, game.Frame(0.2f).Length);

            // With a delay of 0, the newly held candle shows in its very first frame.
            game = new TestGame("[通用]\n道具切换延迟秒数 Item Switch Delay = 0");
            own = game.Item("Candle", game.Local, 3f);
            game.Zone(own, 3f, 6f);
            game.Local.data.currentItem = own;
            Assert.Single(game.Frame());
        }

        [Fact]
        public void ColoursComeFromTheCfgWithFallbacks()
        {
            // "10,20,30,40" gives each component divided by 255. "10,x,30" does not parse, so the
            // campfire falls back to white at 0.18 alpha. "255,0,0" has no alpha and gets 45/255.
            var game = new TestGame("[钟塔（鬼火）]\n颜色 Color = 10,20,30,40\n[营火]\n显示 Enable = true\n颜色 Color = 10,x,30\n[蜡烛]\n颜色 Color = 255,0,0");
            game.Zone(null, 1f, 20f);
            game.Zone(new GameObject("Campfire").AddComponent<Campfire>(), 2f, 15f);
            game.Zone(game.Item("Candle", game.Local, 3f), 3f, 6f);
            Assert.Equal(new[]
            {
                new Color(10f / 255f, 20f / 255f, 30f / 255f, 40f / 255f),
                new Color(1f, 1f, 1f, 0.18f),
                new Color(1f, 0f, 0f, 45f / 255f)
            }, game.Frame().Select(s => s.Color));
        }

        [Fact]
        public void SpheresAreReusedHiddenRefinedAndDestroyedWithThePlugin()
        {
            var game = new TestGame();
            game.Zone(null, 1f, 20f);
            GloomSafeZone second = game.Zone(null, 2f, 30f);
            Assert.Equal(new[] { S(1f, 20f, ModConfig.BellTowerColor), S(2f, 30f, ModConfig.BellTowerColor) }, game.Frame());
            MeshFilter mesh = Object.FindObjectsOfType<MeshFilter>(false)[0];
            int vertices = mesh.sharedMesh.vertices.Length;

            Object.Destroy(second.gameObject);
            // The destroyed zone's sphere is hidden, not destroyed, so two renderers remain.
            Assert.Single(game.Frame());
            Assert.Equal(2, Object.FindObjectsOfType<MeshRenderer>(true).Length);
            // The new zone reuses the hidden sphere, so the renderer count stays at 2.
            game.Zone(null, 3f, 10f);
            Assert.Equal(new[] { S(1f, 20f, ModConfig.BellTowerColor), S(3f, 10f, ModConfig.BellTowerColor) }, game.Frame());
            Assert.Equal(2, Object.FindObjectsOfType<MeshRenderer>(true).Length);

            // Raising the resolution to 3 rebuilds the shared mesh in the next frame with 25 × 49
            // = 1225 vertices, and the same MeshFilter is given it.
            ModConfig.Resolution.Value = 3;
            game.Frame();
            Assert.True(mesh.sharedMesh.vertices.Length > vertices);

            Object.Destroy(game.Plugin);
            Assert.Empty(Object.FindObjectsOfType<MeshRenderer>(true));
        }
    }
}
