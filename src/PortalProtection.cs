/*
 * Stops terrain edits near portals for players without rights. Every valid portal registers itself
 * through Track when it wakes. The TerrainOp.Awake prefix asks FindProtectingPortal for the
 * nearest portal in range, and LocalCanModify decides from the local player's rights. A refused
 * edit destroys the terrain operation and shows a warning at most every 2 s. The same portal Awake
 * postfix also registers the portal's config RPC.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ValheimPortals
{
    public static class PortalProtection
    {
        /// <summary>
        /// Live portal components. Destroyed ones become Unity-null and are pruned at each lookup.
        /// </summary>
        private static readonly List<TeleportWorld> _portals = new List<TeleportWorld>();
        private static float _lastMsg;

        public static void Track(TeleportWorld portal)
        {
            if (!_portals.Contains(portal))
                _portals.Add(portal);
        }

        /// <summary>
        /// A radius of zero or less disables protection. A portal qualifies within the radius on
        /// the XZ plane and within twice the radius in height: with radius 10, a portal 8 m away
        /// and 15 m up counts, and one 25 m up does not. Of those, the nearest wins, and ties keep
        /// the first tracked.
        /// </summary>
        public static PortalInfo FindProtectingPortal(Vector3 pos, GameObject ignore = null)
        {
            float radius = ServerSync.ProtectRadius;
            if (radius <= 0f)
                return null;

            _portals.RemoveAll(p => p == null);
            ZNetView best = null;
            float bestDist = float.MaxValue;
            foreach (TeleportWorld portal in _portals)
            {
                if (ignore != null && portal.gameObject == ignore)
                    continue;
                Vector3 ppos = portal.transform.position;
                float dist = Utils.DistanceXZ(pos, ppos);
                if (dist > radius || dist >= bestDist || Mathf.Abs(pos.y - ppos.y) > radius * 2f)
                    continue;
                ZNetView nview = portal.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid())
                    continue;
                best = nview;
                bestDist = dist;
            }
            // The snapshot is built only for the winner, straight from its ZDO.
            return best == null ? null : PortalInfo.FromZDO(best.GetZDO());
        }

        /// <summary>
        /// No protecting portal, no local player, or admin rights all allow the edit. Otherwise the
        /// server must allow owners and the player must pass CanDestroy.
        /// </summary>
        public static bool LocalCanModify(PortalInfo portal)
        {
            if (portal == null || Player.m_localPlayer == null || PortalPerms.IsAdmin)
                return true;
            return ServerSync.AreaAllowOwner && PortalPerms.CanDestroy(portal);
        }

        public static void Warn(string msg)
        {
            // Throttles messages to one per 2 s so repeated terrain operations don't flood the
            // screen.
            if (Player.m_localPlayer == null || Time.time - _lastMsg < 2f)
                return;
            _lastMsg = Time.time;
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, msg);
        }
    }

    [HarmonyPatch(typeof(TerrainOp), "Awake")]
    internal static class TerrainOp_Awake_Patch
    {
        private static bool Prefix(TerrainOp __instance)
        {
            PortalInfo portal = PortalProtection.FindProtectingPortal(__instance.transform.position);
            if (PortalProtection.LocalCanModify(portal))
                return true;
            PortalProtection.Warn(Texts.T("protect_terrain"));
            // Returning false stops Awake, and destroying the object removes the pending
            // operation.
            Object.Destroy(__instance.gameObject);
            return false;
        }
    }

    [HarmonyPatch(typeof(TeleportWorld), "Awake")]
    internal static class TeleportWorld_Awake_Patch
    {
        private static void Postfix(TeleportWorld __instance)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid())
                return;
            PortalProtection.Track(__instance);
            // The handler captures this portal's own view, so config RPCs are applied to the
            // portal they were sent to.
            nview.Register<ZPackage>(PortalConfigUI.RpcSetConfig, (sender, pkg) => PortalConfigUI.RPC_SetConfig(nview, sender, pkg));
        }
    }
}
