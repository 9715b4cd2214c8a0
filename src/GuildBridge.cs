using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace ValheimPortals;

// Reads guild membership out of whichever guild mod is installed, without a hard
// dependency on it: guilds are a mod, so their membership isn't part of the game data.
public static class GuildBridge
{
    private static bool _init;
    private static PropertyInfo _npcMyGuild;

    private const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    private const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // This player's guild id, preferring ValheimNPCs' guild and falling back to
    // Guilds' own when that one isn't active.
    public static string MyGuild()
    {
        Refresh();
        return _cachedId;
    }

    // This player's guild name (ValheimNPCs' tag when it has one).
    public static string MyGuildName()
    {
        Refresh();
        return _cachedName;
    }

    // Re-reads the guild at most once a second, so a guild that was joined or
    // left is picked up.
    private static void Refresh()
    {
        // _cachedAt starts at -10, so the first call always reads. Example: a call 0.4 s after a
        // read returns the cached values.
        if (UnityEngine.Time.time - _cachedAt < 1f)
            return;
        _cachedAt = UnityEngine.Time.time;
        // Cleared before reading, so a guild that was left shows as "" and not the old guild.
        _cachedId = "";
        _cachedName = "";
        Init();

        object npc = NpcClientGuild();
        if (npc != null)
        {
            _cachedId = ReadString(npc, "id");
            string tag = ReadString(npc, "tag");
            // The tag wins when it is non-empty. An empty tag falls back to the name.
            _cachedName = tag.Length > 0 ? tag : ReadString(npc, "name");
            return;
        }

        object own = GuildsOwnGuild();
        if (own != null)
            _cachedId = _cachedName = ReadString(own, "Name");
    }

    private static string _cachedId = "";
    private static string _cachedName = "";
    private static float _cachedAt = -10f;

    private static PropertyInfo _npcGuestOnly;
    private static MethodInfo _npcServerGuildOf;
    private static FieldInfo _npcServerData;
    private static MethodInfo _gGetOwnGuild;
    private static MethodInfo _gGetPlayerGuild;
    private static MethodInfo _gRefForOwn;
    private static MethodInfo _gRefFromString;

    // The player's own reference in Guilds' form, so the server can look their
    // guild up by it.
    public static string MyGuildsRef()
    {
        Init();
        if (_gRefForOwn == null)
            return "";
        try { return _gRefForOwn.Invoke(null, null)?.ToString() ?? ""; }
        catch { return ""; }
    }

    // Client side, against the player's own guild (the portal being shown).
    public static bool IsInMyGuild(PortalInfo p)
    {
        Init();

        // An active ValheimNPCs guild is matched by the creator's player id.
        // In guest-only mode it is skipped.
        object npc = NpcClientGuild();
        if (npc != null)
            return p.Creator != 0 && NpcHasMember(npc, p.Creator);

        // Otherwise it's Guilds itself, matched by the creator's reference, or by
        // name when the portal has no reference stored.
        object own = GuildsOwnGuild();
        return own != null && GuildsHasMember(own, p.CreatorRef, p.CreatorName);
    }

    // Server side: are these two players in the same guild, asked of the server
    // itself? Null when that can't be determined — neither guild mod active, or
    // no reference to look up — so the caller falls back to comparing the stored ids.
    public static bool? ServerSameGuild(PortalInfo p, long playerId, string playerRef)
    {
        Init();

        // ValheimNPCs: compare the guild ids its server holds for both players.
        if (_npcServerGuildOf != null && ServerNpcHasData())
        {
            string cId = NpcServerGuildId(p.Creator);
            // A creator without a ValheimNPCs guild id falls through to the Guilds check instead
            // of returning false.
            if (cId.Length > 0)
                return cId == NpcServerGuildId(playerId);
        }

        // Guilds: compare the guild names it holds for both players' references.
        if (_gGetPlayerGuild != null && _gRefFromString != null && p.CreatorRef.Length > 0 && playerRef.Length > 0)
        {
            string cName = GuildsNameOf(p.CreatorRef);
            // Both names must be non-empty, so two players who both have no guild never match.
            return cName.Length > 0 && cName == GuildsNameOf(playerRef);
        }
        return null;
    }

    private static object NpcClientGuild()
    {
        if (_npcMyGuild == null)
            return null;
        try
        {
            // In guest-only mode the result is null, as if there were no guild, so callers move on
            // to Guilds.
            if (_npcGuestOnly != null && (bool)_npcGuestOnly.GetValue(null, null))
                return null;
            return _npcMyGuild.GetValue(null, null);
        }
        catch { return null; }
    }

    private static bool ServerNpcHasData()
    {
        // Looked up lazily on the type that declares GuildOf. Callers check _npcServerGuildOf
        // first, so it is non-null here.
        if (_npcServerData == null)
            _npcServerData = _npcServerGuildOf.DeclaringType?.GetField("_data", Static);
        try { return _npcServerData?.GetValue(null) != null; }
        catch { return false; }
    }

    private static string NpcServerGuildId(long playerId)
    {
        if (playerId == 0)
            return "";
        // A null guild yields "" through ReadString, the same as having no guild.
        try { return ReadString(_npcServerGuildOf.Invoke(null, new object[] { playerId }), "id"); }
        catch { return ""; }
    }

