// Job 10 (keep): photos saved with the game and back after a new load, cleared when the crew is fired;
// the store's rules for walls.dat, an empty save name and the old folder's migration.
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

namespace PolaroidCompany.Tests;

/// <summary>
/// Checks that photos, their drawings, stickers and wall spots are kept per save under the data
/// path and come back when a game is started again on the same folder. Each test builds a fresh
/// TestGame, drives PolaroidNet or PhotoStore directly, then reads files or the restored photos
/// back. Passing game.Folder to a new TestGame stands for a restart, because the constructor
/// empties the plug-in's statics and the store's caches, so anything restored must come from disk.
/// The later tests pin down PhotoStore's rules: how walls.dat lines are parsed, the default folder
/// for an empty save name, lookups after the save name changes, and moving files out of the old
/// config folder.
/// </summary>
public class KeepTests
{
    static PolaroidPhotoItem[] Photos() => Object.FindObjectsOfType<PolaroidPhotoItem>();

    static byte[] Face(PolaroidPhotoItem p) => TestGame.Face(p).EncodeToPNG();

    /// <summary>
    /// Mirrors where the store keeps one save: persistentDataPath/PolaroidCompany/&lt;save
    /// name&gt;.
    /// </summary>
    static string SaveDir(string save) => Path.Combine(Application.persistentDataPath, "PolaroidCompany", save);

    [Fact]
    public void DecoratedHungPhotoComesBackAfterRestartAndFiredClearsIt()
    {
        var game = new TestGame();
        game.HoldCamera();
        // Each Shoot raises, fires and runs 2.5 seconds on, so this leaves two separate prints in
        // the scene.
        for (int shot = 0; shot < 2; shot++) TestGame.Shoot(2.5f);
        var photos = Photos();
        Assert.Equal(2, photos.Length);
        // The order FindObjectsOfType returns is not relied on; only which of the two gets
        // decorated matters.
        var decorated = photos[0];
        var plain = photos[1];
        // A drawing (a red band) and a sticker, as the paint screen's done sends them, and a spot on the left wall.
        var layer = new Texture2D(528, 642, TextureFormat.RGBA32, false);
        var px = new Color32[528 * 642];
        // Fills whole rows 300 to 339 (indices 300*528 up to 340*528), 40 rows of 528 pixels; the
        // other pixels stay transparent black (0,0,0,0).
        for (int i = 300 * 528; i < 340 * 528; i++) px[i] = new Color32(230, 30, 30, 255);
        layer.SetPixels32(px);
        byte[] png = layer.EncodeToPNG();
        PolaroidNet.SendPhotoEdit(decorated.NetworkObjectId, png, "0,264,400,1.5,30");
        // x of -4.994 puts the spot on the left wall, and the turn is 90 degrees about the
        // vertical axis; both are later compared exactly against the restored local transform.
        var spot = new Vector3(-4.994f, 1.6f, 0.5f);
        var turn = Quaternion.Euler(0f, 90f, 0f);
        PolaroidNet.SendPhotoWall(decorated.NetworkObjectId, spot, turn);
        // Ten seconds lets both messages be handled and the faces settle before they are read and
        // saved.
        Engine.Run(10f);
        int decoratedId = decorated.photoId, plainId = plain.photoId;
        byte[] decoratedFace = Face(decorated), plainFace = Face(plain);
        // The two faces differ, so the per-id checks after the restart show that each photo got
        // its own card back rather than a shared one.
        Assert.NotEqual(decoratedFace, plainFace);
        GameHost.Save();

        new TestGame(game.Folder);
        GameHost.Frames(2);
        // ToDictionary throws on a repeated photoId, so this also fails if a photo is restored
        // twice.
        var back = Photos().ToDictionary(p => p.photoId);
        // Ids are compared sorted because the restored spawn order is not fixed.
        Assert.Equal(new[] { decoratedId, plainId }.OrderBy(i => i), back.Keys.OrderBy(i => i));
        // Developed at once, each with its own card, drawing and stickers.
        Assert.Equal(decoratedFace, Face(back[decoratedId]));
        Assert.Equal(plainFace, Face(back[plainId]));
        Assert.Equal(png, back[decoratedId].data.overlay);
        Assert.Equal("0,264,400,1.5,30", back[decoratedId].data.stickers);
        Assert.Equal("", back[plainId].data.stickers);
        Assert.True(back[decoratedId].onWall);
        Assert.False(back[plainId].onWall);
        Assert.Equal(spot, back[decoratedId].transform.localPosition);
        Assert.Equal(turn, back[decoratedId].transform.localRotation);

        // Being fired must delete the save's folder and remove the prints at once; the save and
        // restart that follow prove nothing comes back from disk.
        GameHost.Fired();
        Assert.False(Directory.Exists(SaveDir("LCSaveFile1")));
        Assert.Empty(Photos());
        GameHost.Save();
        new TestGame(game.Folder);
        GameHost.Frames(2);
        Assert.Empty(Photos());
        Assert.False(Directory.Exists(SaveDir("LCSaveFile1")));
    }

