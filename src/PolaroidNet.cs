/*
 * Carries camera and photo events between players over named custom messages, with the server as
 * the hub. Aim and shoot send a network object id and one byte: a client sends to the server,
 * which forwards to every other client and also applies the event itself unless the host sent it.
 * Photo messages carry JPEG bytes, drawn layers and wall placement. Clients send new photos, edits
 * and wall moves to the server, which acts on them and pushes full photo data out, and clients can
 * ask the server for a photo's data by network id. Every send path calls EnsureRegistered first.
 */
using BepInEx;
using Netcode = Unity.Netcode;
using UnityEngine;

namespace PolaroidCompany;

internal static class PolaroidNet
{
    /// <summary>
    /// Routing is by name, so sender and receiver must use identical strings.
    /// </summary>
    private const string AimMsg = "PolaroidCompany_Aim";
    private const string ShootMsg = "PolaroidCompany_Shoot";
    private const string PhotoNewMsg = "PolaroidCompany_PhotoNew";
    private const string PhotoDataMsg = "PolaroidCompany_PhotoData";
    private const string PhotoReqMsg = "PolaroidCompany_PhotoReq";
    private const string PhotoEditMsg = "PolaroidCompany_PhotoEdit";
    private const string PhotoWallMsg = "PolaroidCompany_PhotoWall";

    /// <summary>
    /// Holds the manager the handlers were registered on. A different CustomMessagingManager gets a
    /// fresh registration, while repeated calls against the same one return early.
    /// </summary>
    private static Netcode.CustomMessagingManager registered;

