// Stand-in for Unity Netcode's NetworkObject and NetworkBehaviour (real networking is not rebuilt here): a spawn
// on the server gives the object the next network id and makes each client's copy of the network prefab it came
// from, in that client's World; destroying it on the server destroys the copies.
using System;
using UnityEngine;

namespace Unity.Netcode;

public class NetworkObject : MonoBehaviour
{
    // Which registered network prefab this is, or was cloned from (Instantiate keeps it).
    [SerializeField] internal uint GlobalObjectIdHash;

    public ulong NetworkObjectId { get; private set; }
    public bool IsSpawned { get; private set; }

    public void Spawn(bool destroyWithScene = false)
    {
        var nm = World.Get<NetworkManager>();
        if (nm == null || !nm.IsServer) throw new InvalidOperationException("Only server can spawn NetworkObjects");
        if (IsSpawned) throw new InvalidOperationException("Object is already spawned");
        Register(nm, nm.nextObjectId++);
        foreach (var peer in NetworkManager.peers) if (peer != nm) SpawnCopy(peer);
    }

    /// <summary>Makes the client's copy of this spawned object from its network prefab, with the same id.</summary>
    internal void SpawnCopy(NetworkManager client)
    {
        if (!NetworkManager.prefabs.TryGetValue(GlobalObjectIdHash, out var prefab))
        {
            Debug.LogError("[Netcode] " + name + " is not a registered network prefab: client " + client.LocalClientId + " gets no copy");
            return;
        }
        using (client.World.Enter())
            Instantiate(prefab, transform.position, transform.rotation).GetComponent<NetworkObject>().Register(client, NetworkObjectId);
    }

    void Register(NetworkManager nm, ulong id)
    {
        NetworkObjectId = id;
        IsSpawned = true;
        nm.SpawnManager.SpawnedObjects[id] = this;
    }

    void OnDestroy()
    {
        var nm = World.Get<NetworkManager>();
        if (!IsSpawned || nm == null) return;
        nm.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
        if (!nm.IsServer) return;
        foreach (var peer in NetworkManager.peers)
            if (peer != nm && peer.SpawnManager.SpawnedObjects.TryGetValue(NetworkObjectId, out var copy) && copy != null)
                Destroy(copy.gameObject);
    }
}

public abstract class NetworkBehaviour : MonoBehaviour
{
    public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
    public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;
}
