// Job 11 (the End-key pose editor), driven with the keyboard and the mouse as a player would.
using System.IO;
using UnityEngine;
using Xunit;

namespace PolaroidCompany.Tests;

/// <summary>
/// Drives the pose editor as a player would: the End key opens and closes it, and clicks land on
/// the centres of the labels that TestGame.Box finds on screen. Changes made there must move the
/// held camera at once, be written to the config when the editor closes, and come back after a
/// restart. Other tests check the step size for each kind of value, the reset button and the
/// viewfinder switch.
/// </summary>
public class PoseEditorTests
{
    /// <summary>Clicks the middle of the <paramref name="nth"/> text on screen that starts with <paramref name="text"/>.</summary>
    static void ClickOn(string text, int nth = 0) => TestGame.Click(TestGame.Box("\"" + text, nth).center);

    /// <summary>
    /// The same key both opens and closes the editor.
    /// </summary>
    static void End() => GameHost.Keys(new[] { "End" });

    [Fact]
    public void ChangeMadeWithTheMouseMovesTheHeldCameraAndIsKeptAfterARestart()
    {
        var game = new TestGame();
        var cam = game.HoldCamera();
        float y0 = cam.transform.position.y;
        End();
        Assert.Contains(GameHost.Screen(), l => l.Contains(Lang.Get("pe_title")));
        ClickOn("Y ");
        for (int i = 0; i < 4; i++) GameHost.Mouse(m => m.AddScroll(1));
        // The selected Y row, four scroll notches and a click on the second "+" together leave the
        // camera exactly 0.025 higher.
        ClickOn("+", 1);
        Assert.Equal(y0 + 0.025f, cam.transform.position.y, 3);
        End();
        Assert.False(PoseEditor.IsOpen);
        // Closing the editor writes the new camera position, with its middle value now -0.215, to
        // the config file.
        Assert.Contains("카메라 위치 (Camera position) = -0.021,-0.215,0.45", File.ReadAllText(game.ConfigFile));

        cam = new TestGame(game.Folder).HoldCamera();
        Assert.Equal(y0 + 0.025f, cam.transform.position.y, 3);
    }

    [Fact]
    public void EachKindStepsByItsOwnAmountAndResetRestoresThePose()
    {
        new TestGame().HoldCamera();
        End();
        ClickOn(Pose.TpHold.Title);
        var p = Pose.TpHold;
        // Cloned because the editor changes p.V in place.
        var before = (Vector3[])p.V.Clone();
        float lean = p.F[0], size = Cfg.ModelScale.Value;
        // Each row is selected before "+" is clicked, and only its x changes by that kind's own
        // step.
        foreach (var (row, step) in new[] { (Pose.CamPos, 0.005f), (Pose.CamRot, 1f), (Pose.RHandPos, 0.003f), (Pose.ElbowR, 0.05f) })
        {
            ClickOn(Pose.VecNames[row]);
            ClickOn("+");
            Assert.Equal(before[row].x + step, p.V[row].x, 4);
        }
        ClickOn(Pose.FloatNames[0]);
        ClickOn("+");
        Assert.Equal(lean + 0.5f, p.F[0], 4);
        ClickOn(Lang.Get("pe_size"));
        ClickOn("-");
        Assert.Equal(size - 0.01f, Cfg.ModelScale.Value, 4);
        // The model scale is applied straight to the held item's local scale.
        Assert.Equal(size - 0.01f, GameHost.Play(pl => pl.currentlyHeldObjectServer).transform.localScale.x, 4);

        ClickOn(Lang.Get("pe_reset"));
        Assert.Equal(before, p.V);
        Assert.Equal(lean, p.F[0]);
    }

    [Fact]
    public void SwitchHidesTheViewfinderAndTheCameraAtTheEyeIgnoresClicksAndTheMenu()
    {
        // HideViewfinder is static and the TestGame constructor does not reset it, so it is set
        // here to keep other tests from affecting this one.
        PoseEditor.HideViewfinder = false;
        var game = new TestGame();
        var cam = game.HoldCamera();
        End();
        ClickOn(Pose.FpEye.Title);
        // Choosing the eye pose raises the camera, so after a second it is aiming and the
        // viewfinder is on screen.
        Engine.Run(1f);
        Assert.True(cam.IsAiming);
        Assert.Contains(GameHost.Screen(), l => l.StartsWith("Canvas PolaroidViewfinder"));

        ClickOn(Lang.Get("pe_vf_shown"));
        Assert.DoesNotContain(GameHost.Screen(), l => l.StartsWith("Canvas PolaroidViewfinder"));
        // With the menu open, the raised camera stays up and a click must not log a shot.
        GameHost.Menu(true);
        GameHost.Frames(2);
        Assert.True(cam.IsAiming);
        Assert.DoesNotContain("찰칵", game.Log.ToString());
        ClickOn(Lang.Get("pe_vf_hidden"));
        Assert.False(PoseEditor.HideViewfinder);
    }
}
