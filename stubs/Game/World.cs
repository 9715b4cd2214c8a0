// Stand-in for the game's world and player classes that the mod calls: Player, Inventory, ItemDrop,
// ObjectDB, Localization, ZoneSystem, MessageHud, TextInput, Utils, and the pieces whose methods
// the mod's patches hook (TeleportWorld, Piece, TerrainOp), with plain bodies.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Utils
{
    public static float DistanceXZ(Vector3 v0, Vector3 v1)
    {
        float dx = v1.x - v0.x, dz = v1.z - v0.z;
        return Mathf.Abs((float)System.Math.Sqrt(dx * dx + dz * dz));
    }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    // What was shown to the player, oldest first, for the host to read.
    public static readonly List<string> Shown = new List<string>();
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
}

public class Localization
{
    public static Localization instance = new Localization();
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public void AddWord(string key, string value) => m_words[key] = value;

    // "$key" becomes its word where one is known; any other text stays as it is.
    public string Localize(string text) =>
        text.StartsWith("$") && m_words.TryGetValue(text.Substring(1), out string word) ? word : text;
}

public enum GlobalKeys { TeleportAll }

public class ZoneSystem
{
    public static ZoneSystem instance;
    private readonly HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();
    public void SetGlobalKey(GlobalKeys key) => m_globalKeys.Add(key);
    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
            public bool m_teleportable = true;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
    }

    public ItemData m_itemData = new ItemData();
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public void AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        ItemDrop.ItemData item = m_inventory.Find(i => i.m_shared == shared);
        if (item == null)
            m_inventory.Add(item = new ItemDrop.ItemData { m_shared = shared, m_stack = 0 });
        item.m_stack += amount;
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item.m_shared.m_name == name)
                count += item.m_stack;
        return count;
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (amount <= 0 || item.m_shared.m_name != name)
                continue;
            int take = Mathf.Clamp(amount, 0, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack == 0)
                m_inventory.Remove(item);
        }
    }

    public bool IsTeleportable() => m_inventory.TrueForAll(i => i.m_shared.m_teleportable);
}

public class Humanoid : MonoBehaviour
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public long m_playerID;
    public string m_playerName = "";
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    private readonly Inventory m_inventory = new Inventory();
    private float m_teleportUntil = -1f;

    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => MessageHud.Shown.Add(msg);

    public bool IsTeleportable(bool allowAllItems) => allowAllItems || m_inventory.IsTeleportable();

    // The game fades out, moves the player and loads the area; here the move is at once and the
    // player counts as teleporting for half a second.
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        m_teleportUntil = Time.time + 0.5f;
        return true;
    }

    public bool IsTeleporting() => Time.time < m_teleportUntil;

    // Builds a piece as the game's build mode does: a new object with its ZDO, then its creator.
    public GameObject PlacePiece(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        ZDO zdo = ZDOMan.instance.CreateNewZDO(pos, prefab.name.GetStableHashCode());
        zdo.SetRotation(rot);
        GameObject go = ZNetScene.instance.CreateObject(zdo);
        go.GetComponent<Piece>()?.SetCreator(GetPlayerID());
        return go;
    }
}

public class Piece : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_creator, uid);
    }
}

public class TeleportWorld : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }

    // The game opens its tag dialog here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        return !hold;
    }

    // The game sends the player to the portal that shares this one's tag here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Teleport(Player player)
    {
    }
}

// A terrain tool's work on the ground: the game levels, digs or paints it in Awake.
public class TerrainOp : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }
}
