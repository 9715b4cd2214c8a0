/*
 * Decides who may use, edit and destroy a portal. CanUse runs on the server against a Requester
 * built by the client, while CanEdit and CanDestroy run locally. Each membership test first asks
 * the server-side bridge when running as server, and falls back to client-reported data only when
 * the bridge answers null.
 */
using System;
using UnityEngine;

namespace ValheimPortals
{
    public static class PortalPerms
    {
        /// <summary>
        /// 0 when there is no local player, as on a dedicated server. The checks below treat a
        /// player id of 0 as unknown.
        /// </summary>
        public static long MyId =>
            Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0L;

        public static bool IsAdmin =>
            ServerSync.IsAdmin || (ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost());

        private static bool IsServer =>
            ZNet.instance != null && ZNet.instance.IsServer();

        public static string TypeLabel(PortalType type)
        {
            switch (type)
            {
                case PortalType.Pessoal: return Texts.T("type_personal");
                case PortalType.Guilda: return Texts.T("type_guild");
                case PortalType.Grupo: return Texts.T("type_group");
                case PortalType.Alianca: return Texts.T("type_alliance");
                default: return Texts.T("type_public");
            }
        }

        /// <summary>
        /// An unknown creator or requester never counts as a guild match. The order is: the server
        /// bridge, then the local bridge for the local player, then a plain comparison of guild
        /// strings, where empty strings never match.
        /// </summary>
        public static bool SameGuildAsCreator(PortalInfo p, Requester r)
        {
            if (p.Creator == 0 || r.PlayerId == 0)
                return false;
            if (IsServer)
            {
                bool? sg = GuildBridge.ServerSameGuild(p, r.PlayerId, r.GuildsRef);
                if (sg.HasValue)
                    return sg.Value;
            }
            // Applies only when the requester is the local player, as with Requester.Local() in
            // CanDestroy.
            if (r.PlayerId == MyId && GuildBridge.IsInMyGuild(p))
                return true;
            return !string.IsNullOrEmpty(p.Guild) && p.Guild == r.Guild;
        }

        public static bool AlliedWithCreator(PortalInfo p, Requester r)
        {
            if (p.Creator == 0 || r.PlayerId == 0)
                return false;
            if (IsServer)
            {
                bool? al = GuildBridge.ServerAllied(p.Creator, r.PlayerId);
                if (al.HasValue)
                    return al.Value;
            }
            // Without a server verdict, alliance is checked only for the local player, against the
            // portal's guild.
            return r.PlayerId == MyId && GuildBridge.IsAllyOfMine(p.Guild);
        }

        public static bool SameGroupAsCreator(PortalInfo p, Requester r)
        {
            if (p.Creator == 0 || r.PlayerId == 0)
                return false;
            if (IsServer)
            {
                // The server's verdict covers ValheimNPCs parties; the Groups mod's names it can't check.
                bool? sg = GroupBridge.ServerSameGroup(p.Creator, r.PlayerId);
                // A server verdict of false can still be overridden when the creator's name
                // appears in the requester's group names.
                if (sg.HasValue)
                    return sg.Value || r.GroupNames.Contains(p.CreatorName);
            }
            return r.GroupIds.Contains(p.Creator) || r.GroupNames.Contains(p.CreatorName);
        }

        /// <summary>
        /// The creator can always use the portal. Publico is open to everyone, and Alianca accepts
        /// guild mates or allies. Pessoal and any unknown type fall to false, leaving only the
        /// creator.
        /// </summary>
        public static bool CanUse(PortalInfo p, Requester r)
        {
            if (p.Creator == r.PlayerId && r.PlayerId != 0)
                return true;
            switch (p.Type)
            {
                case PortalType.Publico: return true;
                case PortalType.Guilda: return SameGuildAsCreator(p, r);
                case PortalType.Alianca: return SameGuildAsCreator(p, r) || AlliedWithCreator(p, r);
                case PortalType.Grupo: return SameGroupAsCreator(p, r);
                default: return false;
            }
        }

        /// <summary>
        /// An unowned portal (Creator 0) is editable only by admins.
        /// </summary>
        public static bool CanEdit(PortalInfo p)
        {
            return (p.Creator != 0 && p.Creator == MyId) || IsAdmin;
        }

        /// <summary>
        /// An unowned portal may be destroyed by anyone. Guild mates may destroy owned portals when
        /// GuildCanDestroy is on.
        /// </summary>
        public static bool CanDestroy(PortalInfo p)
        {
            if (p.Creator == 0 || p.Creator == MyId || IsAdmin)
                return true;
            return ServerSync.GuildCanDestroy && SameGuildAsCreator(p, Requester.Local());
        }
    }
}
