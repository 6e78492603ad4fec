// Stand-in for Unity Netcode's NetworkManager, CustomMessagingManager and spawn manager (real networking is not
// rebuilt here): every peer of the game runs in this process in its own World, and named messages and spawns cross
// worlds through a registry of the peers' managers. The host is client 0; each client that joins gets the next id.
// Named messages are queued and handed over at the start of the next frame, with the receiving peer's World entered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode;

public enum NetworkDelivery { ReliableSequenced, ReliableFragmentedSequenced }

public readonly struct NetworkTime
{
    public double Time { get; }
    public NetworkTime(double time) { Time = time; }
}

public class NetworkSpawnManager
{
    public Dictionary<ulong, NetworkObject> SpawnedObjects { get; } = new();
}

public class CustomMessagingManager
{
    public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

    readonly NetworkManager owner;
    internal readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new();

    internal CustomMessagingManager(NetworkManager owner) { this.owner = owner; }

    public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;

    /// <summary>Sends the writer's bytes to the handler registered under <paramref name="messageName"/> on the peer with that client id.</summary>
    public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        => owner.Send(messageName, clientId, messageStream.ToArray());
}

public class NetworkManager : MonoBehaviour
{
    public const ulong ServerClientId = 0;

    // The peers of the running game: the host first, then the clients in the order they joined.
    internal static readonly List<NetworkManager> peers = new();
    internal static readonly Dictionary<uint, GameObject> prefabs = new();
    static readonly List<(NetworkManager to, string name, ulong sender, byte[] bytes)> queue = new();
    static ulong nextClientId;

    static NetworkManager() { Engine.BeforeFrame += Deliver; }

    /// <summary>The manager of the peer whose frame or message is running.</summary>
    public static NetworkManager Singleton => UnityEngine.World.Current.Get<NetworkManager>();

    public bool IsServer { get; private set; }
    public bool IsListening { get; private set; }
    public ulong LocalClientId { get; private set; }
    readonly List<ulong> connected = new();
    public IReadOnlyList<ulong> ConnectedClientsIds => connected;
    // One clock is shared by every peer of the process, so the server's time is that clock.
    public NetworkTime ServerTime => new(Time.time);
    public NetworkSpawnManager SpawnManager { get; } = new();
    public CustomMessagingManager CustomMessagingManager { get; private set; }
    internal ulong nextObjectId = 1;

    void Awake() => World.Set(this);

    /// <summary>Starts this world's game as the host (server and local client 0). A new game: earlier peers are forgotten.</summary>
    public bool StartHost()
    {
        peers.Clear();
        queue.Clear();
        nextClientId = 1;
        IsServer = IsListening = true;
        LocalClientId = ServerClientId;
        connected.Add(LocalClientId);
        CustomMessagingManager = new CustomMessagingManager(this);
        peers.Add(this);
        return true;
    }

    /// <summary>Joins this world's game to the running host as a client: it gets the next client id, every peer lists
    /// it, and it gets its own copy of every object the server has spawned.</summary>
    public bool StartClient()
    {
        if (peers.Count == 0 || !World.All.Contains(peers[0].World)) return false;
        IsListening = true;
        LocalClientId = nextClientId++;
        CustomMessagingManager = new CustomMessagingManager(this);
        peers.Add(this);
        foreach (var p in peers) if (p != this) p.connected.Add(LocalClientId);
        connected.AddRange(peers[0].connected);
        foreach (var no in new List<NetworkObject>(peers[0].SpawnManager.SpawnedObjects.Values)) no.SpawnCopy(this);
        return true;
    }

    /// <summary>Registers a prefab that Spawn can copy into the clients' worlds; one without an id gets one from its name.</summary>
    public static void AddNetworkPrefab(GameObject prefab)
    {
        var no = prefab.GetComponent<NetworkObject>();
        if (no.GlobalObjectIdHash == 0)
        {
            uint h = 2166136261;
            foreach (char c in prefab.name) h = (h ^ c) * 16777619;
            no.GlobalObjectIdHash = h;
        }
        prefabs[no.GlobalObjectIdHash] = prefab;
    }

    internal void Send(string name, ulong clientId, byte[] bytes)
    {
        if (!IsListening) return;
        var to = peers.Find(p => p.LocalClientId == clientId);
        if (to != null) queue.Add((to, name, LocalClientId, bytes));
    }

    // Hands the messages sent during the last frame to their peers; what their handlers send waits for the next frame.
    static void Deliver()
    {
        var now = queue.ToArray();
        queue.Clear();
        foreach (var (to, name, sender, bytes) in now)
        {
            if (!to.IsListening || !UnityEngine.World.All.Contains(to.World)) continue;
            if (!to.CustomMessagingManager.handlers.TryGetValue(name, out var handler)) continue;
            using (to.World.Enter())
            {
                try { handler(sender, new FastBufferReader(bytes)); }
                catch (Exception e) { Engine.Report(e); }
            }
        }
    }
}
