/*
 * Check which ranges the scan reports for each kind and holder, under default and overridden cfg
 * settings. Each test places zones or items through TestGame, runs one Frame and compares the
 * returned spheres, in order, with the expected centres, radii and colours. A second TestGame,
 * built with cfg text, then checks the switched case.
 */
using Peak;
using Xunit;
using static RangeOverlay.Tests.TestGame;

namespace RangeOverlay.Tests
{
    public class ScannerTests
    {
        [Fact]
        public void BellTowerShowsWhenLitAndUnlitOnlyWithShowUnlit()
        {
            var game = new TestGame();
            game.Zone(null, 1f, 20f);
            // By default, neither the disabled zone nor the zone on an inactive object shows.
            game.Zone(null, 2f, 30f).enabled = false;
            game.Zone(null, 3f, 40f).gameObject.SetActive(false);
            Assert.Equal(new[] { S(1f, 20f, ModConfig.BellTowerColor) }, game.Frame());

            // Show Unlit brings the disabled zone back, giving two spheres.
            game = new TestGame("[钟塔（鬼火）]\n显示未开启的 Show Unlit = true");
            game.Zone(null, 1f, 20f);
            game.Zone(null, 2f, 30f).enabled = false;
            Assert.Equal(2, game.Frame().Length);
        }

        [Fact]
        public void CampfireShowsOnlyWhenEnabledAndBellTowerSwitchRemovesTowers()
        {
            var game = new TestGame();
            game.Zone(new UnityEngine.GameObject("Campfire").AddComponent<Campfire>(), 5f, 15f);
            // Campfires are off by default, so a campfire zone gives nothing.
            Assert.Empty(game.Frame());

            // Turning bell towers off removes the itemless zone, while the newly enabled campfire
            // shows in its own colour.
            game = new TestGame("[营火]\n显示 Enable = true\n[钟塔（鬼火）]\n显示 Enable = false");
            game.Zone(new UnityEngine.GameObject("Campfire").AddComponent<Campfire>(), 5f, 15f);
            game.Zone(null, 1f, 20f);
            Assert.Equal(new[] { S(5f, 15f, ModConfig.CampfireColor) }, game.Frame());
        }

        [Fact]
        public void CarriedZonesFollowTheirItemAndHolderSwitches()
        {
            var game = new TestGame();
            game.Zone(game.Item("Candle", game.Local, 1f), 1f, 6f);
            game.Zone(game.Item("Candle", game.Ally, 2f), 2f, 6f);
            game.Zone(game.Item("Candle", null, 3f), 3f, 6f);
            game.Zone(game.Item("Lantern", game.Local, 4f), 4f, 8f);
            // By default only a candle in the local player's hands shows; ally and ground candles
            // and held lanterns do not.
            Assert.Equal(new[] { S(1f, 6f, ModConfig.CandleColor) }, game.Frame());

            game = new TestGame("[蜡烛]\n队友手中的 Ally = true\n地上的 Ground = true\n[提灯]\n显示 Enable = true\n[仙子提灯]\n显示 Enable = true");
            game.Zone(game.Item("Candle", game.Ally, 2f), 2f, 6f);
            game.Zone(game.Item("Candle", null, 3f), 3f, 6f);
            game.Zone(game.Item("Lantern", game.Local, 4f), 4f, 8f);
            game.Zone(game.Item("Lantern_Faerie", game.Local, 5f), 5f, 9f);
            // The Rope zone never appears, even though the local player holds it.
            game.Zone(game.Item("Rope", game.Local, 6f), 6f, 9f);
            // Spheres come back in the order their zones were made.
            Assert.Equal(new[]
            {
                S(2f, 6f, ModConfig.CandleColor), S(3f, 6f, ModConfig.CandleColor),
                S(4f, 8f, ModConfig.LanternColor), S(5f, 9f, ModConfig.FaerieLanternColor)
            }, game.Frame());

            game = new TestGame("[蜡烛]\n显示 Enable = false");
            game.Zone(game.Item("Candle", game.Local, 1f), 1f, 6f);
            // Switching candles off hides even the locally held one.
            Assert.Empty(game.Frame());
        }

        [Fact]
        public void BugleShowsItsMassAfflictionRadiusByHolder()
        {
            var game = new TestGame("[友谊喇叭]\n地上的 Ground = true");
            foreach (var (holder, x) in new[] { (game.Local, 1f), (game.Ally, 2f), (null, 3f) })
            {
                // The radius comes from MagicBugle.massAffliction, not from a zone. The ally's
                // bugle stays hidden by default, while Ground = true shows the dropped one.
                game.Item("Bugle", holder, x).gameObject.AddComponent<MagicBugle>().massAffliction = new MassAffliction { radius = 40f };
            }
            Assert.Equal(new[] { S(1f, 40f, ModConfig.BugleColor), S(3f, 40f, ModConfig.BugleColor) }, game.Frame());

            game = new TestGame("[友谊喇叭]\n显示 Enable = false");
            game.Item("Bugle", game.Local, 1f).gameObject.AddComponent<MagicBugle>().massAffliction = new MassAffliction { radius = 40f };
            // With the bugle switched off, even the held one shows nothing.
            Assert.Empty(game.Frame());
        }

        [Fact]
        public void SuperJumpAmuletShowsItsActionsAfflictionRadius()
        {
            var game = new TestGame();
            Item amulet = game.Item("SuperJumpAmulet", game.Local, 1f);
            // An action on an inactive child still counts; a radius of 0.01 or less does not.
            var child = new UnityEngine.GameObject("Use");
            child.transform.SetParent(amulet.transform, false);
            child.SetActive(false);
            child.AddComponent<Action_ApplyAffliction>().affliction = new Affliction_MassSuperJump { radius = 12f };
            game.Item("Broken", game.Local, 2f).gameObject.AddComponent<Action_ApplyAffliction>().affliction = new Affliction_MassSuperJump { radius = 0.01f };
            // Only the amulet at x = 1 appears, with the 12 m radius from its child's action.
            Assert.Equal(new[] { S(1f, 12f, ModConfig.MassSuperJumpColor) }, game.Frame());
        }

        [Fact]
        public void StaminaAmuletShowsItsActionsAfflictionRadius()
        {
            var game = new TestGame("[无限体力护符（童军的野心）]\n队友手中的 Ally = true");
            // The ally-held amulet shows because the cfg switches on Ally for this kind.
            game.Item("StaminaAmulet", game.Ally, 1f).gameObject.AddComponent<Action_ApplyAffliction>().affliction = new Affliction_RadiateInfiniteStam { radius = 8f };
            Assert.Equal(new[] { S(1f, 8f, ModConfig.StamAmuletColor) }, game.Frame());
        }
    }
}
