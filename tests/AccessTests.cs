/*
 * Checks that the portal list a player gets holds every public portal plus only the guild,
 * alliance, group and personal portals that player may use. Players join guilds on the server and
 * build typed portals one by one. The alliance and party are formed only after those portals
 * exist, so the list has to reflect them when it is asked for. A second pass checks that the
 * server's party wins over a stale party view on the client.
 */
using Xunit;

namespace ValheimPortals.Tests
{
    public class AccessTests
    {
        [Fact]
        public void TheServerListsOnlyThePortalsTheRequesterMayUse()
        {
            var w = Worlds.Start();
            long me = w.Become("Me").GetPlayerID();
            ValheimNPCs.Server.JoinGuild(me, "g1", "G1");
            // Joins the builder to a guild only when one is given, then places and types one
            // portal for that player.
            void Portal(string player, string guild, string portal, PortalType type)
            {
                long id = w.Become(player).GetPlayerID();
                if (guild != null)
                    ValheimNPCs.Server.JoinGuild(id, guild, "");
                w.Settle();
                // Each portal is spaced 20 units per entry already in w.Portals, so no two portals
                // share a spot.
                w.Build(portal, w.Portals.Count * 20f, 0f);
                w.SetType(portal, type);
            }
            Portal("Stranger", null, "Pub", PortalType.Publico);
            Portal("Stranger", null, "Priv", PortalType.Pessoal);
            Portal("Mate", "g1", "GuildMate", PortalType.Guilda);
            Portal("Rival", "g2", "GuildRival", PortalType.Guilda);
            Portal("Friend", "g3", "FriendAlliance", PortalType.Alianca);
            Portal("Rival", "g2", "RivalAlliance", PortalType.Alianca);
            Portal("Pal", null, "PalGroup", PortalType.Grupo);
            Portal("Stranger", null, "StrangerGroup", PortalType.Grupo);
            // g3 names g1 as its ally, which opens FriendAlliance to Me in g1; RivalAlliance of g2
            // stays hidden.
            ValheimNPCs.Server.Ally("g3", "g1");
            ValheimNPCs.Server.FormParty(new System.Collections.Generic.List<long> { me, w.Players["Pal"].GetPlayerID() });
            Portal("Me", "g1", "Home", PortalType.Pessoal);

            w.Enter("Home");

            // The list comes sorted by name, and the current portal is marked "- here". Priv,
            // GuildRival, RivalAlliance and StrangerGroup are absent.
            Assert.Equal(new[]
            {
                "FriendAlliance [Alliance]", "GuildMate [Guild]", "Home [Personal] - here", "PalGroup [Group]", "Pub [Public]"
            }, w.Labels());

            // Me leaves Pal's party on the server while the client's party view still lists Pal.
            System.Collections.IEnumerable party = ValheimNPCs.Client.Party;
            // The client view is forced to list Pal, so any hiding of PalGroup can only come from
            // the server's party.
            ValheimNPCs.Client.Party = new[] { new ValheimNPCs.PartyMember { Id = w.Players["Pal"].GetPlayerID() } };
            try
            {
                ValheimNPCs.Server.FormParty(new System.Collections.Generic.List<long> { me });
                // Escape closes the open map so that entering Home again asks for a fresh list.
                w.Key(UnityEngine.KeyCode.Escape);
                w.Enter("Home");
                Assert.DoesNotContain("PalGroup [Group]", w.Labels());
            }
            finally { ValheimNPCs.Client.Party = party; }
        }
    }
}
