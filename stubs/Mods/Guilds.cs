// Stand-in for the Guilds mod, as GuildBridge reads it by reflection: API.GetOwnGuild,
// API.GetPlayerGuild(PlayerReference), PlayerReference.forOwnPlayer/fromString, and a guild's
// Name and Members keyed by player reference.
using System.Collections.Generic;

namespace Guilds
{
    public class PlayerReference
    {
        public string id = "";
        public string name = "";

        public static PlayerReference forOwnPlayer() =>
            Player.m_localPlayer ? new PlayerReference { id = Player.m_localPlayer.GetPlayerID().ToString(), name = Player.m_localPlayer.GetPlayerName() } : null;

        // The form ToString writes: id:name.
        public static PlayerReference fromString(string str)
        {
            int colon = str.IndexOf(':');
            return colon < 0 ? null : new PlayerReference { id = str.Substring(0, colon), name = str.Substring(colon + 1) };
        }

        public override string ToString() => id + ":" + name;
        public override bool Equals(object obj) => obj is PlayerReference other && other.id == id;
        public override int GetHashCode() => id.GetHashCode();
    }

    public class Guild
    {
        public string Name = "";
        public Dictionary<PlayerReference, string> Members = new Dictionary<PlayerReference, string>();
    }

    public static class API
    {
        private static readonly List<Guild> _guilds = new List<Guild>();

        public static Guild GetOwnGuild()
        {
            PlayerReference me = PlayerReference.forOwnPlayer();
            return me == null ? null : GetPlayerGuild(me);
        }

        public static Guild GetPlayerGuild(PlayerReference player) => _guilds.Find(g => g.Members.ContainsKey(player));

        // The local player joins the guild of that name, founding it when there is none.
        public static void JoinGuild(string name)
        {
            PlayerReference me = PlayerReference.forOwnPlayer();
            GetPlayerGuild(me)?.Members.Remove(me);
            Guild guild = _guilds.Find(g => g.Name == name);
            if (guild == null)
                _guilds.Add(guild = new Guild { Name = name });
            guild.Members[me] = "member";
        }
    }
}
