using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ValheimPortals;

// Favorites are stored on the Player and handled by Valheim's own serialization,
// so they persist with the player's character — no custom network sync or save
// files needed. Only this mod's own m_customData key is read and written.
public static class Favorites
{
    private const string Key = "ValheimPortals_favorites";
    private const int Max = 30;

    public static List<Vector3> Load()
    {
        var list = new List<Vector3>();
        Player p = Player.m_localPlayer;
        if (p == null || !p.m_customData.TryGetValue(Key, out string raw) || string.IsNullOrEmpty(raw))
            return list;

        // Entries are ';'-separated and each must be exactly three invariant-culture floats split
        // by ','. Any malformed entry is dropped on its own, so one bad entry never loses the
        // rest.
        foreach (string part in raw.Split(';'))
        {
            string[] a = part.Split(',');
            if (a.Length == 3
                && float.TryParse(a[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)
                && float.TryParse(a[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
                list.Add(new Vector3(x, y, z));
        }
        return list;
    }

    // Positions are matched with a little slack instead of exactly.
    private const float MatchDistance = 1.5f;

    public static bool Contains(List<Vector3> list, Vector3 pos)
    {
        return IndexOf(list, pos) >= 0;
    }

    // The match is on position alone. Two portals within a metre and a half of
    // each other are the same portal as far as this is concerned.
    public static bool Near(Vector3 a, Vector3 b)
    {
        return Vector3.Distance(a, b) <= MatchDistance;
    }

    public static int IndexOf(List<Vector3> list, Vector3 pos)
    {
        for (int i = 0; i < list.Count; i++)
            if (Near(list[i], pos))
                return i;
        return -1;
    }

    // Returns true when the portal ends up favorited.
    public static bool Toggle(Vector3 pos)
    {
        List<Vector3> list = Load();
        // The lookup uses Near, so toggling a position within 1.5 of a stored one removes the
        // stored entry, not an exact copy of pos.
        int i = IndexOf(list, pos);
        bool added = i < 0;
        if (added)
            list.Add(pos);
        else
            list.RemoveAt(i);

        // Only an add can push the count past Max. The oldest entries at the front are dropped,
        // e.g. 31 entries lose index 0.
        if (list.Count > Max)
            list.RemoveRange(0, list.Count - Max);

        Save(list);
        return added;
    }

    private static void Save(List<Vector3> list)
    {
        Player p = Player.m_localPlayer;
        if (p == null)
            return;

        // Invariant culture keeps ',' out of the numbers so it stays a safe separator. "0.##"
        // rounds to two decimals, e.g. 12.345 is saved as "12.35".
        string raw = string.Join(";",
            list.Select(v => string.Format(CultureInfo.InvariantCulture, "{0:0.##},{1:0.##},{2:0.##}", v.x, v.y, v.z)));
        p.m_customData[Key] = raw;
    }
}
