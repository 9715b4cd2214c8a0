// Stand-in for the ValheimNPCs mod's guilds and parties, as GuildBridge and GroupBridge read them
// by reflection: Client.MyGuild, Client.GuestOnly, Client.Party; Server.GuildOf, Server.PartyOf
// and Server._data. One process is client and server here, so both read the same data.
using System.Collections;
using System.Collections.Generic;

namespace ValheimNPCs
{
    public class GuildMember
    {
        public long id;
    }

    public class Guild
    {
        public string id = "";
        public string tag = "";
        public string name = "";
        public List<GuildMember> members = new List<GuildMember>();
        public List<string> allies = new List<string>();
    }

    public class PartyMember
    {
        public long Id;
    }

    public class Party
    {
        public List<long> members = new List<long>();
    }

    public class Data
    {
        public readonly List<Guild> Guilds = new List<Guild>();
        public readonly List<Party> Parties = new List<Party>();
    }

    public static class Server
    {
        private static Data _data = new Data();

        public static Guild GuildOf(long playerId) => _data.Guilds.Find(g => g.members.Exists(m => m.id == playerId));

        public static Party PartyOf(long playerId) => _data.Parties.Find(p => p.members.Contains(playerId));

        // Joins the guild of that id, founding it when there is none; leaves any other guild.
        public static void JoinGuild(long playerId, string guildId, string tag)
        {
            GuildOf(playerId)?.members.RemoveAll(m => m.id == playerId);
            Guild guild = _data.Guilds.Find(g => g.id == guildId);
            if (guild == null)
                _data.Guilds.Add(guild = new Guild { id = guildId, tag = tag ?? "", name = guildId });
            guild.members.Add(new GuildMember { id = playerId });
        }

        // The first guild takes the second as its ally; the second is not changed.
        public static void Ally(string guildId, string allyId) => _data.Guilds.Find(g => g.id == guildId)?.allies.Add(allyId);

        // These players form one party, leaving the parties they were in.
        public static void FormParty(List<long> players)
        {
            foreach (Party p in _data.Parties)
                p.members.RemoveAll(players.Contains);
            _data.Parties.Add(new Party { members = players });
        }
    }

    public static class Client
    {
        private static long Me => Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0L;

        public static bool GuestOnly { get; set; }
        public static Guild MyGuild => Server.GuildOf(Me);

        // The local player's party, read anew each time it is walked.
        public static IEnumerable Party = new LocalParty();

        private class LocalParty : IEnumerable
        {
            public IEnumerator GetEnumerator()
            {
                List<long> members = Server.PartyOf(Me)?.members ?? new List<long>();
                return members.ConvertAll(id => new PartyMember { Id = id }).GetEnumerator();
            }
        }
    }
}
