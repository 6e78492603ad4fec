// Jobs 3 (aim and zoom), 4 (shoot), 5 (the photo item developing) and 12 (third person), and the rules they rest on.
using System;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace PolaroidCompany.Tests;

public class CameraTests
{
    /// <summary>
    /// Raise relies on the raise finishing within 0.6 s of engine time, which the aim test checks
    /// as 0.1 s plus 0.5 s.
    /// </summary>
    static PolaroidCameraItem Raise(TestGame game)
    {
        var cam = game.HoldCamera();
        GameHost.Click(0);
        Engine.Run(0.6f);
        return cam;
    }

    /// <summary>
    /// Reads the field of view through GameHost.Play, so it is the current player's gameplay camera
    /// that is checked.
    /// </summary>
    static float Fov => GameHost.Play(p => p.gameplayCamera.fieldOfView);
    /// <summary>
    /// The report lines are joined into one string, so Contains and DoesNotContain search the whole
    /// screen at once.
    /// </summary>
    static string Screen => string.Join("\n", GameHost.Screen());
    /// <summary>
    /// This is null until the print spawns, which the shot test asserts 0.8 s after the camera
    /// lowers.
    /// </summary>
    static PolaroidPhotoItem Photo => UnityEngine.Object.FindObjectOfType<PolaroidPhotoItem>();
    /// <summary>
    /// The search includes inactive children, and First throws when no part has that name.
    /// </summary>
    static Transform Part(Component c, string name) => c.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
    static Color32 Pixel(Texture t, int x, int y) => ((Texture2D)t).GetPixel(x, y);
    /// <summary>
    /// Split gives one more piece than there are occurrences; a log with two clicks splits into
    /// three pieces, so the count is 2.
    /// </summary>
    static int Count(TestGame game, string text) => game.Log.ToString().Split(text).Length - 1;

    /// <summary>
    /// Only red, green and blue are compared; alpha is ignored.
    /// </summary>
    static void Near(Color32 want, Color32 got, int tolerance)
    {
        Assert.InRange(got.r, want.r - tolerance, want.r + tolerance);
        Assert.InRange(got.g, want.g - tolerance, want.g + tolerance);
        Assert.InRange(got.b, want.b - tolerance, want.b + tolerance);
    }

    [Fact]
    public void AimRisesOnAnArcFadesInTheViewfinderZoomsWithinItsLimitsAndKeepsTheSlot()
    {
        var game = new TestGame();
        GameHost.Terminal("buy polaroid");
        GameHost.Terminal("confirm");
        // This is the resting pose the arc and the eased fraction are measured from.
        var cam = game.HoldCamera();
        Vector3 rest = cam.transform.position;
        GameHost.Click(0);
        // 0.1 s into the raise the camera is already aiming, but the viewfinder has not appeared
        // yet.
        Engine.Run(0.1f);
        Vector3 mid = cam.transform.position;
        Assert.True(cam.IsAiming);
        Assert.DoesNotContain("PolaroidViewfinder", Screen);
        Engine.Run(0.5f);
        // Eased: a third of the raise time is a quarter of the way; on an arc: ArcHeight·sin(eπ) above the line.
        Vector3 toEye = cam.transform.position - rest, toMid = mid - rest;
        // Only the horizontal distances are compared, because the vertical offset also carries the
        // arc.
        float e = new Vector2(toMid.x, toMid.z).magnitude / new Vector2(toEye.x, toEye.z).magnitude;
        Assert.InRange(e, 0.2f, 0.3f);
        // The straight-line share e·toEye.y is taken off the rise, leaving only the arc height,
        // which is compared to three decimal places.
        Assert.Equal(Cfg.ArcHeight.Value * Mathf.Sin(e * Mathf.PI), toMid.y - e * toEye.y, 3);
        Assert.Contains("Text Text \"x1.2\"", Screen);
        Assert.Equal(Cfg.ZoomFov.Value, Fov);
        // While aiming, every renderer of the camera is hidden and so are the player's arms.
        Assert.DoesNotContain(cam.GetComponentsInChildren<Renderer>(true), r => r.enabled);
        Assert.False(GameHost.Play(p => p.thisPlayerModelArms.enabled));

        // Scrolling while aiming drives the zoom between its limits, and the held slot stays 0.
        for (int i = 0; i < 12; i++) GameHost.Mouse(m => m.AddScroll(1));
        Assert.Equal(Cfg.ZoomMin.Value, Fov);
        Assert.Contains("Text Text \"x3.7\"", Screen);
        for (int i = 0; i < 15; i++) GameHost.Mouse(m => m.AddScroll(-1));
        Assert.Equal(Cfg.ZoomMax.Value, Fov);
        Assert.Contains("Text Text \"x0.9\"", Screen);
        Assert.Equal(0, GameHost.Play(p => p.currentItemSlot));

        // A right click lowers the camera; after 0.5 s the field of view is back to 66 and the
        // arms show again.
        GameHost.Click(1);
        Engine.Run(0.5f);
        Assert.False(cam.IsAiming);
        Assert.Equal(66f, Fov);
        Assert.DoesNotContain("PolaroidViewfinder", Screen);
        Assert.True(GameHost.Play(p => p.thisPlayerModelArms.enabled));
        // Once the camera is lowered, the same scroll switches the held slot to 1.
        GameHost.Mouse(m => m.AddScroll(1));
        Assert.Equal(1, GameHost.Play(p => p.currentItemSlot));
    }

