/*
 * Keeps one table of values the server sent, keyed by the config entry objects themselves. Each
 * getter reads from that table on a client and from the local entry anywhere else. The AddPeer
 * postfix makes the server push its values to each joining peer, and OnSettings reads them back in
 * the same Entries() order, which both sides must share. A portal edit travels from
 * SendConfigRequest to the server's OnConfigRequest, which checks the sender and forwards it to
 * the ZDO's owner as PortalConfigUI.RpcSetConfig.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace ValheimPortals
{
    // The server's settings: on the server (a host included) the plug-in's own config; on a
    // client, what the server sent when it joined. Also routes portal edits through the server.
    public static class ServerSync
    {
        private const string RpcSettings = "VP_Settings";
        private const string RpcConfigRequest = "VP_ConfigRequest";

        /// <summary>
        /// Empty until the server's settings arrive. Until then, and after Register clears it, a
        /// client reads its own local config.
        /// </summary>
        private static readonly Dictionary<object, object> _fromServer = new Dictionary<object, object>();

        /// <summary>
        /// Only OnSettings sets this, and that handler returns early on a server, so on the server
        /// itself it stays false.
        /// </summary>
        public static bool IsAdmin { get; private set; }

        public static float Cooldown => Get(Plugin.Cooldown);
        public static float ExitDistance => Get(Plugin.ExitDistance);
        public static string CostItem => Get(Plugin.CostItem);
        public static int CostAmount => Get(Plugin.CostAmount);
        public static bool AllowFavorites => Get(Plugin.AllowFavorites);
        public static bool AllowNonTeleportable => Get(Plugin.AllowNonTeleportable);
        public static float ProtectRadius => Get(Plugin.ProtectRadius);
        public static bool AreaAllowOwner => Get(Plugin.AreaAllowOwner);
        public static bool GuildCanDestroy => Get(Plugin.GuildCanDestroy);
        public static PortalType LegacyType => (PortalType)Get(Plugin.LegacyType);

        /// <summary>
        /// This order is the wire format for SendSettings and OnSettings. An entry added here
        /// changes what both sides write and read.
        /// </summary>
        private static object[] Entries()
        {
            return new object[]
            {
                Plugin.Cooldown, Plugin.ExitDistance, Plugin.CostItem, Plugin.CostAmount, Plugin.AllowFavorites,
                Plugin.AllowNonTeleportable, Plugin.ProtectRadius, Plugin.AreaAllowOwner, Plugin.GuildCanDestroy, Plugin.LegacyType
            };
        }

        /// <summary>
        /// A key the server never sent falls back to the local value. The unboxing cast holds
        /// because OnSettings stores each value under its entry with that entry's own type.
        /// </summary>
        private static T Get<T>(ConfigEntry<T> entry)
        {
            bool client = ZNet.instance != null && !ZNet.instance.IsServer();
            return client && _fromServer.TryGetValue(entry, out object v) ? (T)v : entry.Value;
        }

        /// <summary>
        /// Returns without registering anything when ZRoutedRpc does not exist yet. Clearing the
        /// table and IsAdmin makes a new session start from local values.
        /// </summary>
        public static void Register()
        {
            if (ZRoutedRpc.instance == null)
                return;
            _fromServer.Clear();
            IsAdmin = false;
            ZRoutedRpc.instance.Register<ZPackage>(RpcSettings, OnSettings);
            ZRoutedRpc.instance.Register<ZPackage>(RpcConfigRequest, OnConfigRequest);
        }

        /// <summary>
        /// Returns 0 when there is no network or no server peer is known. On the host it is the
        /// host's own uid.
        /// </summary>
        public static long ServerId()
        {
            if (ZNet.instance == null)
                return 0L;
            if (ZNet.instance.IsServer())
                return ZNet.instance.GetUID();
            ZNetPeer server = ZNet.instance.GetServerPeer();
            return server != null ? server.m_uid : 0L;
        }

        // On the server: the player id of the character of the peer that sent an RPC.
        public static long PlayerIdOf(long sender, long fallback)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
                return fallback;
            if (sender == ZNet.instance.GetUID())
                return Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : fallback;
            ZNetPeer peer = ZNet.instance.GetPeer(sender);
            ZDO character = peer != null ? ZDOMan.instance.GetZDO(peer.m_characterID) : null;
            return character != null ? character.GetLong(ZDOVars.s_playerID, fallback) : fallback;
        }

        /// <summary>
        /// Writes each value with the Write overload that matches its entry's type, in Entries()
        /// order.
        /// </summary>
        public static void SendSettings(long peer)
        {
            ZPackage pkg = new ZPackage();
            foreach (object entry in Entries())
            {
                switch (entry)
                {
                    case ConfigEntry<float> f: pkg.Write(f.Value); break;
                    case ConfigEntry<string> s: pkg.Write(s.Value); break;
                    case ConfigEntry<int> i: pkg.Write(i.Value); break;
                    case ConfigEntry<bool> b: pkg.Write(b.Value); break;
                }
            }
            // The peer's admin flag goes last, and OnSettings reads it last.
            pkg.Write(ZNet.instance.IsAdmin(peer));
            ZRoutedRpc.instance.InvokeRoutedRPC(peer, RpcSettings, pkg);
        }

        private static void OnSettings(long sender, ZPackage pkg)
        {
            // Ignores settings on the server and from any sender other than the server peer.
            if (ZNet.instance == null || ZNet.instance.IsServer() || sender != ServerId())
                return;
            foreach (object entry in Entries())
            {
                switch (entry)
                {
                    // Each Read must match its Write. For example, a ConfigEntry<float> written
                    // with Write(float) is read back here with ReadSingle.
                    case ConfigEntry<float> _: _fromServer[entry] = pkg.ReadSingle(); break;
                    case ConfigEntry<string> _: _fromServer[entry] = pkg.ReadString(); break;
                    case ConfigEntry<int> _: _fromServer[entry] = pkg.ReadInt(); break;
                    case ConfigEntry<bool> _: _fromServer[entry] = pkg.ReadBool(); break;
                }
            }
            IsAdmin = pkg.ReadBool();
        }

        /// <summary>
        /// Dropped silently when no server is known. On the host, ServerId is its own uid, so the
        /// call is delivered at once.
        /// </summary>
        public static void SendConfigRequest(ZDOID id, ZPackage config)
        {
            long server = ServerId();
            if (server == 0L || ZRoutedRpc.instance == null)
                return;
            ZPackage pkg = new ZPackage();
            pkg.Write(id);
            // The config is nested as a length-prefixed package, so the server can forward it
            // whole without reading it.
            pkg.Write(config);
            ZRoutedRpc.instance.InvokeRoutedRPC(server, RpcConfigRequest, pkg);
        }

        // On the server: the creator or an admin may edit; the ZDO's owner stores the edit.
        private static void OnConfigRequest(long sender, ZPackage pkg)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
                return;
            ZDOID id = pkg.ReadZDOID();
            ZPackage config = pkg.ReadPackage();
            ZDO zdo = ZDOMan.instance.GetZDO(id);
            if (zdo == null)
                return;
            long player = PlayerIdOf(sender, 0L);
            // An id of 0 counts as no player. A ZDO with no creator stored also reads 0, so the
            // creator check can never succeed by both being 0.
            bool isCreator = player != 0L && zdo.GetLong(ZDOVars.s_creator) == player;
            if (!isCreator && !ZNet.instance.IsAdmin(sender))
                return;
            ZPackage routed = new ZPackage();
            // Forwarded so the owner can tell an edit by the creator from an edit by an admin.
            routed.Write(isCreator);
            routed.Write(config);
            ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), id, PortalConfigUI.RpcSetConfig, routed);
        }
    }

    [HarmonyPatch(typeof(ZNet), "AddPeer")]
    internal static class ZNet_AddPeer_Patch
    {
        /// <summary>
        /// Runs after AddPeer has listed the peer. SendSettings calls IsAdmin(peer), which finds
        /// the peer through GetPeer, so it must already be in the list.
        /// </summary>
        private static void Postfix(ZNet __instance, ZNetPeer peer)
        {
            if (__instance.IsServer())
                ServerSync.SendSettings(peer.m_uid);
        }
    }
}
