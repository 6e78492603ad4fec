// Job 9 (play together): a client's aim, shot, photo, edit and wall hanging reach the server and the other peers.
using System;
using System.IO;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace PolaroidCompany.Tests;

/// <summary>
/// Runs a host with one or more clients in the same process and checks that a client's aim, shot,
/// print, edit and wall hanging go through the server and reach the other peers. World.Main is the
/// host, and On&lt;T&gt; finds an object inside one peer's world. The server alone saves images,
/// drawings and walls.dat, and late joiners and oversized messages have their own tests. The last
/// test parks photo data before its object exists and checks it is applied once the object starts.
/// </summary>
public class TogetherTests
{
    /// <summary>
    /// Development time is pinned to one second so the 1.2-second waits below always see finished
    /// prints.
    /// </summary>
    const string QuickDevelop = "[5. 사진 (Photo)]\n현상 시간 최소 (Develop min) = 1\n현상 시간 최대 (Develop max) = 1\n";

    // A new client's peer.
    static World Join() => World.All[(int)GameHost.Join()];

    static T On<T>(World w) where T : UnityEngine.Object
    {
        // Enter scopes the lookup to that peer, and the using block ends the scope once the object
        // is found.
        using (w.Enter()) return UnityEngine.Object.FindObjectOfType<T>();
    }

    // The played player raises the held camera, shoots, and waits until the print is out on every peer.
    static void Shoot() => TestGame.Shoot(1.8f);

    // What the print's face shows.
    static Color32[] Shown(PolaroidPhotoItem photo) => TestGame.Face(photo).GetPixels32();

    static Color32[] Decode(byte[] image)
    {
        // The 2x2 size is only a starting value; LoadImage resizes the texture to the image.
        var tex = new Texture2D(2, 2);
        tex.LoadImage(image);
        return tex.GetPixels32();
    }

    static string SaveDir(TestGame game) => Path.Combine(game.Folder, "data", "PolaroidCompany", "LCSaveFile1");

    [Fact]
    public void ClientsShotIsReplayedSpawnedByTheServerAndDevelopedAlikeOnTheHost()
    {
        var game = new TestGame(config: QuickDevelop);
        var client = Join();
        // From here on the client is the one that buys, holds and fires the camera.
        GameHost.As(1);
        game.HoldCamera();
        Shoot();

        // The host replays the shot once; the holder's own is not sent back to it.
        Assert.Single(game.Log.ToString().Split('\n'), l => l.Contains("[카메라] 찰칵 (다른 플레이어)"));
        var host = On<PolaroidPhotoItem>(World.Main);
        var mine = On<PolaroidPhotoItem>(client);
        Assert.NotEqual(0, host.photoId);
        Assert.Equal(host.photoId, mine.photoId);
        // Only the server writes the image, so there is exactly one file on its disk.
        Assert.Single(Directory.GetFiles(SaveDir(game), "*.jpg"));
        // Both develop from the server's start time.
        Assert.Equal(host.data.developStart, mine.data.developStart);
        Engine.Run(1.2f);
        var image = Decode(host.data.jpg);
        Assert.Equal(image, Shown(host));
        Assert.Equal(image, Shown(mine));
    }

    [Fact]
    public void ClientsEditAndWallHangingAreStoredByTheServerAndPassedOn()
    {
        var game = new TestGame(config: QuickDevelop);
        Join();
        var other = Join();
        GameHost.As(1);
        game.HoldCamera();
        Shoot();
        GameHost.Play(p => p.SwitchToSlot(1));
        Engine.Run(1.2f);
        GameHost.Grab(Plugin.PhotoItemProps.itemName);
        // The drag between the two mouse positions is the drawing that must later match byte for
        // byte on the server's disk and on the other client.
        GameHost.Click(0);
        GameHost.Keys(new[] { "R" });
        GameHost.Mouse(m => m.SetPosition(new Vector2(700f, 500f)));
        GameHost.Mouse(m => m.SetButton(0, true));
        GameHost.Mouse(m => m.SetPosition(new Vector2(800f, 600f)));
        GameHost.Mouse(m => m.SetButton(0, false));
        GameHost.Keys(new[] { "Enter" });
        GameHost.Frames(3);

        var host = On<PolaroidPhotoItem>(World.Main);
        var theirs = On<PolaroidPhotoItem>(other);
        // The server keeps the drawing as <photoId>_draw.png in the save folder.
        byte[] drawing = File.ReadAllBytes(Path.Combine(SaveDir(game), host.photoId + "_draw.png"));
        Assert.Equal(drawing, theirs.data.overlay);
        Assert.Equal(Shown(host), Shown(theirs));

        GameHost.Play(p => p.Move(0f, 0f, 1.5f));
        GameHost.Play(p => p.Look(0f, 0f));
        GameHost.Frames(2);
        GameHost.Keys(new[] { "F" });
        GameHost.Frames(3);
        // Walking 1.5 forward and looking level puts the spot at x 0, height 1.6 and z 2.994 on
        // the server's walls.dat line.
        Assert.StartsWith(host.photoId + ";0;1.6;2.994;", File.ReadAllText(Path.Combine(SaveDir(game), "walls.dat")));
        Assert.True(theirs.onWall);
        Assert.Equal(host.transform.position, theirs.transform.position);
    }

