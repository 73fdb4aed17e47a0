// Stand-in for Mirror, run as a host: server and local client in this process, no message crosses a wire. A [Command]
// or RPC runs its body here, as it ends up doing for the host's own client; the sync tick calls SyncVar hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror;

public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
public class ClientRpcAttribute : Attribute { }
public class TargetRpcAttribute : Attribute { }
public class ServerAttribute : Attribute { }
public class ServerCallbackAttribute : Attribute { }
public class SyncVarAttribute : Attribute { public string hook; }

public class NetworkConnection
{
    public NetworkIdentity identity;

    // What the transport reports when a client goes: the server drops the connection and its player.
    public void Disconnect()
    {
        if (NetworkServer.connections.Remove(this)) NetworkManager.singleton.OnServerDisconnect(this);
    }
}

public class NetworkConnectionToClient : NetworkConnection { }

public class NetworkIdentity : MonoBehaviour
{
    internal NetworkConnection owner;
    /// The behaviours found when spawned: messages still reach one that was destroyed later, as in Mirror.
    public NetworkBehaviour[] NetworkBehaviours { get; internal set; }
}

public class NetworkBehaviour : MonoBehaviour
{
    public bool hasAuthority => GetComponent<NetworkIdentity>()?.owner is NetworkConnection owner && owner == NetworkServer.localConnection;
    public bool isServer => NetworkServer.active;
    public virtual void OnStartClient() { }
}

public static class NetworkClient
{
    public static bool active;
    public static NetworkIdentity localPlayer => NetworkServer.localConnection?.identity;
}

public static class NetworkServer
{
    public static bool active;
    public static NetworkConnectionToClient localConnection;
    public static readonly List<NetworkConnection> connections = new();
    static readonly List<NetworkIdentity> spawned = new();
    static readonly Dictionary<(NetworkBehaviour, FieldInfo), object> seen = new();

    internal static void Reset()
    {
        active = NetworkClient.active = false;
        localConnection = null;
        connections.Clear();
        spawned.Clear();
        seen.Clear();
    }

    static IEnumerable<(NetworkBehaviour, FieldInfo)> SyncVars(NetworkIdentity identity)
    {
        foreach (var b in identity.NetworkBehaviours)
            for (var t = b.GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsDefined(typeof(SyncVarAttribute))) yield return (b, f);
    }

    public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
    {
        var identity = obj.GetComponent<NetworkIdentity>();
        if (spawned.Contains(identity)) return;
        spawned.Add(identity);
        identity.owner ??= ownerConnection;
        identity.NetworkBehaviours = obj.components.OfType<NetworkBehaviour>().ToArray();
        foreach (var (b, f) in SyncVars(identity)) seen[(b, f)] = f.GetValue(b);
        foreach (var b in identity.NetworkBehaviours) b.OnStartClient();
    }

    // A client's view of a change: each SyncVar that differs from the last value seen calls its hook with (old, new).
    internal static void Tick()
    {
        foreach (var identity in spawned.ToList())
        {
            if (identity == null) { spawned.Remove(identity); continue; }
            foreach (var (b, f) in SyncVars(identity))
            {
                object old = seen[(b, f)], now = f.GetValue(b);
                if (Equals(old, now)) continue;
                seen[(b, f)] = now;
                if (f.GetCustomAttribute<SyncVarAttribute>().hook is string hook) Engine.Send(b, hook, old, now);
            }
        }
    }

    public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);

    public static void AddPlayerForConnection(NetworkConnection conn, GameObject player)
    {
        conn.identity = player.GetComponent<NetworkIdentity>();
        conn.identity.owner = conn;
        Spawn(player);
    }

    public static void RemovePlayerForConnection(NetworkConnection conn, bool destroyServerObject)
    {
        if (destroyServerObject) Destroy(conn.identity.gameObject);
        conn.identity = null;
    }

    internal static void SpawnScene()
    {
        foreach (var identity in UnityEngine.Object.FindObjectsOfType<NetworkIdentity>()) Spawn(identity.gameObject);
    }
}

public class NetworkManager : MonoBehaviour
{
    internal static NetworkManager singleton;
    public GameObject playerPrefab;
    public bool autoCreatePlayer = true;
    public int maxConnections = 100;
    public string networkAddress = "localhost";
    public int numPlayers => NetworkServer.connections.Count(c => c.identity != null);

    public virtual void Awake()
    {
        singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    public void StartHost()
    {
        NetworkServer.active = NetworkClient.active = true;
        NetworkServer.SpawnScene();
        NetworkServer.connections.Add(NetworkServer.localConnection = new NetworkConnectionToClient());
        OnServerConnect(NetworkServer.localConnection);
        if (NetworkServer.connections.Contains(NetworkServer.localConnection)) OnClientConnect(NetworkServer.localConnection);
    }

    // With no server in this process, the client's connection toward networkAddress goes no further.
    public void StartClient() => NetworkClient.active = true;

    // The scene loads, its networked objects spawn, and each client, once loaded, asks for its player again.
    public void ServerChangeScene(string newSceneName)
    {
        SceneManager.LoadScene(newSceneName);
        NetworkServer.SpawnScene();
        if (autoCreatePlayer)
            foreach (var conn in NetworkServer.connections.ToList()) OnServerAddPlayer(conn);
    }

    public virtual void OnServerAddPlayer(NetworkConnection conn) => NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab, null));

    // A client's connection reached the server, which may drop it here.
    public virtual void OnServerConnect(NetworkConnection conn) { }

    public virtual void OnServerDisconnect(NetworkConnection conn)
    {
        if (conn.identity != null) NetworkServer.Destroy(conn.identity.gameObject);
    }

    // The client is ready; with autoCreatePlayer it asks the server for its player.
    public virtual void OnClientConnect(NetworkConnection conn)
    {
        if (autoCreatePlayer) OnServerAddPlayer(conn);
    }
}
