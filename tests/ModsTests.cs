/*
 * Checks how portal access follows the guild, alliance and group data supplied by other mods
 * through GuildBridge and GroupBridge. It also checks how the editor's type buttons enable or grey
 * out depending on whether those mods are found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using ValheimPortals.Example;
using Xunit;

namespace ValheimPortals.Tests
{
    public class ModsTests
    {
        /// <summary>
        /// Builds a home portal for the player in a column at x -50, lowered 20 units per portal in
        /// w.Portals, so it keeps clear of the tested portals. The player enters it and the labels
        /// are read. Escape then closes the map so the next call starts fresh.
        /// </summary>
        private static string[] SeenBy(World w, string player, string home)
        {
            w.Play(player);
            w.Build(home, -50f, -50f - w.Portals.Count * 20f);
            w.Enter(home);
            string[] seen = w.Labels();
            w.Key(UnityEngine.KeyCode.Escape);
            return seen;
        }

        [Fact]
        public void AnAllianceCountsOnlyFromTheGuildThatNamesItsAlly()
        {
            var w = Worlds.Start();
            ValheimNPCs.Server.JoinGuild(w.Become("Friend").GetPlayerID(), "a3", "");
            ValheimNPCs.Server.JoinGuild(w.Become("Me").GetPlayerID(), "a1", "");
            // a3 names a1. Me in a1 therefore sees a3's Theirs, while Friend in a3 does not see
            // a1's Mine, because a1 named no ally.
            ValheimNPCs.Server.Ally("a3", "a1");
            w.Play("Friend");
            w.Build("Theirs", 0f, 0f);
            w.SetType("Theirs", PortalType.Alianca);
            w.Play("Me");
            w.Build("Mine", 20f, 0f);
            w.SetType("Mine", PortalType.Alianca);

            Assert.Contains("Theirs [Alliance]", SeenBy(w, "Me", "MeHome"));
            Assert.DoesNotContain("Mine [Alliance]", SeenBy(w, "Friend", "FriendHome"));
        }

        [Fact]
        public void AGroupOfTheGroupsModIsMatchedByItsMembersNames()
        {
            var w = Worlds.Start();
            // Groups are formed by player names: Bo shares Ana's group and sees Camp, while Cy
            // does not.
            Groups.API.FormGroup(new List<string> { "Ana", "Bo" });
            w.Play("Ana");
            w.Build("Camp", 0f, 0f);
            w.SetType("Camp", PortalType.Grupo);

            Assert.Contains("Camp [Group]", SeenBy(w, "Bo", "BoHome"));
            Assert.DoesNotContain("Camp [Group]", SeenBy(w, "Cy", "CyHome"));
        }

        [Fact]
        public void AGuestOfOneGuildModFallsBackToTheOtherWhoseGuildsTheServerCompares()
        {
            var w = Worlds.Start();
            // With GuestOnly set, Guest's n1 membership is not used; the guild comes from
            // Guilds.API, and "Vikings" serves as both the id and the name.
            ValheimNPCs.Client.GuestOnly = true;
            ValheimNPCs.Server.JoinGuild(w.Become("Guest").GetPlayerID(), "n1", "N1");
            Guilds.API.JoinGuild("Vikings");
            w.Play("Guest");
            Assert.Equal(("Vikings", "Vikings"), (GuildBridge.MyGuild(), GuildBridge.MyGuildName()));

            w.Become("Ana");
            Guilds.API.JoinGuild("Hall");
            w.Become("Bo");
            Guilds.API.JoinGuild("Hall");
            w.Become("Cy");
            Guilds.API.JoinGuild("Others");
            w.Play("Ana");
            w.Build("Hall", 0f, 0f);
            w.SetType("Hall", PortalType.Guilda);
            // The builder's guild from Guilds.API is stored on the portal. Access then follows
            // whether the viewer's guild matches it: Bo in Hall sees it, and Cy in Others does
            // not.
            Assert.Equal("Hall", PortalInfo.FromZDO(w.ZdoOf("Hall")).Guild);

            Assert.Contains("Hall [Guild]", SeenBy(w, "Bo", "BoHome"));
            Assert.DoesNotContain("Hall [Guild]", SeenBy(w, "Cy", "CyHome"));
        }

        /// <summary>
        /// Maps each button named "Btn_" plus a label to whether it is interactable, keyed by the
        /// label after the four-character prefix.
        /// </summary>
        private static Dictionary<string, bool> TypeButtons(World w) =>
            w.Editor.GetComponentsInChildren<Button>().Where(b => b.name.StartsWith("Btn_"))
                .ToDictionary(b => b.name.Substring(4), b => b.interactable);

        [Fact]
        public void TheEditorsGuildAllianceAndGroupButtonsAreLiveOnlyWithTheModsAndAGuild()
        {
            var w = Worlds.Start();
            ValheimNPCs.Server.JoinGuild(w.Become("Me").GetPlayerID(), "e1", "");
            w.Play("Me");
            w.Build("Gate", 0f, 0f);

            w.Edit("Gate");
            Dictionary<string, bool> live = TypeButtons(w);
            Assert.True(live[Texts.T("type_guild")] && live[Texts.T("type_alliance")] && live[Texts.T("type_group")]);
            w.Ui(Texts.T("type_alliance"));
            // The test expects two presses of Alliance, then OK, to save Guilda and not Alianca.
            w.Ui(Texts.T("type_alliance"));
            w.Ui(Texts.T("ui_ok"));
            Assert.Equal(PortalType.Guilda, PortalInfo.FromZDO(w.ZdoOf("Gate")).Type);

            w.SetType("Gate", PortalType.Publico);
            // With no mod found, the guild, alliance and group buttons take their "_none" labels
            // and are greyed, while Public stays live.
            Bridges.Uninstall();
            w.Edit("Gate");
            Dictionary<string, bool> greyed = TypeButtons(w);
            Assert.False(greyed[Texts.T("type_guild_none")] || greyed[Texts.T("type_alliance_none")] || greyed[Texts.T("type_group_none")]);
            Assert.True(greyed[Texts.T("type_public")]);
        }
    }
}