    [Fact]
    public void ShotFlashesEjectsLowersAndSpawnsADevelopingPhotoWithACard()
    {
        var game = new TestGame();
        var cam = Raise(game);
        // The button height and body rotation from before the shot are kept, to show that the
        // shutter was pressed and the body moved.
        float buttonY = Part(cam, "ShutterButton").localPosition.y;
        var body = Part(cam, "Body").localRotation;
        GameHost.Click(0);
        // The shutter sound and the flash image are there right after the click, before any frame
        // runs.
        Assert.Contains("[Audio] Player0: PolaroidShutter", game.Log.ToString());
        Assert.Contains("Image Flash", Screen);
        GameHost.Frames(6);
        Assert.True(cam.GetComponentInChildren<Light>(true).enabled);
        Assert.Equal(Vector3.one, Part(cam, "FlashGlow").localScale);
        Assert.True(Part(cam, "ShutterButton").localPosition.y < buttonY);
        Assert.NotEqual(body, Part(cam, "Body").localRotation);

        // After 0.8 s the photo part has slid forward and the camera is lowered, but no print
        // exists yet; it appears after another 0.8 s.
        Engine.Run(0.8f);
        Assert.True(Part(cam, "Photo").localPosition.z > 0.03f);
        Assert.False(cam.IsAiming);
        Assert.Null(Photo);
        Engine.Run(0.8f);
        var photo = Photo;
        Assert.InRange(photo.data.developSeconds, Cfg.DevelopMin.Value, Cfg.DevelopMax.Value);
        var card = new Texture2D(2, 2);
        // The stored card bytes decode to the 528 by 642 card size.
        Assert.True(card.LoadImage(PhotoStore.Get(photo.photoId)));
        Assert.Equal((528, 642), (card.width, card.height));
        // Pixel (264, 321) is the card's centre, which is still the undeveloped colour right after
        // printing.
        Near(PhotoCard.Undeveloped, Pixel(TestGame.Face(photo), 264, 321), 2);
    }

