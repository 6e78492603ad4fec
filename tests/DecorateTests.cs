// Job 6 (view a photo), job 7 (decorate it on the paint screen) and job 8 (hang it on the ship's wall).
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PolaroidCompany.Tests;

public class DecorateTests
{
    /// <summary>
    /// Red is the pen's starting ink, as the eraser test sees, and Blue is swatch 7.
    /// </summary>
    static readonly Color32 Red = new Color32(235, 64, 64, 255), Blue = new Color32(60, 100, 220, 255);

    // Shoots with the bought camera, drops it and holds the developed photo.
    static PolaroidPhotoItem ShootAndHoldPhoto(TestGame game)
    {
        game.HoldCamera();
        // The 10.5 s run lets the grabbed print develop; the `as` cast yields null if something
        // else is held.
        TestGame.Shoot(2f);
        GameHost.Play(p => p.DiscardHeldObject());
        GameHost.Grab("PolaroidPhoto");
        Engine.Run(10.5f);
        return GameHost.Play(p => p.currentlyHeldObjectServer as PolaroidPhotoItem);
    }

    // A developed photo of a plain w x h card in hand, as the server prints it.
    static PolaroidPhotoItem HoldPrintedPhoto(int w = 528, int h = 642)
    {
        var tex = new Texture2D(w, h);
        tex.SetPixels32(Enumerable.Repeat(new Color32(40, 40, 40, 255), w * h).ToArray());
        // The server spawn takes the encoded JPG bytes, and two frames let the print appear before
        // it is grabbed.
        PolaroidPhotoItem.ServerSpawn(7, 0f, new Vector3(-2f, 0.5f, 1f), Quaternion.identity, tex.EncodeToJPG());
        GameHost.Frames(2);
        GameHost.Grab("PolaroidPhoto");
        GameHost.Frames(2);
        return GameHost.Play(p => p.currentlyHeldObjectServer as PolaroidPhotoItem);
    }

    static void OpenPaint()
    {
        // The left click opens the viewer, whose hint shows "[R] ", and R then opens the paint
        // screen.
        GameHost.Click(0);
        GameHost.Keys(new[] { "R" });
    }

    /// <summary>
    /// This clicks the centre of the nth box in the screen report whose line contains the text.
    /// </summary>
    static void Press(string what, int nth = 0) => TestGame.Click(TestGame.Box(what, nth).center);

    /// <summary>
    /// Button labels appear quoted in the report, so the localized text is wrapped in quotes to
    /// match.
    /// </summary>
    static void Button(string langKey) => Press("\"" + Lang.Get(langKey) + "\"");

    // Card pixel (origin bottom left) to screen point.
    static Vector2 Card(float x, float y)
    {
        // The point is scaled into the card box by 528 by 642; card pixel (264, 321) lands at the
        // box's centre.
        var r = TestGame.Box("RawImage Card (");
        return new Vector2(r.x + x / 528f * r.width, r.y + y / 642f * r.height);
    }

    static void Stroke(Vector2 from, Vector2 to)
    {
        // Move, press, move and release make a single pen segment from one point to the other.
        GameHost.Mouse(m => m.SetPosition(from));
        GameHost.Mouse(m => m.SetButton(0, true));
        GameHost.Mouse(m => m.SetPosition(to));
        GameHost.Mouse(m => m.SetButton(0, false));
    }

    // The card the paint screen shows.
    static Color32 Shown(int x, int y) =>
        ((Texture2D)Object.FindObjectsOfType<RawImage>().First(i => i.name == "Card").texture).GetPixel(x, y);

    static Color32 Face(PolaroidPhotoItem photo, int x, int y) => TestGame.Face(photo).GetPixel(x, y);

    static string Stored(TestGame game, PolaroidPhotoItem photo, string file) =>
        Path.Combine(game.Folder, "data", "PolaroidCompany", GameNetworkManager.Instance.currentSaveFileName, (photo != null ? photo.photoId + "_" : "") + file);

    /// <summary>
    /// Input counts as on only when the movement map is enabled and the cursor is locked.
    /// </summary>
    static bool InputOn => IngamePlayerSettings.Instance.playerInput.actions.FindActionMap("Movement").enabled
        && Cursor.lockState == CursorLockMode.Locked;

