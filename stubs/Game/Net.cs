// Stand-in for the game's network layer, as one client that owns all it makes: ZDO (typed values
// by key hash), ZNetView (its object's ZDO and RPCs, called at once), ZNetScene (the prefab
// registry), ZNet (world time), ZSyncTransform, and the stable string hash. Only what the add-on
// and the host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>FNV-1a: the same number for the same string on every run and machine.</summary>
    public static int GetStableHashCode(this string s)
    {
        uint h = 2166136261;
        foreach (char c in s) { h ^= c; h *= 16777619; }
        return (int)h;
    }
}

public class ZDO
{
    readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    readonly Dictionary<int, Vector3> m_vecs = new Dictionary<int, Vector3>();
    long m_owner;

    public ZDO(long owner) { m_owner = owner; }
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;

    public void Set(int hash, long v) => m_longs[hash] = v;
    public void Set(int hash, int v) => m_ints[hash] = v;
    public void Set(int hash, float v) => m_floats[hash] = v;
    public void Set(int hash, string v) => m_strings[hash] = v;
    public void Set(int hash, Vector3 v) => m_vecs[hash] = v;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out var v) ? v : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out var v) ? v : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out var v) ? v : defaultValue;
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out var v) ? v : defaultValue;
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => m_vecs.TryGetValue(hash, out var v) ? v : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    public bool m_persistent;
    ZDO m_zdo;
    readonly Dictionary<string, Delegate> m_rpcs = new Dictionary<string, Delegate>();

    void Awake() => m_zdo = new ZDO(ZNet.GetUID());

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.GetOwner() == ZNet.GetUID();
    public void ClaimOwnership() { if (m_zdo != null) m_zdo.SetOwner(ZNet.GetUID()); }
    internal void ResetZDO() => m_zdo = null;

    public void Register(string name, Action<long> f) => m_rpcs[name] = f;
    public void Register<T>(string name, Action<long, T> f) => m_rpcs[name] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_rpcs[name] = f;

    /// <summary>To the owner, which is this client.</summary>
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(GetZDO()?.GetOwner() ?? 0L, method, parameters);

    /// <summary>Every target is this client: the handler runs at once with this client as sender.</summary>
    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (!IsValid() || !m_rpcs.TryGetValue(method, out var f)) return;
        try { f.DynamicInvoke(new object[] { ZNet.GetUID() }.Concat(parameters).ToArray()); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
    }
}

public class ZSyncTransform : MonoBehaviour
{
    public bool m_syncPosition = true, m_syncRotation = true, m_syncScale;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    void Awake() => instance = this;

    public void AddPrefab(GameObject prefab) { if (!m_prefabs.Contains(prefab)) m_prefabs.Add(prefab); }
    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p && p.name == name);
    public static string GetPrefabName(GameObject go) => go.name.Replace("(Clone)", "");

    /// <summary>Removes the object and its ZDO.</summary>
    public void Destroy(GameObject go)
    {
        var nview = go.GetComponent<ZNetView>();
        if (nview) nview.ResetZDO();
        UnityEngine.Object.Destroy(go);
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    /// <summary>World time in seconds; it goes on with the frames.</summary>
    public double m_netTime;

    void Awake() => instance = this;
    void Update() => m_netTime += Time.deltaTime;

    public double GetTimeSeconds() => m_netTime;
    /// <summary>This client's id.</summary>
    public static long GetUID() => 1L;
}
