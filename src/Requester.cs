/*
 * Describes the player asking for the portal list: id, guild data and group membership. Local
 * builds it on the client from the bridges. Write appends it to the request package, and Read
 * rebuilds it on the server for PortalPerms. Write and Read keep the same field order, with each
 * list prefixed by its count.
 */
using System;
using System.Collections.Generic;

namespace ValheimPortals
{
    public class Requester
    {
        public long PlayerId;
        public string Guild = "";
        public string GuildsRef = "";
        /// <summary>
        /// Readonly so the references stay fixed. GroupBridge.MyGroup and Read fill them in place.
        /// </summary>
        public readonly List<long> GroupIds = new List<long>();
        public readonly List<string> GroupNames = new List<string>();

        public static Requester Local()
        {
            Requester r = new Requester
            {
                PlayerId = PortalPerms.MyId,
                Guild = GuildBridge.MyGuild(),
                GuildsRef = GuildBridge.MyGuildsRef()
            };
            GroupBridge.MyGroup(r.GroupIds, r.GroupNames);
            return r;
        }

        public void Write(ZPackage pkg)
        {
            pkg.Write(PlayerId);
            pkg.Write(Guild);
            pkg.Write(GuildsRef);
            pkg.Write(GroupIds.Count);
            foreach (long id in GroupIds)
                pkg.Write(id);
            pkg.Write(GroupNames.Count);
            foreach (string n in GroupNames)
                pkg.Write(n);
        }

        public static Requester Read(ZPackage pkg)
        {
            Requester r = new Requester
            {
                PlayerId = pkg.ReadLong(),
                Guild = pkg.ReadString(),
                GuildsRef = pkg.ReadString()
            };
            // Counts come from the wire. A count of zero or less leaves the list empty.
            int groupIdsCount = pkg.ReadInt();
            for (int i = 0; i < groupIdsCount; i++)
                r.GroupIds.Add(pkg.ReadLong());
            int groupNamesCount = pkg.ReadInt();
            for (int i = 0; i < groupNamesCount; i++)
                r.GroupNames.Add(pkg.ReadString());
            return r;
        }
    }
}
