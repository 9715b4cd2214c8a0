/*
 * Checks the portal map that entering a portal opens: which portals it lists, how pins take their
 * colour and icon, and the hint or notice it shows. It also covers the refusal of a list answer
 * from another mod version and the ways the map closes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimPortals.Tests
{
    public class MapTests
    {
        [Fact]
        public void WalkingIntoAPortalOpensTheMapWithThePortalsOpenToThePlayer()
        {
            var w = Worlds.Start();
            w.Play("Other");
            w.Build("Far", 100f, 0f);
            w.Build("Theirs", 50f, 50f);
            // Theirs belongs to Other and is Pessoal, so it is left out of the list Me sees.
            w.SetType("Theirs", PortalType.Pessoal);
            w.Play("Me");
            w.Build("Home", 0f, 0f);
            w.ZdoOf("Home").Set(PortalInfo.KColor, "#FF0000");
            // An icon name that matches no pin falls back to a default: Icon4 for Me's own Home
            // and Icon3 for Other's Far. The stored colour is still applied.
            w.ZdoOf("Home").Set(PortalInfo.KIcon, "pin:Gone");
            w.ZdoOf("Far").Set(PortalInfo.KIcon, "pin:Gone");
            w.TakeMessages();

            w.Enter("Home");

            Assert.Equal(new[] { "Far [Public]", "Home [Public] - here" }, w.Labels());
            Minimap.PinData home = w.Pins.Single(p => p.m_name.StartsWith("Home"));
            Assert.Equal("FF0000", ColorUtility.ToHtmlStringRGB(home.m_iconElement.color));
            Assert.Equal(("Icon4", "Icon3"), (home.m_icon.name, w.Pins.Single(p => p.m_name.StartsWith("Far")).m_icon.name));
            Assert.Equal(Texts.T("map_hint_fav"), w.Last());
        }

        [Fact]
        public void AMapOfTheCurrentPortalAloneSaysSo()
        {
            var w = Worlds.Start();
            w.Play("Me");
            w.Build("Home", 0f, 0f);

            w.Enter("Home");

            Assert.Equal(new[] { "Home [Public] - here" }, w.Labels());
            // When only the current portal is open to the player, map_none is shown.
            Assert.Equal(Texts.T("map_none"), w.Last());
        }

        [Fact]
        public void AnAnswerOfAnotherVersionIsRefused()
        {
            var w = Worlds.Start();
            w.Play("Me");
            w.Build("Home", 0f, 0f);
            ZNet.SetServer(false);
            // The player now acts as a client whose server is peer 5, so the list request goes
            // over RPC.
            ZNet.instance.SetServerPeer(new ZNetPeer { m_uid = 5L });
            w.Enter("Home");

            var answer = new ZPackage();
            answer.Write("2.0.0");
            ZRoutedRpc.instance.Deliver(5L, ZDOID.None, "VP_ListResponse", answer);
            // The answer carries version "2.0.0" against "1.0.5". Exactly one message appears, the
            // mismatch, and no timeout notice follows in the 6 seconds.
            w.Wait(6f);

            Assert.Equal(new[] { Texts.T("version_mismatch", "1.0.5", "2.0.0") }, w.TakeMessages());
            Assert.False(PortalMap.Active);
        }

        [Fact]
        public void EscapeOrWalkingAwayClosesTheMap()
        {
            var w = Worlds.Start();
            w.Play("Me");
            w.Build("Home", 0f, 0f);
            w.Build("Far", 100f, 0f);

            w.Enter("Home");
            w.Key(KeyCode.Escape);
            // Escape must close both the game minimap and the portal map.
            Assert.False(Minimap.IsOpen() || PortalMap.Active);

            w.Enter("Home");
            Assert.True(PortalMap.Active);
            // Walking one unit beyond MapCloseDistance closes the map after the next update.
            w.Walk(Plugin.MapCloseDistance.Value + 1f, 0f);
            w.Settle();
            Assert.False(Minimap.IsOpen() || PortalMap.Active);
        }
    }
}
