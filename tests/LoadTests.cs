// Job 1 (load) and job 2 (buy at the terminal under the alias).
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace PolaroidCompany.Tests;

/// <summary>
/// Starts the plug-in and checks what its startup leaves behind: a rewritten config file, the
/// camera registered in the shop and the item list, and Harmony patches owned by the plug-in's
/// GUID. A missing model file must leave nothing registered or patched. The last test buys the
/// camera under the short terminal alias "polaroid" and checks the credits and the item in hand.
/// </summary>
public class LoadTests
{
    [Fact]
    public void AwakeWritesConfigDropsOldEntriesAndRegistersBothItems()
    {
        // The given config sets the price to 250 and carries a stale [Old] section; after startup
        // the price must stay and the stale entry must be gone.
        var game = new TestGame(config: "[1. 일반 (General)]\n가격 (Price) = 250\n\n[Old]\nGone = 1\n");
        string cfg = File.ReadAllText(game.ConfigFile);
        Assert.Contains("[1. 일반 (General)]", cfg);
        Assert.Contains("[2. 조작 키 (Keys)]", cfg);
        Assert.Contains("[6. 자세 · 1인칭 들기 (Pose · 1P hold)]", cfg);
        Assert.DoesNotContain("Gone", cfg);
        Assert.Contains("가격 (Price) = 250", cfg);

        var store = GameHost.Terminal("store");
        Assert.Contains("폴라로이드 카메라", store);
        Assert.Contains("$250", store);
        Assert.Contains(StartOfRound.Instance.allItemsList.itemsList, i => i == Plugin.PhotoItemProps);
        var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.GUID)).Select(m => m.Name);
        // Exactly these four methods may be patched under the GUID, compared sorted by name, so
        // adding or losing a patch fails this test.
        Assert.Equal(new[] { "ParsePlayerSentence", "ResetShip", "ScrollMouse_performed", "Start" }, patched.OrderBy(n => n));
    }

    [Fact]
    public void WithoutTheModelNothingIsRegistered()
    {
        // The temp folder holds no model, so startup must log the model's file name and stop
        // before registering.
        var game = new TestGame(pluginDir: Path.GetTempPath());
        Assert.Contains("polaroid_camera.glb", game.Log.ToString());
        Assert.Null(Plugin.CameraItem);
        Assert.DoesNotContain(StartOfRound.Instance.allItemsList.itemsList, i => i.name.StartsWith("Polaroid"));
        Assert.False(Harmony.HasAnyPatches(Plugin.GUID));
    }

    [Fact]
    public void CameraIsBoughtAndReadAboutUnderItsAliasInKorean()
    {
        var game = new TestGame();
        int credits = Object.FindObjectOfType<Terminal>().groupCredits;
        Assert.Contains(Lang.Get("term_info").Trim().Split('\n')[0], GameHost.Terminal("info polaroid"));
        Assert.Contains("CONFIRM", GameHost.Terminal("buy polaroid"));
        GameHost.Terminal("confirm");
        // No config is given, so the purchase costs the default of 100 credits.
        Assert.Equal(credits - 100, Object.FindObjectOfType<Terminal>().groupCredits);
        GameHost.Frames(2);
        GameHost.Grab("");
        Assert.IsType<PolaroidCameraItem>(GameHost.Play(p => p.currentlyHeldObjectServer));
        // The alias cut short by one letter must not reach the purchase confirmation.
        Assert.DoesNotContain("CONFIRM", GameHost.Terminal("buy polaroi"));
    }
}
