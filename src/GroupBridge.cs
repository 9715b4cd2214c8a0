using System;
using System.Collections.Generic;
using System.Reflection;

namespace ValheimPortals;

// Reads group membership from whichever group mods are installed.
//
// Groups aren't part of the game, so each mod keeps its own list. Two are
// supported:
//   - ValheimNPCs: a group is its party list, read by reflection on the client,
//     and asked of its server-side PartyOf on the server.
//   - Groups: only the group members' names are available.
public static class GroupBridge
{
    /// <summary>
    /// NonPublic is included so that private members of the other mods are found too.
    /// </summary>
    private const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    private const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private static bool _init;
    private static FieldInfo _npcParty;              // ValheimNPCs.Client.Party
    private static MethodInfo _npcServerPartyOf;     // ValheimNPCs.Server.PartyOf(long)
    private static MethodInfo _gGroupPlayers;        // Groups.API.GroupPlayers()

    // True if any supported group mod is installed.
    public static bool Available
    {
        get
        {
            Init();
            return _npcParty != null || _gGroupPlayers != null;
        }
    }

    // Adds my group's members: ids to the list, names to the list. Either may be
    // empty depending on which mod (if any) is installed.
    public static void MyGroup(List<long> ids, List<string> names)
    {
        Init();
        long me = PortalPerms.MyId;

        // ValheimNPCs: members carry their player id.
        if (_npcParty?.GetValue(null) is System.Collections.IEnumerable members)
            foreach (object m in members)
            {
                if (m == null)
                    continue;
                object id = m.GetType().GetField("Id", Inst)?.GetValue(m);
                // Only a boxed long counts. An Id of any other type is ignored.
                if (!(id is long i) || i == 0 || i == me)
                    continue;
                ids.Add(i);
            }

        // Groups: only names are available.
        if (_gGroupPlayers != null)
        {
            try
            {
                // Matching is by name only, so any other member sharing the local player's name is
                // left out too.
                string own = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerName() : "";
                if (_gGroupPlayers.Invoke(null, null) is System.Collections.IEnumerable players)
                    foreach (object g in players)
                    {
                        string n = g?.GetType().GetField("name", Inst)?.GetValue(g) as string;
                        if (!string.IsNullOrEmpty(n) && n != own)
                            names.Add(n);
                    }
            }
            catch { }
        }
    }

    // Server side: are two players in the same group, asked on the server's own
    // data? Null when the info isn't available, so the caller falls back to the
    // guild check rather than blocking a travel that may be allowed.
    public static bool? ServerSameGroup(long a, long b)
    {
        Init();
        // An id of 0 is treated as unknown, so the caller falls back instead of getting a false
        // no.
        if (_npcServerPartyOf == null || a == 0 || b == 0)
            return null;
        try
        {
            object party = _npcServerPartyOf.Invoke(null, new object[] { a });
            // No party for a is a definite answer, not "unknown".
            if (party == null)
                return false;
            // Members must be a List<long>. Any other type makes the result false.
            var members = party.GetType().GetField("members", Inst)?.GetValue(party) as List<long>;
            return members != null && members.Contains(b);
        }
        catch { return null; }
    }

    private static void Init()
    {
        if (_init)
            return;
        // The flag is set before the scan, so the lookup runs once. Assemblies loaded after the
        // first call are never seen.
        _init = true;

        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            try
            {
                Type npcClient = asm.GetType("ValheimNPCs.Client", false);
                if (npcClient != null)
                {
                    _npcParty = npcClient.GetField("Party", Static);
                    _npcServerPartyOf = asm.GetType("ValheimNPCs.Server", false)
                        ?.GetMethod("PartyOf", Static, null, new[] { typeof(long) }, null);
                }

                Type gAPI = asm.GetType("Groups.API", false);
                if (gAPI != null)
                    _gGroupPlayers = gAPI.GetMethod("GroupPlayers", BindingFlags.Static | BindingFlags.Public, null, Type.EmptyTypes, null);
            }
            catch { }
        }
    }
}