    [Fact]
    public void LateClientAsksForThePhotoAndGetsItsDrawingStickersAndWallSpot()
    {
        var game = new TestGame(config: QuickDevelop);
        game.HoldCamera();
        Shoot();
        var host = On<PolaroidPhotoItem>(World.Main);
        var ink = new Texture2D(528, 642);
        ink.SetPixel(100, 300, Color.red);
        byte[] drawing = ink.EncodeToPNG();
        PolaroidNet.SendPhotoEdit(host.NetworkObjectId, drawing, "1,120,200,1,30");
        PolaroidNet.SendPhotoWall(host.NetworkObjectId, new Vector3(-5f, 2f, 1f), Quaternion.Euler(0f, 90f, 0f));
        Engine.Run(1.2f);

        var late = On<PolaroidPhotoItem>(Join());
        // One second lets the late client ask for the photo and receive the data, drawing,
        // stickers and wall spot.
        Engine.Run(1f);
        Assert.Equal(host.photoId, late.photoId);
        Assert.Equal(drawing, late.data.overlay);
        Assert.Equal("1,120,200,1,30", late.data.stickers);
        Assert.True(late.onWall);
        Assert.Equal(host.transform.position, late.transform.position);
        Assert.Equal(Shown(host), Shown(late));
    }

    [Fact]
    public void AimIsRelayedToTheOthersButNotBackToTheHolder()
    {
        var game = new TestGame();
        var holder = Join();
        var other = Join();
        GameHost.As(1);
        game.HoldCamera();
        GameHost.Click(0);
        // The server got the aim in the click's second frame; what it relays arrives in the next one.
        int back = 0;
        using (holder.Enter())
            NetworkManager.Singleton.CustomMessagingManager.RegisterNamedMessageHandler("PolaroidCompany_Aim", (s, r) => back++);
        GameHost.Frames(1);
        Assert.Equal(0, back);
        Assert.True(On<PolaroidCameraItem>(World.Main).IsAiming);
        Assert.True(On<PolaroidCameraItem>(other).IsAiming);
    }

    [Fact]
    public void OversizePhotoAndEditMessagesAreDropped()
    {
        var game = new TestGame();
        var client = Join();
        using (client.Enter())
        {
            // Exactly 512 KiB is accepted and one byte more is dropped, so the photo limit
            // includes its boundary.
            PolaroidNet.SendPhotoNew(7, 1f, new Vector3(0f, 1f, 1f), Quaternion.identity, new byte[512 * 1024]);
            PolaroidNet.SendPhotoNew(8, 1f, new Vector3(0f, 1f, 1f), Quaternion.identity, new byte[512 * 1024 + 1]);
        }
        GameHost.Frames(2);
        Assert.NotNull(PhotoStore.Get(7));
        Assert.Null(PhotoStore.Get(8));

        ulong id = On<PolaroidPhotoItem>(World.Main).NetworkObjectId;
        string stickers = Path.Combine(SaveDir(game), "7_stickers.dat");
        // The edit limit works the same way at 2 MiB: the larger edit writes no stickers file.
        using (client.Enter()) PolaroidNet.SendPhotoEdit(id, new byte[2 * 1024 * 1024 + 1], "too big");
        GameHost.Frames(2);
        Assert.False(File.Exists(stickers));
        using (client.Enter()) PolaroidNet.SendPhotoEdit(id, new byte[2 * 1024 * 1024], "at the limit");
        GameHost.Frames(2);
        Assert.Equal("at the limit", File.ReadAllText(stickers));
    }

    [Fact]
    public void DataArrivingBeforeItsObjectIsKeptUntilTheObjectStarts()
    {
        // One peer only: every peer of this process shares the parked data, and the host's copy would start first.
        var game = new TestGame();
        byte[] image = new Texture2D(528, 642).EncodeToPNG();
        // The first object a new game spawns gets network id 1.
        PolaroidPhotoItem.Receive(1, new PhotoData { photoId = 5, jpg = image, overlay = new byte[0], stickers = "" });
        var photo = UnityEngine.Object.Instantiate(Plugin.PhotoPrefab).GetComponent<PolaroidPhotoItem>();
        photo.GetComponent<NetworkObject>().Spawn();
        // Until Start runs in the next frame, the parked data is not yet applied.
        Assert.Equal(0, photo.photoId);
        GameHost.Frames(1);
        Assert.Equal(1UL, photo.NetworkObjectId);
        Assert.Equal(5, photo.photoId);
        Assert.Equal(Decode(image), Shown(photo));
    }
}