    static bool Preview => Object.FindObjectsOfType<GameObject>().Any(g => g.name == "PolaroidWallPreview");

    [Fact]
    public void ClickViewsThePhotoAndRightClickPocketOrDropCloseIt()
    {
        var game = new TestGame();
        ShootAndHoldPhoto(game);
        GameHost.Click(0);
        GameHost.Frames(20);
        Assert.Contains(GameHost.Screen(), l => l.Contains("Canvas PolaroidPhotoViewer"));
        Assert.Contains(GameHost.Screen(), l => l.Contains("\"[R] "));
        GameHost.Click(1);
        GameHost.Frames(20);
        // After the right click, nothing is left on any canvas.
        Assert.Empty(GameHost.Screen());
        // Pocketing and dropping each close the viewer; each round then goes back to slot 0 and
        // grabs the photo again.
        foreach (var letGo in new System.Action[] { () => GameHost.Play(p => p.SwitchToSlot(1)), () => GameHost.Play(p => p.DiscardHeldObject()) })
        {
            GameHost.Click(0);
            letGo();
            GameHost.Frames(20);
            Assert.Empty(GameHost.Screen());
            GameHost.Play(p => p.SwitchToSlot(0));
            GameHost.Grab("PolaroidPhoto");
        }
    }

    [Fact]
    public void StrokeAndStickerReachTheStoredLayersAndEveryonesCard()
    {
        var game = new TestGame();
        // A second peer joins, so the card is checked in every world below.
        GameHost.Join();
        var photo = ShootAndHoldPhoto(game);
        OpenPaint();
        Assert.True(PhotoPaint.IsOpen);
        Assert.False(InputOn);
        Button("pp_thick");
        Press(" Swatch (", 7);
        Stroke(Card(100, 300), Card(200, 300));
        Press("StickerBtn");
        TestGame.Click(Card(400, 500));
        // E turns the sticker and a scroll step scales it; the stored record shows 345 and 1.08.
        GameHost.Keys(new[] { "E" });
        GameHost.Mouse(m => m.AddScroll(1));
        Button("pp_done");
        Assert.False(PhotoPaint.IsOpen);
        Assert.True(InputOn);

        var ink = new Texture2D(2, 2);
        ink.LoadImage(File.ReadAllBytes(Stored(game, photo, "draw.png")));
        Assert.Equal(Blue, (Color32)ink.GetPixel(150, 300));
        // With the thick pen, the line drawn at y 300 still covers 12 pixels above it, but not 18.
        Assert.Equal(255, ((Color32)ink.GetPixel(150, 312)).a);
        Assert.Equal(0, ((Color32)ink.GetPixel(150, 318)).a);
        var sticker = Sticker.Decode(File.ReadAllText(Stored(game, photo, "stickers.dat"))).Single();
        Assert.Equal((0, 400f, 500f, 345f, 1.08f), (sticker.idx, Mathf.Round(sticker.x), Mathf.Round(sticker.y), sticker.rot, sticker.scale));
        Color32 yellow = StickerLib.Tex[0].GetPixel(StickerLib.Tex[0].width / 2, StickerLib.Tex[0].height / 2);
        // Each world is entered in turn, so each peer's copy of the card must show the ink and the
        // sticker.
        foreach (var w in World.All)
            using (w.Enter())
            {
                var card = PolaroidPhotoItem.Find(photo.NetworkObjectId);
                Assert.Equal(Blue, Face(card, 150, 300));
                Assert.Equal(yellow, Face(card, 400, 500));
            }
    }