    [Fact]
    public void PrintDevelopsByServerTimeWithinItsBoundsLandsInTheShipAndIsHeldInView()
    {
        // A maximum below the minimum leaves the minimum.
        var game = new TestGame(config: "[5. 사진 (Photo)]\n현상 시간 최소 (Develop min) = 4\n현상 시간 최대 (Develop max) = 1\n");
        Raise(game);
        // A strong background colour gives the developed image a colour that differs clearly from
        // the undeveloped one.
        GameHost.Play(p => p.gameplayCamera.backgroundColor = new Color(0.9f, 0.8f, 0.2f, 1f));
        GameHost.Click(0);
        Engine.Run(1.7f);
        var photo = Photo;
        Assert.Equal(4f, photo.data.developSeconds);
        // A quarter of the develop time is eased to 0.156 of the image.
        Engine.Run((float)(photo.data.developStart + 1.0 - Time.time));
        Color32 quarter = Pixel(TestGame.Face(photo), 264, 321);
        // Pixel (264, 60) lies in the paper border, which is exact paper before developing and
        // stays within 3 after it.
        Near(PhotoCard.Paper, Pixel(TestGame.Face(photo), 264, 60), 0);
        Engine.Run(3.2f);
        Color32 full = Pixel(TestGame.Face(photo), 264, 321);
        // The quarter-time colour should be 0.156 of the way from undeveloped to the final colour,
        // within 8 per channel.
        Near(Color32.Lerp(PhotoCard.Undeveloped, full, 0.156f), quarter, 8);
        Near(PhotoCard.Paper, Pixel(TestGame.Face(photo), 264, 60), 3);

        // The print lands parented to the ship's elevator, counted as in the ship room and worth
        // no scrap.
        Assert.Equal(StartOfRound.Instance.elevatorTransform, photo.transform.parent);
        Assert.True(photo.isInShipRoom);
        Assert.Equal(0, photo.scrapValue);
        GameHost.Grab("PolaroidPhoto");
        GameHost.Frames(2);
        var eye = GameHost.Play(p => p.gameplayCamera.transform);
        // Once held, the photo sits at the PhotoFpPos offset from the eye, within a millimetre.
        Assert.True(Vector3.Distance(eye.position + eye.rotation * Cfg.V(Cfg.PhotoFpPos), photo.transform.position) < 0.001f);
        var hand = GameHost.Play(p => Part(p.thisPlayerModelArms, "hand.R"));
        // The right hand must meet a fixed local point on the photo, within a centimetre.
        Assert.True(Vector3.Distance(photo.transform.TransformPoint(new Vector3(0.036f, 0f, -0.05f)), hand.position) < 0.01f);
    }

