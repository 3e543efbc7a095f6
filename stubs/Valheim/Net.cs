// Stand-in for the game's networking and input: this client's session, the shared objects (ZDOs) with their owner
// and values, the network clock, the held buttons, and the synced animation values.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same in every process (FNV-1a), unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public static class ZDOVars
{
    public static readonly int s_follow = "follow".GetStableHashCode();
}

public static class ZDOMan
{
    private static readonly long sessionID = Random.Shared.NextInt64(1, long.MaxValue);

    public static long GetSessionID() => sessionID;
}

/// <summary>An object's shared state: values by key, and the session that owns it.</summary>
public class ZDO
{
    private readonly Dictionary<int, object> values = new Dictionary<int, object>();
    private long owner = ZDOMan.GetSessionID();

    public long GetOwner() => owner;
    public void SetOwner(long uid) => owner = uid;
    public void Set(int hash, long value) => values[hash] = value;
    public void Set(int hash, string value) => values[hash] = value;
    public long GetLong(int hash, long defaultValue = 0L) => values.TryGetValue(hash, out object v) && v is long l ? l : defaultValue;
    public string GetString(int hash, string defaultValue = "") => values.TryGetValue(hash, out object v) && v is string s ? s : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    private readonly ZDO m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo.GetOwner() == ZDOMan.GetSessionID();
    public void ClaimOwnership() => m_zdo.SetOwner(ZDOMan.GetSessionID());
}

public class ZNet
{
    public static readonly ZNet instance = new ZNet();

    private readonly DateTime start = DateTime.UtcNow;

    /// <summary>The network time, advancing with the game's clock.</summary>
    public DateTime GetTime() => start.AddSeconds(Time.time);
}

public static class ZInput
{
    private static readonly HashSet<string> held = new HashSet<string>();

    public static bool GetButton(string name) => held.Contains(name);

    /// <summary>Stand-in only: the keyboard presses or releases a button.</summary>
    public static void SetButton(string name, bool down)
    {
        if (down) held.Add(name);
        else held.Remove(name);
    }
}

public class ZSyncAnimation : MonoBehaviour
{
    public readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public static int GetHash(string name) => name.GetStableHashCode();
    public void SetFloat(int hash, float value) => m_values[hash] = value;
    public void SetBool(int hash, bool value) => m_values[hash] = value;
}