    [Fact]
    public void EraserTakesInkOffAndUndoGoesBackTwentySteps()
    {
        new TestGame();
        HoldPrintedPhoto();
        OpenPaint();
        // This is the print's own colour under the stroke, before any ink.
        var photo = Shown(150, 300);
        Stroke(Card(100, 300), Card(200, 300));
        Assert.Equal(Red, Shown(150, 300));
        Button("pp_eraser");
        Stroke(Card(100, 300), Card(200, 300));
        Assert.Equal(photo, Shown(150, 300));
        // Ctrl+Z takes back the erase, so the red returns; the undo button then takes back the
        // stroke.
        GameHost.Keys(new[] { "LeftCtrl", "Z" });
        Assert.Equal(Red, Shown(150, 300));
        Button("pp_undo");
        Assert.Equal(photo, Shown(150, 300));

        Button("pp_pen");
        // There are 21 one-point strokes at y 100 to 500, but 21 undos take back only 20 of them,
        // so the first dot stays red.
        for (int i = 0; i < 21; i++) Stroke(Card(100, 100 + 20 * i), Card(100, 100 + 20 * i));
        for (int i = 0; i < 21; i++) GameHost.Keys(new[] { "LeftCtrl", "Z" });
        Assert.Equal(Red, Shown(100, 100));
        Assert.Equal(photo, Shown(100, 120));
        // Clear removes the ink that undo could not reach.
        Button("pp_clear");
        Assert.Equal(photo, Shown(100, 100));
    }

    [Fact]
    public void EscapeAndCancelSendNothingAndEnterSends()
    {
        var game = new TestGame();
        var photo = HoldPrintedPhoto();
        // Escape and Cancel leave no stickers file, which the next round's check proves; only
        // Enter stores draw.png.
        foreach (var close in new System.Action[] { () => GameHost.Keys(new[] { "Escape" }), () => Button("pp_cancel"), () => GameHost.Keys(new[] { "Enter" }) })
        {
            Assert.False(File.Exists(Stored(game, photo, "stickers.dat")));
            OpenPaint();
            Stroke(Card(100, 300), Card(200, 300));
            close();
            Assert.False(PhotoPaint.IsOpen);
            Assert.True(InputOn);
        }
        Assert.True(File.Exists(Stored(game, photo, "draw.png")));
    }

    [Fact]
    public void HangsOnTheWallShipLocalAndComesOffWhenGrabbed()
    {
        var game = new TestGame();
        var photo = ShootAndHoldPhoto(game);
        // One frame lets the wall preview appear.
        GameHost.Frames(1);
        Assert.True(Preview);
        GameHost.Keys(new[] { "F" });
        Assert.Null(GameHost.Play(p => p.currentlyHeldObjectServer));
        Assert.False(Preview);
        // The walls file starts with the photo id and its position.
        Assert.StartsWith(photo.photoId + ";-2;1.6;2.994;", File.ReadAllText(Stored(game, null, "walls.dat")));
        var at = photo.transform.localPosition;
        // A second later the photo is still on the elevator at the same local position.
        Engine.Run(1f);
        Assert.Equal(StartOfRound.Instance.elevatorTransform, photo.transform.parent);
        Assert.Equal(at, photo.transform.localPosition);
        GameHost.Grab("PolaroidPhoto");
        GameHost.Frames(1);
        // Grabbing it empties the walls file.
        Assert.Equal("", File.ReadAllText(Stored(game, null, "walls.dat")));
    }

    [Fact]
    public void NoPreviewOnFloorCeilingFarWallOrOutsideTheShip()
    {
        new TestGame();
        HoldPrintedPhoto();
        // The four cases follow the test name in order: floor, ceiling, far wall, outside the
        // ship.
        foreach (var (z, yaw, pitch) in new[] { (0.5f, 0f, 80f), (0.5f, 0f, -80f), (-1f, 0f, 0f), (4f, 180f, 0f) })
        {
            GameHost.Play(p => { p.Move(-2f, 0f, z); p.Look(yaw, pitch); });
            GameHost.Keys(new[] { "F" });
            Assert.False(Preview);
            // F shows no preview and leaves the photo in hand each time.
            Assert.NotNull(GameHost.Play(p => p.currentlyHeldObjectServer));
        }
    }

    [Fact]
    public void CardNotOf528x642IsNotDecorated()
    {
        var game = new TestGame();
        // As many pixels as a card, so only the size tells it apart.
        HoldPrintedPhoto(642, 528);
        OpenPaint();
        Assert.False(PhotoPaint.IsOpen);
        // The paint screen stays shut without an error in the log.
        Assert.DoesNotContain("[Error", game.Log.ToString());
    }
}