    [Fact]
    public void BadWallsLinesAreSkippedOrEndTheRead()
    {
        var game = new TestGame();
        Directory.CreateDirectory(SaveDir("LCSaveFile1"));
        File.WriteAllLines(Path.Combine(SaveDir("LCSaveFile1"), "walls.dat"), new[]
        {
            "1;1;2;3;0;0;0;1",
            "2;1;2;3",
            "3;-4.5;1;0.5;0;0.7071068;0;0.7071068",
            "4;1;two;3;0;0;0;1",
        });
        // The file is written after the game has started and before the first lookup.
        Assert.True(PhotoStore.GetWall(1, out var p1, out _));
        Assert.Equal(new Vector3(1f, 2f, 3f), p1);
        // A line without eight fields is skipped, and the lines after it are still read.
        Assert.False(PhotoStore.GetWall(2, out _, out _));
        Assert.True(PhotoStore.GetWall(3, out var p3, out var r3));
        Assert.Equal(new Vector3(-4.5f, 1f, 0.5f), p3);
        Assert.Equal(new Quaternion(0f, 0.7071068f, 0f, 0.7071068f), r3);
        // A number that can't be read ends the read with a warning; what was read before stays.
        Assert.False(PhotoStore.GetWall(4, out _, out _));
        // Warnings reach game.Log because the TestGame constructor points Console output at it.
        Assert.Contains("벽 사진 위치 읽기 실패", game.Log.ToString());
    }

    [Fact]
    public void EmptySaveNameKeepsPhotosInTheDefaultFolder()
    {
        new TestGame();
        // An empty save name makes the store fall back to a folder named "default".
        GameNetworkManager.Instance.currentSaveFileName = "";
        PhotoStore.Put(7, new byte[] { 1, 2, 3 });
        PhotoStore.SetWall(7, true, Vector3.one, Quaternion.identity);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(SaveDir("default"), "7.jpg")));
        Assert.True(File.Exists(Path.Combine(SaveDir("default"), "walls.dat")));
        // ClearSave removes the whole folder, both the image and walls.dat.
        PhotoStore.ClearSave();
        Assert.False(Directory.Exists(SaveDir("default")));
    }

    [Fact]
    public void AnotherSaveLoadedLaterGetsItsOwnPhotoWithTheSameId()
    {
        new TestGame();
        PhotoStore.Put(1, new byte[] { 1 });
        Assert.Equal(new byte[] { 1 }, PhotoStore.Get(1));
        // After the save name changes, Get(1) reads from the new save's folder instead of
        // returning what was cached for LCSaveFile1.
        GameNetworkManager.Instance.currentSaveFileName = "LCSaveFile2";
        Directory.CreateDirectory(SaveDir("LCSaveFile2"));
        File.WriteAllBytes(Path.Combine(SaveDir("LCSaveFile2"), "1.jpg"), new byte[] { 2 });
        Assert.Equal(new byte[] { 2 }, PhotoStore.Get(1));
        GameNetworkManager.Instance.currentSaveFileName = "LCSaveFile3";
        // A save with no file for the id gives null.
        Assert.Null(PhotoStore.Get(1));
    }

    [Fact]
    public void OldConfigFolderPhotosMoveAndAFileAlreadyThereIsKept()
    {
        string folder = Path.Combine(Path.GetTempPath(), "polaroid-test-" + System.Guid.NewGuid().ToString("N"));
        // Old layout: BepInEx/config/PolaroidCompany/photos/<save>; the new one is
        // data/PolaroidCompany/<save>.
        string old = Path.Combine(folder, "BepInEx", "config", "PolaroidCompany");
        string oldSave = Path.Combine(old, "photos", "LCSaveFile1");
        string data = Path.Combine(folder, "data", "PolaroidCompany", "LCSaveFile1");
        Directory.CreateDirectory(oldSave);
        Directory.CreateDirectory(data);
        File.WriteAllText(Path.Combine(oldSave, "9.jpg"), "old");
        File.WriteAllText(Path.Combine(oldSave, "9_stickers.txt"), "1,10,20,1,0");
        File.WriteAllText(Path.Combine(oldSave, "walls.txt"), "9;1;2;3;0;0;0;1");
        // The same image name already exists in the new folder, so the migration must not
        // overwrite it.
        File.WriteAllText(Path.Combine(data, "9.jpg"), "new");

        new TestGame(folder);
        Assert.Equal("new", File.ReadAllText(Path.Combine(data, "9.jpg")));
        // The stickers text moves under the .dat extension, and walls.txt becomes readable through
        // GetWall.
        Assert.Equal("1,10,20,1,0", File.ReadAllText(Path.Combine(data, "9_stickers.dat")));
        Assert.True(PhotoStore.GetWall(9, out var p, out _));
        Assert.Equal(new Vector3(1f, 2f, 3f), p);
        // The old folder is removed entirely, even though its copy of 9.jpg was not moved.
        Assert.False(Directory.Exists(old));
        Assert.False(File.Exists(Path.Combine(data, "9_stickers.txt")));
    }
}
