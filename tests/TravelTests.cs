/*
 * Checks travel by clicking map pins: where the exit lies, the cooldown, the item cost, refusal of
 * the current portal, and the ore rule with its two overrides.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace ValheimPortals.Tests
{
    public class TravelTests
    {
        private static void AssertAt(Vector3 expected, Vector3 actual)
        {
            // Positions are compared within 0.01 units to absorb float error.
            Assert.True(Vector3.Distance(expected, actual) < 0.01f, "at " + actual + ", not " + expected);
        }

        [Fact]
        public void ClickingAPinTravelsToItsExitWithCooldownAndCost()
        {
            var w = Worlds.Start("[Viagem]\nRecarga = 30\n");
            w.Play("Me");
            w.Build("Home", 0f, 0f);
            w.Build("Far", 100f, 0f, 90f);

            w.Enter("Home");
            w.Click("Far");
            // Far was built turned by 90, so its exit lies ExitDistance along x at height 1;
            // Home's exit lies along z.
            AssertAt(new Vector3(100f + Plugin.ExitDistance.Value, 1f, 0f), w.Me.transform.position);

            w.Wait(1f);
            w.Enter("Far");
            w.TakeMessages();
            w.Click("Home");
            // With a 30-second cooldown and only 1 second passed, the cooldown message is matched
            // with its number replaced by any digits, and the player does not move.
            Assert.Matches("^" + Regex.Escape(Texts.T("cooldown", "#")).Replace("\\#", "[0-9]+") + "$", w.Last());
            Assert.Equal(100f + Plugin.ExitDistance.Value, w.Me.transform.position.x);

            Plugin.Cooldown.Value = 0f;
            Plugin.CostItem.Value = "Coins";
            Plugin.CostAmount.Value = 2;
            w.Give("Coins", 3);
            w.Click("Home");
            // Travel costs 2 of the 3 coins given, leaving 1.
            Assert.Equal(1, w.Me.GetInventory().CountItems("$item_coins"));
            AssertAt(new Vector3(0f, 1f, Plugin.ExitDistance.Value), w.Me.transform.position);

            w.Wait(1f);
            w.Enter("Home");
            w.Click("Far");
            // One coin is short of the 2 needed, so cost_missing is shown and nothing is taken.
            Assert.Equal(Texts.T("cost_missing", 2, "Coins"), w.Last());
            Assert.Equal(1, w.Me.GetInventory().CountItems("$item_coins"));

            w.Click("Home");
            // Clicking the portal the player is at gives map_same and no travel.
            Assert.Equal(Texts.T("map_same"), w.Last());
            AssertAt(new Vector3(0f, 1f, Plugin.ExitDistance.Value), w.Me.transform.position);
        }

        [Fact]
        public void OreStaysBehindUnlessAllowedAndAnUnknownCostItemIsFree()
        {
            var w = Worlds.Start("[Viagem]\nRecarga = 0\nItemDeCusto = Gold\n");
            w.Play("Me");
            w.Build("Home", 0f, 0f);
            w.Build("Far", 100f, 0f);
            // The ore blocks travel with "$msg_noteleport". Gold names no item the test gives, yet
            // travel goes ahead once allowed, so that cost is not charged.
            w.Give("CopperOre", 1);

            w.Enter("Home");
            w.Click("Far");
            Assert.Equal("$msg_noteleport", w.Last());
            Assert.Equal(0f, w.Me.transform.position.x);

            // The TeleportAll global key lets the ore through.
            ZoneSystem.instance.SetGlobalKey(GlobalKeys.TeleportAll);
            w.Click("Far");
            Assert.Equal(100f, w.Me.transform.position.x);

            // A new ZoneSystem drops the key, leaving AllowNonTeleportable as the only reason the
            // ore may pass.
            ZoneSystem.instance = new ZoneSystem();
            Plugin.AllowNonTeleportable.Value = true;
            w.Wait(1f);
            w.Enter("Far");
            w.Click("Home");
            Assert.Equal(0f, w.Me.transform.position.x);
        }
    }
}
