// Stand-in for the game's networking and object data: ZDO, ZDOID, ZDOVars, ZDOMan, ZPackage,
// ZRoutedRpc, ZNet, ZNetPeer, ZNetView and ZNetScene. One process holds one peer; routed RPCs to
// this peer are delivered at once, those to other peers wait in Sent for the host to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    // A hash that is the same on every run (FNV-1a), unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str)
            hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);
    public long UserID { get; }
    public uint ID { get; }
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public static bool operator ==(ZDOID a, ZDOID b) => a.UserID == b.UserID && a.ID == b.ID;
    public static bool operator !=(ZDOID a, ZDOID b) => !(a == b);
    public bool Equals(ZDOID other) => this == other;
    public override bool Equals(object obj) => obj is ZDOID other && this == other;
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public override string ToString() => UserID + ":" + ID;
}

public static class ZDOVars
{
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_tag = "tag".GetStableHashCode();
    public static readonly int s_playerID = "playerID".GetStableHashCode();
}

public class ZDO
{
    public ZDOID m_uid;
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private int m_prefab;
    private long m_owner;

    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) => m_rotation = rot;
    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;

    public void Set(int hash, string value) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, int value) => m_values[name.GetStableHashCode()] = value;

    public string GetString(int hash, string defaultValue = "") => m_values.TryGetValue(hash, out object v) && v is string s ? s : defaultValue;
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public int GetInt(string name, int defaultValue = 0) => m_values.TryGetValue(name.GetStableHashCode(), out object v) && v is int i ? i : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_values.TryGetValue(hash, out object v) && v is long l ? l : defaultValue;
}

public class ZDOMan
{
    public static ZDOMan instance;
    private static long s_sessionID;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid = 1;

    public ZDOMan(long sessionID)
    {
        s_sessionID = sessionID;
    }

    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO { m_uid = new ZDOID(s_sessionID, m_nextUid++) };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(s_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
}

// Binary write and read: reading back gives what was written, in the same order.
public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
    }

    public byte[] GetArray() => m_stream.ToArray();

    public void Write(string data) => m_writer.Write(data ?? "");
    public void Write(int data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(ZDOID id) { m_writer.Write(id.UserID); m_writer.Write(id.ID); }
    public void Write(Vector3 v) { m_writer.Write(v.x); m_writer.Write(v.y); m_writer.Write(v.z); }
    public void Write(Quaternion q) { m_writer.Write(q.x); m_writer.Write(q.y); m_writer.Write(q.z); m_writer.Write(q.w); }

    public void Write(ZPackage pkg)
    {
        byte[] data = pkg.GetArray();
        m_writer.Write(data.Length);
        m_writer.Write(data);
    }

    public string ReadString() => m_reader.ReadString();
    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public bool ReadBool() => m_reader.ReadBoolean();
    public float ReadSingle() => m_reader.ReadSingle();
    public ZDOID ReadZDOID() => new ZDOID(m_reader.ReadInt64(), m_reader.ReadUInt32());
    public Vector3 ReadVector3() => new Vector3(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
    public Quaternion ReadQuaternion() => new Quaternion(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
    public ZPackage ReadPackage() => new ZPackage(m_reader.ReadBytes(m_reader.ReadInt32()));
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public struct Call
    {
        public long Target;
        public ZDOID TargetZDO;
        public string Method;
        public object[] Parameters;
    }

    private readonly long m_id;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    // The calls sent to other peers, for the host to read or hand on.
    public readonly List<Call> Sent = new List<Call>();

    public ZRoutedRpc(long id)
    {
        m_id = id;
    }

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, ps) => f(sender, (T)ps[0]);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        // A target of 0, which the game uses for every peer, is only queued here. The game also
        // runs such a call on the sending peer and broadcasts it.
        if (targetPeerID == m_id)
            Deliver(m_id, targetZDO, methodName, parameters);
        else
            Sent.Add(new Call { Target = targetPeerID, TargetZDO = targetZDO, Method = methodName, Parameters = Copy(parameters) });
    }

    // Runs a call on this peer as if the peer `sender` had sent it: to the ZNetView of targetZDO,
    // or to the handler registered by name. Each delivery reads its own copy of a package.
    public void Deliver(long sender, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        object[] ps = Copy(parameters);
        if (targetZDO != ZDOID.None)
        {
            GameObject go = ZNetScene.instance ? ZNetScene.instance.FindInstance(targetZDO) : null;
            ZNetView nview = go ? go.GetComponent<ZNetView>() : null;
            if (nview)
                nview.HandleRoutedRPC(sender, methodName, ps);
        }
        else if (m_functions.TryGetValue(methodName, out Action<long, object[]> f))
            f(sender, ps);
    }

    private static object[] Copy(object[] parameters) =>
        Array.ConvertAll(parameters, p => p is ZPackage pkg ? new ZPackage(pkg.GetArray()) : p);
}

public class ZNetPeer
{
    public long m_uid;
    public ZDOID m_characterID;
    // The server's admin list, reduced to one flag a peer.
    public bool m_admin;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private static bool m_isServer = true;
    private static long s_nextUid = 1000;

    private long m_uid;
    private bool m_localAdmin;
    private ZNetPeer m_serverPeer;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    public static void SetServer(bool server) => m_isServer = server;

    // The network starts: this peer gets its id, its object database and its routed RPC.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_uid = s_nextUid++;
        ZDOMan.instance = new ZDOMan(m_uid);
        ZRoutedRpc.instance = new ZRoutedRpc(m_uid);
    }

    public bool IsServer() => m_isServer;
    public long GetUID() => m_uid;
    public ZNetPeer GetServerPeer() => m_isServer ? null : m_serverPeer;
    public void SetServerPeer(ZNetPeer peer) => m_serverPeer = peer;
    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);

    // A peer has joined this server.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPeer(ZNetPeer peer)
    {
        m_peers.Add(peer);
    }

    public void SetLocalAdmin(bool admin) => m_localAdmin = admin;
    /// <summary>
    /// Returns only the local admin flag, so a host that is not an admin gets false. In the game
    /// the server host always counts.
    /// </summary>
    public bool LocalPlayerIsAdminOrHost() => m_localAdmin;
    public bool IsAdmin(long uid) => uid == m_uid ? m_localAdmin : GetPeer(uid)?.m_admin == true;
}

public class ZNetView : MonoBehaviour
{
    internal static ZDO m_initZDO;
    private ZDO m_zdo;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    private void Awake()
    {
        m_zdo = m_initZDO;
        if (m_zdo != null && ZNetScene.instance)
            ZNetScene.instance.AddInstance(m_zdo, this);
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.GetOwner() == ZDOMan.GetSessionID();

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, ps) => f(sender, (T)ps[0]);

    internal void HandleRoutedRPC(long sender, string methodName, object[] parameters)
    {
        if (m_functions.TryGetValue(methodName, out Action<long, object[]> f))
            f(sender, parameters);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<ZDOID, ZNetView> m_instances = new Dictionary<ZDOID, ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }

    // Builds the object of a ZDO from its prefab, as the game does for each ZDO near a player.
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = m_prefabs.Find(p => p.name.GetStableHashCode() == zdo.GetPrefab());
        ZNetView.m_initZDO = zdo;
        GameObject go = Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation());
        go.SetActive(true);
        ZNetView.m_initZDO = null;
        return go;
    }

    internal void AddInstance(ZDO zdo, ZNetView nview) => m_instances[zdo.m_uid] = nview;

    public GameObject FindInstance(ZDOID id) =>
        m_instances.TryGetValue(id, out ZNetView nview) && nview ? nview.gameObject : null;
}
