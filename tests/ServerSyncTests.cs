/*
 * Checks the server side of sync. A joining client adopts the server's settings and admin flag
 * only when they come from its server peer. Config edits are applied for the creator or an admin.
 * A list request with no server ends in a timeout notice. FromPeer and JoinAs let one process play
 * both ends, by capturing an RPC sent as a client and replaying it to the server.
 */
using System;
using System.Linq;
using UnityEngine;
using ValheimPortals.Example;
using Xunit;

namespace ValheimPortals.Tests
{
    public class ServerSyncTests
    {
        private const long ServerPeer = 5L;

        // Runs send as a client of ServerPeer, then hands what it sent to the server as from sender.
        private static void FromPeer(long sender, Action send)
        {
            // Switching to client mode makes send go out as an RPC to ServerPeer. Switching back
            // and redelivering the last sent call makes the server see it as coming from sender.
            ZNet.SetServer(false);
            ZNet.instance.SetServerPeer(new ZNetPeer { m_uid = ServerPeer });
            send();
            ZNet.SetServer(true);
            ZRoutedRpc.Call call = ZRoutedRpc.instance.Sent.Last();
            ZRoutedRpc.instance.Deliver(sender, call.TargetZDO, call.Method, call.Parameters);
        }

        private static long JoinAs(Player player, bool admin)
        {
            // The peer's character ZDO carries the player ID, and the peer uid is 100 plus that
            // ID, so the server can map the sender back to a player.
            ZDO character = ZDOMan.instance.CreateNewZDO(Vector3.zero, 0);
            character.Set(ZDOVars.s_playerID, player.GetPlayerID());
            var peer = new ZNetPeer { m_uid = 100L + player.GetPlayerID(), m_characterID = character.m_uid, m_admin = admin };
            ZNet.instance.AddPeer(peer);
            return peer.m_uid;
        }

        [Fact]
        public void AJoiningClientUsesTheServersSettingsAndAdminFlag()
        {
            var w = Worlds.Start("[Viagem]\nRecarga = 30\nItemDeCusto = Coins\n");
            long peer = JoinAs(w.Become("Guest"), admin: true);
            // Adding the peer makes the server send exactly one settings call to it.
            ZRoutedRpc.Call settings = ZRoutedRpc.instance.Sent.Single(c => c.Target == peer);

            // This process now plays that client, with a config of its own.
            ZNet.SetServer(false);
            ZNet.instance.SetServerPeer(new ZNetPeer { m_uid = ServerPeer });
            Plugin.Cooldown.Value = 1f;
            Plugin.CostItem.Value = "";
            // Settings from peer 6, which is not the server peer, are ignored: the client keeps
            // its own cooldown of 1 and is not admin.
            ZRoutedRpc.instance.Deliver(ServerPeer + 1, settings.TargetZDO, settings.Method, settings.Parameters);
            Assert.Equal(1f, ServerSync.Cooldown);
            Assert.False(ServerSync.IsAdmin);

            // From the server peer, the client takes the cooldown of 30, the Coins cost item and
            // the admin flag.
            ZRoutedRpc.instance.Deliver(ServerPeer, settings.TargetZDO, settings.Method, settings.Parameters);
            Assert.Equal(30f, ServerSync.Cooldown);
            Assert.Equal("Coins", ServerSync.CostItem);
            Assert.True(ServerSync.IsAdmin);
        }

        /// <summary>
        /// Writes a config request in the order name, type, colour, icon, guild ID, guild name and
        /// creator reference.
        /// </summary>
        private static ZPackage Config(string name)
        {
            var c = new ZPackage();
            c.Write(name);
            c.Write((int)PortalType.Guilda);
            c.Write("#FF0000");
            c.Write("pin:Icon1");
            c.Write("g1");
            c.Write("Guild One");
            c.Write("7:Builder");
            return c;
        }

        [Fact]
        public void AnEditReachesTheOwnerFromTheCreatorOrAnAdminOnly()
        {
            var w = Worlds.Start();
            Player admin = w.Become("Admin");
            Player other = w.Become("Other");
            w.Become("Builder");
            w.Build("P", 0f, 0f);
            ZDO zdo = w.ZdoOf("P");

            // Builder is the local player on the host, so the request is applied directly and
            // every field is stored.
            ServerSync.SendConfigRequest(zdo.m_uid, Config("Mine"));
            PortalInfo byCreator = PortalInfo.FromZDO(zdo);
            Assert.Equal(("Mine", PortalType.Guilda, "#FF0000", "pin:Icon1"), (byCreator.Name, byCreator.Type, byCreator.Color, byCreator.Icon));
            Assert.Equal(("g1", "Guild One", "7:Builder"), (byCreator.Guild, byCreator.GuildName, byCreator.CreatorRef));

            zdo.Set(PortalInfo.KGuild, "kept");
            // The admin's edit changes the name, but the guild set just before stays "kept".
            FromPeer(JoinAs(admin, admin: true), () => ServerSync.SendConfigRequest(zdo.m_uid, Config("ByAdmin")));
            Assert.Equal(("ByAdmin", "kept"), (PortalInfo.FromZDO(zdo).Name, PortalInfo.FromZDO(zdo).Guild));

            // A player who is neither the creator nor an admin is ignored, so the name stays
            // "ByAdmin".
            FromPeer(JoinAs(other, admin: false), () => ServerSync.SendConfigRequest(zdo.m_uid, Config("ByOther")));
            Assert.Equal("ByAdmin", PortalInfo.FromZDO(zdo).Name);
        }

        [Fact]
        public void AListRequestWithoutAServerEndsInNoServerAfterTheTimeout()
        {
            var w = Worlds.Start();
            w.Become("Me");
            w.Build("A", 0f, 0f);
            ZNet.SetServer(false);
            w.TakeMessages();

            w.Enter("A");
            // Nothing is shown at once; no_server appears after the 5-second wait and the map
            // stays closed.
            Assert.Empty(w.TakeMessages());
            w.Wait(5f);
            Assert.Equal(Texts.T("no_server"), w.Last());
            Assert.False(PortalMap.Active);
        }
    }
}