    private static bool NpcHasMember(object guild, long playerId)
    {
        if (!(guild.GetType().GetField("members", Inst)?.GetValue(guild) is IEnumerable members))
            return false;
        foreach (object m in members)
        {
            if (m == null)
                continue;
            object id = m.GetType().GetField("id", Inst)?.GetValue(m);
            if (id is long l && l == playerId)
                return true;
        }
        return false;
    }

    private static object GuildsOwnGuild()
    {
        if (_gGetOwnGuild == null)
            return null;
        try { return _gGetOwnGuild.Invoke(null, null); }
        catch { return null; }
    }

    // Guilds' player reference is reached purely by reflection, converted from
    // its string form.
    private static string GuildsNameOf(string playerRef)
    {
        try
        {
            object r = _gRefFromString.Invoke(null, new object[] { playerRef });
            object guild = _gGetPlayerGuild.Invoke(null, new object[] { r });
            return ReadString(guild, "Name");
        }
        catch { return ""; }
    }

    private static bool GuildsHasMember(object guild, string creatorRef, string creatorName)
    {
        if (!(guild.GetType().GetField("Members", Inst)?.GetValue(guild) is IDictionary members))
            return false;
        foreach (object key in members.Keys)
        {
            if (key == null)
                continue;
            // With a reference stored, only the reference is compared. The name is used only when
            // the reference is empty.
            if (creatorRef.Length > 0)
            {
                if (key.ToString() == creatorRef)
                    return true;
            }
            else if (ReadString(key, "name") == creatorName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A field is tried before a property. A missing member, a null value or a non-string value all
    /// give "".
    /// </summary>
    private static string ReadString(object obj, string member)
    {
        if (obj == null) return "";
        Type t = obj.GetType();
        FieldInfo f = t.GetField(member, Inst);
        if (f != null) return f.GetValue(obj) as string ?? "";
        PropertyInfo p = t.GetProperty(member, Inst);
        return p?.GetValue(obj, null) as string ?? "";
    }

    // Finds the guild-mod APIs by type name in each loaded assembly. An assembly
    // that throws is skipped rather than aborting the whole lookup.
    private static void Init()
    {
        if (_init)
            return;
        _init = true;

        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            try
            {
                Type npcClient = asm.GetType("ValheimNPCs.Client", false);
                if (npcClient != null)
                {
                    _npcMyGuild = npcClient.GetProperty("MyGuild", Static);
                    _npcGuestOnly = npcClient.GetProperty("GuestOnly", Static);
                    _npcServerGuildOf = asm.GetType("ValheimNPCs.Server", false)
                        ?.GetMethod("GuildOf", Static, null, new[] { typeof(long) }, null);
                }

                Type gAPI = asm.GetType("Guilds.API", false);
                Type gRef = asm.GetType("Guilds.PlayerReference", false);
                // Both types must come from the same assembly. Otherwise none of the Guilds
                // members are set.
                if (gAPI != null && gRef != null)
                {
                    const BindingFlags PublicStatic = BindingFlags.Static | BindingFlags.Public;
                    _gGetOwnGuild = gAPI.GetMethod("GetOwnGuild", PublicStatic, null, Type.EmptyTypes, null);
                    _gGetPlayerGuild = gAPI.GetMethod("GetPlayerGuild", PublicStatic, null, new[] { gRef }, null);
                    _gRefForOwn = gRef.GetMethod("forOwnPlayer", PublicStatic, null, Type.EmptyTypes, null);
                    _gRefFromString = gRef.GetMethod("fromString", PublicStatic, null, new[] { typeof(string) }, null);
                }
            }
            catch { }
        }
    }

    // ValheimNPCs alliances: a guild holds a list of allied guild ids.

    public static bool AlliancesAvailable
    {
        // This depends only on ValheimNPCs' MyGuild property. Guilds alone never enables
        // alliances.
        get { Init(); return _npcMyGuild != null; }
    }

    // Client side, against the player's own alliances (the portal being shown).
    public static bool IsAllyOfMine(string guildId)
    {
        Init();
        if (string.IsNullOrEmpty(guildId))
            return false;
        // No active guild, including guest-only mode, gives a null object, and Contains then
        // returns false.
        return Contains(NpcClientGuild(), "allies", guildId);
    }

    // Server side, against what ValheimNPCs holds for both players' guilds.
    // Null when that can't be asked, so the caller falls back on the portal's
    // stored data rather than blocking a travel it may have allowed.
    public static bool? ServerAllied(long creator, long playerId)
    {
        Init();
        if (_npcServerGuildOf == null || !ServerNpcHasData())
            return null;
        try
        {
            object guild = _npcServerGuildOf.Invoke(null, new object[] { creator });
            string otherId = NpcServerGuildId(playerId);
            // Only the creator's guild's allies list is checked for the player's guild, so the
            // check runs in one direction.
            return guild != null && otherId.Length > 0 && Contains(guild, "allies", otherId);
        }
        catch { return null; }
    }

    private static bool Contains(object obj, string listField, string value)
    {
        if (obj == null
            || !(obj.GetType().GetField(listField, Inst)?.GetValue(obj) is IEnumerable list))
            return false;
        foreach (object o in list)
            if (o as string == value)
                return true;
        return false;
    }
}