    [Fact]
    public void FreecamPosesTheCameraOnTheBodyAndTheDoubleStandsThereInFirstPerson()
    {
        var game = new TestGame();
        // The field is static, so its value outlives each test instance; here it is reset before
        // the camera is raised.
        typeof(PolaroidCameraItem).GetField("freecamCheckAt", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
        var cam = Raise(game);
        var dbl = GameObject.FindObjectsOfType<Transform>().First(t => t.name == "PolaroidMirrorDouble").gameObject;
        Assert.Equal(GameHost.Play(p => p.thisPlayerModel.gameObject.layer), dbl.layer);
        Vector3 fp = cam.transform.position, tp = dbl.transform.position;
        // In first person the camera and the double are more than 5 cm apart.
        Assert.True(Vector3.Distance(fp, tp) > 0.05f);

        GameHost.Freecam(true);
        Engine.Run(0.3f);
        // In freecam the camera moves to where the double stood, the double hides, and the
        // viewfinder and zoom are dropped.
        Assert.True(Vector3.Distance(tp, cam.transform.position) < 0.001f);
        Assert.False(dbl.activeSelf);
        Assert.DoesNotContain("PolaroidViewfinder", Screen);
        Assert.Equal(66f, Fov);

        // Leaving freecam brings back the double and the first-person camera position.
        GameHost.Freecam(false);
        Engine.Run(0.3f);
        Assert.True(dbl.activeSelf);
        Assert.True(Vector3.Distance(fp, cam.transform.position) < 0.001f);
        // Dropping the camera hides the double too.
        GameHost.Play(p => p.DiscardHeldObject());
        GameHost.Frames(1);
        Assert.False(dbl.activeSelf);
    }

    [Fact]
    public void ClicksWhileRisingAndInsideTheCooldownAreIgnored()
    {
        var game = new TestGame();
        var cam = game.HoldCamera();
        // Timeline: a click 0.1 s into the raise is dropped and the first shot lands once aimed; a
        // click 0.3 s after it is dropped and one 0.9 s after it fires.
        Cfg.HoldAfterShot.Value = 5f;
        GameHost.Click(0);
        Engine.Run(0.1f);
        GameHost.Click(0);
        Engine.Run(0.5f);
        Assert.True(cam.IsAiming);
        Assert.Equal(0, Count(game, "[카메라] 찰칵"));
        GameHost.Click(0);
        Engine.Run(0.3f);
        GameHost.Click(0);
        Assert.Equal(1, Count(game, "[카메라] 찰칵"));
        Engine.Run(0.6f);
        GameHost.Click(0);
        Assert.Equal(2, Count(game, "[카메라] 찰칵"));
    }

    [Fact]
    public void MenuTerminalLadderChatDeathAndPocketingLowerTheCamera()
    {
        var game = new TestGame();
        var cam = game.HoldCamera();
        // Each action sets a halting state on or off; the last one pockets the camera by switching
        // to slot 1 and back.
        foreach (var halt in new Action<PlayerControllerB, bool>[]
        {
            (p, on) => p.quickMenuManager.SetOpen(on), (p, on) => p.inTerminalMenu = on,
            (p, on) => p.isClimbingLadder = on, (p, on) => p.isTypingChat = on, (p, on) => p.isPlayerDead = on,
            (p, on) => p.SwitchToSlot(on ? 1 : 0),
        })
        {
            GameHost.Click(0);
            Engine.Run(0.6f);
            Assert.True(cam.IsAiming);
            GameHost.Play(p => halt(p, true));
            Engine.Run(0.5f);
            Assert.False(cam.IsAiming);
            Assert.Equal(66f, Fov);
            Assert.DoesNotContain("PolaroidViewfinder", Screen);
            Assert.True(GameHost.Play(p => p.thisPlayerModelArms.enabled));
            // The state is cleared and one frame runs, so the next round can raise the camera
            // again.
            GameHost.Play(p => halt(p, false));
            GameHost.Frames(1);
        }
    }

    [Fact]
    public void CardWindowIsTheViewWithContrastSaturationAndGammaOnPaper()
    {
        var game = new TestGame();
        Cfg.PhotoContrast.Value = 1.5f;
        Cfg.PhotoSaturation.Value = 0.5f;
        Cfg.PhotoGamma.Value = 2f;
        // With these settings the capture logs its render size, checked next.
        Cfg.RenderScale.Value = 9f;
        var cam = GameHost.Play(p => p.gameplayCamera);
        cam.backgroundColor = new Color(0.8f, 0.4f, 0.2f, 1f);
        var card = new Texture2D(2, 2);
        Assert.True(card.LoadImage(GameHost.Play(p => PhotoCard.Capture(cam))));
        Assert.Contains("1896px", game.Log.ToString());
        // The capture must leave no target texture or active render texture behind.
        Assert.Null(cam.targetTexture);
        Assert.Null(RenderTexture.active);
        // Contrast 1.5 about grey: .95 .35 .05; saturation .5 about luma .495: .723 .423 .273; gamma 2.
        Near(new Color32(133, 46, 19, 255), Pixel(card, 264, 321), 4);
        // The left, bottom and top border pixels are paper, so only the window shows the view.
        Near(PhotoCard.Paper, Pixel(card, 5, 321), 4);
        Near(PhotoCard.Paper, Pixel(card, 264, 60), 4);
        Near(PhotoCard.Paper, Pixel(card, 264, 636), 4);
    }
}
