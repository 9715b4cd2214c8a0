/*
 * Carries the portal list between client and server. The TeleportWorld.Teleport prefix calls
 * RequestList on the client, which records the pending portal and sends a versioned request plus
 * the Requester data to the server. On the server, OnRequest gathers portal ZDOs through
 * CollectAll, filters them with PortalPerms.CanUse and replies. OnResponse on the client passes
 * the list to PortalMap.Show only if it answers the request still pending. ScanPrefabs (from
 * ZNetScene.Awake) must fill PortalPrefabs before CollectAll can recognize portals, and Register
 * (from ZNet.Awake) wires the RPCs.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ValheimPortals
{
    public static class PortalNetwork
    {
        /// <summary>
        /// Stable hashes of the names of prefabs that have a TeleportWorld, compared against
        /// ZDO.GetPrefab.
        /// </summary>
        public static readonly HashSet<int> PortalPrefabs = new HashSet<int>();

        private const string RpcRequest = "VP_RequestList";
        private const string RpcResponse = "VP_ListResponse";
        private const float Timeout = 6f;
        private const float ScanInterval = 5f;

        /// <summary>
        /// The id of the portal whose list is awaited. None means no request is in flight.
        /// </summary>
        private static ZDOID _pending = ZDOID.None;
        private static float _pendingAt;
        /// <summary>
        /// Cached ids of portal ZDOs, refreshed at most every ScanInterval seconds unless a cache
        /// miss forces a rescan.
        /// </summary>
        private static readonly List<ZDOID> _portalIds = new List<ZDOID>();
        private static float _scannedAt = -999f;

        public static void ScanPrefabs(ZNetScene scene)
        {
            foreach (GameObject prefab in scene.m_prefabs)
            {
                if (prefab && prefab.GetComponent<TeleportWorld>())
                    PortalPrefabs.Add(prefab.name.GetStableHashCode());
            }
        }

        public static void Register()
        {
            // Forces a rescan on the first request after a new ZNet.
            _scannedAt = -999f;
            if (ZRoutedRpc.instance == null)
                return;
            ZRoutedRpc.instance.Register<ZPackage>(RpcRequest, OnRequest);
            ZRoutedRpc.instance.Register<ZPackage>(RpcResponse, OnResponse);
        }

        public static void RequestList(ZDOID current)
        {
            if (ZRoutedRpc.instance == null || ZNet.instance == null)
                return;
            _pending = current;
            _pendingAt = Time.time;

            ZPackage pkg = new ZPackage();
            // The request and the response both begin with this string, and each side compares it
            // literally, so client and server must carry the same one.
            pkg.Write("1.0.5");
            pkg.Write(current);

            // The Requester data follows the portal id, which is the order OnRequest reads them
            // in.
            Requester.Local().Write(pkg);
            long serverId = ServerSync.ServerId();
            // Without a server id nothing is sent. The request stays pending, and CheckTimeout
            // reports no_server after Timeout seconds.
            if (serverId == 0)
                return;
            ZRoutedRpc.instance.InvokeRoutedRPC(serverId, RpcRequest, pkg);
        }

        public static void CheckTimeout()
        {
            // Runs only while a request is pending. It clears the request 6 s after it was sent.
            if (_pending == ZDOID.None || Time.time - _pendingAt < Timeout)
                return;
            _pending = ZDOID.None;
            if (Player.m_localPlayer)
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, Texts.T("no_server"));
        }

        /// <summary>
        /// Only the server answers. A request that fails to parse, or carries another version, gets
        /// a reply holding only the version string.
        /// </summary>
        private static void OnRequest(long sender, ZPackage req)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
                return;

            ZPackage resp = new ZPackage();
            resp.Write("1.0.5");

            ZDOID current;
            Requester r;
            try
            {
                if (req.ReadString() != "1.0.5")
                    throw new FormatException();
                current = req.ReadZDOID();
                r = Requester.Read(req);
            }
            catch
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(sender, RpcResponse, resp);
                return;
            }

            // The player id the client sent is replaced with what ServerSync.PlayerIdOf returns
            // for the sender, with the claimed id passed along.
            r.PlayerId = ServerSync.PlayerIdOf(sender, r.PlayerId);

            List<PortalInfo> filtered = new List<PortalInfo>();
            foreach (PortalInfo p in CollectAll(current))
            {
                // The entered portal is always kept, even when the permissions would hide it, so
                // the map can mark it as here.
                if (p.Id == current || PortalPerms.CanUse(p, r))
                    filtered.Add(p);
            }
            resp.Write(current);
            // A count precedes the entries so OnResponse knows how many PortalInfo.Read calls to
            // make.
            resp.Write(filtered.Count);
            foreach (PortalInfo p in filtered)
                p.Write(resp);

            ZRoutedRpc.instance.InvokeRoutedRPC(sender, RpcResponse, resp);
        }

        private static void OnResponse(long sender, ZPackage resp)
        {
            string version = resp.ReadString();
            if (version != "1.0.5")
            {
                // A version mismatch ends the pending request and shows both versions.
                _pending = ZDOID.None;
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center,
                    Texts.T("version_mismatch", "1.0.5", version));
                return;
            }
            ZDOID current = resp.ReadZDOID();
            int count = resp.ReadInt();
            List<PortalInfo> list = new List<PortalInfo>(count);
            for (int i = 0; i < count; i++)
                list.Add(PortalInfo.Read(resp));

            // Responses that arrive after a timeout, or that answer an older request for a
            // different portal, are read and then dropped.
            if (_pending == ZDOID.None || _pending != current)
                return;
            _pending = ZDOID.None;
            PortalMap.Show(current, list);
        }

        /// <summary>
        /// Rescans when the cache is older than ScanInterval or lacks the entered portal, so a
        /// newly built portal shows up at once. It reads the private m_objectsByID table. Ids whose
        /// ZDO has since vanished are skipped, and each PortalInfo is built lazily as it is
        /// enumerated.
        /// </summary>
        private static IEnumerable<PortalInfo> CollectAll(ZDOID current)
        {
            if (Time.realtimeSinceStartup - _scannedAt > ScanInterval || !_portalIds.Contains(current))
            {
                _scannedAt = Time.realtimeSinceStartup;
                _portalIds.Clear();

                Dictionary<ZDOID, ZDO> all = Traverse.Create(ZDOMan.instance).Field("m_objectsByID").GetValue<Dictionary<ZDOID, ZDO>>();
                if (all != null)
                {
                    foreach (ZDO zdo in all.Values)
                    {
                        if (zdo != null && PortalPrefabs.Contains(zdo.GetPrefab()))
                            _portalIds.Add(zdo.m_uid);
                    }
                }
            }

            foreach (ZDOID id in _portalIds)
            {
                ZDO zdo = ZDOMan.instance.GetZDO(id);
                if (zdo != null)
                    yield return PortalInfo.FromZDO(zdo);
            }
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_Patch
    {
        private static void Postfix(ZNetScene __instance)
        {
            PortalNetwork.ScanPrefabs(__instance);
        }
    }

    [HarmonyPatch(typeof(ZNet), "Awake")]
    internal static class ZNet_Awake_Patch
    {
        private static void Postfix()
        {
            PortalNetwork.Register();
            ServerSync.Register();
        }
    }

    [HarmonyPatch(typeof(TeleportWorld), "Teleport")]
    internal static class TeleportWorld_Teleport_Patch
    {
        /// <summary>
        /// Always returns false, so the game's own portal teleport never runs. The local player
        /// entering a portal requests the picker instead, unless a recent teleport still blocks it
        /// or the picker is already open.
        /// </summary>
        private static bool Prefix(TeleportWorld __instance, Player player)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (player == Player.m_localPlayer && Time.time >= PortalMap.BlockTeleportUntil && !PortalMap.Active
                && nview != null && nview.IsValid())
                PortalNetwork.RequestList(nview.GetZDO().m_uid);
            return false;
        }
    }
}