    public static void EnsureRegistered()
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        // With no networking yet there is nothing to register on; the next send attempt tries
        // again.
        if (nm == null || nm.CustomMessagingManager == null) return;
        if (registered == nm.CustomMessagingManager) return;
        registered = nm.CustomMessagingManager;
        // Aim and shoot share one handler, which is handed the message name so Apply can tell them
        // apart.
        registered.RegisterNamedMessageHandler(AimMsg, (s, r) => Receive(AimMsg, s, r));
        registered.RegisterNamedMessageHandler(ShootMsg, (s, r) => Receive(ShootMsg, s, r));
        registered.RegisterNamedMessageHandler(PhotoNewMsg, OnPhotoNew);
        registered.RegisterNamedMessageHandler(PhotoDataMsg, OnPhotoData);
        registered.RegisterNamedMessageHandler(PhotoReqMsg, OnPhotoReq);
        registered.RegisterNamedMessageHandler(PhotoEditMsg, OnPhotoEdit);
        registered.RegisterNamedMessageHandler(PhotoWallMsg, OnPhotoWall);
    }

    public static void SendAim(PolaroidCameraItem item, bool aim)
    {
        // Aim is encoded as byte 1 for on and 0 for off; Apply treats only 1 as on.
        Send(AimMsg, item.NetworkObjectId, (byte)(aim ? 1 : 0));
    }

    public static void SendShoot(PolaroidCameraItem item)
    {
        // Shoot carries no value, so the byte is a fixed 0.
        Send(ShootMsg, item.NetworkObjectId, 0);
    }

    private static void Send(string msg, ulong id, byte v)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        // Outside an active session there is no one to notify, and the event is dropped.
        if (nm == null || !nm.IsListening) return;
        EnsureRegistered();
        // The host does not message itself. It relays straight to clients and passes its own id as
        // sender, so Relay does not call Apply on the host.
        if (nm.IsServer)
        {
            Relay(msg, id, v, nm.LocalClientId);
            return;
        }
        // The payload is the 8-byte id followed by the 1-byte value, 9 bytes in a 16-byte buffer;
        // Receive reads them in this order.
        using (Netcode.FastBufferWriter w = new(16, Unity.Collections.Allocator.Temp))
        {
            w.WriteValueSafe(in id);
            w.WriteValueSafe(in v);
            nm.CustomMessagingManager.SendNamedMessage(msg, Netcode.NetworkManager.ServerClientId, w);
        }
    }

    private static void Receive(string msg, ulong sender, Netcode.FastBufferReader r)
    {
        r.ReadValueSafe(out ulong id);
        r.ReadValueSafe(out byte v);
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        // On the server the message came from a client and is fanned out; on a client it came from
        // the server and is applied directly.
        if (nm != null && nm.IsServer) Relay(msg, id, v, sender);
        else Apply(msg, id, v);
    }

    private static void Relay(string msg, ulong id, byte v, ulong sender)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        foreach (ulong cid in nm.ConnectedClientsIds)
        {
            // The originator and the server itself get no copy. Example: with clients 0 (host), 1
            // and 2 and sender 1, only client 2 is sent the message.
            if (cid == sender || cid == nm.LocalClientId) continue;
            using Netcode.FastBufferWriter w = new(16, Unity.Collections.Allocator.Temp);
            w.WriteValueSafe(in id);
            w.WriteValueSafe(in v);
            nm.CustomMessagingManager.SendNamedMessage(msg, cid, w);
        }
        // The server applies events from remote clients to its own copy of the item; events with
        // the host's id skip this.
        if (sender != nm.LocalClientId) Apply(msg, id, v);
    }

    private static Netcode.FastBufferWriter BigWriter(int size)
    {
        // The initial capacity is the payload plus 128 bytes for the fixed fields, and the writer
        // may grow up to the payload plus 4096. Example: a 100000-byte JPEG gives 100128 initial
        // and 104096 maximum bytes.
        return new(size + 128, Unity.Collections.Allocator.Temp, size + 4096);
    }

    public static void SendPhotoNew(int id, float develop, Vector3 pos, Quaternion rot, byte[] jpg)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        if (nm == null || !nm.IsListening) return;
        EnsureRegistered();
        // The host spawns the photo item directly; a client asks the server to do it.
        if (nm.IsServer)
        {
            PolaroidPhotoItem.ServerSpawn(id, develop, pos, rot, jpg);
            return;
        }
        // Field order must match OnPhotoNew. Fragmented reliable delivery lets the JPEG exceed a
        // single packet.
        using (Netcode.FastBufferWriter w = BigWriter(jpg.Length))
        {
            w.WriteValueSafe(in id);
            w.WriteValueSafe(in develop);
            w.WriteValueSafe(in pos);
            w.WriteValueSafe(in rot);
            w.WriteValueSafe(jpg);
            nm.CustomMessagingManager.SendNamedMessage(PhotoNewMsg, Netcode.NetworkManager.ServerClientId, w, Netcode.NetworkDelivery.ReliableFragmentedSequenced);
        }
    }

    private static void OnPhotoNew(ulong sender, Netcode.FastBufferReader r)
    {
        r.ReadValueSafe(out int id);
        r.ReadValueSafe(out float develop);
        r.ReadValueSafe(out Vector3 pos);
        r.ReadValueSafe(out Quaternion rot);
        r.ReadValueSafe(out byte[] jpg);
        // Rejects a missing image, or one over 512 KiB (524288 bytes), before the server spawns
        // anything.
        if (jpg == null || jpg.Length > 512 * 1024) return;
        PolaroidPhotoItem.ServerSpawn(id, develop, pos, rot, jpg);
    }

    public static void BroadcastPhoto(ulong netId, PhotoData d)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        // Each remote client is sent its own copy; the host's own id is skipped.
        foreach (ulong cid in nm.ConnectedClientsIds)
        {
            if (cid == nm.LocalClientId) continue;
            SendPhotoData(cid, netId, d);
        }
    }

    private static void SendPhotoData(ulong target, ulong netId, PhotoData d)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        using Netcode.FastBufferWriter w = BigWriter(d.jpg.Length + (d.overlay != null ? d.overlay.Length : 0) + (d.stickers != null ? d.stickers.Length * 2 : 0));
        w.WriteValueSafe(in netId);
        w.WriteValueSafe(in d.photoId);
        w.WriteValueSafe(in d.developSeconds);
        w.WriteValueSafe(in d.developStart);
        w.WriteValueSafe(d.jpg);
        // Null layers go out as an empty array and an empty string, so the reader always finds
        // every field.
        w.WriteValueSafe(d.overlay ?? new byte[0]);
        w.WriteValueSafe(d.stickers ?? "");
        w.WriteValueSafe(in d.onWall);
        w.WriteValueSafe(in d.wallPos);
        w.WriteValueSafe(in d.wallRot);
        nm.CustomMessagingManager.SendNamedMessage(PhotoDataMsg, target, w, Netcode.NetworkDelivery.ReliableFragmentedSequenced);
    }

    private static void OnPhotoData(ulong sender, Netcode.FastBufferReader r)
    {
        r.ReadValueSafe(out ulong netId);
        // Fields are read in exactly the order SendPhotoData wrote them. Overlay and stickers
        // arrive empty, not null, when the sender had none.
        PhotoData d = default;
        r.ReadValueSafe(out d.photoId);
        r.ReadValueSafe(out d.developSeconds);
        r.ReadValueSafe(out d.developStart);
        r.ReadValueSafe(out d.jpg);
        r.ReadValueSafe(out d.overlay);
        r.ReadValueSafe(out d.stickers);
        r.ReadValueSafe(out d.onWall);
        r.ReadValueSafe(out d.wallPos);
        r.ReadValueSafe(out d.wallRot);
        PolaroidPhotoItem.Receive(netId, d);
    }

    public static void RequestPhoto(ulong netId)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        // Only remote clients request data; the server answers from its own item or from
        // PhotoStore.
        if (nm == null || !nm.IsListening || nm.IsServer) return;
        EnsureRegistered();
        using (Netcode.FastBufferWriter w = new(16, Unity.Collections.Allocator.Temp))
        {
            w.WriteValueSafe(in netId);
            nm.CustomMessagingManager.SendNamedMessage(PhotoReqMsg, Netcode.NetworkManager.ServerClientId, w);
        }
    }

    private static void OnPhotoReq(ulong sender, Netcode.FastBufferReader r)
    {
        r.ReadValueSafe(out ulong netId);
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        if (nm == null || !nm.IsServer) return;
        // Ids that are not spawned or resolve to null are ignored, as are objects without a
        // PolaroidPhotoItem and items whose photoId is 0.
        if (!nm.SpawnManager.SpawnedObjects.TryGetValue(netId, out Netcode.NetworkObject no) || no == null) return;
        PolaroidPhotoItem it = no.GetComponent<PolaroidPhotoItem>();
        if (it == null || it.photoId == 0) return;
        PhotoData d = it.data;
        // With no cached image on the item, the reply is rebuilt from PhotoStore (image, wall
        // placement and layers), with developSeconds set to 0.
        if (d.jpg == null)
        {
            d = new PhotoData { photoId = it.photoId, developSeconds = 0f, jpg = PhotoStore.Get(it.photoId) };
            d.onWall = PhotoStore.GetWall(it.photoId, out d.wallPos, out d.wallRot);
            PhotoStore.GetLayers(it.photoId, out d.overlay, out d.stickers);
        }
        // If neither source has an image, the request gets no reply.
        if (d.jpg == null) return;
        // The reply goes only to the client that asked.
        SendPhotoData(sender, netId, d);
    }

    public static void SendPhotoEdit(ulong netId, byte[] png, string stickers)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        if (nm == null || !nm.IsListening) return;
        // Null inputs are turned into empty values, so both the host path and the writer get
        // non-null data.
        png = png ?? new byte[0];
        stickers = stickers ?? "";
        EnsureRegistered();
        if (nm.IsServer)
        {
            PolaroidPhotoItem it = PolaroidPhotoItem.Find(netId);
            if (it != null) it.ServerEdit(png, stickers);
            return;
        }
        // Sized as the PNG plus two bytes per sticker character; the field order matches
        // OnPhotoEdit.
        using (Netcode.FastBufferWriter w = BigWriter(png.Length + stickers.Length * 2))
        {
            w.WriteValueSafe(in netId);
            w.WriteValueSafe(png);
            w.WriteValueSafe(stickers);
            nm.CustomMessagingManager.SendNamedMessage(PhotoEditMsg, Netcode.NetworkManager.ServerClientId, w, Netcode.NetworkDelivery.ReliableFragmentedSequenced);
        }
    }

    private static void OnPhotoEdit(ulong sender, Netcode.FastBufferReader r)
    {
        r.ReadValueSafe(out ulong netId);
        r.ReadValueSafe(out byte[] png);
        r.ReadValueSafe(out string stickers);
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        if (nm == null || !nm.IsServer) return;
        // Edits are taken only on the server, and only with a PNG of at most 2 MiB (2097152
        // bytes).
        if (png == null || png.Length > 2 * 1024 * 1024) return;
        PolaroidPhotoItem it = PolaroidPhotoItem.Find(netId);
        if (it != null) it.ServerEdit(png, stickers);
    }

    public static void SendPhotoWall(ulong netId, Vector3 lp, Quaternion lr)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        if (nm == null || !nm.IsListening) return;
        EnsureRegistered();
        if (nm.IsServer)
        {
            // The host places the photo itself and forwards it, passing its own id as sender.
            ServerWall(nm.LocalClientId, netId, lp, lr);
            return;
        }
        using (Netcode.FastBufferWriter w = new(64, Unity.Collections.Allocator.Temp))
        {
            w.WriteValueSafe(in netId);
            w.WriteValueSafe(in lp);
            w.WriteValueSafe(in lr);
            nm.CustomMessagingManager.SendNamedMessage(PhotoWallMsg, Netcode.NetworkManager.ServerClientId, w);
        }
    }

    private static void OnPhotoWall(ulong sender, Netcode.FastBufferReader r)
    {
        r.ReadValueSafe(out ulong netId);
        r.ReadValueSafe(out Vector3 lp);
        r.ReadValueSafe(out Quaternion lr);
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        // The same message is both a client's request to the server and the server's broadcast to
        // clients, so the receiver's role decides the action. Clients apply it with the last
        // SetWall argument false.
        if (nm != null && nm.IsServer) ServerWall(sender, netId, lp, lr);
        else
        {
            PolaroidPhotoItem it = PolaroidPhotoItem.Find(netId);
            if (it != null) it.SetWall(true, lp, lr, false);
        }
    }

    private static void ServerWall(ulong sender, ulong netId, Vector3 lp, Quaternion lr)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        PolaroidPhotoItem it = PolaroidPhotoItem.Find(netId);
        // The server applies the placement with the last argument true, then forwards it to every
        // client except itself and the sender.
        if (it != null) it.SetWall(true, lp, lr, true);
        foreach (ulong cid in nm.ConnectedClientsIds)
        {
            if (cid == nm.LocalClientId || cid == sender) continue;
            using Netcode.FastBufferWriter w = new(64, Unity.Collections.Allocator.Temp);
            w.WriteValueSafe(in netId);
            w.WriteValueSafe(in lp);
            w.WriteValueSafe(in lr);
            nm.CustomMessagingManager.SendNamedMessage(PhotoWallMsg, cid, w);
        }
    }

    private static void Apply(string msg, ulong id, byte v)
    {
        Netcode.NetworkManager nm = Netcode.NetworkManager.Singleton;
        if (nm == null) return;
        // Ids not spawned here are dropped, as are objects without a PolaroidCameraItem.
        if (!nm.SpawnManager.SpawnedObjects.TryGetValue(id, out Netcode.NetworkObject no) || no == null) return;
        PolaroidCameraItem item = no.GetComponent<PolaroidCameraItem>();
        if (item == null) return;
        // Any name other than AimMsg is treated as shoot, since only those two handlers call
        // Apply.
        if (msg == AimMsg) item.RemoteSetAim(v == 1);
        else item.RemoteShoot();
    }
}
