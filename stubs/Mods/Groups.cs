// Stand-in for the Groups mod, as GroupBridge reads it by reflection: API.GroupPlayers() lists
// the local player's group, each member with its name.
using System.Collections.Generic;

namespace Groups
{
    public class PlayerReference
    {
        public string name = "";
    }

    public static class API
    {
        private static readonly List<List<string>> _groups = new List<List<string>>();

        private static string Me => Player.m_localPlayer ? Player.m_localPlayer.GetPlayerName() : "";

        public static List<PlayerReference> GroupPlayers()
        {
            List<string> group = _groups.Find(g => g.Contains(Me)) ?? new List<string>();
            return group.ConvertAll(n => new PlayerReference { name = n });
        }

        // These players form one group, leaving the groups they were in.
        public static void FormGroup(List<string> names)
        {
            foreach (List<string> g in _groups)
                g.RemoveAll(names.Contains);
            _groups.Add(names);
        }
    }
}
